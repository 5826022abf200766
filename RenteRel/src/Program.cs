/*
 * Runs the Windows service only if init succeeds. init sets a default logger, requires the shared
 * ConfigManager configuration to be initialized and reloaded, then rebuilds the logger from the
 * configured path and level and stores the process-start-user flag in Constants. On a
 * configuration failure it logs an error and Main exits without running the service.
 */
using ConfigUtil;
using System.ServiceProcess;


namespace RenteRel
{
    static class Program
    {
        /// <summary>
        /// 해당 응용 프로그램의 주 진입점입니다.
        /// </summary>
        static void Main()
        {
            if (init())
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                new Service1()
                };

                ServiceBase.Run(ServicesToRun);
            }
        }

        private static bool init()
        {
            // A default service logger is set before the configuration is read, because the path
            // and level are not known yet.
            Constants.logger = LogHandler.GetLogger(LogConstants.LogModule.service);


            try
            {
                if (ConfigManager.Instance.needInit())
                {
                    throw new ExceptionLoadConfig();
                }

                ConfigManager.Instance.reloadConfig();
            }
            catch (ExceptionLoadConfig)
            {
                Logs.error("설정 파일 초기화 실패 - " + ConfigUtil.Constants.PRODUCTNAME + " App 프로그램으로 설정 진행 바랍니다.");
                return false;
            }


            ConfigBean config = ConfigManager.Instance.getConfig();

            ConfigBean.LOG_SET_TYPE logType = ConfigBean.findLogSetType(config.adminConfigInfo.logSetType);

            string logPath = null;
            LogConstants.LogType? logLevel = null;


            // The path and level are taken from the configuration only in SETTING mode; otherwise
            // both stay null.
            if (logType == ConfigBean.LOG_SET_TYPE.SETTING)
            {
                logPath = config.adminConfigInfo.logPath;
                logLevel = ConfigBean.findLogType(config.adminConfigInfo.logLevel);
            }


            // Falls back to INFO outside SETTING mode, and also when findLogType returns null.
            if (logLevel == null)
            {
                logLevel = LogConstants.LogType.INFO;
            }

            Constants.logLevel = logLevel;
            // Replaces the default logger; logPath may still be null here.
            Constants.logger = LogHandler.GetLogger(LogConstants.LogModule.service, logPath, logLevel);

            // 현재 프로세스 실행 사용자
            Constants.processStartUser = config.adminConfigInfo.isProcessStartLoginUser();


            return true;
        }
    }
}
