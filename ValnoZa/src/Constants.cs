/*
 * Holds process-wide mutable static settings that the rest of the server reads: logger and log
 * level, FTP and SFTP ports, the passive port range and where the TLS certificate comes from.
 * Program.init fills the logger and log level. FTPServer reads the remaining values while it
 * builds its server, so they must be set before FTPServer.start runs.
 */
using ConfigUtil;
using Serilog.Core;
using System.Security.Cryptography.X509Certificates;
using static ConfigUtil.ConfigBean;
using static ConfigUtil.LogConstants;

namespace ValnoZa;

internal class Constants
{
    /// <summary>
    /// Stays null until Program.init assigns a default logger and then replaces it with the
    /// configured one.
    /// </summary>
    public static Logger? logger = null;
    /// <summary>
    /// INFO only until Program.init runs. It then overwrites this with the configured level, or
    /// with null when the log set type is not SETTING.
    /// </summary>
    public static LogType? logType = LogType.INFO;
    public static string SERVER_CONF_HOST_IP_ADDR = "*";
    public static int SERVER_CONF_PORT = 21;
    public static bool USE_SSL = false;
    public static bool IS_AUTO_DATA_PORT = true; // AUTO true, 설정 false
    public static int SERVER_CONF_DATA_PORT = 20;
    /// <summary>
    /// FTPServer uses any passive port when this is true. When it is false, it uses the range 49152
    /// to 65535 below.
    /// </summary>
    public static bool IS_AUTO_PASSIVE = true; // AUTO true, 설정 false
    public static int PASSIVER_PORT_START = 49152;
    public static int PASSIVER_PORT_END = 65535;

    public static string SERVER_CERT_PATH = ConfigUtil.Constants.DEFAULT_SSL_CERT_PATH; // server.pfx 경로
    public static string SERVER_CERT_PW = "CHANGE_ME_CERT_PASSWORD"; // server.pfx 비밀번호

    public static X509Certificate2? SERVER_CERT = ConfigUtil.Constants.DEFAULT_CERT; // Default Cert
    public static byte[]? SERVER_CERT_BYTES = ConfigUtil.Constants.DEFAULT_CERT_BYTES; //Default Cert
    /// <summary>
    /// With DEFAULT, FTPServer loads SERVER_CERT_BYTES first and replaces it with the pfx at
    /// SERVER_CERT_PATH when that file exists.
    /// </summary>
    public static CERT_TYPE CERT_TYPE = ConfigUtil.ConfigBean.CERT_TYPE.DEFAULT;
    /// <summary>
    /// If still null when FTPServer builds TLS, it is overwritten with SERVER_CERT_PATH, and
    /// OTHER_CERT_NO with SERVER_CERT_PW.
    /// </summary>
    public static string? OTHER_CERT_PATH = null;
    public static string? OTHER_CERT_NO = null;

    public static bool USE_FTP_SERVER = false;
    public static bool USE_SFTP_SERVER = false;

    public static int SFTP_SERVER_CONF_PORT = 22;

    public static string PRODUCT_NAME = ConfigUtil.Constants.PRODUCTNAME;
    public static string DEFAULT_DIR_PATH = ConfigUtil.Constants.DEFAULT_DIR_PATH;
}
