namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
    using WelmeVio.BA.BackupSchemes.Controls;
    using WelmeVio.BA.BackupSchemes.Controls.Helpers;
    using WelmeVio.BA.BackupSchemes.Portable.Disk.Controls;
    using WelmeVio.BA.Images;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;

    using System.Windows.Forms;
    using WelmeVio.Windows.Forms.BorderedPanels;

    [SettingContext("Hard drive scheme: Full daily with weekly archives, used in the wizard and when editing a job", "JS_schd_select_portable_dayweek.jpg")]
    public class ViewDailyBackupWeeklyRotating : ViewGenericBackupScheme2
    {
        private PoolControl poolControl1;
        private PoolControl poolControl2;
        private HardDriveLegend hardDriveLegend1;

        public ViewDailyBackupWeeklyRotating()
            : this(MediaImagesType.hardDrive)
        {
        }

        public ViewDailyBackupWeeklyRotating(MediaImagesType mediaIconEnum)
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ViewDailyBackupWeeklyRotating));

            this.poolControl1.MediaIcon = mediaIconEnum;
            this.poolControl2.MediaIcon = mediaIconEnum;
            this.hardDriveLegend1.MediaIconEnum = mediaIconEnum;

            this.poolControl1.RedrawMe();
            this.poolControl2.RedrawMe();
        }

        [TargetedLocalizedSetting("poolControl1", "Heading")]
        protected static string lsPoolControl1Heading = "Daily (N)";
        [TargetedLocalizedSetting("poolControl2", "Heading")]
        protected static string lsPoolControl2Heading = "Daily (N)";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Week 1";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
        protected static string lsPoolControl1MediaItems_1 = "Week 1";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
        protected static string lsPoolControl1MediaItems_3 = "Week 1";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Week N";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
        protected static string lsPoolControl2MediaItems_1 = "Week N";
        [TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
        protected static string lsPoolControl2MediaItems_3 = "Week N";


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
            this.components = new System.ComponentModel.Container();
            this.poolControl1 = new PoolControl();
            this.poolControl2 = new PoolControl();
            this.hardDriveLegend1 = new HardDriveLegend();
            this.SuspendLayout();
            // 
            // poolControl1
            // 
            this.poolControl1.AutoBorderColor = true;
            this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((byte)(255)), ((byte)(255)), ((byte)(213)));
            this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
            this.poolControl1.CornerHeightReduction = CornerReductionType.Low;
            this.poolControl1.CycleIcon = CycleType.cycle2;
            this.poolControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.poolControl1.FrequencyType = FrequencyType.Daily;
            this.poolControl1.Heading = "Daily (N)";
            this.poolControl1.Location = new System.Drawing.Point(14, 15);
            this.poolControl1.MediaIcon = MediaImagesType.hardDrive;
            this.poolControl1.MediaItems = new string[] {
                                                        "Week 1",
                                                        "Week 1",
                                                        ".",
                                                        "Week 1"};
            this.poolControl1.Name = "poolControl1";
            this.poolControl1.RectangleEdges = RectangleEdges.Top | RectangleEdges.Left | RectangleEdges.Bottom | RectangleEdges.Right;
            this.poolControl1.Size = new System.Drawing.Size(110, 110);
            this.poolControl1.TabIndex = 626;
            // 
            // poolControl2
            // 
            this.poolControl2.AutoBorderColor = true;
            this.poolControl2.BackColor = System.Drawing.Color.FromArgb(((byte)(255)), ((byte)(224)), ((byte)(192)));
            this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
            this.poolControl2.CornerHeightReduction = CornerReductionType.Low;
            this.poolControl2.CycleIcon = CycleType.cycle2;
            this.poolControl2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.poolControl2.FrequencyType = FrequencyType.Daily;
            this.poolControl2.Heading = "Daily (N)";
            this.poolControl2.Location = new System.Drawing.Point(130, 15);
            this.poolControl2.MediaIcon = MediaImagesType.hardDrive;
            this.poolControl2.MediaItems = new string[] {
                                                        "Week N",
                                                        "Week N",
                                                        ".",
                                                        "Week N"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.RectangleEdges = RectangleEdges.Top | RectangleEdges.Left | RectangleEdges.Bottom | RectangleEdges.Right;
            this.poolControl2.Size = new System.Drawing.Size(110, 110);
            this.poolControl2.TabIndex = 629;
            // 
            // hardDriveLegend1
            // 
            this.hardDriveLegend1.AllowAutoResize = true;
            this.hardDriveLegend1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.hardDriveLegend1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hardDriveLegend1.Location = new System.Drawing.Point(225, 230);
            this.hardDriveLegend1.MinSize = 42;
            this.hardDriveLegend1.Name = "hardDriveLegend1";
            this.hardDriveLegend1.ResizeMargin = 0;
            this.hardDriveLegend1.ScrollLocked = false;
            this.hardDriveLegend1.Size = new System.Drawing.Size(180, 88);
            this.hardDriveLegend1.TabIndex = 639;
            this.hardDriveLegend1.Resize += new System.EventHandler(this.hardDriveLegend1_Resize);
            // 
            // ViewDailyBackupWeeklyRotating
            // 
            this.Controls.Add(this.hardDriveLegend1);
            this.Controls.Add(this.poolControl2);
            this.Controls.Add(this.poolControl1);
            this.Name = "ViewDailyBackupWeeklyRotating";
            this.ShowDaily = true;
            this.ShowOffsite = true;
            this.ShowOnsite = true;
            this.ShowWeekly = true;
            this.Size = new System.Drawing.Size(410, 320);
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.Controls.SetChildIndex(this.hardDriveLegend1, 0);
            this.ResumeLayout(false);

        }

        #endregion

        private void hardDriveLegend1_Resize(object sender, System.EventArgs e)
        {

        }
    }
}
