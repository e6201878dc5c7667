namespace WelmeVio.BA.IO.ExchangePicker.Tree
{
    partial class ExchangeTreeControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeTreeControl));
            this.exchangeTreeView = new System.Windows.Forms.TreeView();
            this.exchangeTreeImageList = new System.Windows.Forms.ImageList(this.components);
            this.addLabel = new System.Windows.Forms.Label();
            this.addButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.addTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // exchangeTreeView
            // 
            this.exchangeTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.exchangeTreeView.CheckBoxes = true;
            this.exchangeTreeView.ImageIndex = 0;
            this.exchangeTreeView.ImageList = this.exchangeTreeImageList;
            this.exchangeTreeView.Location = new System.Drawing.Point(3, 3);
            this.exchangeTreeView.Name = "exchangeTreeView";
            this.exchangeTreeView.SelectedImageIndex = 0;
            this.exchangeTreeView.Size = new System.Drawing.Size(510, 332);
            this.exchangeTreeView.TabIndex = 0;
            this.exchangeTreeView.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeControl_BeforeCheck);
            this.exchangeTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeControl_BeforeExpand);
            // 
            // exchangeTreeImageList
            // 
            this.exchangeTreeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("exchangeTreeImageList.ImageStream")));
            this.exchangeTreeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.exchangeTreeImageList.Images.SetKeyName(0, "clients.png");
            this.exchangeTreeImageList.Images.SetKeyName(1, "workstation_network.png");
            this.exchangeTreeImageList.Images.SetKeyName(2, "ExchangeServerIcon.png");
            this.exchangeTreeImageList.Images.SetKeyName(3, "ExchangeStorageGroupIcon.png");
            this.exchangeTreeImageList.Images.SetKeyName(4, "folder_closed.png");
            // 
            // addLabel
            // 
            this.addLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addLabel.AutoSize = true;
            this.addLabel.Location = new System.Drawing.Point(196, 344);
            this.addLabel.Name = "addLabel";
            this.addLabel.Size = new System.Drawing.Size(142, 13);
            this.addLabel.TabIndex = 39;
            this.addLabel.Text = "Enter domain or server name";
            // 
            // addButton
            // 
            this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.addButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(236)))), ((int)(((byte)(233)))), ((int)(((byte)(216)))));
            this.addButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.addButton.Enabled = false;
            this.addButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.addButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.addButton.Location = new System.Drawing.Point(438, 340);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(75, 23);
            this.addButton.TabIndex = 38;
            this.addButton.Text = "Add";
            this.addButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.addButton.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.manualAddButton_Click);
            // 
            // addTextBox
            // 
            this.addTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addTextBox.Location = new System.Drawing.Point(3, 341);
            this.addTextBox.Name = "addTextBox";
            this.addTextBox.Size = new System.Drawing.Size(187, 20);
            this.addTextBox.TabIndex = 37;
            this.addTextBox.TextChanged += new System.EventHandler(this.manualEntryTextBox_TextChanged);
            // 
            // ExchangeTreeControl
            // 
            this.Controls.Add(this.addLabel);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.addTextBox);
            this.Controls.Add(this.exchangeTreeView);
            this.Name = "ExchangeTreeControl";
            this.Size = new System.Drawing.Size(516, 367);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TreeView exchangeTreeView;
        private System.Windows.Forms.Label addLabel;
        private WelmeVio.Windows.Forms.Components.CortexButton addButton;
        private System.Windows.Forms.ImageList exchangeTreeImageList;
        private System.Windows.Forms.TextBox addTextBox;

    }
}
