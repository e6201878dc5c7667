/*
 * A settings panel that edits a SchOptNumWeeks: the number of weeks in the backup pool, the date
 * the first week starts and a weekly day. The constructor that takes a setting keeps it; LoadMe
 * copies its values into the child controls and SaveMe writes them back. Edits to the week count
 * or start date set HasChanged through one shared handler. The designer leaves the panel disabled
 * until LoadMe runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.BA.Help;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// Summary description for NumWeeksControl.
	/// </summary>
	[SettingContext("Option section appearing for some schemes for portable destinations, allowing user to customise how many weeks of backups the scheme captures",
		"JS_schd_weekbackuppool.jpg")]
	public class NumWeeksControl : WelmeVio.Windows.Forms.Components.ExpandableSettingControl
	{
		/// <summary>
		/// Set only by the constructor that takes a setting; the parameterless constructor leaves
		/// it null, and LoadMe and SaveMe both read it.
		/// </summary>
		private SchOptNumWeeks setting;  
        /// <summary>
        /// Each attribute names a target, such as a control and its property, that receives the
        /// static string below during localization.
        /// </summary>
        [TargetedLocalizedSetting(new string[2] { "lblNumWeeks", "Text" })]
        protected static string lsLblNumWeeksText = "Number of weeks in your backup pool:"; 
        [TargetedLocalizedSetting(new string[2] { "lblStart", "Text" })]
        protected static string lsLblStartText = "Start the first week of backups on this date:";      
        [TargetedLocalizedSetting(new string[1] { "TitleText" })]
        protected static string lsTitleText = "Number of weeks in backup pool";
        [TargetedLocalizedSetting(new string[2] { "lblExplanation", "Text" })]
        protected static string lsLblExplanationText = "This scheme allows you to have backups that go back in history a number of weeks.";
		System.Windows.Forms.Label lblExplanation;
		System.Windows.Forms.Label lblNumWeeks;
		System.Windows.Forms.NumericUpDown numWeeks;
		System.Windows.Forms.Label lblStart;
		System.Windows.Forms.DateTimePicker dtpStart;
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.ArchiveDayWeeklyControl archiveDayWeeklyControl1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public NumWeeksControl()
		{
			this.InitializeComponent();

			//Localize the controls on the user control for correct font on different operating systems
			LocalizedSettings.LocalizeControl(this, typeof(NumWeeksControl));

			// Display Help Icon
			HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.schedule);
		}
        
		public NumWeeksControl(SchOptNumWeeks setting)
		{
			this.InitializeComponent();

			//Localize the controls on the user control for correct font on different operating systems
			LocalizedSettings.LocalizeControl(this, typeof(NumWeeksControl));

			// Display Help Icon
			HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.schedule);

			this.setting = setting;
			
			// Only hides or shows the day picker; SaveMe still writes WeeklyDay either way.
			if(setting.HasWeekly)
			{
				archiveDayWeeklyControl1.Visible = true;
			}
			else
			{
				archiveDayWeeklyControl1.Visible = false;
			}
			
		}
   
        public override void LoadMe()
		{
			// Undoes the Enabled = false set in InitializeComponent.
			this.Enabled = true;

			// NumericUpDown throws if the value is outside its Minimum and Maximum (1 to 53 here).
			// Where a value differs from what is shown, these assignments raise ValueChanged and
			// so set HasChanged.
			numWeeks.Value = setting.NumWeeks;
			dtpStart.Value = setting.StartDateTime;
			archiveDayWeeklyControl1.Value = setting.WeeklyDay;
	
			base.LoadMe();
		}

		public override void SaveMe()
		{
			// The designer range keeps this between 1 and 53; the cast drops any fraction of the
			// decimal.
			setting.NumWeeks = (int)numWeeks.Value;
			setting.StartDateTime = dtpStart.Value;
			setting.WeeklyDay = archiveDayWeeklyControl1.Value;

			base.SaveMe ();
		}
			 
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            this.lblExplanation = new System.Windows.Forms.Label();
            this.lblNumWeeks = new System.Windows.Forms.Label();
            this.numWeeks = new System.Windows.Forms.NumericUpDown();
            this.lblStart = new System.Windows.Forms.Label();
            this.dtpStart = new System.Windows.Forms.DateTimePicker();
            this.archiveDayWeeklyControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.ArchiveDayWeeklyControl();
            this.titlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numWeeks)).BeginInit();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(520, 31);
            this.titlePanel.TabIndex = 6;
            // 
            // separator1
            // 
            this.separator1.Size = new System.Drawing.Size(520, 2);
            this.separator1.SWidth = 520;
            // 
            // lblExplanation
            // 
            this.lblExplanation.AutoSize = true;
            this.lblExplanation.Location = new System.Drawing.Point(30, 45);
            this.lblExplanation.Name = "lblExplanation";
            this.lblExplanation.Size = new System.Drawing.Size(408, 13);
            this.lblExplanation.TabIndex = 0;
            this.lblExplanation.Text = "This scheme allows you to have backups that go back in history a number of weeks" +
                ".";
            // 
            // lblNumWeeks
            // 
            this.lblNumWeeks.AutoSize = true;
            this.lblNumWeeks.Location = new System.Drawing.Point(30, 79);
            this.lblNumWeeks.Name = "lblNumWeeks";
            this.lblNumWeeks.Size = new System.Drawing.Size(190, 13);
            this.lblNumWeeks.TabIndex = 1;
            this.lblNumWeeks.Text = "Number of weeks in your backup pool:";
            // 
            // numWeeks
            // 
            this.numWeeks.Location = new System.Drawing.Point(285, 75);
            this.numWeeks.Maximum = new System.Decimal(new int[] {
            53,
            0,
            0,
            0});
            this.numWeeks.Minimum = new System.Decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numWeeks.Name = "numWeeks";
            this.numWeeks.Size = new System.Drawing.Size(49, 21);
            this.numWeeks.TabIndex = 2;
            this.numWeeks.Value = new System.Decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numWeeks.ValueChanged += new System.EventHandler(this.control_ValueChanged);
            // 
            // lblStart
            // 
            this.lblStart.AutoSize = true;
            this.lblStart.Location = new System.Drawing.Point(30, 104);
            this.lblStart.Name = "lblStart";
            this.lblStart.Size = new System.Drawing.Size(219, 13);
            this.lblStart.TabIndex = 3;
            this.lblStart.Text = "Start the first week of backups on this date:";
            // 
            // dtpStart
            // 
            this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpStart.Location = new System.Drawing.Point(285, 100);
            this.dtpStart.Name = "dtpStart";
            this.dtpStart.Size = new System.Drawing.Size(105, 21);
            this.dtpStart.TabIndex = 4;
            this.dtpStart.ValueChanged += new System.EventHandler(this.control_ValueChanged);
            // 
            // archiveDayWeeklyControl1
            // 
            this.archiveDayWeeklyControl1.BackColor = System.Drawing.Color.Transparent;
            this.archiveDayWeeklyControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.archiveDayWeeklyControl1.Location = new System.Drawing.Point(30, 125);
            this.archiveDayWeeklyControl1.Name = "archiveDayWeeklyControl1";
            this.archiveDayWeeklyControl1.ScrollLocked = false;
            this.archiveDayWeeklyControl1.Size = new System.Drawing.Size(380, 26);
            this.archiveDayWeeklyControl1.TabIndex = 6;
            this.archiveDayWeeklyControl1.Value = System.DayOfWeek.Monday;
            // 
            // NumWeeksControl
            // 
            this.Controls.Add(this.archiveDayWeeklyControl1);
            this.Controls.Add(this.lblExplanation);
            this.Controls.Add(this.numWeeks);
            this.Controls.Add(this.dtpStart);
            this.Controls.Add(this.lblStart);
            this.Controls.Add(this.lblNumWeeks);
            this.Enabled = false;
            this.HelpVisible = true;
            this.Name = "NumWeeksControl";
            this.Size = new System.Drawing.Size(520, 170);
            this.TitleText = "Number of weeks in backup pool";
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.Controls.SetChildIndex(this.lblNumWeeks, 0);
            this.Controls.SetChildIndex(this.lblStart, 0);
            this.Controls.SetChildIndex(this.dtpStart, 0);
            this.Controls.SetChildIndex(this.numWeeks, 0);
            this.Controls.SetChildIndex(this.lblExplanation, 0);
            this.Controls.SetChildIndex(this.archiveDayWeeklyControl1, 0);
            this.titlePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numWeeks)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Wired to numWeeks and dtpStart only; changing the weekly day does not reach this
		/// handler.
		/// </summary>
		private void control_ValueChanged(object sender, System.EventArgs e)
		{
			HasChanged = true;
		}   
	}
}
