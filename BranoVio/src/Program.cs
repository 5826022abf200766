/*
 * Starts the tray application with administrator rights and as a single instance. Without those
 * rights, Main relaunches the same executable through the runas verb and the current process ends.
 * With them, it sets up the logger from the reloaded config and runs MainForm only if it creates
 * the named mutex, so a second copy shows a message and exits.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using ConfigUtil;
using Serilog;

namespace BranoVio
{
  internal static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main()
    {
      // The relaunched copy reaches this check again and takes the else branch once elevated; if
      // the launch throws, for example because elevation is refused, a warning is shown instead.
      if (!IsAdministrator())
      {
        try
        {
          ProcessStartInfo proc = new ProcessStartInfo();
          proc.UseShellExecute = true;
          proc.FileName = Application.ExecutablePath;
          proc.WorkingDirectory = Environment.CurrentDirectory;
          proc.Verb = "runas";
          Process.Start(proc);
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, "Scan Receiver App", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      }
      else
      {
        init();

        const string _isProcessLocker = "BranoVio";

        bool isProcessNotExist;
        // isProcessNotExist is false when another process already owns the mutex name. The mutex
        // is released only after Application.Run returns.
        var mresult = new Mutex(true, _isProcessLocker, out isProcessNotExist);
        if (isProcessNotExist)
        {
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
          Application.Run(new MainForm());
          mresult.ReleaseMutex();
        }
        else
        {
          MessageBox.Show("'Scan Receiver App'이 현재 실행중입니다.", "Scan Receiver App", MessageBoxButtons.OK, MessageBoxIcon.None);
          return;
        }
      }

    }

    /// <summary>
    /// Config에 있는 로그 경로로 로거를 초기화 한다
    /// </summary>
    private static void init()
    {
      ConfigUtil.ConfigManager.Instance.reloadConfig();
      ConfigBean config = ConfigUtil.ConfigManager.Instance.getConfig();

      // 로그 설정 파일 가져오기
      ConfigBean.LOG_SET_TYPE logSetType = ConfigBean.findLogSetType(config.adminConfigInfo.logSetType);

      // 로그 설정이 설정으로 되어 있으면
      string logPath = null;
      // The log path and level come from the config only for the SETTING log type; otherwise both
      // stay null and GetLogger receives nulls.
      LogConstants.LogType? logType = null;
      if (ConfigBean.LOG_SET_TYPE.SETTING == logSetType)
      {
        // 로그 경로 설정
        logPath = config.adminConfigInfo.logPath;

        // 로그 레벨 설정
        logType = ConfigBean.findLogType(config.adminConfigInfo.logLevel);
      }

      // 앱의 condition 확인용 로거 초기화
      Constants.logger = ConfigUtil.LogHandler.GetLogger(LogConstants.LogModule.scan_receiver_app, logPath, logType);
    }

    /// <summary>
    /// Checks the current Windows identity for the built-in Administrators role and returns false
    /// when no identity is available.
    /// </summary>
    public static bool IsAdministrator()
    {
      var identity = WindowsIdentity.GetCurrent();
      if (identity != null)
      {
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
      }
      return false;
    }
  }
}
