using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BranoVio;
using ConfigUtil;
using Xunit;

namespace ScanReceiver.Tests
{
    public class TrayAppTests : IDisposable
    {
        private readonly string workDir = Support.NewTempDir();
        private readonly string oldDir = Environment.CurrentDirectory;
        // What each dialog showed: a message box's text, or a settings form's name.
        private readonly List<string> shown = new List<string>();
        private Action<SettingsForm> onSettings = form => form.cancelButton.PerformClick();

        public TrayAppTests()
        {
            Environment.SetEnvironmentVariable("SC_STATE", Support.NewTempDir());
            Environment.CurrentDirectory = workDir;
            // Registered as the installer leaves it: in a test the app's own folder is the test host's.
            Support.Run("sc.exe", $"create RenteRel binPath= \"{Path.Combine(Support.Bin, "RenteRel.exe")}\"");
        }

        public void Dispose()
        {
            Support.Run("sc.exe", "stop RenteRel");
            Environment.CurrentDirectory = oldDir;
        }

        private static ConfigBean WriteConfig(Action<ConfigBean> edit)
        {
            var config = ConfigTests.FreshConfig();
            config.sftpServer.port = "2222";
            config.webDavServer.port = "18080";
            edit(config);
            ConfigManager.Instance.saveConfig();
            return config;
        }

        private static bool ServiceRunning()
        {
            return Support.Run("sc.exe", "query RenteRel").Contains("RUNNING");
        }

        /// <summary>
        /// Runs action while a timer answers each dialog that opens: message boxes with OK or Yes, the settings form
        /// through onSettings.
        /// </summary>
        private void WithDialogs(Action action)
        {
            var handled = new HashSet<Form>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form is MainForm || !form.Visible || !handled.Add(form)) continue;
                        if (form is SettingsForm settings)
                        {
                            shown.Add(settings.Name);
                            onSettings(settings);
                            continue;
                        }
                        var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        shown.Add(text?.GetValue(form) as string ?? form.Text);
                        var buttons = form.GetType().GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance);
                        form.DialogResult = Equals(buttons?.GetValue(form), MessageBoxButtons.YesNo) ? DialogResult.Yes : DialogResult.OK;
                    }
                };
                timer.Start();
                action();
            }
        }

        private static void Click(MainForm form, string handler)
        {
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        private static bool Checked(MainForm form, string item)
        {
            return ((ToolStripMenuItem)typeof(MainForm).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Checked;
        }

        [Fact]
        public void ServiceControllerCreatesStartsAndStopsTheServiceThroughSc()
        {
            WriteConfig(c => { });
            var controller = new Service_Controller("RenteRelNew", Support.Bin.TrimEnd('/') + "\\RenteRel.exe");
            Assert.False(controller.IsServiceStarted());
            Assert.True(controller.startService());
            Assert.True(controller.IsServiceStarted());
            Assert.Contains("STATE              : 4  RUNNING", Support.Run("sc.exe", "query RenteRelNew"));
            Assert.True(controller.stopService());
            Assert.False(controller.IsServiceStarted());
            Assert.Contains("STOPPED", Support.Run("sc.exe", "query RenteRelNew"));
        }

        [Fact]
        public void FirstStartImportsAddrIniSavesTheConfigAndStartsTheService()
        {
            ConfigTests.FreshConfig();
            File.WriteAllText(@"C:\PrintSpool\addr.ini", "[ADDRESS_INFO]\r\nSCANTYPE=3\r\nSSL=true\r\nHOSTIP=127.0.0.1\r\nUSERID=scan\r\n"
                + "USERPW=" + CryptUtil.AES_encrypt("scanpw") + "\r\nPORT=2121\r\n");
            using (var form = new MainForm())
            {
                WithDialogs(form.Show);
                Assert.Empty(shown);
                Assert.True(Checked(form, "startToolStripMenuItem"));
            }

            var saved = ConfigManager.Instance.loadConfig();
            Assert.True(saved.ftpServer.isUse() && saved.ftpServer.isUseSSL());
            Assert.Equal("2121", saved.ftpServer.port);
            Assert.Equal("127.0.0.1", saved.ftpServer.hostIpAddress);
            Assert.Equal("scanpw", CryptUtil.AES_decrypt(saved.users.Single(x => x.id == "scan").no));
            Assert.True(Directory.Exists(ConfigUtil.Constants.DEFAULT_DIR_PATH));
            Assert.True(ServiceRunning());
        }

        [Fact]
        public void FirstStartWithThePortTakenShowsTheMessageAndSettingsAndDoesNotStart()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            WriteConfig(c => { c.ftpServer.use = "true"; c.ftpServer.port = port; c.users.Add(new ConfigBean.UserInfo { id = "u", no = "p" }); });
            try
            {
                using (var form = new MainForm())
                {
                    WithDialogs(form.Show);
                }
            }
            finally
            {
                listener.Stop();
            }
            Assert.Equal(new[] { $"이미 {port}번 포트가 사용되고 있습니다. FTP 설정 '서버 포트'를 변경해 주십시오.", "SettingsForm" }, shown);
            Assert.False(ServiceRunning());
        }

        [Fact]
        public void TrayMenuStartsStopsSetsAndExits()
        {
            WriteConfig(c => { c.ftpServer.use = "true"; c.ftpServer.port = "2121"; c.users.Add(new ConfigBean.UserInfo { id = "u", no = "p" }); });
            var form = new MainForm();
            WithDialogs(() =>
            {
                form.Show();
                Click(form, "startToolStripMenuItem_Click");
                Click(form, "stopToolStripMenuItem_Click");
                Assert.True(Checked(form, "stopToolStripMenuItem"));
                Click(form, "stopToolStripMenuItem_Click");
                Click(form, "startToolStripMenuItem_Click");
            });
            Assert.Equal(new[] { "서비스가 이미 시작되었습니다.", "서비스가 중지되었습니다.", "서비스가 이미 중지되었습니다.", "서비스가 시작되었습니다." }, shown);
            Assert.True(Checked(form, "startToolStripMenuItem"));

            onSettings = settings =>
            {
                ((TextBox)typeof(SettingsForm).GetField("ftpPort", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings)).Text = "2122";
                settings.okButton.PerformClick();
            };
            WithDialogs(() => Click(form, "settingToolStripMenuItem_Click"));
            Assert.Equal("2122", ConfigManager.Instance.loadConfig().ftpServer.port);
            Assert.Equal("p", CryptUtil.AES_decrypt(ConfigManager.Instance.getConfig().users.Single().no));
            Assert.True(ServiceRunning());

            WithDialogs(() => Click(form, "exitToolStripMenuItem_Click"));
            Assert.Equal("'Scan Receiver App'을 끝내시겠습니까?", shown.Last());
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void AConfigWithoutUsersOpensSettingsAndASecondInstanceOnlyTellsItRuns()
        {
            WriteConfig(c => { });
            using (var form = new MainForm())
            {
                WithDialogs(form.Show);
            }
            Assert.Equal(new[] { "SettingsForm" }, shown);

            using (new Mutex(true, "BranoVio"))
            {
                var main = typeof(MainForm).Assembly.GetType("BranoVio.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                WithDialogs(() => main.Invoke(null, null));
            }
            Assert.Equal("'Scan Receiver App'이 현재 실행중입니다.", shown.Last());
        }
    }
}
