/*
 * Shows one backup report in a window, as rendered HTML or, if that fails, as plain text, and lets
 * the user step through a list of execution summaries with two buttons. The sequence constructor
 * sets the current index and calls ShowCurrentReport. That method fetches the summary's report
 * from the controller, or from HistoryCache when there is no controller, then picks one of three
 * views and refreshes the buttons. A change notification from the controller freezes navigation,
 * and the form unsubscribes when it closes. Window bounds are static settings, loaded once per
 * type and saved whenever a normal-state window moves or resizes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Xml.XPath;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Notifications;

using WelmeVio.BA.DateTimeFormats;
using WelmeVio.BA.Properties;
using WelmeVio.BA.Poller;
using WelmeVio.BA.Images;

namespace WelmeVio.BA.BackupReporting
{
  public class HTMLReportForm : System.Windows.Forms.Form
	{
    #region Localization of members
    #region lsBtnPrevText
    [TargetedLocalizedSetting( "btnPrev", "Text" )]
    private static string lsBtnPrevText = "&Previous Report"; 
    #endregion lsBtnPrevText
    #region lsBtnNextText
    [TargetedLocalizedSetting( "btnNext", "Text" )]
    private static string lsBtnNextText = "&Next Report"; 
    #endregion lsBtnNextText
    #region lsReportCannotBeShown
    /// <summary>
    /// Shown in labelNoReport by the default constructor; its name follows the "ls" prefix that
    /// HtmlReportExtensionObject.LookupTranslatedString builds from a string name.
    /// </summary>
    [LocalizedSetting]
    public static string lsReportCannotBeShown = "A problem is preventing the display of this report.";
    #endregion lsReportCannotBeShown
    #region lsText
    /// <summary>
    /// The attribute excludes Text, and the form's Text is overwritten with the report title
    /// whenever a report or summary is shown.
    /// </summary>
    [IgnoreTargetedLocalizedSetting( new string[] { "Text" } )]
    protected static string lsText = "HTMLReportForm";
    #endregion lsText
    #endregion Localization of members
    #region Persisted static members

    #region startPoint
    /// <summary>
    /// Point.Empty means no position has been saved yet, so the default constructor keeps the
    /// designer's CenterScreen start.
    /// </summary>
    [StaticSetting]
    private static Point startPoint = Point.Empty;
    #endregion startPoint
    #region startSize
    [StaticSetting]
    private static Size startSize = new Size(900, 700);
    #endregion startSize
    #endregion Persisted static members

    #region Controls
    private HTMLReportControl htmlReportControl1;
    private System.Windows.Forms.Panel panelNavigation;
    private WelmeVio.Windows.Forms.Components.Separator separator1;
    private System.Windows.Forms.Button btnNext;
    private System.Windows.Forms.Button btnPrev;
    private System.Windows.Forms.RichTextBox rtfLog;
    private System.Windows.Forms.Panel panelNoReport;
    private System.Windows.Forms.PictureBox picError;
    private System.Windows.Forms.Label labelNoReport;
    private System.ComponentModel.IContainer components;
    #endregion Controls

    /// <summary>
    /// Optional source of reports; when it is null, reports come from HistoryCache.Instance.
    /// </summary>
    private IReportsSequenceController Controller { get; set; }
    /// <summary>
    /// Parallel to Summaries and of the same length; the sequence constructor leaves every entry
    /// null, so ShowCurrentReport fetches a report each time one is shown.
    /// </summary>
    private BackupReport[] Reports { get; set; }
    private BackupJobExecutionSummary[] Summaries { get; set; }
    /// <summary>
    /// Index into Summaries and Reports, -1 until the sequence constructor sets it; Previous moves
    /// to higher indexes, Next to lower ones.
    /// </summary>
    private int currentReportIndex = -1;

    static HTMLReportForm()
    {
      // Restores startPoint and startSize before any instance reads them.
      StaticSettings.Load(typeof(HTMLReportForm));
    }

    #region Report Header

    private string GetReportTitle(BackupJobExecutionSummary summary)
    {
      if (summary == null)
      {
        return "";
      }

      return GetReportTitle(summary.JobName, summary.StartDateTime);
    }

    private string GetReportTitle(BackupReport report)
    {
      if (report == null)
      {
        return "";
      }

      return GetReportTitle(report.JobName, report.StartDateTime);
    }

    /// <summary>
    /// Starts at or before 07:00 are dated to the previous day: 03:30 on the 12th gives the 11th,
    /// 07:00 exactly also shifts, and 07:01 keeps the 12th.
    /// </summary>
    private string GetReportTitle(string jobName, DateTime backupStarted)
    {
      if (backupStarted.TimeOfDay <= TimeSpan.FromHours(7))
      {
        backupStarted = backupStarted.AddDays(-1);
      }

      return jobName + " - " + backupStarted.ToString(Formats.LongDateOnly);
    }

    #endregion

    /// <summary>
    /// Needs Summaries and Reports set and currentReportIndex in range. A fetch that throws is
    /// swallowed and treated like a missing report, so the error panel is shown under the summary's
    /// title.
    /// </summary>
    private void ShowCurrentReport()
    {
      BackupJobExecutionSummary summary = Summaries[currentReportIndex];
      BackupReport report = Reports[currentReportIndex];
      
      if (report == null)
      {
        // try to fetch it
        try {
          if (Controller == null)
          {
            report = HistoryCache.Instance.GetReportByKey(summary.Key);
          }
          else
          {
            // Let the Controller fetch the report
            report = Controller.GetBackupReportByKey(summary.Key);
          }
        }
        catch (Exception)
        {
        }
      }
      
      if (report != null)
      {
        ShowReport(report);
      }
      else
      {
        ReportNotAvailable(summary);
      }

      // Runs last so it re-enables the buttons that the click handlers disabled.
      UpdateNavigationPanel();
    }
    
    /// <summary>
    /// Leaves only the error panel visible; the title stays as the caller set it.
    /// </summary>
    private void ReportNotAvailable()
    {
      panelNoReport.Visible = true;
      htmlReportControl1.Visible = false;
      rtfLog.Visible = false;
    }
    
    private void ReportNotAvailable(BackupJobExecutionSummary summary)
    {
      Text = GetReportTitle(summary);
      
      ReportNotAvailable();
    }
    
    /// <summary>
    /// Tries the HTML control first. If setting its Report throws, the report's plain text goes
    /// into rtfLog, and if that also throws the error panel is shown. The title is set before
    /// rendering, so it remains even when both views fail.
    /// </summary>
    private void ShowReport(BackupReport report)
    {
      if (report == null)
      {
        return;
      }

      panelNoReport.Visible = false;
      htmlReportControl1.Visible = true;
      rtfLog.Visible = false;

      Text = GetReportTitle(report);
      
      try
      {
        htmlReportControl1.Report = report;
      }
      catch (Exception)
      {
        try {
          rtfLog.Visible = true;
          htmlReportControl1.Visible = false;
          rtfLog.Text = report.ToPlainText();
        }
        catch (Exception)
        {
          ReportNotAvailable();
        }
      }
    }

    private void UpdateNavigationPanel()
    {
      // Once OnReportsSequenceChanged has disabled the panel this returns early, so buttons
      // disabled by a click stay disabled.
      if (Summaries == null || ! panelNavigation.Enabled)
      {
        return;
      }
      
      // With 3 summaries, index 0 enables only Previous, index 1 enables both and index 2 only
      // Next; with one summary both are off and the panel hides.
      btnNext.Enabled = (currentReportIndex > 0);
      btnPrev.Enabled = (currentReportIndex < (Summaries.Length-1));
      panelNavigation.Visible = btnPrev.Enabled || btnNext.Enabled;
    }
    
    /// <summary>
    /// A fetch failure is logged and rethrown to the caller. A null report is still passed on, and
    /// ShowReport(BackupReport) then leaves the view unchanged.
    /// </summary>
    public static void ShowReport(string key)
    {
      BackupReport report = null;
      
      try 
      {
        report = HistoryCache.Instance.GetReportByKey( key );
      }
      catch (Exception e)
      {
        EventLog.LogError( ErrorLevel.Major, "HtmlReportForm", "7755", "Report fetch failure", e );
        throw;
      }

      ShowReport(report, false, true);
    }
    
    /// <summary>
    /// If building or showing the HTML form throws, the error is logged and the same report opens
    /// in a PlainTextReportForm instead.
    /// </summary>
    public static void ShowReport(BackupReport report, bool multiComputer, bool keepReportInCache)
    {
      try
      {
        HTMLReportForm f = new HTMLReportForm(report, multiComputer, keepReportInCache);
        f.Show();
      }
      catch(Exception e)
      {
        EventLog.LogError( ErrorLevel.Major, "HtmlReportForm", "7756", "HTML report view failure", e );

        PlainTextReportForm f = new PlainTextReportForm( report );
        f.Show();
      }
    }

    /// <summary>
    /// Overloaded for backward compatibility.
    /// </summary>
    public HTMLReportForm( BackupReport report ) : this( report, false, true )
    {
    }

    /// <summary>
    /// Common setup for the other constructors, which chain to it: localizes controls, sets images
    /// and restores the saved bounds.
    /// </summary>
    public HTMLReportForm()
    {
      InitializeComponent();
      
      LocalizedSettings.LocalizeControl( this, typeof(HTMLReportForm) );
      Icon = Resources.PrineRexReportIcon;
      
      btnNext.Image = MenuImages.GetImage(MenuImagesType16.MenuUp);
      btnPrev.Image = MenuImages.GetImage(MenuImagesType16.MenuDown);
      picError.Image = ResultImages.GetImage(ResultImagesType32.Error);

      labelNoReport.Text = lsReportCannotBeShown;
      
      Size = startSize;
      if (startPoint != Point.Empty)
      {
        StartPosition = FormStartPosition.Manual;
        Location = startPoint;
      }
    }

    /// <summary>
    /// summaries must be non-null and currentReportKeyIndex a valid index into it. The panel is
    /// made visible first; ShowCurrentReport hides it again through UpdateNavigationPanel when
    /// there is nowhere to step.
    /// </summary>
    public HTMLReportForm(IReportsSequenceController controller, BackupJobExecutionSummary[] summaries, int currentReportKeyIndex) : this()
    {
      Controller = controller;

      if (Controller != null)
      {
        Controller.ReportsChangedNotification += new EventHandler(OnReportsSequenceChanged);
      }
      
      Reports = new BackupReport[summaries.Length];
      Summaries = summaries;
      currentReportIndex = currentReportKeyIndex;
      panelNavigation.Visible = true;
      ShowCurrentReport();
    }
    
    /// <summary>
    /// Shows a single report; the navigation panel keeps its hidden designer state.
    /// </summary>
    public HTMLReportForm( BackupReport report, bool multiComputer, bool keepReportInCache ) : this()
    {
      ShowReport( report );
      htmlReportControl1.MultiComputer = multiComputer;
      htmlReportControl1.KeepReportInCache = keepReportInCache;
    }
    
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.panelNavigation = new System.Windows.Forms.Panel();
      this.separator1 = new WelmeVio.Windows.Forms.Components.Separator();
      this.btnNext = new System.Windows.Forms.Button();
      this.btnPrev = new System.Windows.Forms.Button();
      this.rtfLog = new System.Windows.Forms.RichTextBox();
      this.htmlReportControl1 = new WelmeVio.BA.BackupReporting.HTMLReportControl();
      this.panelNoReport = new System.Windows.Forms.Panel();
      this.labelNoReport = new System.Windows.Forms.Label();
      this.picError = new System.Windows.Forms.PictureBox();
      this.panelNavigation.SuspendLayout();
      this.panelNoReport.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.picError)).BeginInit();
      this.SuspendLayout();
      // 
      // panelNavigation
      // 
      this.panelNavigation.Controls.Add(this.separator1);
      this.panelNavigation.Controls.Add(this.btnNext);
      this.panelNavigation.Controls.Add(this.btnPrev);
      this.panelNavigation.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelNavigation.Location = new System.Drawing.Point(0, 0);
      this.panelNavigation.Name = "panelNavigation";
      this.panelNavigation.Size = new System.Drawing.Size(639, 40);
      this.panelNavigation.TabIndex = 1;
      this.panelNavigation.Visible = false;
      // 
      // separator1
      // 
      this.separator1.DarkColor = System.Drawing.Color.DarkGray;
      this.separator1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.separator1.Enabled = false;
      this.separator1.LeftSpacing = 0;
      this.separator1.LightColor = System.Drawing.Color.LightGray;
      this.separator1.Location = new System.Drawing.Point(0, 38);
      this.separator1.Name = "separator1";
      this.separator1.RightSpacing = 0;
      this.separator1.Size = new System.Drawing.Size(639, 2);
      this.separator1.SWidth = 639;
      this.separator1.TabIndex = 2;
      // 
      // btnNext
      // 
      this.btnNext.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnNext.Location = new System.Drawing.Point(272, 7);
      this.btnNext.Name = "btnNext";
      this.btnNext.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.btnNext.Size = new System.Drawing.Size(250, 25);
      this.btnNext.TabIndex = 1;
      this.btnNext.Text = "&Next Report";
      this.btnNext.UseVisualStyleBackColor = true;
      this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
      // 
      // btnPrev
      // 
      this.btnPrev.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnPrev.Location = new System.Drawing.Point(12, 7);
      this.btnPrev.Name = "btnPrev";
      this.btnPrev.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.btnPrev.Size = new System.Drawing.Size(250, 25);
      this.btnPrev.TabIndex = 0;
      this.btnPrev.Text = "&Previous Report";
      this.btnPrev.UseVisualStyleBackColor = true;
      this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
      // 
      // rtfLog
      // 
      this.rtfLog.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rtfLog.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.rtfLog.Location = new System.Drawing.Point(0, 40);
      this.rtfLog.Name = "rtfLog";
      this.rtfLog.Size = new System.Drawing.Size(639, 454);
      this.rtfLog.TabIndex = 2;
      this.rtfLog.Text = "";
      this.rtfLog.Visible = false;
      // 
      // htmlReportControl1
      // 
      this.htmlReportControl1.AutoScroll = true;
      this.htmlReportControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.htmlReportControl1.Location = new System.Drawing.Point(0, 40);
      this.htmlReportControl1.MultiComputer = false;
      this.htmlReportControl1.Name = "htmlReportControl1";
      this.htmlReportControl1.Size = new System.Drawing.Size(639, 454);
      this.htmlReportControl1.TabIndex = 0;
      // 
      // panelNoReport
      // 
      this.panelNoReport.Controls.Add(this.labelNoReport);
      this.panelNoReport.Controls.Add(this.picError);
      this.panelNoReport.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelNoReport.Location = new System.Drawing.Point(0, 40);
      this.panelNoReport.Name = "panelNoReport";
      this.panelNoReport.Size = new System.Drawing.Size(639, 454);
      this.panelNoReport.TabIndex = 3;
      this.panelNoReport.Visible = false;
      // 
      // labelNoReport
      // 
      this.labelNoReport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.labelNoReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.labelNoReport.Location = new System.Drawing.Point(88, 36);
      this.labelNoReport.Name = "labelNoReport";
      this.labelNoReport.Size = new System.Drawing.Size(527, 101);
      this.labelNoReport.TabIndex = 1;
      // 
      // picError
      // 
      this.picError.Location = new System.Drawing.Point(40, 28);
      this.picError.Name = "picError";
      this.picError.Size = new System.Drawing.Size(32, 32);
      this.picError.TabIndex = 0;
      this.picError.TabStop = false;
      // 
      // HTMLReportForm
      // 
      this.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.ClientSize = new System.Drawing.Size(639, 494);
      this.Controls.Add(this.panelNoReport);
      this.Controls.Add(this.rtfLog);
      this.Controls.Add(this.htmlReportControl1);
      this.Controls.Add(this.panelNavigation);
      this.MinimumSize = new System.Drawing.Size(549, 350);
      this.Name = "HTMLReportForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "HTMLReportForm";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HTMLReportForm_FormClosing);
      this.ResizeEnd += new System.EventHandler(this.HTMLReportForm_ResizeEnd);
      this.Move += new System.EventHandler(this.HTMLReportForm_Move);
      this.panelNavigation.ResumeLayout(false);
      this.panelNoReport.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.picError)).EndInit();
      this.ResumeLayout(false);

    }
		#endregion

    private void HTMLReportForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
      // Saves the bounds one last time before the form goes away.
      UpdateSettings();
      
      // Removing the handler drops the controller's reference to this form. A new delegate removes
      // it because delegates compare by target and method.
      if (Controller != null)
      {
        // Remove the Controller's references to us
        Controller.ReportsChangedNotification -= new EventHandler(OnReportsSequenceChanged);
        
        Controller = null;
      }
    }

    private void HTMLReportForm_ResizeEnd(object sender, System.EventArgs e)
    {
      UpdateSettings();
    }

    private void HTMLReportForm_Move(object sender, System.EventArgs e)
    {
      UpdateSettings();
    }
    
    /// <summary>
    /// Ignores minimized and maximized states so only normal-window bounds are stored, and writes
    /// only when location or size differs from the stored values.
    /// </summary>
    private void UpdateSettings()
    {
      // Persist the window position and size when they change
      if ( WindowState == FormWindowState.Normal && ( startPoint != Location || startSize != Size ) )
      {
        startPoint = Location;
        startSize = Size;

        StaticSettings.Save(typeof (HTMLReportForm));
      }
    }

    /// <summary>
    /// Both buttons are disabled first so a second click can't land while the next report loads;
    /// Previous moves to a higher index.
    /// </summary>
    private void btnPrev_Click(object sender, System.EventArgs e)
    {
      btnPrev.Enabled = false;
      btnNext.Enabled = false;

      currentReportIndex++;
      ShowCurrentReport();
    }

    /// <summary>
    /// Next moves to a lower index, toward 0.
    /// </summary>
    private void btnNext_Click(object sender, System.EventArgs e)
    {
      btnPrev.Enabled = false;
      btnNext.Enabled = false;

      currentReportIndex--;
      ShowCurrentReport();
    }
    
    /// <summary>
    /// After the controller reports a changed sequence, navigation stays frozen, because
    /// UpdateNavigationPanel no longer re-enables the buttons.
    /// </summary>
    public void OnReportsSequenceChanged(object sender, EventArgs e)
    {
      panelNavigation.Enabled = false;
    }
  }
}
