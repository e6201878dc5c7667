/*
 * A WinForms user control that shows the state of one Exmerge job. Assigning a progress object
 * copies its text fields into labels, parses a percentage out of the progress text to drive the
 * progress bar, and locks the view into a finished state once the job reports completion. The
 * cancel button asks the daemon proxy to cancel the execution identified by the most recently
 * assigned progress. Caption texts come from static localized settings, which the constructor
 * applies after the designer code has built the controls.
 */
namespace WelmeVio.BA.Exmerge
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using WelmeVio.BA.Activities;
	using WelmeVio.BA.Daemons.Core;
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using WelmeVio.Windows.Forms.Components;

	/// <summary>
	/// Progress Detail view of Exmerge activity
	/// </summary>
	[SettingContext("Dynamic text used when running an ntbackup job, and displayed in the monitor", "MC_tm_mo_completejob.jpg")]
	[IgnoreLocalizedSettings]
	[Serializable]
	public class ExmergeProgressDetail : UserControl, IActivityDetail, IUseBAProxy
	{
		#region Localized Settings
		
		/// <summary>
		/// Each attribute names a designer control and its Text property, and the string beside it
		/// is the default caption, matching the text set in InitializeComponent.
		/// </summary>
		[TargetedLocalizedSettingAttribute("lblPeriodCaption", "Text")]
		protected static string lsLblPeriodCaptionText = "Period:";

		[TargetedLocalizedSettingAttribute("lblServerCaption", "Text")]
		protected static string lsLblServerCaptionText = "Server:";

		[TargetedLocalizedSettingAttribute("lblProgressCaption", "Text")]
		protected static string lsLblProgressCaptionText = "Progress:";

		[TargetedLocalizedSettingAttribute("lblCopyStartedLabel", "Text")]
		protected static string lsLblCopyStartedLabelText = "Copy started at:";

		[TargetedLocalizedSettingAttribute("cancelButton", "Text")]
		protected static string lsCancelButtonText = "&Cancel backup";

		[TargetedLocalizedSettingAttribute("lblFailuresCaptions", "Text")]
		protected static string lsLblFailuresCaptionsText = "Failures:";

		[TargetedLocalizedSettingAttribute("lblSuccessesCaption", "Text")]
		protected static string lsLblSuccessesCaptionText = "Successes:";

		[TargetedLocalizedSettingAttribute("lblTimeElapsedCaption", "Text")]
		protected static string lsLblTimeElapsedCaptionText = "Elapsed time:";
		#endregion

		/// <summary>
		/// Holds the most recently assigned snapshot. It stays null until an ExmergeProgress is
		/// assigned, and the cancel button does nothing while it is null.
		/// </summary>
		private ExmergeProgress progress = null;
		/// <summary>
		/// This is an optional override. While it is null, BAProxy falls back to the shared
		/// Instance.
		/// </summary>
		private FlexibleBADaemonProxy baProxy;
		/// <summary>
		/// Initializes a new instance of the ExmergeProgressDetail class.
		/// </summary>
		public ExmergeProgressDetail()
		{
			InitializeComponent();
			// This must run after InitializeComponent, because the controls named by the localized
			// setting attributes only exist once the designer code has created them.
			LocalizedSettings.LocalizeControl(this, typeof (ExmergeProgressDetail));
		}
		/// <summary>
		/// Sets activity details for this view.
		/// </summary>
		public object ActivityDetail
		{
			set
			{
				// A value of any other type, or null, clears the stored progress without touching
				// the labels, so the view keeps showing stale text and cancel stops working.
				this.progress = value as ExmergeProgress;
				if(this.progress != null)
				{
					this.Update(this.progress);
				}
			}
		}

		/// <summary>
		/// Gets or sets a FlexibleBADaemonProxy to use.
		/// </summary>
		public FlexibleBADaemonProxy BAProxy
		{
			get{ return this.baProxy ?? FlexibleBADaemonProxy.Instance; }
			set{ this.baProxy = value; }
		}

		private void Update(ExmergeProgress progress)
		{
			this.lblServer.Text = progress.serverName;
			this.lblPeriod.Text = progress.period;			
			this.lblCopyStarted.Text = progress.copyStartTime;
			this.lblTimeElapsed.Text = progress.elapsedTime;
			this.lblProcessStatistics.Text = progress.progress;			
			this.lblSuccesses.Text = progress.successes;
			this.lblFailures.Text = progress.failures;
			this.lblAbortMessage.Text = progress.abortMessage;			

			try
			{
				// Takes the text between the first '(' and the next '%'. For example, "120 of 400
				// (30%)" gives "30", which puts the bar at 30. A missing '(', non-numeric text, a
				// null progress string or a value outside the bar's range each throw, and the
				// empty catch leaves the bar at its previous value.
				string percentStr = progress.progress.Split('(')[1].Split('%')[0];
				int percent = int.Parse(percentStr);
				this.progressBar.Value = percent;
			}
			catch { }
			
			// This runs after the parse, so a finished job always shows a full bar and blank
			// statistics whatever percentage was parsed. Nothing here re-enables cancel
			// afterwards.
			if (progress.isFinished)
			{				
				this.cancelButton.Enabled = false;
				lblProcessStatistics.Text = string.Empty;
				progressBar.Value = progressBar.Maximum;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer's component container is released only on explicit disposal, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblPeriod;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblPeriodCaption;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblServer;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblServerCaption;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private WelmeVio.Windows.Forms.Components.Separator separator2;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblProgressCaption;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.ProgressBar progressBar;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblCopyStartedLabel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private WelmeVio.Windows.Forms.Components.CortexButton cancelButton;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblCopyStarted;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private WelmeVio.Windows.Forms.Components.Separator separator1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblFailuresCaptions;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblFailures;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblSuccessesCaption;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblSuccesses;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblTimeElapsedCaption;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblProcessStatistics;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblAbortMessage;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label lblTimeElapsed;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblPeriod = new System.Windows.Forms.Label();
			this.lblPeriodCaption = new System.Windows.Forms.Label();
			this.lblServer = new System.Windows.Forms.Label();
			this.lblServerCaption = new System.Windows.Forms.Label();
			this.separator2 = new WelmeVio.Windows.Forms.Components.Separator();
			this.lblProgressCaption = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lblCopyStartedLabel = new System.Windows.Forms.Label();
			this.cancelButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.lblFailuresCaptions = new System.Windows.Forms.Label();
			this.lblFailures = new System.Windows.Forms.Label();
			this.lblSuccessesCaption = new System.Windows.Forms.Label();
			this.lblSuccesses = new System.Windows.Forms.Label();
			this.separator1 = new WelmeVio.Windows.Forms.Components.Separator();
			this.lblTimeElapsedCaption = new System.Windows.Forms.Label();
			this.lblTimeElapsed = new System.Windows.Forms.Label();
			this.lblCopyStarted = new System.Windows.Forms.Label();
			this.lblProcessStatistics = new System.Windows.Forms.Label();
			this.lblAbortMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblPeriod
			// 
			this.lblPeriod.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.lblPeriod.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblPeriod.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblPeriod.Location = new System.Drawing.Point(133, 37);
			this.lblPeriod.Name = "lblPeriod";
			this.lblPeriod.Size = new System.Drawing.Size(210, 16);
			this.lblPeriod.TabIndex = 51;
			this.lblPeriod.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblPeriodCaption
			//
			this.lblPeriodCaption.BackColor = System.Drawing.SystemColors.Control;
			this.lblPeriodCaption.Location = new System.Drawing.Point(12, 37);
			this.lblPeriodCaption.Name = "lblPeriodCaption";
			this.lblPeriodCaption.Size = new System.Drawing.Size(65, 16);
			this.lblPeriodCaption.TabIndex = 50;
			this.lblPeriodCaption.Text = "Period:";
			this.lblPeriodCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblServer
			// 
			this.lblServer.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.lblServer.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblServer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblServer.Location = new System.Drawing.Point(133, 9);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(210, 16);
			this.lblServer.TabIndex = 48;
			this.lblServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblServerCaption
			// 
			this.lblServerCaption.Location = new System.Drawing.Point(12, 9);
			this.lblServerCaption.Name = "lblServerCaption";
			this.lblServerCaption.Size = new System.Drawing.Size(65, 16);
			this.lblServerCaption.TabIndex = 45;
			this.lblServerCaption.Text = "Server:";
			this.lblServerCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// separator2
			// 
			this.separator2.BackColor = System.Drawing.Color.Transparent;
			this.separator2.DarkColor = System.Drawing.Color.DarkGray;
			this.separator2.Enabled = false;
			this.separator2.LeftSpacing = 3;
			this.separator2.LightColor = System.Drawing.Color.LightGray;
			this.separator2.Location = new System.Drawing.Point(3, 63);
			this.separator2.MaximumSize = new System.Drawing.Size(340, 2);
			this.separator2.MinimumSize = new System.Drawing.Size(340, 2);
			this.separator2.Name = "separator2";
			this.separator2.RightSpacing = 3;
			this.separator2.Size = new System.Drawing.Size(340, 2);
			this.separator2.SWidth = 340;
			this.separator2.TabIndex = 59;
			// 
			// lblProgressCaption
			// 
			this.lblProgressCaption.Location = new System.Drawing.Point(12, 167);
			this.lblProgressCaption.Name = "lblProgressCaption";
			this.lblProgressCaption.Size = new System.Drawing.Size(65, 16);
			this.lblProgressCaption.TabIndex = 49;
			this.lblProgressCaption.Text = "Progress:";
			this.lblProgressCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(133, 166);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(210, 18);
			this.progressBar.TabIndex = 42;
			// 
			// lblCopyStartedLabel
			// 
			this.lblCopyStartedLabel.Location = new System.Drawing.Point(12, 78);
			this.lblCopyStartedLabel.Name = "lblCopyStartedLabel";
			this.lblCopyStartedLabel.Size = new System.Drawing.Size(98, 15);
			this.lblCopyStartedLabel.TabIndex = 35;
			this.lblCopyStartedLabel.Text = "Copy started at:";
			this.lblCopyStartedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cancelButton
			// 
			this.cancelButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte) (0)), ((System.Byte) (236)), ((System.Byte) (233)), ((System.Byte) (216)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.cancelButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cancelButton.Location = new System.Drawing.Point(232, 258);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(111, 24);
			this.cancelButton.TabIndex = 69;
			this.cancelButton.Text = "&Cancel backup";
			this.cancelButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cancelButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// lblFailuresCaptions
			// 
			this.lblFailuresCaptions.Location = new System.Drawing.Point(12, 228);
			this.lblFailuresCaptions.Name = "lblFailuresCaptions";
			this.lblFailuresCaptions.Size = new System.Drawing.Size(112, 14);
			this.lblFailuresCaptions.TabIndex = 64;
			this.lblFailuresCaptions.Text = "Failures:";
			this.lblFailuresCaptions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblFailures
			// 
			this.lblFailures.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblFailures.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblFailures.Location = new System.Drawing.Point(133, 228);
			this.lblFailures.Name = "lblFailures";
			this.lblFailures.Size = new System.Drawing.Size(125, 16);
			this.lblFailures.TabIndex = 65;
			this.lblFailures.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblSuccessesCaption
			// 
			this.lblSuccessesCaption.Location = new System.Drawing.Point(12, 203);
			this.lblSuccessesCaption.Name = "lblSuccessesCaption";
			this.lblSuccessesCaption.Size = new System.Drawing.Size(98, 15);
			this.lblSuccessesCaption.TabIndex = 66;
			this.lblSuccessesCaption.Text = "Successes:";
			this.lblSuccessesCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblSuccesses
			// 
			this.lblSuccesses.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.lblSuccesses.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblSuccesses.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblSuccesses.Location = new System.Drawing.Point(133, 202);
			this.lblSuccesses.Name = "lblSuccesses";
			this.lblSuccesses.Size = new System.Drawing.Size(125, 16);
			this.lblSuccesses.TabIndex = 67;
			this.lblSuccesses.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// separator1
			// 
			this.separator1.BackColor = System.Drawing.Color.Transparent;
			this.separator1.DarkColor = System.Drawing.Color.DarkGray;
			this.separator1.Enabled = false;
			this.separator1.LeftSpacing = 3;
			this.separator1.LightColor = System.Drawing.Color.LightGray;
			this.separator1.Location = new System.Drawing.Point(3, 131);
			this.separator1.MaximumSize = new System.Drawing.Size(340, 2);
			this.separator1.MinimumSize = new System.Drawing.Size(340, 2);
			this.separator1.Name = "separator1";
			this.separator1.RightSpacing = 3;
			this.separator1.Size = new System.Drawing.Size(340, 2);
			this.separator1.SWidth = 340;
			this.separator1.TabIndex = 62;
			// 
			// lblTimeElapsedCaption
			// 
			this.lblTimeElapsedCaption.Location = new System.Drawing.Point(12, 103);
			this.lblTimeElapsedCaption.Name = "lblTimeElapsedCaption";
			this.lblTimeElapsedCaption.Size = new System.Drawing.Size(112, 14);
			this.lblTimeElapsedCaption.TabIndex = 2;
			this.lblTimeElapsedCaption.Text = "Elapsed time:";
			this.lblTimeElapsedCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblTimeElapsed
			// 
			this.lblTimeElapsed.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblTimeElapsed.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblTimeElapsed.Location = new System.Drawing.Point(133, 103);
			this.lblTimeElapsed.Name = "lblTimeElapsed";
			this.lblTimeElapsed.Size = new System.Drawing.Size(125, 16);
			this.lblTimeElapsed.TabIndex = 7;
			this.lblTimeElapsed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblCopyStarted
			// 
			this.lblCopyStarted.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.lblCopyStarted.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblCopyStarted.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblCopyStarted.Location = new System.Drawing.Point(133, 77);
			this.lblCopyStarted.Name = "lblCopyStarted";
			this.lblCopyStarted.Size = new System.Drawing.Size(125, 16);
			this.lblCopyStarted.TabIndex = 36;
			this.lblCopyStarted.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblProcessStatistics
			// 
			this.lblProcessStatistics.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.lblProcessStatistics.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblProcessStatistics.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblProcessStatistics.Location = new System.Drawing.Point(15, 140);
			this.lblProcessStatistics.Name = "lblProcessStatistics";
			this.lblProcessStatistics.Size = new System.Drawing.Size(328, 16);
			this.lblProcessStatistics.TabIndex = 68;
			this.lblProcessStatistics.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblAbortMessage
			// 
			this.lblAbortMessage.ForeColor = System.Drawing.Color.Red;
			this.lblAbortMessage.Location = new System.Drawing.Point(12, 258);
			this.lblAbortMessage.Name = "lblAbortMessage";
			this.lblAbortMessage.Size = new System.Drawing.Size(214, 24);
			this.lblAbortMessage.TabIndex = 70;
			this.lblAbortMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ExmergeProgressDetail
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.Controls.Add(this.lblAbortMessage);
			this.Controls.Add(this.lblProcessStatistics);
			this.Controls.Add(this.lblFailuresCaptions);
			this.Controls.Add(this.lblPeriod);
			this.Controls.Add(this.lblFailures);
			this.Controls.Add(this.lblPeriodCaption);
			this.Controls.Add(this.lblSuccessesCaption);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.lblSuccesses);
			this.Controls.Add(this.lblServerCaption);
			this.Controls.Add(this.separator2);
			this.Controls.Add(this.separator1);
			this.Controls.Add(this.lblProgressCaption);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.lblTimeElapsedCaption);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.lblTimeElapsed);
			this.Controls.Add(this.lblCopyStartedLabel);
			this.Controls.Add(this.lblCopyStarted);
			this.Name = "ExmergeProgressDetail";
			this.Size = new System.Drawing.Size(374, 336);
			this.ResumeLayout(false);
		}
		#endregion

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// There is no execution key to cancel until a progress has been assigned.
			if(this.progress != null)
			{
				this.BAProxy.Jobs.CancelJobExecution(this.progress.executionKey);
				// Disabling the button right after the request stops repeated clicks from sending
				// further cancel requests for the same execution.
				this.cancelButton.Enabled = false;
			}
		}

	}
}
