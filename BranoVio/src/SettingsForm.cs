using ConfigUtil;
using System;
using System.Linq;
using System.Windows.Forms;

namespace BranoVio
{
  /// <summary>
  /// Shows the config for editing. OK saves it and restarts the service; Cancel changes nothing.
  /// </summary>
  public class SettingsForm : Form
  {
    private readonly MainForm mainForm;
    private readonly TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
    private readonly CheckBox ftpUse = new CheckBox(), ftpSsl = new CheckBox(), sftpUse = new CheckBox(), webDavUse = new CheckBox();
    private readonly TextBox ftpPort = new TextBox(), hostIp = new TextBox(), sftpPort = new TextBox(), webDavPort = new TextBox();
    private readonly TextBox dirPath = new TextBox { Width = 300 }, logPath = new TextBox { Width = 300 };
    private readonly ComboBox logSetType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly ComboBox logLevel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly DataGridView users = new DataGridView { Width = 300, Height = 120, AllowUserToAddRows = true };
    public readonly Button okButton = new Button { Text = "확인", DialogResult = DialogResult.OK };
    public readonly Button cancelButton = new Button { Text = "취소", DialogResult = DialogResult.Cancel };

    public SettingsForm(MainForm mainForm)
    {
      this.mainForm = mainForm;
      Name = "SettingsForm";
      Text = "설정";
      Width = 480;
      Height = 600;
      StartPosition = FormStartPosition.CenterScreen;
      AcceptButton = okButton;
      CancelButton = cancelButton;

      ConfigBean config = ConfigManager.Instance.getConfig();
      ftpUse.Checked = config.ftpServer.isUse();
      ftpPort.Text = config.ftpServer.port;
      ftpSsl.Checked = config.ftpServer.isUseSSL();
      hostIp.Text = config.ftpServer.hostIpAddress;
      sftpUse.Checked = config.sftpServer.isUse();
      sftpPort.Text = config.sftpServer.port;
      webDavUse.Checked = config.webDavServer.isUse();
      webDavPort.Text = config.webDavServer.port;
      dirPath.Text = config.dirs.Where(x => x.id == ConfigBean.DEFAULT_DIR_ID).Select(x => x.path).FirstOrDefault() ?? ConfigUtil.Constants.DEFAULT_DIR_PATH;
      logSetType.Items.AddRange(Enum.GetNames(typeof(ConfigBean.LOG_SET_TYPE)));
      logSetType.SelectedItem = ConfigBean.findLogSetType(config.adminConfigInfo.logSetType).ToString();
      logPath.Text = config.adminConfigInfo.logPath;
      logLevel.Items.AddRange(Enum.GetNames(typeof(LogConstants.LogType)));
      logLevel.SelectedItem = (ConfigBean.findLogType(config.adminConfigInfo.logLevel) ?? LogConstants.LogType.INFO).ToString();
      users.Columns.Add("id", "아이디");
      users.Columns.Add("pw", "비밀번호");
      foreach (var user in config.users)
      {
        // A stored password that does not decrypt is shown as stored, as User does.
        users.Rows.Add(user.id, CryptUtil.AES_decrypt(user.no) ?? user.no);
      }

      add("FTP 사용", ftpUse);
      add("FTP 서버 포트", ftpPort);
      add("FTP SSL", ftpSsl);
      add("서버 IP", hostIp);
      add("SFTP 사용", sftpUse);
      add("SFTP 서버 포트", sftpPort);
      add("WebDav 사용", webDavUse);
      add("WebDav 서버 포트", webDavPort);
      add("폴더 경로", dirPath);
      add("사용자", users);
      add("로그 설정", logSetType);
      add("로그 경로", logPath);
      add("로그 레벨", logLevel);
      var buttons = new FlowLayoutPanel { AutoSize = true };
      buttons.Controls.AddRange(new Control[] { okButton, cancelButton });
      add(string.Empty, buttons);
      Controls.Add(layout);
      okButton.Click += okButton_Click;
    }

    private void add(string label, Control control)
    {
      layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, layout.RowCount);
      layout.Controls.Add(control, 1, layout.RowCount);
      layout.RowCount++;
    }

    private void okButton_Click(object sender, EventArgs e)
    {
      ConfigBean config = ConfigManager.Instance.getConfig();
      config.ftpServer.use = ftpUse.Checked ? "true" : "false";
      config.ftpServer.port = ftpPort.Text.Trim();
      config.ftpServer.ssl = ftpSsl.Checked ? "true" : "false";
      config.ftpServer.hostIpAddress = hostIp.Text.Trim();
      config.sftpServer.use = sftpUse.Checked ? "true" : "false";
      config.sftpServer.port = sftpPort.Text.Trim();
      config.webDavServer.use = webDavUse.Checked ? "true" : "false";
      config.webDavServer.port = webDavPort.Text.Trim();
      ConfigManager.Instance.setDefaultDir(dirPath.Text.Trim());
      config.adminConfigInfo.logSetType = (string)logSetType.SelectedItem;
      config.adminConfigInfo.logPath = logPath.Text.Trim();
      config.adminConfigInfo.logLevel = (string)logLevel.SelectedItem;

      var edited = new System.Collections.Generic.List<ConfigBean.UserInfo>();
      foreach (DataGridViewRow row in users.Rows)
      {
        string id = Convert.ToString(row.Cells[0].Value)?.Trim();
        if (string.IsNullOrEmpty(id)) continue;
        var old = config.users.Find(x => x.id == id);
        edited.Add(new ConfigBean.UserInfo
        {
          id = id,
          no = CryptUtil.AES_encrypt(Convert.ToString(row.Cells[1].Value) ?? string.Empty),
          dirid = old?.dirid ?? ConfigBean.DEFAULT_DIR_ID
        });
      }
      config.users = edited;

      ConfigManager.Instance.saveConfig();
      mainForm.ScanService_ReStart();
      Close();
    }
  }
}
