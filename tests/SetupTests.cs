using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Install;
using Microsoft.Win32;
using Xunit;

namespace ScanReceiver.Tests
{
    public class SetupTests
    {
        [Fact]
        public void InstallAddsShortcutsRulesAndStartsTheAppAndUninstallTakesThemAway()
        {
            string rules = Path.Combine(Support.NewTempDir(), "rules");
            Environment.SetEnvironmentVariable("NETSH_RULES", rules);
            Environment.SetEnvironmentVariable("SC_STATE", Support.NewTempDir());
            ConfigTests.FreshConfig();
            string daemon = Path.Combine(Support.Bin, "BFFtpServerDaemon.exe");
            string startMenu = Path.Combine(Support.Bin, "Bluefield Scan Receiver");
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Support.Bin;
            try
            {
                File.WriteAllText(daemon, "old");
                var installer = new Installer1 { Context = new InstallContext(null, new string[0]) };
                var state = new Hashtable();
                InstallUtil(installer, "Install", state);

                Assert.False(File.Exists(daemon));
                Assert.Contains("TargetPath=" + Path.Combine(Support.Bin, "BFScanReceiverApp.exe"), File.ReadAllText(Path.Combine(startMenu, "BFScanReceiverApp.lnk")));
                Assert.True(File.Exists(Path.Combine(startMenu, "Uninstall.lnk")));
                Assert.Equal(new[]
                {
                    "name=BF FTP Server|program=" + Path.Combine(Support.Bin, "BFFtpServer.exe"),
                    "name=BF WebDav Server|program=" + Path.Combine(Support.Bin, "BFWebDavServer.exe")
                }, File.ReadAllLines(rules));
                // The app, started from the install folder, saves the config when it starts.
                string config = ConfigUtil.ConfigManager.CONFIG_PATH;
                for (int i = 0; i < 200 && !File.Exists(config); i++) Thread.Sleep(100);
                Assert.True(File.Exists(config));

                File.WriteAllText(daemon, "old");
                InstallUtil(installer, "Uninstall", state);
                Thread.Sleep(1000);
                Assert.Empty(File.ReadAllLines(rules));
                Assert.False(Directory.Exists(startMenu));
                Assert.False(File.Exists(daemon));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Support.KillProgram("BFScanReceiverApp.exe");
                Support.Run("sc.exe", "stop RenteRel");
            }
        }

        [Fact]
        public void ProgramsAreEndedBeforeTheInstallerDeletesTheirFiles()
        {
            // A native program under the server's name, as Windows names a running BFFtpServer.exe.
            string server = Path.Combine(Support.NewTempDir(), "BFFtpServer");
            File.Copy("/bin/sleep", server);
            Process.Start("chmod", "+x " + server).WaitForExit();
            var running = Process.Start(server, "60");
            Thread.Sleep(300);
            typeof(Installer1).GetMethod("killProcessByName", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Installer1(), new object[] { "BFFtpServer" });
            Assert.True(running.HasExited);
        }

        /// <summary>
        /// As Mono's installutil runs an installer: the Before step, the step itself, then the After step.
        /// </summary>
        private static void InstallUtil(Installer installer, string step, IDictionary state)
        {
            foreach (string name in new[] { "OnBefore" + step, step, "OnAfter" + step })
            {
                installer.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IDictionary) }, null)
                    .Invoke(installer, new object[] { state });
            }
        }

        [Fact]
        public void UninstallerAsksWindowsInstallerToRemoveTheRegisteredProduct()
        {
            string log = Path.Combine(Support.NewTempDir(), "msiexec.log");
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", log);
            // The key that Uninstall's GetProductCode names.
            string source = File.ReadAllText(Path.Combine(Support.Bin, "..", "..", "Uninstall", "src", "Program.cs"));
            string key = @"SOFTWARE\Wow6432Node\" + Regex.Match(source, @"SOFTWARE\{postFix\}\\([^""]+)""").Groups[1].Value;
            Registry.LocalMachine.DeleteSubKeyTree(key, false);

            Assert.Contains("NullReferenceException", Support.Run("Uninstall.exe"));
            Assert.False(File.Exists(log));

            using (var subKey = Registry.LocalMachine.CreateSubKey(key))
            {
                subKey.SetValue("ProductCode", "{0A1B2C3D-0000-4000-8000-123456789ABC}");
            }
            Support.Run("Uninstall.exe");
            for (int i = 0; i < 50 && !File.Exists(log); i++) Thread.Sleep(100);
            Assert.Equal("Msiexec /x {0A1B2C3D-0000-4000-8000-123456789ABC}", File.ReadAllText(log).Trim());
        }
    }
}
