namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
	/// <summary>
	/// Standard fixed backup scheme view. Fixed media for daily, weekly, monthly, and quarterly backups.
	/// </summary>
	[WelmeVio.Settings.SettingContext("Intermediate fixed destination scheme, used in the wizard and when editing a job", "JS_schd_select_fixed_intermediate.jpg")]
	public class ViewFixedIntermediate : WelmeVio.BA.BackupSchemes.Fixed.Controls.ViewFixedBackupScheme
	{
		public ViewFixedIntermediate(string backupFileExtension)
			: base(backupFileExtension)
		{
			InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewFixedIntermediate));

			LabelMediaPoolsWithFileExtension(this);

			this.poolControl1.RedrawMe();
			this.poolControl2.RedrawMe();
			this.poolControl3.RedrawMe();
			this.poolControl4.RedrawMe();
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
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
		protected static string lsPoolControl2MediaItems_0 = "Week 2";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
		protected static string lsPoolControl2MediaItems_1 = "Week 3";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
		protected static string lsPoolControl2MediaItems_2 = "Week 4";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
		protected static string lsPoolControl2MediaItems_3 = "Week 5";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 0)]
		protected static string lsPoolControl3MediaItems_0 = "Month";
		

		[WelmeVio.Globalization.TargetedLocalizedSetting("poolControl4", "MediaItems", 0)]
		protected static string lsPoolControl4MediaItems_0 = "Quarter";
		

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl4;
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl3;
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl2;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.poolControl2 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.poolControl3 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.poolControl4 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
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
			this.poolControl1.TabIndex = 16;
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
			this.poolControl2.TabIndex = 18;
			this.poolControl3.AutoBorderColor = true;
			this.poolControl3.BackColor = System.Drawing.Color.FromArgb(200, 255, 200);
			this.poolControl3.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
			this.poolControl3.BorderWidth = 1;
			this.poolControl3.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl3.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl3.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Monthly;
			this.poolControl3.Heading = "";
			this.poolControl3.Location = new System.Drawing.Point(55, 215);
			this.poolControl3.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl3.MediaItems = new string[] {
        "Month"};
			this.poolControl3.Name = "poolControl3";
			this.poolControl3.Size = new System.Drawing.Size(120, 22);
			this.poolControl3.TabIndex = 19;
			this.poolControl4.AutoBorderColor = true;
			this.poolControl4.BackColor = System.Drawing.Color.FromArgb(213, 213, 255);
			this.poolControl4.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
			this.poolControl4.BorderWidth = 1;
			this.poolControl4.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl4.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl4.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Quarterly;
			this.poolControl4.Heading = "";
			this.poolControl4.Location = new System.Drawing.Point(55, 242);
			this.poolControl4.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl4.MediaItems = new string[] {
        "Quarter"};
			this.poolControl4.Name = "poolControl4";
			this.poolControl4.Size = new System.Drawing.Size(120, 22);
			this.poolControl4.TabIndex = 20;
			//
			// ViewFixedIntermediate
			//
			this.Controls.Add(this.poolControl1);
			this.Controls.Add(this.poolControl4);
			this.Controls.Add(this.poolControl3);
			this.Controls.Add(this.poolControl2);
			this.Name = "ViewFixedIntermediate";
			this.Load += new System.EventHandler(this.ViewFixedIntermediate_Load);
			this.Controls.SetChildIndex(this.poolControl2, 0);
			this.Controls.SetChildIndex(this.poolControl3, 0);
			this.Controls.SetChildIndex(this.poolControl4, 0);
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

		private void ViewFixedIntermediate_Load(object sender, System.EventArgs e)
		{

		}
	}
}
