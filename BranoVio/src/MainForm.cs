/*
 * Runs as an invisible form whose tray menu starts, stops and watches the Windows service
 * RenteRel.exe, which sits next to the application. On load it points the settings at the startup
 * folder. If the service is not already running, it merges values from an addr.ini file into
 * ConfigManager, picks a host IP, checks that the enabled FTP, WebDav and SFTP ports have no
 * listener, creates the default folder, saves the config and starts the service. svcControl,
 * created in MainForm_Load, is shared by every start, stop and status method, so none of them may
 * run before the form has loaded. SYTEBEXScanService_State mirrors each known service state onto
 * the checked Start and Stop menu items.
 */
using ConfigUtil;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace BranoVio
{
  public partial class MainForm : Form
  {
    /// <summary>
    /// Wraps the RenteRel service; it stays null until MainForm_Load assigns it.
    /// </summary>
    private Service_Controller svcControl;
    public string productName;
    public string className;

    /// <summary>
    /// Filled by GetIniConfig and null while addr.ini is absent; only addrHostIp is read later even
    /// when GetIniConfig returned false, and it is null-checked there.
    /// </summary>
    public string addrScanType;
    public string addrSsl;
    public string addrHostIp;
    public string addrFileUserId;
    public string addrFileUserPw;
    public string addrHostPort;
    public static string GetHostIPAddress
    {
      get
      {
        string _strHostIPAddress = string.Empty;
        IPHostEntry _hostEntry = Dns.GetHostEntry(Dns.GetHostName());
        for (int i = 0; i < _hostEntry.AddressList.Length; i++)
        {
          if (_hostEntry.AddressList[i].AddressFamily.Equals(AddressFamily.InterNetwork))
          {
            _strHostIPAddress = _hostEntry.AddressList[i].ToString();
          }
        }
        return _strHostIPAddress;
      }
    }

    public MainForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Loads the config, records the startup folder, and then either reflects an already running
    /// service or prepares and starts it. It ends by opening settings when no user account exists.
    /// Any exception, including int.Parse failing on a non-numeric port, is logged and shown, and
    /// the rest of the method is skipped.
    /// </summary>
    private void MainForm_Load(object sender, EventArgs e)
    {
      this.productName = Application.ProductName;
      this.className = GetType().Name;
      try
      {
        ConfigBean configBean = ConfigManager.Instance.loadConfig();
        // RootPath is saved before svcPath is built from it, so the service path is always the
        // folder the app started from.
        Properties.Settings.Default.RootPath = Application.StartupPath;
        Properties.Settings.Default.Save();

        string svcPath = Properties.Settings.Default.RootPath + "\\RenteRel.exe";
        svcControl = new Service_Controller("RenteRel", svcPath);

        System.Threading.Thread.Sleep(500);

        // When the service already runs, the configuration is left as it is: reading addr.ini,
        // choosing the IP, checking ports and creating the folder happen only for a stopped
        // service.
        if (IsSYTEBEXSrv_Started())
        {
          SYTEBEXScanService_State(true);
        }
        else
        {
          SYTEBEXScanService_State(false);

          // Values from addr.ini reach ConfigManager only if the file exists and every required
          // key was read; setPort receives the scan type together with the port.
          bool _addrResult = GetIniConfig();
          if (_addrResult)
          {
            ConfigManager.Instance.setScanType(this.addrScanType);
            ConfigManager.Instance.setSsl(this.addrSsl);
            ConfigManager.Instance.setPort(this.addrHostPort, this.addrScanType);
            ConfigManager.Instance.setDefaultUser(this.addrFileUserId, this.addrFileUserPw);
          }

          string hostIpAddr = configBean.ftpServer.hostIpAddress;
          // The host IP is replaced only when the config asks for automatic addressing. The order
          // of precedence is addr.ini HOSTIP, then GetPhysicalIPAdress, then GetHostIPAddress, and
          // the chosen value is written back with setIp.
          if (configBean.ftpServer.needAutoIpAddress())
          {
            // addr.ini에서 입력 받은 ip를 적용. 없으면 자동으로 설정된 값을 적용
            hostIpAddr = this.addrHostIp;
            if (hostIpAddr == null || hostIpAddr.Equals(string.Empty))
            {
              hostIpAddr = GetPhysicalIPAdress();
              if (hostIpAddr.Equals(string.Empty))
                hostIpAddr = GetHostIPAddress;
            }
            // 현재 ip는 설정 파일에 입력
            ConfigManager.Instance.setIp(hostIpAddr);
          }

          // ftp, webdav, sftp 포트 사용 여부 체크
          if (configBean.ftpServer.use.Equals("true") && !tcpPortCheck(int.Parse(configBean.ftpServer.port)))
          {
            // Ports are checked in FTP, WebDav, SFTP order, and only for servers whose use field
            // equals "true". The first port that already has a TCP listener shows a message and
            // opens the settings dialog, and the config is then neither saved nor is the service
            // started.
            MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. FTP 설정 '서버 포트'를 변경해 주십시오.", configBean.ftpServer.port), productName,
              MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            settingToolStripMenuItem_Click(sender, e);
          }
          else if (configBean.webDavServer.use.Equals("true") && !tcpPortCheck(int.Parse(configBean.webDavServer.port)))
          {
            MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. WebDav 설정 '서버 포트'를 변경해 주십시오.", configBean.webDavServer.port), productName,
              MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            settingToolStripMenuItem_Click(sender, e);
          }
          else if (configBean.sftpServer.use.Equals("true") && !tcpPortCheck(int.Parse(configBean.sftpServer.port)))
          {
            MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. SFTP 설정 '서버 포트'를 변경해 주십시오.", configBean.sftpServer.port), productName,
              MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            settingToolStripMenuItem_Click(sender, e);
          }
          else
          {
            // 깡통 폴더 생성
            string defaultPath = ConfigUtil.Constants.DEFAULT_DIR_PATH;
            // The default folder is stored in the config before it is created; the result of
            // CreateDirectory is not checked, so saving and starting go ahead even if creation
            // failed.
            ConfigManager.Instance.setDefaultDir(defaultPath);
            if (!Directory.Exists(defaultPath))
            {
              CreateDirectory(ConfigUtil.Constants.DEFAULT_DIR_PATH);
            }

            // Saving comes before startService, so the merged addr.ini values, IP and default
            // folder are on disk when the service is started.
            ConfigManager.Instance.saveConfig();
            if (svcControl.startService())
              SYTEBEXScanService_State(true);
            else
              SYTEBEXScanService_State(false);
          }
        }

        // 아이디가 하나도 없으면
        if (configBean.getUserCount() < 1)
          showSettingForm();
      }
      catch (Exception x)
      {
        Logs.error(x.Message, x);
        MessageBox.Show(x.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// The designer makes the form minimized, fully transparent and absent from the taskbar; hiding
    /// it once it is shown leaves only the tray icon.
    /// </summary>
    private void MainForm_Shown(object sender, EventArgs e)
    {
      Hide();
    }

    private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
    {
    }

    private void settingToolStripMenuItem_Click(object sender, EventArgs e)
    {
      showSettingForm();
    }

    /// <summary>
    /// Builds the dialog first and shows it modally only when Search finds no open form with the
    /// same Name; otherwise the existing form is brought forward and the new instance is disposed
    /// without being shown.
    /// </summary>
    private void showSettingForm()
    {
      using (SettingsForm _form = new SettingsForm(this))
      {
        if (Search(_form.Name))
        {
          _form.ShowDialog();
        }
      }
    }

    /// <summary>
    /// Closing the main form ends Application.Run in Program.Main, which then releases the
    /// single-instance mutex.
    /// </summary>
    private void exitToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (MessageBox.Show(@"'Scan Receiver App'을 끝내시겠습니까?", productName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        Close();
      }
    }

    private void startToolStripMenuItem_Click(object sender, EventArgs e)
    {
      ScanService_Start(sender, e);
    }

    private void stopToolStripMenuItem_Click(object sender, EventArgs e)
    {
      ScanService_Stop();
    }

    /// <summary>
    /// Refreshes the Start and Stop check marks from the live service state each time the pointer
    /// enters the service menu, so changes made outside the app become visible.
    /// </summary>
    private void fTPServerToolStripMenuItem_MouseEnter(object sender, EventArgs e)
    {
      if (IsSYTEBEXSrv_Started())
      {
        SYTEBEXScanService_State(true);
      }
      else
      {
        SYTEBEXScanService_State(false);
      }
    }

    /// <summary>
    /// Returns false when an open form already has formName, after bringing that form forward and
    /// focusing it; true means the caller may open a new one. The comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    private static bool Search(string formName)
    {
      foreach (Form form in Application.OpenForms)
      {
        if (formName.Equals(form.Name))
        {
          form.BringToFront();
          form.Focus();
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Delegates to svcControl.IsServiceStarted, so calling it before MainForm_Load assigns
    /// svcControl throws a NullReferenceException.
    /// </summary>
    public bool IsSYTEBEXSrv_Started()
    {
      if (svcControl.IsServiceStarted())
        return true;
      else
        return false;
    }

    /// <summary>
    /// Unlike MainForm_Load, checks the FTP, WebDav and SFTP ports from getConfig without looking
    /// at their use flags; the first busy port opens settings instead of starting the service.
    /// Every outcome shows a message box and updates the check marks.
    /// </summary>
    private void ScanService_Start(object sender, EventArgs e)
    {
      if (IsSYTEBEXSrv_Started())
      {
        MessageBox.Show("서비스가 이미 시작되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        SYTEBEXScanService_State(true);
      }
      else
      {
        ConfigBean configBean = ConfigManager.Instance.getConfig();
        if (!tcpPortCheck(int.Parse(configBean.ftpServer.port)))
        {
          MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. FTP 설정 '서버 포트'를 변경해 주십시오.", configBean.ftpServer.port), productName,
              MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          settingToolStripMenuItem_Click(sender, e);
        }
        else if (!tcpPortCheck(int.Parse(configBean.webDavServer.port)))
        {
          MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. WebDav 설정 '서버 포트'를 변경해 주십시오.", configBean.webDavServer.port), productName,
              MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          settingToolStripMenuItem_Click(sender, e);
        }
        else if (!tcpPortCheck(int.Parse(configBean.sftpServer.port)))
        {
          MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. SFTP 설정 '서버 포트'를 변경해 주십시오.", configBean.sftpServer.port), productName,
              MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          settingToolStripMenuItem_Click(sender, e);
        }
        else
        {
          if (svcControl.startService())
          {
            MessageBox.Show(@"서비스가 시작되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.None);
            SYTEBEXScanService_State(true);
          }
          else
          {
            MessageBox.Show(@"서비스 시작에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            SYTEBEXScanService_State(false);
          }
        }
      }
    }

    /// <summary>
    /// Stops the service interactively and shows a message for every outcome; a failed stop leaves
    /// Start checked because the service is taken to be still running.
    /// </summary>
    private void ScanService_Stop()
    {
      if (IsSYTEBEXSrv_Started())
      {
        if (svcControl.stopService())
        {
          MessageBox.Show(@"서비스가 중지되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.None);
          SYTEBEXScanService_State(false);
        }
        else
        {
          MessageBox.Show(@"서비스 중지에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          SYTEBEXScanService_State(true);
        }
      }
      else
      {
        MessageBox.Show("서비스가 이미 중지되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        SYTEBEXScanService_State(false);
      }
    }

    /// <summary>
    /// Stops the service silently and does nothing when isSvcStart is false. Only a failure shows a
    /// message, and a successful stop waits 500 ms before returning.
    /// </summary>
    public void ScanService_Stop(bool isSvcStart)
    {
      if (isSvcStart)
      {
        if (svcControl.stopService())
        {
          SYTEBEXScanService_State(false);
          System.Threading.Thread.Sleep(500);
        }
        else
        {
          MessageBox.Show(@"서비스 중지에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          SYTEBEXScanService_State(true);
        }
      }
    }

    /// <summary>
    /// Restarts a running service or starts a stopped one, without any message boxes. After a
    /// successful stop it waits 500 ms, plus another 500 ms if the service still reports started,
    /// and then calls startService once regardless. A failed stop leaves Start checked and skips
    /// the start.
    /// </summary>
    public void ScanService_ReStart()
    {
      ConfigBean configBean = ConfigManager.Instance.getConfig();
      if (IsSYTEBEXSrv_Started())
      {
        if (svcControl.stopService())
        {
          System.Threading.Thread.Sleep(500);
          if (IsSYTEBEXSrv_Started())
          {
            System.Threading.Thread.Sleep(500);
          }
          if (svcControl.startService())
          {
            SYTEBEXScanService_State(true);

          }
          else
          {
            SYTEBEXScanService_State(false);
          }
        }
        else
        {
          SYTEBEXScanService_State(true);
        }
      }
      else
      {
        if (svcControl.startService())
        {
          SYTEBEXScanService_State(true);
        }
        else
        {
          SYTEBEXScanService_State(false);
        }
      }
    }

    /// <summary>
    /// Keeps the two menu items mutually exclusive: true checks Start and clears Stop, false does
    /// the reverse. It changes only the menu, never the service.
    /// </summary>
    private void SYTEBEXScanService_State(bool state)
    {
      if (state)
      {
        this.startToolStripMenuItem.Checked = true;
        this.startToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
        this.stopToolStripMenuItem.Checked = false;
        this.stopToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Unchecked;
      }
      else
      {
        this.startToolStripMenuItem.Checked = false;
        this.startToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Unchecked;
        this.stopToolStripMenuItem.Checked = true;
        this.stopToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
      }
    }

    public static bool tcpPortCheck(int port)
    {
      bool isAvailable = true;

      IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
      IPEndPoint[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();

      foreach (IPEndPoint tcpi in tcpConnInfoArray)
      {
        if (tcpi.Port == port)
        {
          isAvailable = false;
          break;
        }
      }

      return isAvailable;
    }

    /// <summary>
    /// Returns false with a message for an empty path, and logs and shows any exception raised
    /// while creating the folder; a null path throws inside the try and is reported the same way.
    /// DirectoryInfo.Create also builds missing parent folders.
    /// </summary>
    private bool CreateDirectory(string path)
    {
      try
      {
        if (path.Equals(string.Empty))
        {
          MessageBox.Show("'폴더 경로'를 설정해주십시오.", productName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          return false;
        }
        DirectoryInfo _dirInfo = new DirectoryInfo(path);
        if (!_dirInfo.Exists)
          _dirInfo.Create();
      }
      catch (Exception ex)
      {
        Logs.error(ex.Message, ex);
        MessageBox.Show(ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      return true;
    }

    public string GetPhysicalIPAdress()
    {
      try
      {
        foreach (NetworkInterface _netInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
          IPInterfaceProperties _ipInterface = _netInterface.GetIPProperties();
          GatewayIPAddressInformationCollection _Address = _ipInterface.GatewayAddresses;
          if (_Address.Count > 0)
          {
            foreach (GatewayIPAddressInformation _info in _Address)
            {
              if (!_info.Equals(null) && !_info.Address.ToString().Equals("0.0.0.0"))
              {
                if (_netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || _netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                  foreach (UnicastIPAddressInformation _ip in _netInterface.GetIPProperties().UnicastAddresses)
                  {
                    if (_ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                      return _ip.Address.ToString();
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logs.error(ex.Message, ex);
        return string.Empty;
      }
      return string.Empty;
    }

    private bool GetIniConfig()
    {
      try
      {
        // The file path is fixed. A missing file returns false without a message, and
        // MainForm_Load then keeps the existing values.
        bool _fileCheck = File.Exists(@"C:\PrintSpool\addr.ini");
        if (!_fileCheck)
        {
          return false;
        }

        IniFile _IniFile = new IniFile();
        _IniFile.Load(@"C:\PrintSpool\addr.ini", false);
        this.addrScanType = _IniFile["ADDRESS_INFO"]["SCANTYPE"].ToString();
        this.addrSsl = _IniFile["ADDRESS_INFO"]["SSL"].ToString();
        this.addrHostIp = _IniFile["ADDRESS_INFO"]["HOSTIP"].ToString();
        this.addrFileUserId = _IniFile["ADDRESS_INFO"]["USERID"].ToString();
        this.addrFileUserPw = _IniFile["ADDRESS_INFO"]["USERPW"].ToString();
        // PORT is optional: if reading it throws, the port becomes an empty string. The other five
        // keys must all be readable, or the outer catch reports the error and returns false.
        try
        {
          this.addrHostPort = _IniFile["ADDRESS_INFO"]["PORT"].ToString();
        }
        catch (Exception)
        {
          this.addrHostPort = "";
        }

        return true;
      }
      catch (Exception ex)
      {
        Logs.error(ex.Message, ex);
        MessageBox.Show(ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
    }

    /// <summary>
    /// Adds or removes a Windows Firewall rule for a program by running netsh without a window.
    /// Windows major version 6 or higher uses the advfirewall syntax with {1} as the rule name, and
    /// older versions use the allowedprogram syntax. Quotes are stripped from the path and name so
    /// they do not end the quoted arguments early. For example, enabling C:\App\a.exe named Scan on
    /// version 10 runs: advfirewall firewall add rule name="Scan" dir=in action=allow
    /// program="C:\App\a.exe" enable=yes. True only means netsh ran to exit; its exit code and
    /// output are not read.
    /// </summary>
    public bool SetFirewall(string fullpath, string name, bool enable)
    {
      string lpszExeConn = string.Empty;
      string lpszExeConn2k3 = string.Empty;

      if (enable)
      {
        lpszExeConn = "firewall add allowedprogram \"{0}\" \"{1}\" ENABLE";
        lpszExeConn2k3 = "advfirewall firewall add rule name=\"{1}\" dir=in action=allow program=\"{0}\" enable=yes";
      }
      else
      {
        lpszExeConn = "firewall delete allowedprogram \"{0}\"";
        lpszExeConn2k3 = "advfirewall firewall delete rule name=\"{1}\" program=\"{0}\"";
      }

      try
      {
        string szCommand = lpszExeConn;
        if (Environment.OSVersion.Version.Major >= 6)
        {
          szCommand = lpszExeConn2k3;
        }
        string fullCommand = string.Format(szCommand, (fullpath ?? string.Empty).Replace("\"", string.Empty), (name ?? string.Empty).Replace("\"", string.Empty));
        ProcessStartInfo _ProcessStartInfo = new ProcessStartInfo();
        _ProcessStartInfo.CreateNoWindow = true;
        _ProcessStartInfo.FileName = "netsh.exe";
        _ProcessStartInfo.Arguments = fullCommand;
        _ProcessStartInfo.UseShellExecute = false;
        _ProcessStartInfo.RedirectStandardInput = true;
        _ProcessStartInfo.RedirectStandardOutput = true;
        _ProcessStartInfo.RedirectStandardError = true;

        using (Process process = new Process())
        {
          process.EnableRaisingEvents = false;
          process.StartInfo = _ProcessStartInfo;

          process.Start();
          // Standard input is closed at once so netsh cannot wait on it.
          process.StandardInput.Close();
          process.WaitForExit();
          process.Close();
        }
      }
      catch (Exception ex)
      {
        Logs.error(ex.Message, ex);
        MessageBox.Show(ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }

      return true;
    }
  }
}
