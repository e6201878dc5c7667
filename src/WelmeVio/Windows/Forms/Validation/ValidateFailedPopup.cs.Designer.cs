namespace WelmeVio.Windows.Forms.Validation
{
    partial class ValidateFailedPopup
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
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.standardDescriptionLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.messageLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.lnkHelp = new WelmeVio.Windows.Forms.Components.HelpLink();
            this.separator3 = new WelmeVio.Windows.Forms.Components.Separator();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Location = new System.Drawing.Point(0, 33);
            this.pnlContent.Size = new System.Drawing.Size(371, 129);
            // 
            // standardDescriptionLabel
            // 
            this.standardDescriptionLabel.Autoresize = true;
            this.standardDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.standardDescriptionLabel.Location = new System.Drawing.Point(0, 34);
            this.standardDescriptionLabel.Marginh = 20;
            this.standardDescriptionLabel.MinimumHeight = 0;
            this.standardDescriptionLabel.Name = "standardDescriptionLabel";
            this.standardDescriptionLabel.Padding = new System.Windows.Forms.Padding(15, 5, 0, 0);
            this.standardDescriptionLabel.Size = new System.Drawing.Size(371, 34);
            this.standardDescriptionLabel.TabIndex = 0;
            this.standardDescriptionLabel.Text = "One or more of your settings are missing or incorrect:";
            this.standardDescriptionLabel.Resize += new System.EventHandler(this.standardDescriptionLabel_Resize);
            // 
            // messageLabel
            // 
            this.messageLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.messageLabel.Autoresize = false;
            this.messageLabel.AutoSize = true;
            this.messageLabel.Location = new System.Drawing.Point(0, 68);
            this.messageLabel.Marginh = 0;
            this.messageLabel.MinimumHeight = 0;
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Padding = new System.Windows.Forms.Padding(30, 0, 0, 0);
            this.messageLabel.Size = new System.Drawing.Size(30, 13);
            this.messageLabel.TabIndex = 2007;
            this.messageLabel.Resize += new System.EventHandler(this.messageLabel_Resize);
            // 
            // lnkHelp
            // 
            this.lnkHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lnkHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lnkHelp.Location = new System.Drawing.Point(15, 143);
            this.lnkHelp.Name = "lnkHelp";
            this.lnkHelp.Size = new System.Drawing.Size(160, 15);
            this.lnkHelp.TabIndex = 2;
            this.lnkHelp.Text = "Learn more about this error.";
            this.lnkHelp.Visible = false;
            // 
            // separator3
            // 
            this.separator3.DarkColor = System.Drawing.Color.LightGray;
            this.separator3.Dock = System.Windows.Forms.DockStyle.Top;
            this.separator3.Enabled = false;
            this.separator3.LeftSpacing = 0;
            this.separator3.LightColor = System.Drawing.Color.White;
            this.separator3.Location = new System.Drawing.Point(0, 33);
            this.separator3.Name = "separator3";
            this.separator3.RightSpacing = 0;
            this.separator3.Size = new System.Drawing.Size(371, 1);
            this.separator3.SWidth = 371;
            this.separator3.TabIndex = 2008;
            // 
            // ValidateFailedPopup
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Ok;
            this.ClientSize = new System.Drawing.Size(371, 198);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.lnkHelp);
            this.Controls.Add(this.standardDescriptionLabel);
            this.Controls.Add(this.separator3);
            this.Description = "Please correct your entries and try again.";
            this.KeyPreview = true;
            this.Name = "ValidateFailedPopup";
            this.ShowSmallTitlePanel = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - Validation";
            this.Title = "Validation Failed";
            this.Click += new System.EventHandler(this.ValidateFailedPopup_Click);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ValidateFailedPopup_KeyDown);
            this.Controls.SetChildIndex(this.pnlContent, 0);
            this.Controls.SetChildIndex(this.separator3, 0);
            this.Controls.SetChildIndex(this.standardDescriptionLabel, 0);
            this.Controls.SetChildIndex(this.lnkHelp, 0);
            this.Controls.SetChildIndex(this.messageLabel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private WelmeVio.Windows.Forms.Components.Separator separator3;
        private WelmeVio.Windows.Forms.Components.HelpLink lnkHelp;
        private WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize standardDescriptionLabel;
        private WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize messageLabel;
    }
}
