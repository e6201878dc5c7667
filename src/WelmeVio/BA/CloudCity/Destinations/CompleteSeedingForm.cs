/*
 * A modal dialog that lets the user settle a backup job that is suspended while its cloud
 * destination waits to be seeded. Setup must supply the job after construction. Until then, or
 * whenever the job lacks a cloud destination with seeding data, UpdateUI keeps the whole option
 * table disabled. "Seeding completed" asks the destination to activate the seeded data; on success
 * it marks progress completed, unsuspends the job, sends it to the daemon and closes with OK.
 * "Stop seeding" does the same after a Yes confirmation, marking progress failed and closing with
 * Abort.
 */
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Software;
using WelmeVio.Text;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace WelmeVio.BA.CloudCity.Destinations
{
  public class CompleteSeedingForm : Form
  {
    // Localized fields
    [TargetedLocalizedSetting(new string[] { "buttonSeedingFailed", "Text" })]
    private static string lsButtonSeedingFailedText = "Stop seeding";

    [TargetedLocalizedSetting(new string[] { "labelSeedingCompleted", "Text" })]
    private static string lsLabelSeedingCompletedText = "Cloud vendor has advised that seeding was successfully completed.";

    [TargetedLocalizedSetting(new string[] { "buttonSeedingCompleted", "Text" })]
    private static string lsButtonSeedingCompletedText = "Seeding completed";

    [TargetedLocalizedSetting(new string[] { "labelSeedingOngoing", "Text" })]
    private static string lsLabelSeedingOngoingText = "Waiting for completion of cloud vendor's seeding process.";

    [TargetedLocalizedSetting(new string[] { "buttonSeedingOngoing", "Text" })]
    private static string lsButtonSeedingOngoingText = "Seeding in progress";

    /// <summary>
    /// The header text is instead built by UpdateUI from lsTitleText, so it holds the job name.
    /// </summary>
    [IgnoreTargetedLocalizedSetting(new string[] { "linkHeader", "Text" })]
    private static string lsLinkHeaderText = "Job '' is suspended until seeding is complete. Choose one of the options:";

    /// <summary>
    /// Settings with verification 1 carry one {0} placeholder, filled with the job name through
    /// FormatWith.
    /// </summary>
    [LocalizedSetting, LocalizedSettingVerification(1)]
    private static string lsSeedingCompleted = "The Cloud Backup destination has been seeded." +
      "\n\nBackup job '{0}' can now be run.";

    [LocalizedSetting]
    private static string lsSeedingNotCompleted = "The Cloud Backup destination has not been seeded.";

    [LocalizedSetting, LocalizedSettingVerification(1)]
    private static string lsSeedingFailedConfirmation =
      "Confirm that seeding the Cloud Backup's destination has failed." +
      "\n\nBackup job '{0}' will be enabled and can be run.";

    [LocalizedSetting, LocalizedSettingVerification(1)]
    private static string lsTitleText = "Job '{0}' will be disabled until the Cloud Backup destination has been seeded.";

    /// <summary>
    /// Null until Setup; the click handlers dereference it, but they can only be reached while
    /// tablePanel is enabled, which requires a job.
    /// </summary>
    private BackupJob job = null;

    private TableLayoutPanel tablePanel;
    private LinkLabel linkHeader;
    public Button buttonSeedingOngoing;
    private Label labelSeedingOngoing;
    public Button buttonSeedingCompleted;
    private Label labelSeedingCompleted;
    public Button buttonSeedingFailed;
    private Label labelSeedingFailed;
    private IContainer components;

    public CompleteSeedingForm()
      : base()
    {
      // Must run first, because localization and the image assignments below touch the controls it
      // creates.
      InitializeComponent();

      LocalizedSettings.LocalizeControl(this, typeof(CompleteSeedingForm));

      // 16x16 button images
      buttonSeedingOngoing.Image = MenuImages.GetImage(MenuImagesType16.CloudOne);
      buttonSeedingCompleted.Image = ResultImages.GetImage(BackupReporting.BackupReportStatus.MinorWarnings);
      buttonSeedingFailed.Image = ResultImages.GetImage(BackupReporting.BackupReportStatus.Errors);

      this.Text = WelmeVio.Software.Software.Instance.ProductName;

      // With no job yet, this leaves the table disabled.
      UpdateUI();
    }

    public void Setup(BackupJob job)
    {
      this.job = job;

      UpdateUI();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.tablePanel = new System.Windows.Forms.TableLayoutPanel();
      this.linkHeader = new System.Windows.Forms.LinkLabel();
      this.buttonSeedingOngoing = new System.Windows.Forms.Button();
      this.labelSeedingOngoing = new System.Windows.Forms.Label();
      this.buttonSeedingCompleted = new System.Windows.Forms.Button();
      this.labelSeedingCompleted = new System.Windows.Forms.Label();
      this.buttonSeedingFailed = new System.Windows.Forms.Button();
      this.labelSeedingFailed = new System.Windows.Forms.Label();
      this.tablePanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // tablePanel
      // 
      this.tablePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.tablePanel.ColumnCount = 2;
      this.tablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tablePanel.Controls.Add(this.linkHeader, 0, 0);
      this.tablePanel.Controls.Add(this.buttonSeedingOngoing, 0, 1);
      this.tablePanel.Controls.Add(this.labelSeedingOngoing, 1, 1);
      this.tablePanel.Controls.Add(this.buttonSeedingCompleted, 0, 2);
      this.tablePanel.Controls.Add(this.labelSeedingCompleted, 1, 2);
      this.tablePanel.Controls.Add(this.buttonSeedingFailed, 0, 3);
      this.tablePanel.Controls.Add(this.labelSeedingFailed, 1, 3);
      this.tablePanel.Enabled = false;
      this.tablePanel.Location = new System.Drawing.Point(15, 15);
      this.tablePanel.Name = "tablePanel";
      this.tablePanel.RowCount = 4;
      this.tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
      this.tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tablePanel.Size = new System.Drawing.Size(615, 222);
      this.tablePanel.TabIndex = 1;
      // 
      // linkHeader
      // 
      this.tablePanel.SetColumnSpan(this.linkHeader, 2);
      this.linkHeader.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
      this.linkHeader.Location = new System.Drawing.Point(3, 0);
      this.linkHeader.Name = "linkHeader";
      this.linkHeader.Size = new System.Drawing.Size(609, 40);
      this.linkHeader.TabIndex = 0;
      this.linkHeader.Text = "Job '{0}' is suspended until seeding is complete. Choose one of the options:";
      // 
      // buttonSeedingOngoing
      // 
      this.buttonSeedingOngoing.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonSeedingOngoing.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.buttonSeedingOngoing.Location = new System.Drawing.Point(3, 46);
      this.buttonSeedingOngoing.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
      this.buttonSeedingOngoing.Name = "buttonSeedingOngoing";
      this.buttonSeedingOngoing.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
      this.buttonSeedingOngoing.Size = new System.Drawing.Size(224, 44);
      this.buttonSeedingOngoing.TabIndex = 1;
      this.buttonSeedingOngoing.Text = "Seeding in progress";
      this.buttonSeedingOngoing.UseVisualStyleBackColor = true;
      this.buttonSeedingOngoing.Click += new System.EventHandler(this.buttonSeedingOngoing_Click);
      // 
      // labelSeedingOngoing
      // 
      this.labelSeedingOngoing.AutoSize = true;
      this.labelSeedingOngoing.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelSeedingOngoing.Location = new System.Drawing.Point(233, 40);
      this.labelSeedingOngoing.Name = "labelSeedingOngoing";
      this.labelSeedingOngoing.Padding = new System.Windows.Forms.Padding(3, 9, 0, 0);
      this.labelSeedingOngoing.Size = new System.Drawing.Size(379, 56);
      this.labelSeedingOngoing.TabIndex = 2;
      this.labelSeedingOngoing.Text = "Waiting for completion of cloud vendor's seeding process.";
      // 
      // buttonSeedingCompleted
      // 
      this.buttonSeedingCompleted.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.buttonSeedingCompleted.Location = new System.Drawing.Point(3, 102);
      this.buttonSeedingCompleted.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
      this.buttonSeedingCompleted.Name = "buttonSeedingCompleted";
      this.buttonSeedingCompleted.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
      this.buttonSeedingCompleted.Size = new System.Drawing.Size(224, 44);
      this.buttonSeedingCompleted.TabIndex = 3;
      this.buttonSeedingCompleted.Text = "Seeding completed";
      this.buttonSeedingCompleted.UseVisualStyleBackColor = true;
      this.buttonSeedingCompleted.Click += new System.EventHandler(this.buttonSeedingCompleted_Click);
      // 
      // labelSeedingCompleted
      // 
      this.labelSeedingCompleted.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelSeedingCompleted.Location = new System.Drawing.Point(233, 96);
      this.labelSeedingCompleted.Name = "labelSeedingCompleted";
      this.labelSeedingCompleted.Padding = new System.Windows.Forms.Padding(3, 9, 0, 0);
      this.labelSeedingCompleted.Size = new System.Drawing.Size(379, 56);
      this.labelSeedingCompleted.TabIndex = 4;
      this.labelSeedingCompleted.Text = "Cloud vendor has advised that seeding was successfully completed.";
      // 
      // buttonSeedingFailed
      // 
      this.buttonSeedingFailed.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.buttonSeedingFailed.Location = new System.Drawing.Point(3, 158);
      this.buttonSeedingFailed.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
      this.buttonSeedingFailed.Name = "buttonSeedingFailed";
      this.buttonSeedingFailed.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
      this.buttonSeedingFailed.Size = new System.Drawing.Size(224, 44);
      this.buttonSeedingFailed.TabIndex = 5;
      this.buttonSeedingFailed.Text = "Stop seeding";
      this.buttonSeedingFailed.UseVisualStyleBackColor = true;
      this.buttonSeedingFailed.Click += new System.EventHandler(this.buttonSeedingFailed_Click);
      // 
      // labelSeedingFailed
      // 
      this.labelSeedingFailed.AutoSize = true;
      this.labelSeedingFailed.Location = new System.Drawing.Point(233, 152);
      this.labelSeedingFailed.Name = "labelSeedingFailed";
      this.labelSeedingFailed.Padding = new System.Windows.Forms.Padding(3, 9, 0, 0);
      this.labelSeedingFailed.Size = new System.Drawing.Size(3, 22);
      this.labelSeedingFailed.TabIndex = 6;
      // 
      // CompleteSeedingForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(644, 249);
      this.Controls.Add(this.tablePanel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "CompleteSeedingForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.tablePanel.ResumeLayout(false);
      this.tablePanel.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private void buttonSeedingOngoing_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Async so the vendor check does not block the UI thread; the form stays usable for the
    /// outcome message.
    /// </summary>
    private async void buttonSeedingCompleted_Click(object sender, EventArgs e)
    {
      CloudDestinationBase cloudDestination = job.GetCloudDestination();
      SeedingProgress prog = cloudDestination.GetSeedingProgress();

      try
      {
        // Shows wait cursor while we check with the cloud vendor
        Cursor = Cursors.WaitCursor;

        // Notify cloud provider seeding is complete
        bool ok = await cloudDestination.ActivateSeededToCloudBackupAsync(prog.Id, CancellationToken.None);
        // On false, the form stays open so the user can retry or pick another option.
        if (ok == true)
        {
          // Stage, suspension and daemon update happen only after the vendor confirms activation.
          prog.Stage = SeedingStage.SeedingCompleted;
          job.Suspended = false;
          FlexibleBADaemonProxy.Instance.Jobs.UpdateJob(job);

          string txt = lsSeedingCompleted.FormatWith(job.Name);
          MessageBox.Show(this, txt, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);

          // OK tells the caller that seeding finished; the ongoing button yields Cancel and the
          // failure path Abort.
          this.DialogResult = DialogResult.OK;
          this.Close();
        }
        else
        {
          string txt = lsSeedingNotCompleted.FormatWith(job.Name);
          MessageBox.Show(this, txt, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }
      }
      catch (Exception ex)
      {
        // The exception is turned into text naming the destination, logged and shown; the job
        // stays suspended and the form open.
        string txt = CloudDestinationBase.GetExceptionError(ex, cloudDestination.ToString());
        EventLog.LogError(ErrorLevel.Error, nameof(CompleteSeedingForm), string.Empty, "Completing Seeding Error", txt);
        MessageBox.Show(this, txt, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      finally
      {
        // Runs on success, on the early returns and after an exception, so the wait cursor never
        // sticks.
        Cursor = this.DefaultCursor;
      }
    }

    private void buttonSeedingFailed_Click(object sender, EventArgs e)
    {
      string txt = lsSeedingFailedConfirmation.FormatWith(job.Name);
      // Only Yes proceeds; No or Cancel leaves the job and the form untouched.
      if (DialogResult.Yes == MessageBox.Show(this, txt, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
      {
        job.GetCloudDestination().GetSeedingProgress().Stage = SeedingStage.SeedingFailed;
        job.Suspended = false;
        FlexibleBADaemonProxy.Instance.Jobs.UpdateJob(job);

        this.DialogResult = DialogResult.Abort;
        this.Close();
      }
    }

    private void UpdateUI()
    {
      // GetCloudDestination yields null for a non-cloud destination and GetSeeding yields null
      // when it cannot be seeded, so each link is checked before enabling.
      bool isActive = (job != null && job.GetCloudDestination() != null && job.GetCloudDestination().GetSeeding() != null);
      tablePanel.Enabled = isActive;

      // Otherwise the header keeps its designer or localized text.
      if (isActive)
        linkHeader.Text = lsTitleText.FormatWith(job.Name);
    }
  }
}
