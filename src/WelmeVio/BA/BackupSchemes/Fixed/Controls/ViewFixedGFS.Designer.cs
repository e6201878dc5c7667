using WelmeVio.BA.Images;
namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
    partial class ViewFixedGFS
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
            this.poolControl3 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
            this.poolControl4 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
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
        ".",
        "Friday"};
            this.poolControl1.Name = "poolControl1";
            this.poolControl1.Size = new System.Drawing.Size(120, 55);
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
            this.poolControl2.Location = new System.Drawing.Point(55, 115);
            this.poolControl2.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
            this.poolControl2.MediaItems = new string[] {
        "Week 2",
        ".",
        "Week 5"};
            this.poolControl2.Name = "poolControl2";
            this.poolControl2.Size = new System.Drawing.Size(120, 55);
            this.poolControl2.TabIndex = 24;
            // 
            // poolControl3
            // 
            this.poolControl3.AutoBorderColor = true;
            this.poolControl3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(255)))), ((int)(((byte)(200)))));
            this.poolControl3.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl3.BorderWidth = 1;
            this.poolControl3.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left;
            this.poolControl3.CycleIcon = WelmeVio.BA.Images.CycleType.none;
            this.poolControl3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.poolControl3.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Monthly;
            this.poolControl3.Heading = "";
            this.poolControl3.Location = new System.Drawing.Point(55, 175);
            this.poolControl3.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
            this.poolControl3.MediaItems = new string[] {
        "February",
        ".",
        "December"};
            this.poolControl3.Name = "poolControl3";
            this.poolControl3.Size = new System.Drawing.Size(120, 55);
            this.poolControl3.TabIndex = 25;
            // 
            // poolControl4
            // 
            this.poolControl4.AutoBorderColor = true;
            this.poolControl4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(217)))), ((int)(((byte)(255)))));
            this.poolControl4.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(174)))), ((int)(((byte)(162)))));
            this.poolControl4.BorderWidth = 1;
            this.poolControl4.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left;
            this.poolControl4.CycleIcon = WelmeVio.BA.Images.CycleType.none;
            this.poolControl4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.poolControl4.FrequencyType = WelmeVio.BA.BackupSchemes.FrequencyType.Yearly;
            this.poolControl4.Heading = "";
            this.poolControl4.Location = new System.Drawing.Point(55, 235);
            this.poolControl4.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
            this.poolControl4.MediaItems = new string[] {
        "Year"};
            this.poolControl4.Name = "poolControl4";
            this.poolControl4.Size = new System.Drawing.Size(120, 22);
            this.poolControl4.TabIndex = 26;
            // 
            // ViewFixedGFS
            // 
            this.Controls.Add(this.poolControl4);
            this.Controls.Add(this.poolControl3);
            this.Controls.Add(this.poolControl2);
            this.Controls.Add(this.poolControl1);
            this.Name = "ViewFixedGFS";
            this.Controls.SetChildIndex(this.poolControl1, 0);
            this.Controls.SetChildIndex(this.poolControl2, 0);
            this.Controls.SetChildIndex(this.poolControl3, 0);
            this.Controls.SetChildIndex(this.poolControl4, 0);
            this.Controls.SetChildIndex(this.lblBackupDirectory, 0);
            this.Controls.SetChildIndex(this.lblServer, 0);
            this.Controls.SetChildIndex(this.picDirectory1, 0);
            this.Controls.SetChildIndex(this.picServer1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.picDirectory1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picServer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl2;
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl4;
        private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl3;
    }
}
