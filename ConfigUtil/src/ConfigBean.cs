using static ConfigUtil.LogConstants;

namespace ConfigUtil
{
    /// <summary>
    /// The suite's one config file. Flags are the strings "true" and "false", ports are text as the user typed them.
    /// </summary>
    public class ConfigBean
    {
        public enum LOG_SET_TYPE
        {
            DEFAULT,
            // Log path and level come from the config.
            SETTING
        }

        public enum CERT_TYPE
        {
            // The certificate shipped with the program, or server.pfx beside it.
            DEFAULT,
            OTHER
        }

        public const string DEFAULT_DIR_ID = "default";

        public AdminConfigInfo adminConfigInfo = new();
        public FtpServerInfo ftpServer = new() { port = "21" };
        public ServerInfo webDavServer = new() { port = "8080" };
        public ServerInfo sftpServer = new() { port = "22" };
        public List<UserInfo> users = new();
        public List<DirInfo> dirs = new();

        public int getUserCount()
        {
            return users.Count;
        }

        public static LOG_SET_TYPE findLogSetType(string text)
        {
            return Enum.TryParse(text, true, out LOG_SET_TYPE type) ? type : LOG_SET_TYPE.DEFAULT;
        }

        /// <summary>
        /// Null when the text names no level.
        /// </summary>
        public static LogType? findLogType(string text)
        {
            return Enum.TryParse(text, true, out LogType type) && Enum.IsDefined(typeof(LogType), type) ? type : null;
        }

        public static CERT_TYPE findCertType(string text)
        {
            return Enum.TryParse(text, true, out CERT_TYPE type) ? type : CERT_TYPE.DEFAULT;
        }

        public class AdminConfigInfo
        {
            public string logSetType = LOG_SET_TYPE.DEFAULT.ToString();
            public string logPath = "";
            public string logLevel = LogType.INFO.ToString();
            public string certType = CERT_TYPE.DEFAULT.ToString();
            public string certPath = "";
            // AES-encrypted password of the OTHER certificate.
            public string certNo = "";
            public string processStartLoginUser = "false";

            public bool isProcessStartLoginUser() { return processStartLoginUser == "true"; }
        }

        public class ServerInfo
        {
            public string use = "false";
            public string port = "";

            public bool isUse() { return use == "true"; }
        }

        public class FtpServerInfo : ServerInfo
        {
            public string ssl = "false";
            // Empty: taken from addr.ini or detected by the app.
            public string hostIpAddress = "";
            // Empty: automatic.
            public string dataPort = "";
            public string passivePortStart = "";
            public string passivePortEnd = "";

            public bool isUseSSL() { return ssl == "true"; }
            public bool isAutoDataPort() { return string.IsNullOrEmpty(dataPort); }
            public bool isAutoPassive() { return string.IsNullOrEmpty(passivePortStart) || string.IsNullOrEmpty(passivePortEnd); }
            public bool needAutoIpAddress() { return string.IsNullOrEmpty(hostIpAddress); }
        }

        public class UserInfo
        {
            public string id;
            // The AES-encrypted password.
            public string no;
            public string dirid = DEFAULT_DIR_ID;
        }

        public class DirInfo
        {
            public string id;
            public string path;
            public string useHome = "false";

            public bool isUseUserHome() { return useHome == "true"; }
        }
    }
}
