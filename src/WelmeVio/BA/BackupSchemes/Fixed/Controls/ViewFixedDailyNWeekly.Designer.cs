using WelmeVio.BA.Images;
namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
    partial class ViewFixedDailyNWeekly
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.poolControl2 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            ((System.ComponentModel.ISupportInitialize)(this.picDirectory1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picServer1)).BeginInit();
            this.SuspendLayout();
            // 
            // poolControl1
            // 
            this.poolControl1.AutoBorderColor = true;
            this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(213)))));
            this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl1.BorderWidth = 1;
            this.poolControl1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left;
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
            this.poolControl1.TabIndex = 22;
            // 
            // poolControl2
            // 
            this.poolControl2.AutoBorderColor = true;
            this.poolControl2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.poolControl2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl2.BorderWidth = 1;
            this.poolControl2.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left;
            this.poolControl2.CycleIcon = WelmeVio.BA.Images.CycleType.none;
            this.poolControl2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.poolControl2.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Weekly;
            this.poolControl2.Heading = "";
            this.poolControl2.Location = new System.Drawing.Point(55, 135);
            this.poolControl2.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
            this.poolControl2.MediaItems = new string[] {
        "Week 1",
        "Week 2",
        ".",
        "Week N"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.Size = new System.Drawing.Size(120, 75);
            this.poolControl2.TabIndex = 24;
            // 
            // ViewFixedDailyNWeekly
            // 
            this.Controls.Add(this.poolControl1);
            this.Controls.Add(this.poolControl2);
            this.Name = "ViewFixedDailyNWeekly";
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.Controls.SetChildIndex(this.lblServer, 0);
            this.Controls.SetChildIndex(this.lblBackupDirectory, 0);
            this.Controls.SetChildIndex(this.picServer1, 0);
            this.Controls.SetChildIndex(this.picDirectory1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.picDirectory1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picServer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl2;

        [Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Tuesday";

        [Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
        protected static string lsPoolControl1MediaItems_1 = "Wednesday";

        [Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
        protected static string lsPoolControl1MediaItems_2 = "Thursday";

        [Globalization.TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
        protected static string lsPoolControl1MediaItems_3 = "Friday";

        [Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Week 1";

        [Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 1)]
        protected static string lsPoolControl2MediaItems_1 = "Week 2";

        [Globalization.TargetedLocalizedSetting("poolControl2", "MediaItems", 3)]
        protected static string lsPoolControl2MediaItems_3 = "Week N";
    }
}
