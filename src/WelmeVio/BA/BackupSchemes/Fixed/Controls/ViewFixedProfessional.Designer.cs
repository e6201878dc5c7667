namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
	/// <summary>
	/// Standard fixed backup scheme view. Fixed media for daily, weekly, monthly, and yearly backups.
	/// </summary>
	[WelmeVio.Settings.SettingContext("Professional fixed destination scheme, used in the wizard and when editing a job", "JS_schd_select_fixed_prof.jpg")]
	public class ViewFixedProfessional : WelmeVio.BA.BackupSchemes.Fixed.Controls.ViewFixedBackupScheme
	{
		public ViewFixedProfessional(string backupFileExtension)
			: base(backupFileExtension)
		{
			InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewFixedProfessional));

			LabelMediaPoolsWithFileExtension(this);

			this.poolControl1.RedrawMe();
			this.poolControl2.RedrawMe();
			this.poolControl3.RedrawMe();
			this.poolControl4.RedrawMe();
			this.poolControl5.RedrawMe();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
		protected static string lsPoolControl1MediaItems_0 = "Tuesday";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
		protected static string lsPoolControl1MediaItems_1 = "Wednesday";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
		protected static string lsPoolControl1MediaItems_2 = "Thursday";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
		protected static string lsPoolControl1MediaItems_3 = "Friday";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl4", "MediaItems", 0)]
		protected static string lsPoolControl4MediaItems_0 = "Quarter 2";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl4", "MediaItems", 1)]
		protected static string lsPoolControl4MediaItems_1 = "Quarter 3";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl4", "MediaItems", 2)]
		protected static string lsPoolControl4MediaItems_2 = "Quarter 4";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 0)]
		protected static string lsPoolControl3MediaItems_0 = "Month 2";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 1)]
		protected static string lsPoolControl3MediaItems_1 = "Month 3";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
		protected static string lsPoolControl2MediaItems_0 = "Week 2";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
		protected static string lsPoolControl2MediaItems_1 = "Week 3";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
		protected static string lsPoolControl2MediaItems_2 = "Week 4";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
		protected static string lsPoolControl2MediaItems_3 = "Week 5";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl5", "MediaItems", 0)]
		protected static string lsPoolControl5MediaItems_0 = "Year";
		

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl4;
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl3;
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl2;
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl5;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.poolControl4 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.poolControl3 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.poolControl2 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.poolControl5 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			((System.ComponentModel.ISupportInitialize)(this.picDirectory1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picServer1)).BeginInit();
			this.SuspendLayout();
			this.poolControl1.AutoBorderColor = true;
			this.poolControl1.BackColor = System.Drawing.Color.FromArgb(255, 255, 213);
			this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
			this.poolControl1.BorderWidth = 1;
			this.poolControl1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl1.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl1.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Daily;
			this.poolControl1.Heading = "";
			this.poolControl1.Location = new System.Drawing.Point(55, 55);
			this.poolControl1.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl1.MediaItems = new string[] {
        "Tuesday",
        "Wednesday",
        "Thursday",
        "Friday"};
			this.poolControl1.Name = "poolControl1";
			this.poolControl1.Size = new System.Drawing.Size(120, 75);
			this.poolControl1.TabIndex = 24;
			this.poolControl4.AutoBorderColor = true;
			this.poolControl4.BackColor = System.Drawing.Color.FromArgb(213, 213, 255);
			this.poolControl4.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
			this.poolControl4.BorderWidth = 1;
			this.poolControl4.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl4.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl4.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Quarterly;
			this.poolControl4.Heading = "";
			this.poolControl4.Location = new System.Drawing.Point(180, 100);
			this.poolControl4.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl4.MediaItems = new string[] {
        "Quarter 2",
        "Quarter 3",
        "Quarter 4"};
			this.poolControl4.Name = "poolControl4";
			this.poolControl4.Size = new System.Drawing.Size(120, 60);
			this.poolControl4.TabIndex = 28;
			this.poolControl3.AutoBorderColor = true;
			this.poolControl3.BackColor = System.Drawing.Color.FromArgb(200, 255, 200);
			this.poolControl3.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
			this.poolControl3.BorderWidth = 1;
			this.poolControl3.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl3.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl3.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Monthly;
			this.poolControl3.Heading = "";
			this.poolControl3.Location = new System.Drawing.Point(180, 55);
			this.poolControl3.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl3.MediaItems = new string[] {
        "Month 2",
        "Month 3"};
			this.poolControl3.Name = "poolControl3";
			this.poolControl3.Size = new System.Drawing.Size(120, 40);
			this.poolControl3.TabIndex = 27;
			this.poolControl2.AutoBorderColor = true;
			this.poolControl2.BackColor = System.Drawing.Color.FromArgb(255, 224, 192);
			this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
			this.poolControl2.BorderWidth = 1;
			this.poolControl2.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl2.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl2.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Weekly;
			this.poolControl2.Heading = "";
			this.poolControl2.Location = new System.Drawing.Point(55, 135);
			this.poolControl2.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl2.MediaItems = new string[] {
        "Week 2",
        "Week 3",
        "Week 4",
        "Week 5"};
			this.poolControl2.Name = "poolControl2";
			this.poolControl2.Size = new System.Drawing.Size(120, 75);
			this.poolControl2.TabIndex = 26;
			this.poolControl5.AutoBorderColor = true;
			this.poolControl5.BackColor = System.Drawing.Color.FromArgb(255, 217, 255);
			this.poolControl5.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
			this.poolControl5.BorderWidth = 1;
			this.poolControl5.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl5.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl5.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Yearly;
			this.poolControl5.Heading = "";
			this.poolControl5.Location = new System.Drawing.Point(180, 165);
			this.poolControl5.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl5.MediaItems = new string[] {
        "Year"};
			this.poolControl5.Name = "poolControl5";
			this.poolControl5.Size = new System.Drawing.Size(120, 22);
			this.poolControl5.TabIndex = 29;
			//
			// ViewFixedProfessional
			//
			this.Controls.Add(this.poolControl1);
			this.Controls.Add(this.poolControl2);
			this.Controls.Add(this.poolControl3);
			this.Controls.Add(this.poolControl4);
			this.Controls.Add(this.poolControl5);
			this.Name = "ViewFixedProfessional";
			this.Controls.SetChildIndex(this.poolControl5, 0);
			this.Controls.SetChildIndex(this.poolControl4, 0);
			this.Controls.SetChildIndex(this.poolControl3, 0);
			this.Controls.SetChildIndex(this.poolControl2, 0);
			this.Controls.SetChildIndex(this.poolControl1, 0);
			this.Controls.SetChildIndex(this.lblBackupDirectory, 0);
			this.Controls.SetChildIndex(this.lblServer, 0);
			this.Controls.SetChildIndex(this.picDirectory1, 0);
			this.Controls.SetChildIndex(this.picServer1, 0);
			((System.ComponentModel.ISupportInitialize)(this.picDirectory1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picServer1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
