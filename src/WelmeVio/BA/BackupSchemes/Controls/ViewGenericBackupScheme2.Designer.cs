namespace WelmeVio.BA.BackupSchemes.Controls
{
    partial class ViewGenericBackupScheme2
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.spacerPanel = new System.Windows.Forms.Panel();
            this.poolColorLegendControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendControl();
            this.mediaStorageLegend1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.MediaStorageLegend();
            this.additionalNoteLegend = new WelmeVio.BA.BackupSchemes.Controls.Helpers.AdditionalNoteLegend();
            this.SuspendLayout();
            //
            // spacerPanel
            //
            this.spacerPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.spacerPanel.Location = new System.Drawing.Point(0, 0);
            this.spacerPanel.Name = "spacerPanel";
            this.spacerPanel.Size = new System.Drawing.Size(5, 405);
            this.spacerPanel.TabIndex = 2;
            // 
            // poolColorLegendControl1
            // 
            this.poolColorLegendControl1.AllowAutoResize = true;
            this.poolColorLegendControl1.BackColor = System.Drawing.Color.White;
            this.poolColorLegendControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.poolColorLegendControl1.HasChanged = false;
            this.poolColorLegendControl1.Location = new System.Drawing.Point(5, 385);
            this.poolColorLegendControl1.MinSize = 10;
            this.poolColorLegendControl1.Name = "poolColorLegendControl1";
            this.poolColorLegendControl1.ResizeMargin = 10;
            this.poolColorLegendControl1.ShowDaily = false;
            this.poolColorLegendControl1.ShowMonthly = false;
            this.poolColorLegendControl1.ShowQuarterly = false;
            this.poolColorLegendControl1.ShowWeekly = false;
            this.poolColorLegendControl1.ShowYearly = false;
            this.poolColorLegendControl1.Size = new System.Drawing.Size(404, 10);
            this.poolColorLegendControl1.TabIndex = 3;
            // 
            // mediaStorageLegend1
            // 
            this.mediaStorageLegend1.AllowAutoResize = true;
            this.mediaStorageLegend1.BackColor = System.Drawing.Color.White;
            this.mediaStorageLegend1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mediaStorageLegend1.HasChanged = false;
            this.mediaStorageLegend1.Location = new System.Drawing.Point(5, 395);
            this.mediaStorageLegend1.MinSize = 10;
            this.mediaStorageLegend1.Name = "mediaStorageLegend1";
            this.mediaStorageLegend1.ResizeMargin = 5;
            this.mediaStorageLegend1.ShowArchive = false;
            this.mediaStorageLegend1.ShowOffsite = false;
            this.mediaStorageLegend1.ShowOnsite = false;
            this.mediaStorageLegend1.Size = new System.Drawing.Size(404, 10);
            this.mediaStorageLegend1.TabIndex = 4;
            // 
            // additionalNoteLegend
            // 
            this.additionalNoteLegend.AllowAutoResize = true;
            this.additionalNoteLegend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.additionalNoteLegend.Location = new System.Drawing.Point(215, 55);
            this.additionalNoteLegend.MinSize = 42;
            this.additionalNoteLegend.Name = "additionalNoteLegend";
            this.additionalNoteLegend.ResizeMargin = 0;
            this.additionalNoteLegend.ScrollLocked = false;
            this.additionalNoteLegend.Size = new System.Drawing.Size(170, 90);
            this.additionalNoteLegend.TabStop = false;
            this.additionalNoteLegend.Visible = false;
            //
            // ViewGenericBackupScheme2
            //
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.additionalNoteLegend);
            this.Controls.Add(this.poolColorLegendControl1);
            this.Controls.Add(this.mediaStorageLegend1);
            this.Controls.Add(this.spacerPanel);
            this.Name = "ViewGenericBackupScheme2";
            this.Size = new System.Drawing.Size(409, 405);
            this.Load += new System.EventHandler(this.ViewGenericBackupScheme2_Load);
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.Panel spacerPanel;

        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolColorLegendControl poolColorLegendControl1;
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.MediaStorageLegend mediaStorageLegend1;
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.AdditionalNoteLegend additionalNoteLegend;
    }
}
