using System;
using ConfigUtil;
using static ConfigUtil.LogConstants;

namespace AlsaRel.util
{
    public class Logs : ILogs
    {
        public static void error(string msg, Exception e = null)
        {
            LogHandler.WriteFormattedLog(Constants.logger, LogType.ERROR, LogModule.webdav_server, new string[] { msg }, e);
        }
    }
}
