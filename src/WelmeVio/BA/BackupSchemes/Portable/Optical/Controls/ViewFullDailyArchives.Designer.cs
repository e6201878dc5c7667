namespace WelmeVio.BA.BackupSchemes.Portable.Optical.Controls {
    partial class ViewFullDailyArchives {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
        			this.poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.mediaLegend1 = new WelmeVio.BA.BackupSchemes.Portable.Optical.Controls.MediaLegend();
			this.SuspendLayout();
			// 
			// poolControl1
			// 
			this.poolControl1.AutoBorderColor = true;
			this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
			this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
			this.poolControl1.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.poolControl1.CycleIcon = WelmeVio.BA.Images.CycleType.cycle1;
			this.poolControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl1.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Daily;
			this.poolControl1.Heading = "Daily backups";
			this.poolControl1.Location = new System.Drawing.Point(15, 5);
			this.poolControl1.MediaIcon = WelmeVio.BA.Images.MediaImagesType.dvd;
			this.poolControl1.MediaItems = new string[] {
        ".",
        "2006-07-01",
        "2006-07-02",
        "2006-07-03",
        "2006-07-04",
        "2006-07-05",
        "."};
			this.poolControl1.Name = "poolControl1";
			this.poolControl1.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
			this.poolControl1.Size = new System.Drawing.Size(145, 160);
			this.poolControl1.TabIndex = 1;
			// 
			// mediaLegend1
			// 
			this.mediaLegend1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mediaLegend1.Location = new System.Drawing.Point(225, 210);
			this.mediaLegend1.Name = "mediaLegend1";
			this.mediaLegend1.ShowRW = false;
			this.mediaLegend1.Size = new System.Drawing.Size(175, 40);
			this.mediaLegend1.TabIndex = 628;
			// 
			// ViewFullDailyArchives
			// 
			this.Controls.Add(this.mediaLegend1);
			this.Controls.Add(this.poolControl1);
			this.Name = "ViewFullDailyArchives";
			this.ShowArchive = true;
			this.ShowDaily = true;
			this.Size = new System.Drawing.Size(410, 320);
			this.Controls.SetChildIndex(this.poolControl1, 0);
			this.Controls.SetChildIndex(this.mediaLegend1, 0);
			this.ResumeLayout(false);

        }

		#endregion

    	[global::WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "poolControl1", "Heading" })]
		protected static string lsPoolControl1Heading = "Daily backups";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
		protected static string lsPoolControl1MediaItems_0 = ".";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
		protected static string lsPoolControl1MediaItems_1 = "2006-07-01";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
		protected static string lsPoolControl1MediaItems_2 = "2006-07-02";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
		protected static string lsPoolControl1MediaItems_3 = "2006-07-03";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 4)]
		protected static string lsPoolControl1MediaItems_4 = "2006-07-04";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 5)]
		protected static string lsPoolControl1MediaItems_5 = "2006-07-05";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 6)]
		protected static string lsPoolControl1MediaItems_6 = ".";
		private BackupSchemes.Controls.Helpers.PoolControl poolControl1;
		private global::WelmeVio.BA.BackupSchemes.Portable.Optical.Controls.MediaLegend mediaLegend1;

    }
}
