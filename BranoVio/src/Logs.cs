using System;
using ConfigUtil;
using static ConfigUtil.LogConstants;

namespace BranoVio
{
  public class Logs : ILogs
  {
    public static void error(string msg, Exception e = null)
    {
      LogHandler.WriteFormattedLog(Constants.logger, LogType.ERROR, LogModule.scan_receiver_app, new string[] { msg }, e);
    }
  }
}
