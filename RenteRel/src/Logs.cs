using System;
using ConfigUtil;
using static ConfigUtil.LogConstants;

namespace RenteRel
{
    public class Logs : ILogs
    {
        public static void info(string msg, Exception? e = null)
        {
            writeLog(LogType.INFO, msg, e);
        }

        public static void error(string msg, Exception? e = null)
        {
            writeLog(LogType.ERROR, msg, e);
        }

        private static void writeLog(LogType type, string msg, Exception? e = null)
        {
            LogHandler.WriteFormattedLog(Constants.logger, type, LogModule.service, new string[] { msg }, e);
        }
    }
}
