namespace BranoVio
{
  partial class MainForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
      this.TrayContext = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.fTPServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.settingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.TrayContext.SuspendLayout();
      this.SuspendLayout();
      // 
      // TrayIcon
      // 
      this.TrayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
      this.TrayIcon.BalloonTipText = "Scan Receiver App is running in background";
      this.TrayIcon.BalloonTipTitle = "Scan Receiver App";
      this.TrayIcon.ContextMenuStrip = this.TrayContext;
      this.TrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("TrayIcon.Icon")));
      this.TrayIcon.Text = "Scan Receiver App";
      this.TrayIcon.Visible = true;
      // 
      // TrayContext
      // 
      this.TrayContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fTPServerToolStripMenuItem,
            this.settingToolStripMenuItem,
            this.exitToolStripMenuItem});
      this.TrayContext.Name = "TrayContext";
      this.TrayContext.Size = new System.Drawing.Size(224, 70);
      this.TrayContext.Text = "Scan Receiver App";
      // 
      // fTPServerToolStripMenuItem
      // 
      this.fTPServerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolStripMenuItem,
            this.stopToolStripMenuItem});
      this.fTPServerToolStripMenuItem.Name = "fTPServerToolStripMenuItem";
      this.fTPServerToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
      this.fTPServerToolStripMenuItem.Text = "Scan Receiver Service";
      this.fTPServerToolStripMenuItem.MouseEnter += new System.EventHandler(this.fTPServerToolStripMenuItem_MouseEnter);
      // 
      // startToolStripMenuItem
      // 
      this.startToolStripMenuItem.Name = "startToolStripMenuItem";
      this.startToolStripMenuItem.Size = new System.Drawing.Size(99, 22);
      this.startToolStripMenuItem.Text = "Start";
      this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
      // 
      // stopToolStripMenuItem
      // 
      this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
      this.stopToolStripMenuItem.Size = new System.Drawing.Size(99, 22);
      this.stopToolStripMenuItem.Text = "Stop";
      this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
      // 
      // settingToolStripMenuItem
      // 
      this.settingToolStripMenuItem.Name = "settingToolStripMenuItem";
      this.settingToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
      this.settingToolStripMenuItem.Text = "설   정";
      this.settingToolStripMenuItem.Click += new System.EventHandler(this.settingToolStripMenuItem_Click);
      // 
      // exitToolStripMenuItem
      // 
      this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
      this.exitToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
      this.exitToolStripMenuItem.Text = "나가기";
      this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
      // 
      // MainForm
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(267, 78);
      this.ControlBox = false;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "MainForm";
      this.Opacity = 0D;
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Scan Receiver App";
      this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.Shown += new System.EventHandler(this.MainForm_Shown);
      this.TrayContext.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.NotifyIcon TrayIcon;
    private System.Windows.Forms.ContextMenuStrip TrayContext;
    private System.Windows.Forms.ToolStripMenuItem fTPServerToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem stopToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem settingToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
  }
}
