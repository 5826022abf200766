using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Security.Principal;

namespace Uninstall
{
    class Program
    {
        static void Main()
        {
            if (!IsAdministrator())
            {
                try
                {
                    Process.Start(new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        FileName = System.Windows.Forms.Application.ExecutablePath,
                        WorkingDirectory = Environment.CurrentDirectory,
                        Verb = "runas",
                    });
                }
                catch (Exception)
                {
                }
                return;
            }

            var info = new ProcessStartInfo()
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd",
                Arguments = "/c Msiexec /x ",
            };

            info.Arguments += GetProductCode();

            using (var process = new Process() { StartInfo = info })
            {
                process.Start();
            }
        }

        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            return ((identity != null) && new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator));
        }


        public static string GetProductCode()
        {
            var postFix = Environment.Is64BitOperatingSystem ? "\\Wow6432Node" : String.Empty;

            using (var key = Registry.LocalMachine.OpenSubKey($@"SOFTWARE{postFix}\Canon Korea\Canon Korea Scan Receiver"))
            {
                return key.GetValue("ProductCode").ToString();
            }
        }

        public static bool Is64BitMode()
        {
            return System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr))
                == 8;
        }
    }
}
