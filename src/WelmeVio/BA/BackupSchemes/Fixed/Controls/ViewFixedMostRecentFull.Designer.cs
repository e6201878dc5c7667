namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
	[WelmeVio.Settings.SettingContext("Fixed destination scheme: Most recent full, used in the wizard and when editing a job", "JS_schd_select_fixed_mostrecent.jpg")]
	public class ViewFixedMostRecentFull : WelmeVio.BA.BackupSchemes.Fixed.Controls.ViewFixedBackupScheme
	{
		public ViewFixedMostRecentFull(string backupFileExtension)
			: base(backupFileExtension)
		{
			InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewFixedMostRecentFull));

			System.DateTime lastMonday = DateTimeEx.GetMostRecentMonday();
			this.poolControl1.MediaItems = new string[] { ".",
															lastMonday.ToShortDateString(), 
															lastMonday.AddDays(1).ToShortDateString(), 
															lastMonday.AddDays(2).ToShortDateString(), 
															lastMonday.AddDays(3).ToShortDateString(), 
															lastMonday.AddDays(4).ToShortDateString(), 
															"." };

			LabelMediaPoolsWithFileExtension(this);

			this.poolControl1.RedrawMe();
		}

		[WelmeVio.Globalization.TargetedLocalizedSetting("lblDaily", "Text")]
		protected static string lsLblDailyText = "Full backups are performed once a day. The oldest backups are deleted automatically and the most recent backups are kept.\n\nYou can keep a particular number of backups in your backup directory:\n- keep total size under __ gig\n- keep __ number of backups\n- keep __ days old\n- use all available space\n";
		

		#region IComponent Members

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
		private System.Windows.Forms.Label lblDaily;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewFixedMostRecentFull));
			this.poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.lblDaily = new System.Windows.Forms.Label();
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
        ".",
        "2012-11-02",
        "2012-11-03",
        "2012-11-04",
        "2012-11-05",
        "2012-11-06",
        "."};
			this.poolControl1.Name = "poolControl1";
			this.poolControl1.Size = new System.Drawing.Size(150, 125);
			this.poolControl1.TabIndex = 4;
			//
			// lblDaily
			//
			this.lblDaily.Font = new System.Drawing.Font("Tahoma", 7F);
			this.lblDaily.Location = new System.Drawing.Point(215, 50);
			this.lblDaily.Name = "lblDaily";
			this.lblDaily.Size = new System.Drawing.Size(189, 192);
			this.lblDaily.TabIndex = 4;
			this.lblDaily.Text = resources.GetString("lblDaily.Text");
			//
			// ViewFixedMostRecentFull
			//
			this.Controls.Add(this.poolControl1);
			this.Controls.Add(this.lblDaily);
			this.Name = "ViewFixedMostRecentFull";
			this.Controls.SetChildIndex(this.lblDaily, 0);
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
