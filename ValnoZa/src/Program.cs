/*
 * Loads the configuration, builds the logger, then runs the file service on its own thread. init
 * has to succeed first. It sets a default logger so that failures can be written. It stops if the
 * configuration still needs initialising, and only then rebuilds the logger with the configured
 * path and level. FtpStart reads the FTP and SFTP use flags, and when either is on it calls
 * ServiceMain's LoadConfig and then StartServer. Any exception there is logged and ends the
 * thread.
 */
using System;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using ConfigUtil;
using ValnoZa;
using Serilog;
using Serilog.Core;
using static ConfigUtil.ConfigBean;
using static ConfigUtil.LogConstants;

namespace ValnoZa
{
    class Program
    {
        static void Main(string[] args)
        {
            if (init())
            {
                // Main returns right after this. The thread is a foreground thread by default, so
                // the process stays alive while the server runs.
                Thread thread = new Thread(FtpStart);
                thread.Start();
            }
        }

        private static bool init()
        {
            // A default logger is needed here so the load-failure error below can be written
            // before any configuration is read.
            Constants.logger = LogHandler.GetLogger(LogModule.ftp_server);
            try
            {
                // A config that still needs initialising is turned into the same failure as a load
                // error. Both paths log and return false, so no server thread starts.
                if (ConfigManager.Instance.needInit())
                {
                    throw new ExceptionLoadConfig();
                }
                ConfigManager.Instance.reloadConfig();
            }
            catch (ExceptionLoadConfig e)
            {
                Logs.error("설정 파일 초기화 실패 - " + Constants.PRODUCT_NAME + " App 프로그램으로 설정 진행 바랍니다.");
                return false;
            }
            ConfigBean config = ConfigManager.Instance.getConfig();
            LOG_SET_TYPE logsSetType = ConfigBean.findLogSetType(config.adminConfigInfo.logSetType);
            string? logPath = null;
            LogType? logType = null;
            // Only the SETTING type supplies a log path and level. Otherwise both stay null,
            // GetLogger receives nulls, and Constants.logType becomes null.
            if (logsSetType == LOG_SET_TYPE.SETTING)
            {
                logPath = config.adminConfigInfo.logPath;
                logType = ConfigBean.findLogType(config.adminConfigInfo.logLevel);
            }
            Constants.logger = LogHandler.GetLogger(LogModule.ftp_server, logPath, logType);
            Constants.logType = logType;

            return true;
        }
        private static void FtpStart()
        {
            try
            {
                bool useFtpServer = ConfigManager.Instance.getConfig().ftpServer.isUse();
                bool useSftpServer = ConfigManager.Instance.getConfig().sftpServer.isUse();

                Logs.info($"Check Config ftpServer isUse : {useFtpServer}");
                Logs.info($"Check Config sftpServer isUse : {useSftpServer}");
                // If both flags are false, nothing is started and the thread simply ends after
                // logging.
                if (useFtpServer || useSftpServer)
                {
                    ServiceMain serviceMain = new ServiceMain();
                    serviceMain.LoadConfig();
                    serviceMain.StartServer();
                }
                else
                {
                    Logs.info($"FTP/SFTP Server Not Use -> Exit");
                }
            } catch (Exception e)
            {
                Logs.error(e.Message, e);
            }
        }
    }
}
