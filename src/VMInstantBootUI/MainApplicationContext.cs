/*
 * Keeps the app running in the system tray while its main form is hidden. The tray icon shows,
 * with a balloon tip, whenever the form becomes invisible, and hides when the form reappears or
 * the application exits. Double-clicking the icon shows the form again, and its Close menu item
 * exits only after a Yes confirmation. Localized strings load once in the static constructor, and
 * localization is applied after the tray controls are built.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using WelmeVio.Globalization;
using VMInstantBootUI;

namespace VMInstantBootUI
{
  class MainApplicationContext : ApplicationContext
  {
    /// <summary>
    /// The notify icon
    /// </summary>
    private NotifyIcon notifyIcon1;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem closeMenuItem1;
    [IgnoreTargetedLocalizedSetting("closeMenuItem1", "Text")]
    private static string lsCloseMenuItem1Text = "Close";
    [LocalizedSetting]
    private static string lsAreYouSureQuestion = "Are you sure you want to exit and unmount all instant boots?";
    [LocalizedSetting]
    private static string lsNotifyBalloonText = "The app was minimized to taskbar and encrypted mountpoints remain mounted. To unmount and close right-click on tray icon and Close";
    static MainApplicationContext()
    {
      LocalizedSettings.Load(typeof(MainApplicationContext));
    }
    public MainApplicationContext(Form mainForm)
    {
      this.MainForm = mainForm;
      this.MainForm.VisibleChanged += MainForm_VisibleChanged;
      Application.ApplicationExit += OnApplicationExit;
      // Must follow the MainForm assignment, because the tray icon copies the form's Text for its
      // tooltip and balloon title.
      InitializeComponent();
      LocalizedSettings.LocalizeControl(null,typeof(MainApplicationContext));
    }
    private void MainForm_VisibleChanged(object sender, EventArgs e)
    {
      var form = sender as Form;
      if (form == null)
      {
        return;
      }
      this.notifyIcon1.Visible = !form.Visible;
      if (notifyIcon1.Visible)
      {
        // The timeout is in milliseconds, so the balloon is requested for three seconds.
        this.notifyIcon1.ShowBalloonTip(3000);
      }
    }
    private void InitializeComponent()
    {
      var resources = new ComponentResourceManager(typeof(MainForm));
      this.notifyIcon1 = new NotifyIcon();
      this.notifyIcon1.Text = this.MainForm.Text;
      this.notifyIcon1.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
      this.notifyIcon1.DoubleClick += notifyIcon1_DoubleClick;
      this.notifyIcon1.Visible = false;
      this.notifyIcon1.BalloonTipText = lsNotifyBalloonText;
      this.notifyIcon1.BalloonTipTitle = this.MainForm.Text;
      this.contextMenuStrip1 = new ContextMenuStrip();
      this.closeMenuItem1 = new ToolStripMenuItem();
      this.contextMenuStrip1.SuspendLayout();
      this.contextMenuStrip1.Items.AddRange(new ToolStripItem[]
      {
        closeMenuItem1});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(153, 70);
      this.closeMenuItem1.Name = "CloseMenuItem";
      this.closeMenuItem1.Size = new System.Drawing.Size(152, 22);
      this.closeMenuItem1.Text = "Close";
      this.closeMenuItem1.Click += closeMenuItem1_Click;
      this.contextMenuStrip1.ResumeLayout(false);
      this.notifyIcon1.ContextMenuStrip = contextMenuStrip1;
    }
    void OnApplicationExit(object sender, EventArgs e)
    {
      //Cleanup so that the icon will be removed when the application is closed
      this.notifyIcon1.Visible = false;
    }
    void notifyIcon1_DoubleClick(object sender, EventArgs e)
    {
      //Show the main form again.
      this.MainForm.Visible = true;
    }
    void closeMenuItem1_Click(object sender, EventArgs e)
    {
      if (MessageBox.Show(lsAreYouSureQuestion, MainForm.Text, MessageBoxButtons.YesNo,
        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
      {
        Application.Exit();
      }
    }
  }
}
