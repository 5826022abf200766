using System;
using System.IO;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using ConfigUtil;
using DeviceAddressRegister.Util;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Rebex.Net.Servers;
using ValnoZa;
using ValnoZa.Server;
using ValnoZa.Server.RebexFileServer;
using Xunit;
using static ConfigUtil.LogConstants;

namespace ScanReceiver.Tests
{
    public class FtpServerTests
    {
        private static ConfigBean WriteConfig(Action<ConfigBean> edit)
        {
            var config = ConfigTests.FreshConfig();
            edit(config);
            ConfigManager.Instance.saveConfig();
            return config;
        }

        [Fact]
        public void WithoutConfigTheProgramStopsAtInit()
        {
            ConfigTests.FreshConfig();
            string output = Support.Run("BFFtpServer.exe");
            Assert.Contains("설정 파일 초기화 실패 - Scan Receiver App 프로그램으로 설정 진행 바랍니다.", output);
            Assert.DoesNotContain("Check Config", output);
        }

        [Fact]
        public void WithNeitherServerOnTheProgramExits()
        {
            WriteConfig(c => { });
            Assert.Contains("FTP/SFTP Server Not Use -> Exit", Support.Run("BFFtpServer.exe"));
        }

        [Fact]
        public void FtpAndSftpStartReachesTheLicenceRefusal()
        {
            string dir = Support.NewTempDir();
            WriteConfig(c =>
            {
                c.ftpServer.use = c.ftpServer.ssl = c.sftpServer.use = "true";
                c.ftpServer.port = "2121";
                c.sftpServer.port = "2222";
                c.users.Add(new ConfigBean.UserInfo { id = "kim", no = CryptUtil.AES_encrypt("pw1"), dirid = "d1" });
                c.users.Add(new ConfigBean.UserInfo { id = "lee", no = "pw2", dirid = "d1" });
                c.dirs.Add(new ConfigBean.DirInfo { id = "d1", path = dir, useHome = "true" });
            });
            string output = Support.Run("BFFtpServer.exe");
            Assert.Contains("========== FTP CONFIG ==========", output);
            Assert.Contains("= USE_SSL : True", output);
            Assert.Contains("= SFTP_SERVER_CONF_PORT : 2222", output);
            Assert.Contains("StartServer() Fail - The license key is not valid", output);
            Assert.True(Directory.Exists(Path.Combine(dir, "kim")));
            Assert.True(Directory.Exists(Path.Combine(dir, "lee")));
        }

        [Fact]
        public void FileServerGetsBindingsCertificateKeysAndUsersBeforeStart()
        {
            string dir = Support.NewTempDir();
            ValnoZa.Constants.logger = LogHandler.GetLogger(LogModule.ftp_server, dir);
            ValnoZa.Constants.USE_FTP_SERVER = ValnoZa.Constants.USE_SSL = ValnoZa.Constants.USE_SFTP_SERVER = true;
            ValnoZa.Constants.IS_AUTO_PASSIVE = false;
            ValnoZa.Constants.CERT_TYPE = ConfigBean.CERT_TYPE.DEFAULT;
            ValnoZa.Constants.SERVER_CONF_PORT = 2121;
            ValnoZa.Constants.SFTP_SERVER_CONF_PORT = 2222;
            UserManager.Instance.users.Clear();
            UserManager.Instance.addUser("rebex-user", "pw", "rebex-dir");
            DirManager.Instance.addDir("rebex-dir", dir, false);

            var ftpServer = new FTPServer();
            Assert.Throws<InvalidOperationException>(() => ftpServer.start());
            var server = (FileServer)typeof(FTPServer).GetField("server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ftpServer);

            Assert.Equal(2121, server.Bindings[FileServerProtocol.Ftp]);
            Assert.Equal(2222, server.Bindings[FileServerProtocol.Sftp]);
            Assert.Equal(FtpProtection.Protected, server.Settings.FtpControlProtection);
            Assert.Equal(49152, server.Settings.FtpDataPortRange.First);
            Assert.Single(server.Certificates);
            Assert.Equal(4, server.Keys.Count);
            var user = Assert.Single(server.Users);
            Assert.Equal(dir, user.VirtualRoot);
            UserManager.Instance.users.Clear();
        }

        [Fact]
        public void LoadConfigFallsBackForUnreadablePortsAndDecryptsOtherCertificate()
        {
            WriteConfig(c =>
            {
                c.ftpServer.port = c.ftpServer.dataPort = c.ftpServer.passivePortStart = c.ftpServer.passivePortEnd = "x";
                c.sftpServer.port = "";
                c.adminConfigInfo.certType = "OTHER";
                c.adminConfigInfo.certPath = "/certs/other.pfx";
                c.adminConfigInfo.certNo = CryptUtil.AES_encrypt("pfx-pw");
            });
            ValnoZa.Constants.logger = LogHandler.GetLogger(LogModule.ftp_server, Support.NewTempDir());

            Assert.True(new ServiceMain().LoadConfig());
            Assert.Equal(21, ValnoZa.Constants.SERVER_CONF_PORT);
            Assert.Equal(20, ValnoZa.Constants.SERVER_CONF_DATA_PORT);
            Assert.False(ValnoZa.Constants.IS_AUTO_PASSIVE);
            Assert.Equal(49152, ValnoZa.Constants.PASSIVER_PORT_START);
            Assert.Equal(65535, ValnoZa.Constants.PASSIVER_PORT_END);
            Assert.Equal(22, ValnoZa.Constants.SFTP_SERVER_CONF_PORT);
            Assert.Equal("/certs/other.pfx", ValnoZa.Constants.OTHER_CERT_PATH);
            Assert.Equal("pfx-pw", ValnoZa.Constants.OTHER_CERT_NO);
        }

        [Fact]
        public void LogWriterMapsLevelsBothWays()
        {
            Assert.Equal(LogType.ALL, LogWriter.toLogType(Rebex.LogLevel.Verbose));
            Assert.Equal(LogType.DEBUG, LogWriter.toLogType(Rebex.LogLevel.Info));
            Assert.Equal(LogType.OFF, LogWriter.toLogType(Rebex.LogLevel.Off));
            Assert.Equal(Rebex.LogLevel.Verbose, LogWriter.toLogLevel(LogType.ALL));
            Assert.Equal(Rebex.LogLevel.Error, LogWriter.toLogLevel(LogType.WARN));
            Assert.Equal(Rebex.LogLevel.Info, LogWriter.toLogLevel(null));
        }

        [Fact]
        public void MembershipProviderAcceptsOnlyTheRightPassword()
        {
            UserManager.Instance.addUser("member", CryptUtil.AES_encrypt("pw"), "d");
            var provider = new FtpUserMembershipProvider();

            var right = provider.ValidateUserAsync("member", "pw").Result;
            Assert.Equal(MemberValidationStatus.AuthenticatedUser, right.Status);
            Assert.Equal("member", right.FtpUser.Identity.Name);
            Assert.Equal(MemberValidationStatus.InvalidLogin, provider.ValidateUserAsync("member", "bad").Result.Status);
            Assert.Equal(MemberValidationStatus.InvalidLogin, provider.ValidateUserAsync("stranger", "pw").Result.Status);
        }

        [Fact]
        public void FileSystemProviderRootsEachUserAtItsFolder()
        {
            string dir = Support.NewTempDir();
            ValnoZa.Constants.logger = LogHandler.GetLogger(LogModule.ftp_server, dir);
            DirManager.Instance.addDir("fs-plain", Path.Combine(dir, "plain"), false);
            DirManager.Instance.addDir("fs-home", Path.Combine(dir, "home"), true);
            UserManager.Instance.addUser("fs-kim", "pw", "fs-plain");
            UserManager.Instance.addUser("fs-lee", "pw", "fs-home");
            UserManager.Instance.addUser("fs-park", "pw", "fs-none");

            Assert.Equal(Path.Combine(dir, "plain"), RootOf("fs-kim"));
            Assert.Equal(Path.Combine(dir, "home", "fs-lee"), RootOf("fs-lee"));
            Assert.Equal(ValnoZa.Constants.DEFAULT_DIR_PATH, RootOf("fs-park"));

            File.WriteAllText(Path.Combine(dir, "file"), "");
            DirManager.Instance.addDir("fs-bad", Path.Combine(dir, "file", "sub"), false);
            UserManager.Instance.addUser("fs-choi", "pw", "fs-bad");
            Assert.ThrowsAny<IOException>(() => RootOf("fs-choi"));
        }

        [Fact]
        public void HostedFtpServerStopsWhileStartIsRunning()
        {
            ValnoZa.Constants.logger = LogHandler.GetLogger(LogModule.ftp_server, Support.NewTempDir());
            ValnoZa.Constants.SERVER_CONF_PORT = 2131;
            ValnoZa.Constants.USE_SSL = false;
            var server = new ValnoZa.Server.FtpServer();
            var start = new Thread(() =>
            {
                try { server.start(); } catch (Exception) { }
            }) { IsBackground = true };
            start.Start();
            for (int i = 0; i < 100 && !NetUtil.CheckConnection("ftp://127.0.0.1:2131"); i++) Thread.Sleep(100);

            Assert.True(Task.Run(server.stop).Wait(TimeSpan.FromSeconds(10)));
            Assert.True(start.Join(TimeSpan.FromSeconds(10)));
            Assert.False(NetUtil.CheckConnection("ftp://127.0.0.1:2131"));
            server.stop();
        }

        private static string RootOf(string user)
        {
            var account = new Account { FtpUser = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user) }, "custom")) };
            var fileSystem = (DotNetFileSystem)new FtpFileSystemProvider().Create(account).Result;
            return ((DotNetDirectoryEntry)fileSystem.Root).DirectoryInfo.FullName.TrimEnd('/');
        }

        private class Account : IAccountInformation
        {
#pragma warning disable CS0618
            public IFtpUser User => null;
#pragma warning restore CS0618
            public ClaimsPrincipal FtpUser { get; set; }
            public IMembershipProvider MembershipProvider => null;
        }
    }
}
