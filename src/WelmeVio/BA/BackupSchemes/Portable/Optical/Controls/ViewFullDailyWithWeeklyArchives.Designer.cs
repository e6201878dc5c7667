namespace WelmeVio.BA.BackupSchemes.Portable.Optical.Controls {
    partial class ViewFullDailyWithWeeklyArchives {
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
			this.poolControl2 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.mediaLegend1 = new WelmeVio.BA.BackupSchemes.Portable.Optical.Controls.MediaLegend();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// poolControl1
			// 
			this.poolControl1.AutoBorderColor = true;
			this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
			this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
			this.poolControl1.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.poolControl1.CycleIcon = WelmeVio.BA.Images.CycleType.cycle3;
			this.poolControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl1.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Daily;
			this.poolControl1.Heading = "Daily backups";
			this.poolControl1.Location = new System.Drawing.Point(15, 5);
			this.poolControl1.MediaIcon = WelmeVio.BA.Images.MediaImagesType.dvdrw;
			this.poolControl1.MediaItems = new string[] {
        "Monday",
        "Tuesday",
        "Wednesday",
        "Thursday"};
			this.poolControl1.Name = "poolControl1";
			this.poolControl1.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
			this.poolControl1.Size = new System.Drawing.Size(120, 120);
			this.poolControl1.TabIndex = 629;
			// 
			// poolControl2
			// 
			this.poolControl2.AutoBorderColor = true;
			this.poolControl2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
			this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
			this.poolControl2.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.poolControl2.CycleIcon = WelmeVio.BA.Images.CycleType.cycle1;
			this.poolControl2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.poolControl2.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Weekly;
			this.poolControl2.Heading = "Weekly archives";
			this.poolControl2.Location = new System.Drawing.Point(141, 5);
			this.poolControl2.MediaIcon = WelmeVio.BA.Images.MediaImagesType.dvd;
			this.poolControl2.MediaItems = new string[] {
        ".",
        "2012-11-06",
        "2012-11-13",
        "2012-11-20",
        "."};
			this.poolControl2.Name = "poolControl2";
			this.poolControl2.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right) 
            | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom)));
			this.poolControl2.Size = new System.Drawing.Size(120, 120);
			this.poolControl2.TabIndex = 634;
			// 
			// mediaLegend1
			// 
			this.mediaLegend1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mediaLegend1.Location = new System.Drawing.Point(225, 165);
			this.mediaLegend1.Name = "mediaLegend1";
			this.mediaLegend1.ShowRW = true;
			this.mediaLegend1.Size = new System.Drawing.Size(175, 150);
			this.mediaLegend1.TabIndex = 636;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 7F);
			this.label1.Location = new System.Drawing.Point(281, 5);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(126, 54);
			this.label1.TabIndex = 632;
			this.label1.Text = "You can choose which days of the week to perform the backups. ";
			// 
			// ViewFullDailyWithWeeklyArchives
			// 
			this.Controls.Add(this.mediaLegend1);
			this.Controls.Add(this.poolControl1);
			this.Controls.Add(this.poolControl2);
			this.Controls.Add(this.label1);
			this.Name = "ViewFullDailyWithWeeklyArchives";
			this.ShowArchive = true;
			this.ShowDaily = true;
			this.ShowOnsite = true;
			this.ShowWeekly = true;
			this.Size = new System.Drawing.Size(410, 320);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.poolControl2, 0);
			this.Controls.SetChildIndex(this.poolControl1, 0);
			this.Controls.SetChildIndex(this.mediaLegend1, 0);
			this.ResumeLayout(false);

        }

		#endregion

    	[global::WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "label1", "Text" })]
		protected static string lsLabel1Text = "You can choose which days of the week to perform the backups. ";

    	[global::WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "poolControl1", "Heading" })]
		protected static string lsPoolControl1Heading = "Daily backups";

    	[global::WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "poolControl2", "Heading" })]
		protected static string lsPoolControl2Heading = "Weekly archives";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
		protected static string lsPoolControl1MediaItems_0 = "Monday";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
		protected static string lsPoolControl1MediaItems_1 = "Tuesday";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
		protected static string lsPoolControl1MediaItems_2 = "Wednesday";

		[global::WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
		protected static string lsPoolControl1MediaItems_3 = "Thursday";

		[global::WelmeVio.Globalization.IgnoreTargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
		protected static string lsPoolControl2MediaItems_0 = ".";

		[global::WelmeVio.Globalization.IgnoreTargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
		protected static string lsPoolControl2MediaItems_1 = "2012-11-06";

		[global::WelmeVio.Globalization.IgnoreTargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
		protected static string lsPoolControl2MediaItems_2 = "2012-11-13";

		[global::WelmeVio.Globalization.IgnoreTargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
		protected static string lsPoolControl2MediaItems_3 = "2012-11-20";

		[global::WelmeVio.Globalization.IgnoreTargetedLocalizedSetting("poolControl2", "MediaItems", 4)]
		protected static string lsPoolControl2MediaItems_4 = ".";

        private global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
        private global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl2;
        private global::WelmeVio.BA.BackupSchemes.Portable.Optical.Controls.MediaLegend mediaLegend1;
        private System.Windows.Forms.Label label1;

    }
}
