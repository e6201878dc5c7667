/*
 * Shows a backup report's plain-text rendering in a docked rich text box using Courier New, titled
 * with the job name and a date. The parameterless constructor builds and localizes the controls
 * and sets the icon. The report constructor chains to it, then fills in the title and the text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.BA.Core;

namespace WelmeVio.BA.BackupReporting
{
	public class PlainTextReportForm : Form
	{
        [IgnoreTargetedLocalizedSetting("Text")]
		protected static string lsText = "PlainTextReportForm";

		private BackupReport report;
		private RichTextBox rtfLog;
		private System.ComponentModel.IContainer components = null;

		public PlainTextReportForm()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(PlainTextReportForm));
			this.Icon = Properties.Resources.PrineRexReportIcon;
		}

		public PlainTextReportForm(BackupReport report) : this()
		{
			this.report = report;

			DateTime reportDate = this.report.StartDateTime;
			// A start at or before 07:00 is titled with the previous day's date, so a job starting
			// at 02:30 shows the preceding day.
			if (reportDate.TimeOfDay <= new TimeSpan(7, 00, 0))
			{
				reportDate = reportDate.AddDays(-1);
			}
            Text = this.report.JobName + " - " + reportDate.ToString(DateTimeFormats.Formats.LongDateOnly);
			rtfLog.Text = this.report.ToPlainText();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; the base call releases the form's own
			// handle and its controls.
			if( disposing && components != null )
			{
				components.Dispose();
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
			this.rtfLog = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// rtfLog
			// 
			this.rtfLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtfLog.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtfLog.Location = new System.Drawing.Point(0, 0);
			this.rtfLog.Name = "rtfLog";
			this.rtfLog.Size = new System.Drawing.Size(552, 489);
			this.rtfLog.TabIndex = 0;
			this.rtfLog.Text = "";
			// 
			// PlainTextReportForm
			// 
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.ClientSize = new System.Drawing.Size(552, 489);
			this.Controls.Add(this.rtfLog);
			this.Name = "PlainTextReportForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PlainTextReportForm";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
