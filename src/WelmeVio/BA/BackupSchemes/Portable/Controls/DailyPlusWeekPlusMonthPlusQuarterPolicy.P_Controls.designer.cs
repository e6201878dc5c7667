namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
    partial class ViewPortableIntermediate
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
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl4 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl3 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl2 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // poolControl4
            // 
            this.poolControl4.AutoBorderColor = true;
            this.poolControl4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(213)))), ((int)(((byte)(213)))), ((int)(((byte)(255)))));
            this.poolControl4.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl4.BorderWidth = 1;
            this.poolControl4.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.poolControl4.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl4.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Quarterly;
            this.poolControl4.Heading = "Quarterly (1)";
            this.poolControl4.Location = new System.Drawing.Point(316, 15);
            this.poolControl4.MediaItems = new string[] {
        "Quarter"};
            this.poolControl4.Name = "poolControl4";
            this.poolControl4.Size = new System.Drawing.Size(100, 60);
            this.poolControl4.TabIndex = 640;
            // 
            // poolControl3
            // 
            this.poolControl3.AutoBorderColor = true;
            this.poolControl3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(255)))), ((int)(((byte)(200)))));
            this.poolControl3.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl3.BorderWidth = 1;
            this.poolControl3.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.poolControl3.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl3.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Monthly;
            this.poolControl3.Heading = "Monthly (1)";
            this.poolControl3.Location = new System.Drawing.Point(214, 15);
            this.poolControl3.MediaItems = new string[] {
        "Month"};
            this.poolControl3.Name = "poolControl3";
            this.poolControl3.Size = new System.Drawing.Size(100, 60);
            this.poolControl3.TabIndex = 639;
            // 
            // poolControl2
            // 
            this.poolControl2.AutoBorderColor = true;
            this.poolControl2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl2.BorderWidth = 1;
            this.poolControl2.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.poolControl2.CycleIcon = WelmeVio.BA.Images.CycleType.cycle2;
            this.poolControl2.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Weekly;
            this.poolControl2.Heading = "Weekly (4)";
            this.poolControl2.Location = new System.Drawing.Point(112, 15);
            this.poolControl2.MediaItems = new string[] {
        "Week 2",
        "Week 3",
        "Week 4",
        "Week 5"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.Size = new System.Drawing.Size(100, 115);
            this.poolControl2.TabIndex = 638;
            this.poolControl2.Resize += new System.EventHandler(this.poolControl2_Resize);
            // 
            // poolControl1
            // 
            this.poolControl1.AutoBorderColor = true;
            this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl1.BorderWidth = 1;
            this.poolControl1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.poolControl1.CycleIcon = WelmeVio.BA.Images.CycleType.cycle3;
            this.poolControl1.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Daily;
            this.poolControl1.Heading = "Daily (4)";
            this.poolControl1.Location = new System.Drawing.Point(10, 15);
            this.poolControl1.MediaItems = new string[] {
        "Tuesday",
        "Wednesday",
        "Thursday",
        "Friday"};
            this.poolControl1.Name = "poolControl1";
            this.poolControl1.Size = new System.Drawing.Size(100, 115);
            this.poolControl1.TabIndex = 637;
            // 
            // ViewPortableIntermediate
            // 
            this.Controls.Add(this.poolControl4);
            this.Controls.Add(this.poolControl3);
            this.Controls.Add(this.poolControl2);
            this.Controls.Add(this.poolControl1);
            this.Name = "ViewPortableIntermediate";
            this.ShowDaily = true;
            this.ShowMonthly = true;
            this.ShowOffsite = true;
            this.ShowOnsite = true;
            this.ShowQuarterly = true;
            this.ShowWeekly = true;
            this.Size = new System.Drawing.Size(438, 405);
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.Controls.SetChildIndex(this.poolControl3, 0);
            this.Controls.SetChildIndex(this.poolControl4, 0);
            this.ResumeLayout(false);

        }

        #endregion
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl4", "Heading")]
        protected static string lsPoolControl4Heading = "Quarterly (1)";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "Heading")]
        protected static string lsPoolControl3Heading = "Monthly (1)";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "Heading")]
        protected static string lsPoolControl2Heading = "Weekly (4)";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "Heading")]
        protected static string lsPoolControl1Heading = "Daily (4)";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl4", "MediaItems", 0)]
        protected static string lsPoolControl4MediaItems_0 = "Quarter";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl3", "MediaItems", 0)]
        protected static string lsPoolControl3MediaItems_0 = "Month";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Week 2";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
        protected static string lsPoolControl2MediaItems_1 = "Week 3";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
        protected static string lsPoolControl2MediaItems_2 = "Week 4";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
        protected static string lsPoolControl2MediaItems_3 = "Week 5";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Tuesday";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
        protected static string lsPoolControl1MediaItems_1 = "Wednesday";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
        protected static string lsPoolControl1MediaItems_2 = "Thursday";
        [WelmeVio.Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
        protected static string lsPoolControl1MediaItems_3 = "Friday";
    }
}
