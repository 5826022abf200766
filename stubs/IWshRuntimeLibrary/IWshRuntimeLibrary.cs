// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which is not served: the shortcut
// members that Install calls. Save writes the shortcut's target, icon and description to its path as text.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        string Description { get; set; }
        void Save();
    }

    public interface WshShell
    {
        object CreateShortcut(string pathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut { FullName = pathLink };
        }

        private class Shortcut : IWshShortcut
        {
            public string FullName { get; set; } = "";
            public string TargetPath { get; set; } = "";
            public string IconLocation { get; set; } = "";
            public string Description { get; set; } = "";

            public void Save()
            {
                File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "IconLocation=" + IconLocation, "Description=" + Description });
            }
        }
    }
}
