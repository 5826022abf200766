using Serilog.Core;
using static ConfigUtil.LogConstants;

namespace RenteRel
{
    internal class Constants
    {
        public static Logger? logger = null;
        public static LogType? logLevel = LogType.INFO;
        // Start the server program as the logged-in user instead of the service's account.
        public static bool processStartUser = false;
        // The FTP/SFTP server program beside RenteRel.exe (Installer1.exeFileFTPServer).
        public static string FTP_SERVER_EXE = "BFFtpServer.exe";
    }
}
