/*
 * Edits how many disks a portable backup scheme rotates for daily, weekly and monthly backups,
 * plus the date the first week starts. The pool-size setting and the scheme come in through the
 * constructor. LoadMe copies the setting into three spinners and a date picker, hides the rows for
 * periods the setting does not allow, and then recomputes the red warnings. The spinner handlers
 * mark the section as changed and refresh the warnings, and the date handler only marks it
 * changed. SaveMe writes the values back and then rebuilds the scheme's default schedule, and
 * ToExpandableControl wraps the panel in a titled section with a help entry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Portable;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// Summary description for DiskQuantitiesControl.
	/// </summary>
	[SettingContext("Selection of the number of disks to use per day/week/month for portable schemes, shown in the destination tab",
		"JS_destexthdd_backuppool.jpg")]
	public sealed class DiskQuantitiesControl : AutosizingSettingContainer, WelmeVio.Windows.Forms.Components.ISaveLoadableEndPoint
	{
		/// <summary>
		/// Holds the counts, the start date and the AllowDaily, AllowWeekly and AllowMonthly flags.
		/// LoadMe and DisplayWarningMessages read it, and SaveMe writes it.
		/// </summary>
		SchOptHardDrivePoolSize setting;
        /// <summary>
        /// Used only by SaveMe, which asks the scheme to rebuild its default schedule after the new
        /// values are stored.
        /// </summary>
        BackupScheme scheme;
		System.Windows.Forms.Label lblDailyNumber;
		System.Windows.Forms.Label lblWeeklyNumber;
		System.Windows.Forms.Label lblMonthlyNumber;
		System.Windows.Forms.NumericUpDown numDaily;
		System.Windows.Forms.NumericUpDown numWeekly;
		System.Windows.Forms.NumericUpDown numMonthly;
		WelmeVio.Windows.Forms.Components.WarningLabel warningDaily;
		WelmeVio.Windows.Forms.Components.WarningLabel warningWeekly;
		WelmeVio.Windows.Forms.Components.WarningLabel warningMonthly;
		System.Windows.Forms.DateTimePicker dtpStart;
		System.Windows.Forms.Label lblStart;
        /// <summary>
        /// Each attribute names a control and one of its properties, such as lblDailyNumber and
        /// Text. The string below it repeats the English text that InitializeComponent gives that
        /// control.
        /// </summary>
        [TargetedLocalizedSetting(new string[2] { "label1", "Text" })]
        private static string lsLabel1Text = "How many disks do you have for your backups?";
        [TargetedLocalizedSetting(new string[2] { "lblDailyNumber", "Text" })]
        private static string lsLblDailyNumberText = "Number of disks for daily backups:";
        [TargetedLocalizedSetting(new string[2] { "lblWeeklyNumber", "Text" })]
        private static string lsLblWeeklyNumberText = "Number of disks for weekly backups:";
        [TargetedLocalizedSetting(new string[2] { "lblMonthlyNumber", "Text" })]
        private static string lsLblMonthlyNumberText = "Number of disks for monthly backups:";
        [TargetedLocalizedSetting(new string[2] { "warningDaily", "Text" })]
        private static string lsWarningDailyText = "We recommend at least 2";
        [TargetedLocalizedSetting(new string[2] { "warningWeekly", "Text" })]
        private static string lsWarningWeeklyText = "We recommend at least 2";
        [TargetedLocalizedSetting(new string[2] { "warningMonthly", "Text" })]
        private static string lsWarningMonthlyText = "We recommend at least 2";
        [TargetedLocalizedSetting(new string[2] { "lblStart", "Text" })]
        private static string lsLblStartText = "Start the first week of backups on this date:";
        /// <summary>
        /// This string has no target control. ToExpandableControl passes it as the section title.
        /// </summary>
        [LocalizedSetting]
        private static string lsOptionsTitle = "Number of disks in your backup pool";

        System.Windows.Forms.Label label1;
        System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// showStartDate only hides the start-date row. SaveMe still writes dtpStart.Value back to
		/// the setting either way.
		/// </summary>
		public DiskQuantitiesControl(SchOptHardDrivePoolSize poolSize, BackupScheme scheme, bool showStartDate)
		{
			// InitializeComponent has to run first, because the localization call and the
			// visibility change below use the controls it creates.
			InitializeComponent();

			//Localize the controls on the user control for correct font on different operating systems
			LocalizedSettings.LocalizeControl(this, typeof(DiskQuantitiesControl));

			this.setting = poolSize;
            this.scheme = scheme;

			//If we don't need to use the start date then hide the appropriate controls
			if (!showStartDate)
			{
				// Nothing else in this control sets these two back to visible, so the start-date
				// row stays hidden for the life of the instance.
				lblStart.Visible = dtpStart.Visible = false;
			}
		}

		/// <summary>
		/// The help entry is picked by the runtime type name of engineCapabilities. Any other type
		/// leaves helpdict empty.
		/// </summary>
		public ExpandableSettingControl ToExpandableControl(object engineCapabilities)
		{
            string helpdict = String.Empty;

            // Only the simple type name is compared. For example, an instance of a class named
            // ZipEngineCapabilities gives "ZipEngineCapabilities" and so selects zipOptions,
            // whatever namespace that class is in.
            string enginecapabilities = engineCapabilities.GetType().Name;

            if (enginecapabilities == "FileCopyEngineCapabilities") 
            {
                helpdict = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.replicationOptions);
            }

            if (enginecapabilities == "WinImageEngineCapabilities")
            {
                helpdict = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.imagingOptions);
            }

            if (enginecapabilities == "ZipEngineCapabilities")
            {
                helpdict = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.zipOptions);
            }

			return ExpandableSettingControl.Create(this, lsOptionsTitle, true, PositionPriority.SuperceedingOnly, helpdict);
		}


		/// <summary>
		/// Called to fill the controls from the setting. Assigning values here raises ValueChanged,
		/// so HasChanged is set and the warnings are recomputed before base.LoadMe runs.
		/// </summary>
		public override void LoadMe()
		{
			// The designer creates the control with Enabled set to false, so it only becomes
			// usable once a load has run.
			this.Enabled = true;                      

            // The minimums are lowered to 0 before the values are assigned. A stored count of 0
            // would otherwise fall below the range and make NumericUpDown throw
            // ArgumentOutOfRangeException. The maximum is left at its default.
            this.numDaily.Minimum = this.numWeekly.Minimum = this.numMonthly.Minimum = 0;

			numDaily.Value = setting.NumDaily;
			numWeekly.Value = setting.NumWeekly;
			numMonthly.Value = setting.NumMonthly;
			// DateTimePicker throws if the stored date falls outside its MinDate and MaxDate.
			dtpStart.Value = setting.StartDateTime;

			// Hides the rows for periods the scheme does not use. The warnings shown here are then
			// recalculated by PrepareInitialDisplay.
			numDaily.Visible = lblDailyNumber.Visible = warningDaily.Visible = setting.AllowDaily;
			numWeekly.Visible = lblWeeklyNumber.Visible = warningWeekly.Visible = setting.AllowWeekly;
			numMonthly.Visible = lblMonthlyNumber.Visible = warningMonthly.Visible = setting.AllowMonthly;

			PrepareInitialDisplay();

			ResizeControl();

			base.LoadMe();
		}


		/// <summary>
		/// All four values are written before the schedule is rebuilt, so CreateDefaultSchedule
		/// sees the new counts and start date.
		/// </summary>
		public override void SaveMe()
		{
			// The decimal value is cut to int. The spinners have no decimal places, so a value
			// such as 3 becomes 3.
			setting.NumDaily = (int)numDaily.Value;
			// The spinners have no minimum of 0 until LoadMe lowers it, so a save without a prior
			// load uses the designer defaults.
			setting.NumWeekly = (int)numWeekly.Value;
			setting.NumMonthly = (int)numMonthly.Value;
			setting.StartDateTime = dtpStart.Value;

			base.SaveMe();
            // Runs on every save, even when nothing changed.
            scheme.CreateDefaultSchedule();
		}

		private void ResizeControl()
		{

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// InitializeComponent never assigns components, so it can be null here, and this
				// check guards that case.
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
            this.lblDailyNumber = new System.Windows.Forms.Label();
            this.lblWeeklyNumber = new System.Windows.Forms.Label();
            this.lblMonthlyNumber = new System.Windows.Forms.Label();
            this.numDaily = new System.Windows.Forms.NumericUpDown();
            this.numWeekly = new System.Windows.Forms.NumericUpDown();
            this.numMonthly = new System.Windows.Forms.NumericUpDown();
            this.warningDaily = new WelmeVio.Windows.Forms.Components.WarningLabel();
            this.warningWeekly = new WelmeVio.Windows.Forms.Components.WarningLabel();
            this.warningMonthly = new WelmeVio.Windows.Forms.Components.WarningLabel();
            this.dtpStart = new System.Windows.Forms.DateTimePicker();
            this.lblStart = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.numDaily)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numWeekly)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMonthly)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDailyNumber
            // 
            this.lblDailyNumber.AutoSize = true;
            this.lblDailyNumber.Location = new System.Drawing.Point(15, 22);
            this.lblDailyNumber.Margin = new System.Windows.Forms.Padding(15, 6, 3, 0);
            this.lblDailyNumber.Name = "lblDailyNumber";
            this.lblDailyNumber.Size = new System.Drawing.Size(171, 13);
            this.lblDailyNumber.TabIndex = 1;
            this.lblDailyNumber.Text = "Number of disks for daily backups:";
            // 
            // lblWeeklyNumber
            // 
            this.lblWeeklyNumber.AutoSize = true;
            this.lblWeeklyNumber.Location = new System.Drawing.Point(15, 49);
            this.lblWeeklyNumber.Margin = new System.Windows.Forms.Padding(15, 6, 3, 0);
            this.lblWeeklyNumber.Name = "lblWeeklyNumber";
            this.lblWeeklyNumber.Size = new System.Drawing.Size(182, 13);
            this.lblWeeklyNumber.TabIndex = 4;
            this.lblWeeklyNumber.Text = "Number of disks for weekly backups:";
            // 
            // lblMonthlyNumber
            // 
            this.lblMonthlyNumber.AutoSize = true;
            this.lblMonthlyNumber.Location = new System.Drawing.Point(15, 76);
            this.lblMonthlyNumber.Margin = new System.Windows.Forms.Padding(15, 6, 3, 0);
            this.lblMonthlyNumber.Name = "lblMonthlyNumber";
            this.lblMonthlyNumber.Size = new System.Drawing.Size(187, 13);
            this.lblMonthlyNumber.TabIndex = 7;
            this.lblMonthlyNumber.Text = "Number of disks for monthly backups:";
            // 
            // numDaily
            // 
            this.numDaily.Location = new System.Drawing.Point(240, 19);
            this.numDaily.Name = "numDaily";
            this.numDaily.Size = new System.Drawing.Size(55, 21);
            this.numDaily.TabIndex = 2;
            this.numDaily.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numDaily.ValueChanged += new System.EventHandler(this.numDaily_ValueChanged);
            // 
            // numWeekly
            // 
            this.numWeekly.Location = new System.Drawing.Point(240, 46);
            this.numWeekly.Name = "numWeekly";
            this.numWeekly.Size = new System.Drawing.Size(55, 21);
            this.numWeekly.TabIndex = 5;
            this.numWeekly.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numWeekly.ValueChanged += new System.EventHandler(this.numWeekly_ValueChanged);
            // 
            // numMonthly
            // 
            this.numMonthly.Location = new System.Drawing.Point(240, 73);
            this.numMonthly.Name = "numMonthly";
            this.numMonthly.Size = new System.Drawing.Size(55, 21);
            this.numMonthly.TabIndex = 8;
            this.numMonthly.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numMonthly.ValueChanged += new System.EventHandler(this.numMonthly_ValueChanged);
            // 
            // warningDaily
            // 
            this.warningDaily.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.warningDaily.AutoSize = true;
            this.warningDaily.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.warningDaily.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningDaily.ForeColor = System.Drawing.Color.Red;
            this.warningDaily.Location = new System.Drawing.Point(301, 19);
            this.warningDaily.Name = "warningDaily";
            this.warningDaily.Size = new System.Drawing.Size(271, 20);
            this.warningDaily.TabIndex = 3;
            this.warningDaily.Text = "We recommend at least 2";
            this.warningDaily.Visible = false;
            // 
            // warningWeekly
            // 
            this.warningWeekly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.warningWeekly.AutoSize = true;
            this.warningWeekly.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.warningWeekly.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningWeekly.ForeColor = System.Drawing.Color.Red;
            this.warningWeekly.Location = new System.Drawing.Point(301, 46);
            this.warningWeekly.Name = "warningWeekly";
            this.warningWeekly.Size = new System.Drawing.Size(271, 20);
            this.warningWeekly.TabIndex = 6;
            this.warningWeekly.Text = "We recommend at least 2";
            this.warningWeekly.Visible = false;
            // 
            // warningMonthly
            // 
            this.warningMonthly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.warningMonthly.AutoSize = true;
            this.warningMonthly.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.warningMonthly.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningMonthly.ForeColor = System.Drawing.Color.Red;
            this.warningMonthly.Location = new System.Drawing.Point(301, 73);
            this.warningMonthly.Name = "warningMonthly";
            this.warningMonthly.Size = new System.Drawing.Size(271, 20);
            this.warningMonthly.TabIndex = 9;
            this.warningMonthly.Text = "We recommend at least 2";
            this.warningMonthly.Visible = false;
            // 
            // dtpStart
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.dtpStart, 2);
            this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpStart.Location = new System.Drawing.Point(240, 100);
            this.dtpStart.Name = "dtpStart";
            this.dtpStart.Size = new System.Drawing.Size(90, 21);
            this.dtpStart.TabIndex = 11;
            this.dtpStart.Value = new System.DateTime(2006, 9, 10, 9, 29, 0, 0);
            this.dtpStart.ValueChanged += new System.EventHandler(this.dtpStart_ValueChanged);
            // 
            // lblStart
            // 
            this.lblStart.AutoSize = true;
            this.lblStart.Location = new System.Drawing.Point(15, 104);
            this.lblStart.Margin = new System.Windows.Forms.Padding(15, 7, 3, 0);
            this.lblStart.Name = "lblStart";
            this.lblStart.Size = new System.Drawing.Size(219, 13);
            this.lblStart.TabIndex = 10;
            this.lblStart.Text = "Start the first week of backups on this date:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label1, 3);
            this.label1.ForeColor = System.Drawing.Color.DarkBlue;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(235, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "How many disks do you have for your backups?";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.warningDaily, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.warningWeekly, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.warningMonthly, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.dtpStart, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblDailyNumber, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblStart, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblWeeklyNumber, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblMonthlyNumber, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.numMonthly, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.numWeekly, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.numDaily, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(575, 124);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // DiskQuantitiesControl
            // 
            this.AllowAutoResize = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Enabled = false;
            this.Name = "DiskQuantitiesControl";
            this.ResizeMargin = 15;
            this.Size = new System.Drawing.Size(578, 125);
            ((System.ComponentModel.ISupportInitialize)(this.numDaily)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numWeekly)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMonthly)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// A change to any one count re-evaluates all three warnings, not only its own, because
		/// DisplayWarningMessages sets every warning's visibility.
		/// </summary>
		private void numDaily_ValueChanged(object sender, System.EventArgs e)
		{
			HasChanged = true;
			DisplayWarningMessages();
		}

		private void numWeekly_ValueChanged(object sender, System.EventArgs e)
		{
			HasChanged = true;
			DisplayWarningMessages();
		}

		private void numMonthly_ValueChanged(object sender, System.EventArgs e)
		{
			HasChanged = true;
			DisplayWarningMessages();
		}

		/// <summary>
		/// The start date has no bearing on the warnings, so only the change flag is set.
		/// </summary>
		private void dtpStart_ValueChanged(object sender, System.EventArgs e)
		{
			HasChanged = true;	
		}

		/// <summary>
		/// A warning shows only for a period the scheme allows and only when its count is 0 or 1.
		/// For example, weekly = 1 with AllowWeekly set shows warningWeekly, while daily = 1 with
		/// AllowDaily false shows nothing.
		/// </summary>
		private void DisplayWarningMessages()
		{
			// Visibility is recomputed from scratch each time, so this call also overrides the
			// visibility LoadMe gave the warning. For example, with AllowDaily true, a count of 0
			// gives 0 < 2 and shows the warning, while a count of 2 hides it.
			warningDaily.Visible = setting.AllowDaily && numDaily.Value < 2;
			warningWeekly.Visible = setting.AllowWeekly && numWeekly.Value < 2;
			warningMonthly.Visible = setting.AllowMonthly && numMonthly.Value < 2;
		}

		/// <summary>
		/// Brings the warnings in line with the loaded counts, so a stored value of 1 shows its
		/// warning straight away.
		/// </summary>
		private void PrepareInitialDisplay()
		{
			DisplayWarningMessages();
		}
	}
}
