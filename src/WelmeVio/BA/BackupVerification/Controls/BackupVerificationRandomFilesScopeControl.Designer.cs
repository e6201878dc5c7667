namespace WelmeVio.BA.BackupVerification.Controls
{
    partial class BackupVerificationRandomFilesScopeControl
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblCaption = new System.Windows.Forms.Label();
            this.numPercentage = new System.Windows.Forms.NumericUpDown();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.numPercentage)).BeginInit();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Location = new System.Drawing.Point(18, 8);
            this.lblCaption.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(134, 13);
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = "Randomly select % of files";
            // 
            // numPercentage
            // 
            this.numPercentage.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numPercentage.Location = new System.Drawing.Point(163, 6);
            this.numPercentage.Margin = new System.Windows.Forms.Padding(8, 6, 3, 3);
            this.numPercentage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numPercentage.Name = "numPercentage";
            this.numPercentage.Size = new System.Drawing.Size(47, 21);
            this.numPercentage.TabIndex = 1;
            this.numPercentage.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numPercentage.ValueChanged += new System.EventHandler(this.Changed);
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.AutoSize = true;
            this.flowLayoutPanel.Controls.Add(this.lblCaption);
            this.flowLayoutPanel.Controls.Add(this.numPercentage);
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.flowLayoutPanel.Size = new System.Drawing.Size(271, 30);
            this.flowLayoutPanel.TabIndex = 2;
            // 
            // BackupVerificationRandomFilesScopeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.flowLayoutPanel);
            this.Name = "BackupVerificationRandomFilesScopeControl";
            this.Size = new System.Drawing.Size(271, 30);
            this.EnabledChanged += new System.EventHandler(this.ControlEnabledChanged);
            ((System.ComponentModel.ISupportInitialize)(this.numPercentage)).EndInit();
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.NumericUpDown numPercentage;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
    }
}
