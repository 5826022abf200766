using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScanReceiver.Tests
{
    /// <summary>
    /// The test output folder holds every program, as the install folder does; stand-ins for Windows commands
    /// come from the repository's stubs/bin.
    /// </summary>
    static class Support
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string StubBin = Path.GetFullPath(Path.Combine(Bin, "..", "..", "stubs", "bin"));

        static Support()
        {
            Environment.SetEnvironmentVariable("PATH", StubBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "scan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Ends the programs of the output folder with that file name: under Mono their process name is mono's.
        /// </summary>
        public static void KillProgram(string file)
        {
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (File.ReadAllText($"/proc/{process.Id}/cmdline").Contains(Path.Combine(Bin, file))) process.Kill();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs a program of the output folder with mono, or a command on PATH, and returns what it printed.
        /// </summary>
        public static string Run(string file, string args = "", string workDir = null)
        {
            bool managed = file.EndsWith(".exe") && File.Exists(Path.Combine(Bin, file));
            var info = new ProcessStartInfo(managed ? "mono" : file, managed ? $"\"{Path.Combine(Bin, file)}\" {args}" : args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = workDir ?? Bin
            };
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), file + " did not end");
                return output + error.Result;
            }
        }
    }
}
