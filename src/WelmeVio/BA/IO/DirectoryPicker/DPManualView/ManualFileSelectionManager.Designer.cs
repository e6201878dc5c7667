namespace WelmeVio.BA.IO.DirectoryPicker.DPManualView
{
    partial class ManualFileSelectionManager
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
            this.components = new System.ComponentModel.Container();
            this.currentSelectionLabel = new System.Windows.Forms.Label();
            this.currentSelectionListBox = new System.Windows.Forms.ListBox();
            this.deleteSelectionButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.addSelectionLabel = new System.Windows.Forms.Label();
            this.addSelectionButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.addSelectionTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // currentSelectionLabel
            // 
            this.currentSelectionLabel.AutoSize = true;
            this.currentSelectionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.currentSelectionLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.currentSelectionLabel.Location = new System.Drawing.Point(10, 10);
            this.currentSelectionLabel.Name = "currentSelectionLabel";
            this.currentSelectionLabel.Size = new System.Drawing.Size(220, 13);
            this.currentSelectionLabel.TabIndex = 23;
            this.currentSelectionLabel.Text = "Selections that PrineRex can not detect:";
            // 
            // currentSelectionListBox
            // 
            this.currentSelectionListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.currentSelectionListBox.FormattingEnabled = true;
            this.currentSelectionListBox.HorizontalScrollbar = true;
            this.currentSelectionListBox.IntegralHeight = false;
            this.currentSelectionListBox.Location = new System.Drawing.Point(10, 30);
            this.currentSelectionListBox.Name = "currentSelectionListBox";
            this.currentSelectionListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.currentSelectionListBox.Size = new System.Drawing.Size(325, 265);
            this.currentSelectionListBox.TabIndex = 21;
            this.currentSelectionListBox.SelectedIndexChanged += new System.EventHandler(this.currentSelectionListBox_SelectedIndexChanged);
            // 
            // deleteSelectionButton
            // 
            this.deleteSelectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.deleteSelectionButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.deleteSelectionButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.deleteSelectionButton.Enabled = false;
            this.deleteSelectionButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.deleteSelectionButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.deleteSelectionButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.deleteSelectionButton.Location = new System.Drawing.Point(340, 25);
            this.deleteSelectionButton.Name = "deleteSelectionButton";
            this.deleteSelectionButton.Size = new System.Drawing.Size(75, 23);
            this.deleteSelectionButton.TabIndex = 22;
            this.deleteSelectionButton.Text = "Remove";
            this.deleteSelectionButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.deleteSelectionButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.deleteSelectionButton.UseVisualStyleBackColor = true;
            this.deleteSelectionButton.Click += new System.EventHandler(this.deleteSelectionButton_Click);
            // 
            // addSelectionLabel
            // 
            this.addSelectionLabel.AutoSize = true;
            this.addSelectionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addSelectionLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.addSelectionLabel.Location = new System.Drawing.Point(10, 10);
            this.addSelectionLabel.Name = "addSelectionLabel";
            this.addSelectionLabel.Size = new System.Drawing.Size(107, 13);
            this.addSelectionLabel.TabIndex = 18;
            this.addSelectionLabel.Text = "Add a new selection:";
            this.addSelectionLabel.Visible = false;
            // 
            // addSelectionButton
            // 
            this.addSelectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addSelectionButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.addSelectionButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.addSelectionButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.addSelectionButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addSelectionButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.addSelectionButton.Location = new System.Drawing.Point(340, 26);
            this.addSelectionButton.Name = "addSelectionButton";
            this.addSelectionButton.Size = new System.Drawing.Size(75, 23);
            this.addSelectionButton.TabIndex = 20;
            this.addSelectionButton.Text = "Add";
            this.addSelectionButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.addSelectionButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.addSelectionButton.UseVisualStyleBackColor = true;
            this.addSelectionButton.Visible = false;
            this.addSelectionButton.Click += new System.EventHandler(this.addSelectionButton_Click);
            // 
            // addSelectionTextBox
            // 
            this.addSelectionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.addSelectionTextBox.Location = new System.Drawing.Point(10, 27);
            this.addSelectionTextBox.Name = "addSelectionTextBox";
            this.addSelectionTextBox.Size = new System.Drawing.Size(325, 20);
            this.addSelectionTextBox.TabIndex = 24;
            this.addSelectionTextBox.Visible = false;
            // 
            // ManualFileSelectionManager
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.addSelectionTextBox);
            this.Controls.Add(this.currentSelectionLabel);
            this.Controls.Add(this.currentSelectionListBox);
            this.Controls.Add(this.deleteSelectionButton);
            this.Controls.Add(this.addSelectionLabel);
            this.Controls.Add(this.addSelectionButton);
            this.Name = "ManualFileSelectionManager";
            this.Size = new System.Drawing.Size(425, 306);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private WelmeVio.BA.BackupSelections.FileSelections selections;
        private System.Windows.Forms.Label currentSelectionLabel;
        private System.Windows.Forms.ListBox currentSelectionListBox;
        private WelmeVio.Windows.Forms.Components.CortexButton deleteSelectionButton;
        private System.Windows.Forms.Label addSelectionLabel;
        private WelmeVio.Windows.Forms.Components.CortexButton addSelectionButton;
        private System.Windows.Forms.Timer timer1;
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "currentSelectionLabel", "Text" })]
        protected static string lsCurrentSelectionLabelText = "Selections that PrineRex can not detect:";
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "deleteSelectionButton", "Text" })]
        protected static string lsDeleteSelectionButtonText = "Remove";
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "addSelectionLabel", "Text" })]
        protected static string lsAddSelectionLabelText = "Add a new selection:";
        [WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "addSelectionButton", "Text" })]
        protected static string lsAddSelectionButtonText = "Add";
        private System.Windows.Forms.TextBox addSelectionTextBox;
        private System.Windows.Forms.DialogResult dialogResult;
        private WelmeVio.BA.BackupSelections.VssSelections vssSelections;
    }
}
