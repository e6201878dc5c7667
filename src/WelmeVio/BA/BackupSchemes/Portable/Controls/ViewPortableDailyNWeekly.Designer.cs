namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
    using WelmeVio.BA.BackupSchemes.Controls;
    using WelmeVio.BA.BackupSchemes.Controls.Helpers;
    using WelmeVio.BA.Images;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;

    using System.Windows.Forms;
    using WelmeVio.Windows.Forms.BorderedPanels;

    [SettingContext("Portable destination scheme: Daily and 'N' weekly, used in the wizard and when editing a job", "JS_schd_select_portable_dailynweek.jpg")]
    public class ViewPortableDailyNWeekly : ViewGenericBackupScheme2
    {
        private PoolControl poolControl2 = new PoolControl();
        private PoolControl poolControl1 = new PoolControl();

        public ViewPortableDailyNWeekly()
            : this(MediaImagesType.tape)
        {
        }

        public ViewPortableDailyNWeekly(MediaImagesType icon)
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ViewPortableDailyNWeekly));

            this.poolControl1.MediaIcon = icon;
            this.poolControl2.MediaIcon = icon;

            this.poolControl1.RedrawMe();
            this.poolControl2.RedrawMe();
        }

        [TargetedLocalizedSetting("poolControl2", "Heading")]
        protected static string lsPoolControl2Heading = "Weekly (N)";
        [TargetedLocalizedSetting("poolControl1", "Heading")]
        protected static string lsPoolControl1Heading = "Daily (4)";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Week 1";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
        protected static string lsPoolControl2MediaItems_1 = "Week 2";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
        protected static string lsPoolControl2MediaItems_3 = "Week N";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Tuesday";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
        protected static string lsPoolControl1MediaItems_1 = "Wednesday";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
        protected static string lsPoolControl1MediaItems_2 = "Thursday";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
        protected static string lsPoolControl1MediaItems_3 = "Friday";


        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 
            // poolControl2
            // 
            this.poolControl2.AutoBorderColor = true;
            this.poolControl2.BackColor = System.Drawing.Color.FromArgb(((byte)(255)), ((byte)(224)), ((byte)(192)));
            this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
            this.poolControl2.BorderWidth = 1;
            this.poolControl2.RectangleEdges = RectangleEdges.Top | RectangleEdges.Left | RectangleEdges.Bottom | RectangleEdges.Right;
            this.poolControl2.CycleIcon = CycleType.cycle2;
            this.poolControl2.FrequencyType = FrequencyType.Weekly;
            this.poolControl2.Heading = "Weekly (N)";
            this.poolControl2.Location = new System.Drawing.Point(112, 15);
            this.poolControl2.MediaItems = new string[] {
                                                        "Week 1",
                                                        "Week 2",
                                                        ".",
                                                        "Week N"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.Size = new System.Drawing.Size(100, 115);
            this.poolControl2.TabIndex = 631;
            this.poolControl2.Resize += new System.EventHandler(this.poolControl2_Resize);
            // 
            // poolControl1
            // 
            this.poolControl1.AutoBorderColor = true;
            this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((byte)(255)), ((byte)(255)), ((byte)(213)));
            this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
            this.poolControl1.BorderWidth = 1;
            this.poolControl1.RectangleEdges = RectangleEdges.Top | RectangleEdges.Left | RectangleEdges.Bottom | RectangleEdges.Right;
            this.poolControl1.CycleIcon = CycleType.cycle3;
            this.poolControl1.FrequencyType = FrequencyType.Daily;
            this.poolControl1.Heading = "Daily (4)";
            this.poolControl1.Location = new System.Drawing.Point(10, 15);
            this.poolControl1.MediaItems = new string[] {
                                                        "Tuesday",
                                                        "Wednesday",
                                                        "Thursday",
                                                        "Friday"};
            this.poolControl1.Name = "poolControl1";
            this.poolControl1.Size = new System.Drawing.Size(100, 115);
            this.poolControl1.TabIndex = 629;
            // 
            // ViewPortableDailyNWeekly
            // 
            this.Controls.Add(this.poolControl2);
            this.Controls.Add(this.poolControl1);
            this.Name = "ViewPortableDailyNWeekly";
            this.ShowDaily = true;
            this.ShowOffsite = true;
            this.ShowOnsite = true;
            this.ShowWeekly = true;
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.ResumeLayout(false);
        }
        #endregion

        private void poolControl2_Resize(object sender, System.EventArgs e)
        {

        }
    }
}
