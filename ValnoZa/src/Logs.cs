/*
 * Routes log calls to LogHandler: info, warn and error each pass their level to writeLog.
 */
using Serilog.Core;
using ConfigUtil;
using static ConfigUtil.LogConstants;

namespace ValnoZa;
public class Logs : ILogs
{ 
    public static void info(string msg, Exception? e = null)
    {
        writeLog(LogType.INFO, msg, e);
    }

    public static void warn(string msg, Exception? e = null)
    {
        writeLog(LogType.WARN, msg, e);
    }

    public static void error(string msg, Exception? e = null)
    {

        writeLog(LogType.ERROR, msg, e);

    }

    private static void writeLog(LogType type, string msg, Exception? e = null)
    {
        // Every message goes out as a one-element array under the ftp_server module, using the
        // shared Constants.logger.
        LogHandler.WriteFormattedLog(Constants.logger, type, LogModule.ftp_server, new string[] { msg }, e);
    }
}
