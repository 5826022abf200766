using System;
using System.IO;
using System.Linq;
using ConfigUtil;
using Xunit;
using static ConfigUtil.LogConstants;

namespace ScanReceiver.Tests
{
    public class ConfigTests
    {
        public static ConfigBean FreshConfig()
        {
            File.Delete(ConfigManager.CONFIG_PATH);
            return ConfigManager.Instance.loadConfig();
        }

        [Fact]
        public void SavedConfigReadsBackTheSame()
        {
            var config = FreshConfig();
            config.ftpServer.use = "true";
            config.ftpServer.port = "2121";
            config.sftpServer.port = "2222";
            config.adminConfigInfo.processStartLoginUser = "true";
            config.users.Add(new ConfigBean.UserInfo { id = "kim", no = CryptUtil.AES_encrypt("pw"), dirid = "d1" });
            config.dirs.Add(new ConfigBean.DirInfo { id = "d1", path = "/scans", useHome = "true" });
            ConfigManager.Instance.saveConfig();
            Assert.False(ConfigManager.Instance.needInit());

            var read = ConfigManager.Instance.loadConfig();
            Assert.NotSame(config, read);
            Assert.True(read.ftpServer.isUse());
            Assert.Equal("2121", read.ftpServer.port);
            Assert.Equal("2222", read.sftpServer.port);
            Assert.True(read.adminConfigInfo.isProcessStartLoginUser());
            Assert.Equal("pw", CryptUtil.AES_decrypt(read.users.Single().no));
            Assert.Equal("d1", read.users[0].dirid);
            Assert.True(read.dirs.Single().isUseUserHome());
            Assert.Equal("/scans", read.dirs[0].path);
        }

        [Fact]
        public void MissingConfigGivesDefaultsAndUnreadableOneThrows()
        {
            var config = FreshConfig();
            Assert.True(ConfigManager.Instance.needInit());
            Assert.False(config.ftpServer.isUse());
            Assert.Equal(0, config.getUserCount());

            File.WriteAllText(ConfigManager.CONFIG_PATH, "not a config");
            Assert.Throws<ExceptionLoadConfig>(() => ConfigManager.Instance.reloadConfig());
            File.Delete(ConfigManager.CONFIG_PATH);
        }

        [Fact]
        public void AddrIniSettersChangeWhatCallersRead()
        {
            var config = FreshConfig();
            ConfigManager.Instance.setScanType("3");
            ConfigManager.Instance.setSsl("true");
            ConfigManager.Instance.setPort("2121", "3");
            ConfigManager.Instance.setPort("", "4");
            ConfigManager.Instance.setDefaultUser("scan", "enc1");
            ConfigManager.Instance.setDefaultUser("scan", "enc2");
            ConfigManager.Instance.setIp("10.0.0.5");
            ConfigManager.Instance.setDefaultDir("/data");

            Assert.Same(config, ConfigManager.Instance.getConfig());
            Assert.True(config.ftpServer.isUse());
            Assert.True(config.ftpServer.isUseSSL());
            Assert.Equal("2121", config.ftpServer.port);
            Assert.False(config.webDavServer.isUse());
            Assert.Equal("8080", config.webDavServer.port);
            Assert.Equal("enc2", config.users.Single().no);
            Assert.False(config.ftpServer.needAutoIpAddress());
            Assert.Equal("/data", config.dirs.Single(x => x.id == config.users[0].dirid).path);

            ConfigManager.Instance.setScanType("4");
            ConfigManager.Instance.setPort("8443", "4");
            ConfigManager.Instance.setScanType("1");
            Assert.True(config.webDavServer.isUse());
            Assert.Equal("8443", config.webDavServer.port);
            Assert.False(config.sftpServer.isUse());
        }

        [Fact]
        public void FindersReadTheConfigTexts()
        {
            Assert.Equal(LogType.DEBUG, ConfigBean.findLogType("debug"));
            Assert.Null(ConfigBean.findLogType("loud"));
            Assert.Null(ConfigBean.findLogType(""));
            Assert.Equal(ConfigBean.LOG_SET_TYPE.SETTING, ConfigBean.findLogSetType("SETTING"));
            Assert.Equal(ConfigBean.LOG_SET_TYPE.DEFAULT, ConfigBean.findLogSetType(null));
            Assert.Equal(ConfigBean.CERT_TYPE.OTHER, ConfigBean.findCertType("other"));
        }

        [Fact]
        public void LoginTakesStoredPasswordEncryptedOrAsGiven()
        {
            UserManager.Instance.addUser("login-enc", CryptUtil.AES_encrypt("secret"), "d");
            UserManager.Instance.addUser("login-plain", "plain", "d");

            Assert.NotNull(UserManager.Instance.login("login-enc", "secret"));
            Assert.NotNull(UserManager.Instance.login("login-plain", "plain"));
            Assert.Null(UserManager.Instance.login("login-enc", "Secret"));
            Assert.Null(UserManager.Instance.login("login-nobody", "secret"));
        }

        [Fact]
        public void DirManagerKnowsOnlyAddedFolders()
        {
            DirManager.Instance.addDir("dm1", "/a", true);
            DirManager.Instance.addDir("dm1", "/b", false);
            Assert.Equal("/a", DirManager.Instance.getDir("dm1").path);
            Assert.Null(DirManager.Instance.getDir("dm-unknown"));
        }

        [Fact]
        public void LoggerWritesModuleFileAndDropsLowerLevels()
        {
            string dir = Support.NewTempDir();
            using (var logger = LogHandler.GetLogger(LogModule.webdav_server, dir, LogType.WARN))
            {
                LogHandler.WriteFormattedLog(logger, LogType.INFO, LogModule.webdav_server, new[] { "dropped" });
                LogHandler.WriteFormattedLog(logger, LogType.WARN, LogModule.webdav_server, new[] { "kept" });
            }
            string file = Path.Combine(dir, $"webdav_server-{DateTime.Now:yyyyMMdd}.log");
            string text = File.ReadAllText(file);
            Assert.Contains("[WARN]", text);
            Assert.Contains("kept", text);
            Assert.DoesNotContain("dropped", text);
        }

        [Fact]
        public void FormattedLogTagsCallerAndAppendsTrace()
        {
            string dir = Support.NewTempDir();
            using (var logger = LogHandler.GetLogger(LogModule.service, dir, LogType.ALL))
            {
                try
                {
                    throw new InvalidOperationException("boom");
                }
                catch (Exception e)
                {
                    LogHandler.WriteFormattedLog(logger, LogType.ERROR, LogModule.service, new[] { "failed" }, e);
                }
            }
            string text = File.ReadAllText(Directory.GetFiles(dir).Single());
            Assert.Matches(@"\[ERROR\]\[ConfigTests\]\[FormattedLogTagsCallerAndAppendsTrace\]\[\d+\]failed \(detail : ConfigTests\.FormattedLogTagsCallerAndAppendsTrace\(\d+\)\)", text);
        }

        [Fact]
        public void IniFileReadsSectionsAndThrowsForMissingKey()
        {
            var ini = new IniFile();
            ini.Load(new StringReader("; comment\n[ADDRESS_INFO]\nSCANTYPE = 3\nUSERPW=a=b\n"), false);
            Assert.Equal("3", ini["address_info"]["SCANTYPE"].ToString());
            Assert.Equal("a=b", ini["ADDRESS_INFO"]["USERPW"]);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => ini["ADDRESS_INFO"]["PORT"].ToString());
            Assert.Throws<FileNotFoundException>(() => new IniFile().Load(Path.Combine(Support.NewTempDir(), "none.ini"), true));
        }
    }
}
