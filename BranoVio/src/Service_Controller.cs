using System;
using System.Diagnostics;
using System.Threading;

namespace BranoVio
{
  /// <summary>
  /// Drives the Service Control Manager through Windows' sc.exe: query, create, start and stop.
  /// </summary>
  public class Service_Controller
  {
    private readonly string serviceName;
    private readonly string exePath;

    public Service_Controller(string serviceName, string exePath)
    {
      this.serviceName = serviceName;
      this.exePath = exePath;
    }

    public bool IsServiceStarted()
    {
      return runSc("query " + serviceName).Contains("RUNNING");
    }

    /// <summary>
    /// Creates the service with exePath when it does not exist yet, then starts it. True when it runs.
    /// </summary>
    public bool startService()
    {
      // FAILED 1060: the specified service does not exist as an installed service.
      if (runSc("query " + serviceName).Contains("FAILED 1060"))
      {
        runSc(string.Format("create {0} binPath= \"{1}\" start= auto", serviceName, exePath));
      }
      runSc("start " + serviceName);
      return waitFor(true);
    }

    public bool stopService()
    {
      runSc("stop " + serviceName);
      return waitFor(false);
    }

    private bool waitFor(bool started)
    {
      for (int i = 0; i < 20; i++)
      {
        if (IsServiceStarted() == started) return true;
        Thread.Sleep(500);
      }
      return false;
    }

    private string runSc(string arguments)
    {
      try
      {
        ProcessStartInfo _ProcessStartInfo = new ProcessStartInfo("sc.exe", arguments);
        _ProcessStartInfo.CreateNoWindow = true;
        _ProcessStartInfo.UseShellExecute = false;
        _ProcessStartInfo.RedirectStandardOutput = true;
        using (Process process = Process.Start(_ProcessStartInfo))
        {
          string output = process.StandardOutput.ReadToEnd();
          process.WaitForExit();
          return output;
        }
      }
      catch (Exception ex)
      {
        Logs.error(ex.Message, ex);
        return string.Empty;
      }
    }
  }
}
