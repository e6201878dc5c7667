namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
	partial class ViewPortableFullPlusIncrementals
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;



		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private System.Windows.Forms.Label label2;
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl3 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl2 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
        private void InitializeComponent()
		{
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // poolControl1
            // 
            this.poolControl1.AutoBorderColor = true;
            this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl1.BorderWidth = 1;
            this.poolControl1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.poolControl1.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl1.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.WeeklySet;
            this.poolControl1.Heading = "Week 1";
            this.poolControl1.Location = new System.Drawing.Point(10, 15);
            this.poolControl1.MediaItems = new string[] {
        "Monday full",
        "Tuesday incr",
        "Wednesday incr",
        "Thursday incr",
        "Friday incr"};
            this.poolControl1.Name = "poolControl1";
            this.poolControl1.Size = new System.Drawing.Size(115, 115);
            this.poolControl1.TabIndex = 634;
            // 
            // poolControl2
            // 
            this.poolControl2.AutoBorderColor = true;
            this.poolControl2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl2.BorderWidth = 1;
            this.poolControl2.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.poolControl2.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl2.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.WeeklySet;
            this.poolControl2.Heading = "Week 2";
            this.poolControl2.Location = new System.Drawing.Point(127, 15);
            this.poolControl2.MediaItems = new string[] {
        "Monday full",
        "Tuesday incr",
        "Wednesday incr",
        "Thursday incr",
        "Friday incr"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.Size = new System.Drawing.Size(118, 115);
            this.poolControl2.TabIndex = 637;
            // 
            // poolControl3
            // 
            this.poolControl3.AutoBorderColor = true;
            this.poolControl3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl3.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl3.BorderWidth = 1;
            this.poolControl3.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.poolControl3.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl3.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.WeeklySet;
            this.poolControl3.Heading = "Week N";
            this.poolControl3.Location = new System.Drawing.Point(307, 15);
            this.poolControl3.MediaItems = new string[] {
        "Monday full",
        "Tuesday incr",
        "Wednesday incr",
        "Thursday incr",
        "Friday incr"};
            this.poolControl3.Name = "poolControl3";
            this.poolControl3.Size = new System.Drawing.Size(118, 115);
            this.poolControl3.TabIndex = 638;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(248, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 15);
            this.label2.TabIndex = 640;
            this.label2.Text = "= = = = = = = = = ";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ViewPortableFullPlusIncrementals
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.poolControl3);
            this.Controls.Add(this.poolControl1);
            this.Controls.Add(this.poolControl2);
            this.Name = "ViewPortableFullPlusIncrementals";
            this.ShowWeeklySet = true;
            this.ShowOffsite = true;
            this.Size = new System.Drawing.Size(428, 405);
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.Controls.SetChildIndex(this.poolControl3, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);

		}

		#endregion
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "Heading")]
        protected static string lsPoolControl1Heading = "Week 1";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "Heading")]
        protected static string lsPoolControl2Heading = "Week 2";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "Heading")]
        protected static string lsPoolControl3Heading = "Week N";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Monday full";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
        protected static string lsPoolControl1MediaItems_1 = "Tuesday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
        protected static string lsPoolControl1MediaItems_2 = "Wednesday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
        protected static string lsPoolControl1MediaItems_3 = "Thursday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 4)]
        protected static string lsPoolControl1MediaItems_4 = "Friday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Monday full";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
        protected static string lsPoolControl2MediaItems_1 = "Tuesday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
        protected static string lsPoolControl2MediaItems_2 = "Wednesday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
        protected static string lsPoolControl2MediaItems_3 = "Thursday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 4)]
        protected static string lsPoolControl2MediaItems_4 = "Friday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 0)]
        protected static string lsPoolControl3MediaItems_0 = "Monday full";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 1)]
        protected static string lsPoolControl3MediaItems_1 = "Tuesday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 2)]
        protected static string lsPoolControl3MediaItems_2 = "Wednesday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 3)]
        protected static string lsPoolControl3MediaItems_3 = "Thursday incr";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 4)]
        protected static string lsPoolControl3MediaItems_4 = "Friday incr";
    }
}
