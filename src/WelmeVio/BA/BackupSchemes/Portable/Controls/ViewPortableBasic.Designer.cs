namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
    using WelmeVio.BA.BackupSchemes.Controls;
    using WelmeVio.BA.BackupSchemes.Controls.Helpers;
    using WelmeVio.BA.Images;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;

    using System.Windows.Forms;
    using WelmeVio.Windows.Forms.BorderedPanels;

    [SettingContext("Basic portable destination scheme, used in the wizard and when editing a job", "JS_schd_select_portable_basic.jpg")]
    public class ViewPortableBasic : ViewGenericBackupScheme2
    {
        private PoolControl poolControl1 = new PoolControl();

        public ViewPortableBasic()
            : this(MediaImagesType.tape)
        {
        }

        public ViewPortableBasic(MediaImagesType icon)
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ViewPortableBasic));

            if (this.poolControl1 != null)
            {
                this.poolControl1.MediaIcon = icon;
                this.poolControl1.RedrawMe();
            }
        }

        [TargetedLocalizedSetting("poolControl1", "Heading")]
        protected static string lsPoolControl1Heading = "Daily (5)";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Monday";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
        protected static string lsPoolControl1MediaItems_1 = "Tuesday";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
        protected static string lsPoolControl1MediaItems_2 = "Wednesday";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
        protected static string lsPoolControl1MediaItems_3 = "Thursday";
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 4)]
        protected static string lsPoolControl1MediaItems_4 = "Friday";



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
            // poolControl1
            // 
            this.poolControl1.AutoBorderColor = true;
            this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((byte)(255)), ((byte)(255)), ((byte)(213)));
            this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(177, 174, 162);
            this.poolControl1.BorderWidth = 1;
            this.poolControl1.RectangleEdges = RectangleEdges.Top | RectangleEdges.Left | RectangleEdges.Bottom | RectangleEdges.Right;
            this.poolControl1.CycleIcon = CycleType.cycle3;
            this.poolControl1.FrequencyType = FrequencyType.Daily;
            this.poolControl1.Heading = "Daily (5)";
            this.poolControl1.Location = new System.Drawing.Point(10, 15);
            this.poolControl1.MediaItems = new string[] {
                                                        "Monday",
                                                        "Tuesday",
                                                        "Wednesday",
                                                        "Thursday",
                                                        "Friday"};
            this.poolControl1.Name = "poolControl1";
            this.poolControl1.Size = new System.Drawing.Size(111, 117);
            this.poolControl1.TabIndex = 614;
            // 
            // ViewPortableBasic
            // 
            this.Controls.Add(this.poolControl1);
            this.Location = new System.Drawing.Point(0, 130);
            this.Name = "ViewPortableBasic";
            this.ShowDaily = true;
            this.ShowOnsite = true;
            this.Size = new System.Drawing.Size(409, 320);
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
