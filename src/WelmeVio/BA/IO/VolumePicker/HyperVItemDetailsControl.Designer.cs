using System.Collections.Generic;

namespace WelmeVio.BA.IO.VolumePicker
{
    partial class HyperVItemDetailsControl
    {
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

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.FileNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.VolumeIncludedColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.FileNameColumnHeader,
            this.VolumeIncludedColumnHeader});
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(3, 35);
            this.listView1.Name = "listView1";
            this.listView1.ShowGroups = false;
            this.listView1.Size = new System.Drawing.Size(577, 239);
            this.listView1.TabIndex = 4;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // FileNameColumnHeader
            // 
            this.FileNameColumnHeader.Text = "File path";
            this.FileNameColumnHeader.Width = 494;
            // 
            // VolumeIncludedColumnHeader
            // 
            this.VolumeIncludedColumnHeader.Text = "Volume included";
            this.VolumeIncludedColumnHeader.Width = 65;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.descriptionLabel.Location = new System.Drawing.Point(3, 6);
            this.descriptionLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(557, 26);
            this.descriptionLabel.TabIndex = 5;
            this.descriptionLabel.Text = "The files that must be backed up before this Hyper V server can be restored succes" +
                "sfully are listed below.  If files are listed in red, please select the appropri" +
                "ate volume in the volume selector.";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.descriptionLabel);
            this.flowLayoutPanel1.Controls.Add(this.listView1);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(583, 274);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // HyperVItemDetailsControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "HyperVItemDetailsControl";
            this.Size = new System.Drawing.Size(583, 276);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader FileNameColumnHeader;
        private System.Windows.Forms.ColumnHeader VolumeIncludedColumnHeader;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
