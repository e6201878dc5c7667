namespace WelmeVio.BA.BackupVerification.Controls
{
    partial class BackupVerificationTimeLimitingScopeControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.lblCaption = new System.Windows.Forms.Label();
            this.numHours = new System.Windows.Forms.NumericUpDown();
            this.lblHours = new System.Windows.Forms.Label();
            this.numMinutes = new System.Windows.Forms.NumericUpDown();
            this.lblMinutes = new System.Windows.Forms.Label();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.numHours)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMinutes)).BeginInit();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = "Stop verifying after";
            // 
            // numHours
            // 
            this.numHours.Margin = new System.Windows.Forms.Padding(8, 6, 3, 3);
            this.numHours.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numHours.Name = "numHours";
            this.numHours.Size = new System.Drawing.Size(47, 21);
            this.numHours.TabIndex = 1;
            this.numHours.ValueChanged += new System.EventHandler(this.Changed);
            // 
            // lblHours
            // 
            this.lblHours.AutoSize = true;
            this.lblHours.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblHours.Name = "lblHours";
            this.lblHours.TabIndex = 2;
            this.lblHours.Text = "hours";
            // 
            // numMinutes
            // 
            this.numMinutes.Margin = new System.Windows.Forms.Padding(8, 6, 3, 3);
            this.numMinutes.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.numMinutes.Name = "numMinutes";
            this.numMinutes.Size = new System.Drawing.Size(47, 21);
            this.numMinutes.TabIndex = 3;
            this.numMinutes.ValueChanged += new System.EventHandler(this.Changed);
            // 
            // lblMinutes
            // 
            this.lblMinutes.AutoSize = true;
            this.lblMinutes.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblMinutes.Name = "lblMinutes";
            this.lblMinutes.TabIndex = 4;
            this.lblMinutes.Text = "minutes";
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.AutoSize = true;
            this.flowLayoutPanel.Controls.Add(this.lblCaption);
            this.flowLayoutPanel.Controls.Add(this.numHours);
            this.flowLayoutPanel.Controls.Add(this.lblHours);
            this.flowLayoutPanel.Controls.Add(this.numMinutes);
            this.flowLayoutPanel.Controls.Add(this.lblMinutes);
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.flowLayoutPanel.Size = new System.Drawing.Size(330, 30);
            this.flowLayoutPanel.TabIndex = 5;
            // 
            // BackupVerificationTimeLimitingScopeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.flowLayoutPanel);
            this.Name = "BackupVerificationTimeLimitingScopeControl";
            this.Size = new System.Drawing.Size(330, 30);
            this.EnabledChanged += new System.EventHandler(this.ControlEnabledChanged);
            ((System.ComponentModel.ISupportInitialize)(this.numHours)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMinutes)).EndInit();
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.NumericUpDown numHours;
        private System.Windows.Forms.Label lblHours;
        private System.Windows.Forms.NumericUpDown numMinutes;
        private System.Windows.Forms.Label lblMinutes;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
    }
}
