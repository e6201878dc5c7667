namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    partial class SelectGuestControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
#pragma warning disable CS0169
        private System.ComponentModel.IContainer components = null;
#pragma warning restore CS0169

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
            this.guestSelectComboBox = new System.Windows.Forms.ComboBox();
            this.hostSelectRadioButton = new System.Windows.Forms.RadioButton();
            this.guestSelectRadioButton = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.hostNameLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // guestSelectComboBox
            // 
            this.guestSelectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.guestSelectComboBox.Enabled = false;
            this.guestSelectComboBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.guestSelectComboBox.FormattingEnabled = true;
            this.guestSelectComboBox.Items.AddRange(new object[] {
            "Host-PC",
            "Test2008 on Host-PC",
            "Test2003 on Host-PC",
            "TechTeam1 on Host-PC"});
            this.guestSelectComboBox.Location = new System.Drawing.Point(150, 26);
            this.guestSelectComboBox.MinimumSize = new System.Drawing.Size(200, 0);
            this.guestSelectComboBox.Name = "guestSelectComboBox";
            this.guestSelectComboBox.Size = new System.Drawing.Size(200, 21);
            this.guestSelectComboBox.TabIndex = 9;
            this.guestSelectComboBox.SelectedIndexChanged += new System.EventHandler(this.guestSelectComboBox_SelectedIndexChanged);
            // 
            // hostSelectRadioButton
            // 
            this.hostSelectRadioButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.hostSelectRadioButton.AutoSize = true;
            this.hostSelectRadioButton.Checked = true;
            this.hostSelectRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hostSelectRadioButton.Location = new System.Drawing.Point(3, 3);
            this.hostSelectRadioButton.Name = "hostSelectRadioButton";
            this.hostSelectRadioButton.Size = new System.Drawing.Size(103, 17);
            this.hostSelectRadioButton.TabIndex = 10;
            this.hostSelectRadioButton.TabStop = true;
            this.hostSelectRadioButton.Text = global::MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.SelectGuestControl.lsHostSelectRadioButtonText;
            this.hostSelectRadioButton.UseVisualStyleBackColor = true;
            this.hostSelectRadioButton.CheckedChanged += new System.EventHandler(this.hostSelectRadioButton_CheckedChanged);
            // 
            // guestSelectRadioButton
            // 
            this.guestSelectRadioButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.guestSelectRadioButton.AutoSize = true;
            this.guestSelectRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.guestSelectRadioButton.Location = new System.Drawing.Point(3, 28);
            this.guestSelectRadioButton.Name = "guestSelectRadioButton";
            this.guestSelectRadioButton.Size = new System.Drawing.Size(141, 17);
            this.guestSelectRadioButton.TabIndex = 11;
            this.guestSelectRadioButton.Text = global::MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.SelectGuestControl.lsGuestSelectRadioButtonText;
            this.guestSelectRadioButton.UseVisualStyleBackColor = true;
            this.guestSelectRadioButton.CheckedChanged += new System.EventHandler(this.guestSelectRadioButton_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.hostSelectRadioButton, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.guestSelectRadioButton, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.guestSelectComboBox, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.hostNameLabel, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(5, 5);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(353, 50);
            this.tableLayoutPanel1.TabIndex = 12;
            // 
            // hostNameLabel
            // 
            this.hostNameLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.hostNameLabel.AutoSize = true;
            this.hostNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hostNameLabel.Location = new System.Drawing.Point(150, 5);
            this.hostNameLabel.Name = "hostNameLabel";
            this.hostNameLabel.Size = new System.Drawing.Size(151, 13);
            this.hostNameLabel.TabIndex = 12;
            this.hostNameLabel.Text = global::MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.SelectGuestControl.lsHostNameLabelText;
            // 
            // SelectGuestControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "SelectGuestControl";
            this.Size = new System.Drawing.Size(539, 61);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox guestSelectComboBox;
        private System.Windows.Forms.RadioButton hostSelectRadioButton;
        private System.Windows.Forms.RadioButton guestSelectRadioButton;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label hostNameLabel;
    }
}
