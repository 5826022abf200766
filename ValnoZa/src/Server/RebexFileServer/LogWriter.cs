/*
 * Routes Rebex server logging into the application's LogHandler. Rebex calls Write for each
 * message, and Write passes it on under the ftp_server module through Constants.logger. The two
 * static methods translate between Rebex LogLevel and the application's LogType. The constructor
 * uses toLogLevel to set the Rebex threshold from a configured LogType.
 */
using ConfigUtil;
using Rebex;
using Rebex.Net.Servers;
using static ConfigUtil.ConfigBean;
using static ConfigUtil.LogConstants;

namespace ValnoZa.Server.RebexFileServer
{
    public class LogWriter: LogWriterBase, ILogs
    {
        public LogWriter(LogType? setLevel) {
            // A null level is treated as INFO before it is translated.
            setLevel = setLevel ?? LogType.INFO;
            Level = toLogLevel(setLevel);
        }

        /// <summary>
        /// Only the level and the message text are forwarded; objectType, objectId and area are
        /// dropped.
        /// </summary>
        public override void Write(LogLevel level, Type? objectType, int objectId, string area, string message)
        {
            LogHandler.WriteFormattedLog(Constants.logger, toLogType(level), LogModule.ftp_server, new string[] { message });
        }

        /// <summary>
        /// Any Rebex level without a case here falls through to the starting value, INFO.
        /// </summary>
        public static LogType toLogType(Rebex.LogLevel logLevel)
        {
            LogType logType = LogType.INFO;
            switch (logLevel) {
                case LogLevel.Verbose:
                    logType = LogType.ALL;
                    break;
                case LogLevel.Debug:
                    logType = LogType.DEBUG;
                    break;
                case LogLevel.Info:
                    logType = LogType.DEBUG;
                    break;
                case LogLevel.Error:
                    logType = LogType.ERROR;
                    break;
                case LogLevel.Off:
                    logType = LogType.OFF;
                    break;
                default:
                    break;
            }
            return logType;
        }

        /// <summary>
        /// A null argument, or a type without a case, leaves the starting value, Rebex Info.
        /// </summary>
        public static LogLevel toLogLevel(LogType? logType)
        {
            LogLevel logLevel = LogLevel.Info; 
            if (logType != null)
            {
                switch (logType)
                {
                    case LogType.ALL:
                        logLevel = LogLevel.Verbose;
                        break;
                    case LogType.DEBUG:
                        logLevel = LogLevel.Debug;
                        break;
                    case LogType.INFO:
                    case LogType.WARN:
                    case LogType.ERROR:
                    case LogType.FATAL:
                        logLevel = LogLevel.Error;
                        break;
                    case LogType.OFF:
                        logLevel = LogLevel.Off;
                        break;
                    default:
                        break;
                }
            }
            return logLevel;
        }

    }
}
