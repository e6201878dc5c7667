namespace WelmeVio.BA.GlobalSelections
{
    partial class UNCAuthFailureForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel specifyLogonPanel;
        private System.Windows.Forms.Label domainLabel;
        private System.Windows.Forms.ComboBox domainComboBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label usernameLabel;
        private System.Windows.Forms.TextBox usernameTextBox;

        private System.Windows.Forms.RadioButton useBackupUserIdentityRadioButton;
        private System.Windows.Forms.RadioButton specifyLogonRadioButton;
        private System.Windows.Forms.Label pathDescriptionLabel;
        private System.Windows.Forms.Label suggestionLabel;
        private System.Windows.Forms.Label errorMessageLabel;
        private System.Windows.Forms.TextBox errorMessageTextBox;
        private System.Windows.Forms.Label pathLabel;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UNCAuthFailureForm));
            this.specifyLogonPanel = new System.Windows.Forms.Panel();
            this.domainLabel = new System.Windows.Forms.Label();
            this.domainComboBox = new System.Windows.Forms.ComboBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.useBackupUserIdentityRadioButton = new System.Windows.Forms.RadioButton();
            this.specifyLogonRadioButton = new System.Windows.Forms.RadioButton();
            this.pathDescriptionLabel = new System.Windows.Forms.Label();
            this.suggestionLabel = new System.Windows.Forms.Label();
            this.errorMessageLabel = new System.Windows.Forms.Label();
            this.errorMessageTextBox = new System.Windows.Forms.TextBox();
            this.pathLabel = new System.Windows.Forms.Label();
            this.specifyLogonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // specifyLogonPanel
            // 
            this.specifyLogonPanel.Controls.Add(this.domainComboBox);
            this.specifyLogonPanel.Controls.Add(this.passwordTextBox);
            this.specifyLogonPanel.Controls.Add(this.usernameTextBox);
            this.specifyLogonPanel.Controls.Add(this.domainLabel);
            this.specifyLogonPanel.Controls.Add(this.passwordLabel);
            this.specifyLogonPanel.Controls.Add(this.usernameLabel);
            this.specifyLogonPanel.Enabled = false;
            this.specifyLogonPanel.Location = new System.Drawing.Point(0, 274);
            this.specifyLogonPanel.Name = "specifyLogonPanel";
            this.specifyLogonPanel.Size = new System.Drawing.Size(405, 86);
            this.specifyLogonPanel.TabIndex = 6;
            // 
            // domainLabel
            // 
            this.domainLabel.AutoSize = true;
            this.domainLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.domainLabel.Location = new System.Drawing.Point(30, 59);
            this.domainLabel.Name = "domainLabel";
            this.domainLabel.Size = new System.Drawing.Size(46, 13);
            this.domainLabel.TabIndex = 4;
            this.domainLabel.Text = "Domain:";
            // 
            // domainComboBox
            // 
            this.domainComboBox.Location = new System.Drawing.Point(125, 55);
            this.domainComboBox.Name = "domainComboBox";
            this.domainComboBox.Size = new System.Drawing.Size(250, 21);
            this.domainComboBox.TabIndex = 5;
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.passwordLabel.Location = new System.Drawing.Point(30, 34);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(57, 13);
            this.passwordLabel.TabIndex = 2;
            this.passwordLabel.Text = "Password:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(125, 30);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(250, 21);
            this.passwordTextBox.TabIndex = 3;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // usernameLabel
            // 
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.usernameLabel.Location = new System.Drawing.Point(30, 9);
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Size = new System.Drawing.Size(59, 13);
            this.usernameLabel.TabIndex = 0;
            this.usernameLabel.Text = "Username:";
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Location = new System.Drawing.Point(125, 5);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.Size = new System.Drawing.Size(250, 21);
            this.usernameTextBox.TabIndex = 1;
            // 
            // useBackupUserIdentityRadioButton
            // 
            this.useBackupUserIdentityRadioButton.AutoSize = true;
            this.useBackupUserIdentityRadioButton.Checked = true;
            this.useBackupUserIdentityRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.useBackupUserIdentityRadioButton.ForeColor = System.Drawing.Color.DarkBlue;
            this.useBackupUserIdentityRadioButton.Location = new System.Drawing.Point(15, 220);
            this.useBackupUserIdentityRadioButton.Name = "useBackupUserIdentityRadioButton";
            this.useBackupUserIdentityRadioButton.Size = new System.Drawing.Size(271, 17);
            this.useBackupUserIdentityRadioButton.TabIndex = 4;
            this.useBackupUserIdentityRadioButton.TabStop = true;
            this.useBackupUserIdentityRadioButton.Text = "Authenticate using your PrineRex User Identity";
            this.useBackupUserIdentityRadioButton.UseVisualStyleBackColor = true;
            // 
            // specifyLogonRadioButton
            // 
            this.specifyLogonRadioButton.AutoSize = true;
            this.specifyLogonRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.specifyLogonRadioButton.ForeColor = System.Drawing.Color.DarkBlue;
            this.specifyLogonRadioButton.Location = new System.Drawing.Point(15, 245);
            this.specifyLogonRadioButton.Name = "specifyLogonRadioButton";
            this.specifyLogonRadioButton.Size = new System.Drawing.Size(228, 17);
            this.specifyLogonRadioButton.TabIndex = 5;
            this.specifyLogonRadioButton.Text = "Specify authentication details for this path";
            this.specifyLogonRadioButton.UseVisualStyleBackColor = true;
            this.specifyLogonRadioButton.CheckedChanged += new System.EventHandler(this.specifyLogonRadioButton_CheckedChanged);
            // 
            // pathDescriptionLabel
            // 
            this.pathDescriptionLabel.AutoSize = true;
            this.pathDescriptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pathDescriptionLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.pathDescriptionLabel.Location = new System.Drawing.Point(15, 70);
            this.pathDescriptionLabel.Name = "pathDescriptionLabel";
            this.pathDescriptionLabel.Size = new System.Drawing.Size(174, 13);
            this.pathDescriptionLabel.TabIndex = 0;
            this.pathDescriptionLabel.Text = "PrineRex could not connect to:";
            // 
            // suggestionLabel
            // 
            this.suggestionLabel.Location = new System.Drawing.Point(20, 370);
            this.suggestionLabel.Name = "suggestionLabel";
            this.suggestionLabel.Size = new System.Drawing.Size(365, 63);
            this.suggestionLabel.TabIndex = 7;
            this.suggestionLabel.Text = resources.GetString("suggestionLabel.Text");
            // 
            // errorMessageLabel
            // 
            this.errorMessageLabel.AutoSize = true;
            this.errorMessageLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.errorMessageLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.errorMessageLabel.Location = new System.Drawing.Point(15, 120);
            this.errorMessageLabel.Name = "errorMessageLabel";
            this.errorMessageLabel.Size = new System.Drawing.Size(168, 13);
            this.errorMessageLabel.TabIndex = 2;
            this.errorMessageLabel.Text = "The error message returned was:";
            // 
            // errorMessageTextBox
            // 
            this.errorMessageTextBox.Location = new System.Drawing.Point(15, 140);
            this.errorMessageTextBox.Multiline = true;
            this.errorMessageTextBox.Name = "errorMessageTextBox";
            this.errorMessageTextBox.ReadOnly = true;
            this.errorMessageTextBox.Size = new System.Drawing.Size(380, 70);
            this.errorMessageTextBox.TabIndex = 3;
            // 
            // pathLabel
            // 
            this.pathLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pathLabel.AutoSize = true;
            this.pathLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pathLabel.Location = new System.Drawing.Point(30, 95);
            this.pathLabel.Name = "pathLabel";
            this.pathLabel.Size = new System.Drawing.Size(54, 13);
            this.pathLabel.TabIndex = 1;
            this.pathLabel.Text = "pathLabel";
            // 
            // UNCAuthFailureForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.BtnOkCancelCustom;
            this.ClientSize = new System.Drawing.Size(404, 476);
            this.Controls.Add(this.pathLabel);
            this.Controls.Add(this.errorMessageTextBox);
            this.Controls.Add(this.errorMessageLabel);
            this.Controls.Add(this.suggestionLabel);
            this.Controls.Add(this.pathDescriptionLabel);
            this.Controls.Add(this.useBackupUserIdentityRadioButton);
            this.Controls.Add(this.specifyLogonRadioButton);
            this.Controls.Add(this.specifyLogonPanel);
            this.Description = "Could not authenticate to chosen path.";
            this.Name = "UNCAuthFailureForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - Authentication";
            this.Title = "Global network connections";
            this.TitlePanelVisible = true;
            this.Controls.SetChildIndex(this.specifyLogonPanel, 0);
            this.Controls.SetChildIndex(this.specifyLogonRadioButton, 0);
            this.Controls.SetChildIndex(this.useBackupUserIdentityRadioButton, 0);
            this.Controls.SetChildIndex(this.pathDescriptionLabel, 0);
            this.Controls.SetChildIndex(this.suggestionLabel, 0);
            this.Controls.SetChildIndex(this.errorMessageLabel, 0);
            this.Controls.SetChildIndex(this.errorMessageTextBox, 0);
            this.Controls.SetChildIndex(this.pathLabel, 0);
            this.specifyLogonPanel.ResumeLayout(false);
            this.specifyLogonPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
