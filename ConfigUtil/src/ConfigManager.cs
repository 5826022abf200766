using System.Xml.Serialization;

namespace ConfigUtil
{
    /// <summary>
    /// Reads and writes the config file beside the programs. Setters change the loaded config; saveConfig writes it.
    /// </summary>
    public class ConfigManager
    {
        public static ConfigManager Instance { get { return lazy.Value; } }

        private static readonly Lazy<ConfigManager> lazy = new (() => new ConfigManager());

        public static readonly string CONFIG_PATH = Path.Combine(Constants.BASE_PATH, "BFScanConfig.conf");

        private static readonly XmlSerializer serializer = new(typeof(ConfigBean));

        private ConfigBean config = new();

        private ConfigManager()
        {
        }

        /// <summary>
        /// True while the app has not yet written the config file.
        /// </summary>
        public bool needInit()
        {
            return !File.Exists(CONFIG_PATH);
        }

        /// <summary>
        /// A missing file gives the defaults; an unreadable one throws ExceptionLoadConfig.
        /// </summary>
        public void reloadConfig()
        {
            if (needInit())
            {
                config = new ConfigBean();
                return;
            }
            try
            {
                using (var reader = File.OpenRead(CONFIG_PATH))
                {
                    config = (ConfigBean)serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                throw new ExceptionLoadConfig("Config load fail - " + CONFIG_PATH, e);
            }
        }

        public ConfigBean loadConfig()
        {
            reloadConfig();
            return config;
        }

        public ConfigBean getConfig()
        {
            return config;
        }

        public void saveConfig()
        {
            using (var writer = File.Create(CONFIG_PATH))
            {
                serializer.Serialize(writer, config);
            }
        }

        /// <summary>
        /// addr.ini's SCANTYPE: 1 Email, 2 SMB, 3 FTP, 4 WebDav. FTP and WebDav turn on their server.
        /// </summary>
        public void setScanType(string scanType)
        {
            var server = findServer(scanType);
            if (server != null) server.use = "true";
        }

        public void setSsl(string ssl)
        {
            config.ftpServer.ssl = "true".Equals(ssl, StringComparison.OrdinalIgnoreCase) ? "true" : "false";
        }

        /// <summary>
        /// An empty port keeps the server's current one.
        /// </summary>
        public void setPort(string port, string scanType)
        {
            var server = findServer(scanType);
            if (server != null && !string.IsNullOrWhiteSpace(port)) server.port = port.Trim();
        }

        /// <summary>
        /// pw is stored as given: addr.ini's USERPW is already AES-encrypted.
        /// </summary>
        public void setDefaultUser(string id, string pw)
        {
            var user = config.users.Find(x => x.id == id);
            if (user == null)
            {
                user = new ConfigBean.UserInfo { id = id };
                config.users.Add(user);
            }
            user.no = pw;
        }

        public void setIp(string ip)
        {
            config.ftpServer.hostIpAddress = ip;
        }

        public void setDefaultDir(string path)
        {
            var dir = config.dirs.Find(x => x.id == ConfigBean.DEFAULT_DIR_ID);
            if (dir == null)
            {
                dir = new ConfigBean.DirInfo { id = ConfigBean.DEFAULT_DIR_ID };
                config.dirs.Add(dir);
            }
            dir.path = path;
        }

        private ConfigBean.ServerInfo? findServer(string scanType)
        {
            switch (scanType?.Trim())
            {
                case "3": return config.ftpServer;
                case "4": return config.webDavServer;
                default: return null;
            }
        }
    }
}
