namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
    using WelmeVio.BA.BackupSchemes.Controls;
    using WelmeVio.BA.BackupSchemes.Controls.Helpers;
    using WelmeVio.BA.Images;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;


    using System.Windows.Forms;
    using WelmeVio.Windows.Forms.BorderedPanels;

    [SettingContext("Grandfather/father/son (GFS) portable destination scheme, used in the wizard and when editing a job", "JS_schd_select_portable_gfs.jpg")]
    public class ViewPortableMonthBasedArchive : ViewGenericBackupScheme2
    {
        private PoolControl poolControl2 = new PoolControl();
        private PoolControl poolControl4 = new PoolControl();
        private PoolControl poolControl3 = new PoolControl();

        public ViewPortableMonthBasedArchive()
            : this(MediaImagesType.tape)
        {
        }

        public ViewPortableMonthBasedArchive(MediaImagesType icon)
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ViewPortableMonthBasedArchive));

            this.poolControl2.MediaIcon = icon;
            this.poolControl3.MediaIcon = icon;
            this.poolControl4.MediaIcon = icon;

            this.poolControl2.RedrawMe();
            this.poolControl3.RedrawMe();
            this.poolControl4.RedrawMe();
        }

        [TargetedLocalizedSetting("poolControl2", "Heading")]
        protected static string lsPoolControl2Heading = "Quarterly (4)";
        [TargetedLocalizedSetting("poolControl3", "Heading")]
        protected static string lsPoolControl3Heading = "Monthly (7)";
        [TargetedLocalizedSetting("poolControl4", "Heading")]
        protected static string lsPoolControl4Heading = "Yearly (1)";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Quarter 1";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
        protected static string lsPoolControl2MediaItems_1 = "Quarter 2";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
        protected static string lsPoolControl2MediaItems_2 = "Quarter 3";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
        protected static string lsPoolControl2MediaItems_3 = "Quarter 4";
        [TargetedLocalizedSetting("poolControl3", "MediaItems", 0)]
        protected static string lsPoolControl3MediaItems_0 = "January";
        [TargetedLocalizedSetting("poolControl3", "MediaItems", 1)]
        protected static string lsPoolControl3MediaItems_1 = "March";
        [TargetedLocalizedSetting("poolControl3", "MediaItems", 3)]
        protected static string lsPoolControl3MediaItems_3 = "November";
        [TargetedLocalizedSetting("poolControl3", "MediaItems", 4)]
        protected static string lsPoolControl3MediaItems_4 = "December";
        [TargetedLocalizedSetting("poolControl4", "MediaItems", 0)]
        protected static string lsPoolControl4MediaItems_0 = "Year";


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
            this.poolControl2.FrequencyType = FrequencyType.Quarterly;
            this.poolControl2.Heading = "Quarterly (4)";
            this.poolControl2.Location = new System.Drawing.Point(112, 15);
            this.poolControl2.MediaItems = new string[] {
                                                        "Quarter 1",
                                                        "Quarter 2",
                                                        "Quarter 3",
                                                        "Quarter 4"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.Size = new System.Drawing.Size(100, 115);
            this.poolControl2.TabIndex = 618;
            this.poolControl2.Resize += new System.EventHandler(this.poolControl2_Resize);
            // 
            // poolControl3
            // 
            this.poolControl3.AutoBorderColor = true;
            this.poolControl3.BackColor = System.Drawing.Color.FromArgb(((byte)(200)), ((byte)(255)), ((byte)(200)));
            this.poolControl3.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
            this.poolControl3.BorderWidth = 1;
            this.poolControl3.RectangleEdges = RectangleEdges.Top | RectangleEdges.Left | RectangleEdges.Bottom | RectangleEdges.Right;
            this.poolControl3.CycleIcon = CycleType.cycle2;
            this.poolControl3.FrequencyType = FrequencyType.Monthly;
            this.poolControl3.Heading = "Monthly (7)";
            this.poolControl3.Location = new System.Drawing.Point(10, 15);
            this.poolControl3.MediaItems = new string[] {
                                                        "January",
                                                        "March",
                                                        ".",
                                                        "November",
                                                        "December"
                                                        };
            this.poolControl3.Name = "poolControl3";
            this.poolControl3.Size = new System.Drawing.Size(100, 115);
            this.poolControl3.TabIndex = 619;
            // 
            // poolControl4
            // 
            this.poolControl4.AutoBorderColor = true;
            this.poolControl4.BackColor = System.Drawing.Color.FromArgb(((byte)(255)), ((byte)(217)), ((byte)(255)));
            this.poolControl4.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
            this.poolControl4.BorderWidth = 1;
            this.poolControl4.RectangleEdges = RectangleEdges.Top | RectangleEdges.Left | RectangleEdges.Bottom | RectangleEdges.Right;
            this.poolControl4.CycleIcon = CycleType.cycle1;
            this.poolControl4.FrequencyType = FrequencyType.Yearly;
            this.poolControl4.Heading = "Yearly (1)";
            this.poolControl4.Location = new System.Drawing.Point(214, 15);
            this.poolControl4.MediaItems = new string[] {
                                                        "Year",
                                                        };
            this.poolControl4.Name = "poolControl4";
            this.poolControl4.Size = new System.Drawing.Size(96, 48);
            this.poolControl4.TabIndex = 620;

            // 
            // ViewPortableMonthBasedArchive
            // 
            this.Controls.Add(this.poolControl4);
            this.Controls.Add(this.poolControl3);
            this.Controls.Add(this.poolControl2);

            this.Name = "ViewPortableMonthBasedArchive";
            this.ShowArchive = true;
            this.ShowDaily = false;
            this.ShowMonthly = true;
            this.ShowOffsite = true;
            this.ShowOnsite = true;
            this.ShowWeekly = false;
            this.ShowQuarterly = true;
            this.ShowYearly = true;
            this.Size = new System.Drawing.Size(426, 405);
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.Controls.SetChildIndex(this.poolControl3, 0);
            this.Controls.SetChildIndex(this.poolControl4, 0);
            this.ResumeLayout(false);
        }
        #endregion

        private void poolControl2_Resize(object sender, System.EventArgs e)
        {

        }
    }
}
