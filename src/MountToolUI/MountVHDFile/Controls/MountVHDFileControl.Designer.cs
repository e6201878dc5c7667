namespace MountToolUI.MountVHDFile.Controls
{
	partial class MountVHDFileControl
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
			this.vhdFileLabel = new System.Windows.Forms.Label();
			this.vhdFileTextBoxWithBrowse = new WelmeVio.Windows.Forms.TextBoxWithBrowse();
			this.driveLetterLabel = new System.Windows.Forms.Label();
			this.driveLetterComboBox = new System.Windows.Forms.ComboBox();
			this.mountButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.titleLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// vhdFileLabel
			// 
			this.vhdFileLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.vhdFileLabel.AutoSize = true;
			this.vhdFileLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.vhdFileLabel.Location = new System.Drawing.Point(3, 10);
			this.vhdFileLabel.Name = "vhdFileLabel";
			this.vhdFileLabel.Size = new System.Drawing.Size(46, 14);
			this.vhdFileLabel.TabIndex = 10;
			this.vhdFileLabel.Text = "Mount:";
			// 
			// vhdFileTextBoxWithBrowse
			// 
			this.vhdFileTextBoxWithBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.vhdFileTextBoxWithBrowse.BrowseButtonIsShort = true;
			this.vhdFileTextBoxWithBrowse.BrowseMode = WelmeVio.Windows.Forms.BrowseModeType.File;
			this.vhdFileTextBoxWithBrowse.Cue = "Example.VHD";
			this.vhdFileTextBoxWithBrowse.FileBrowseTitle = "PrineRex - Select VHD";
			this.vhdFileTextBoxWithBrowse.FileFilter = "VHD files (*.vhd)|*.vhd";
			this.vhdFileTextBoxWithBrowse.Location = new System.Drawing.Point(55, 5);
			this.vhdFileTextBoxWithBrowse.Name = "vhdFileTextBoxWithBrowse";
			this.vhdFileTextBoxWithBrowse.Size = new System.Drawing.Size(301, 25);
			this.vhdFileTextBoxWithBrowse.StartFolder = WelmeVio.IO.SpecialFolderType.MyComputer;
			this.vhdFileTextBoxWithBrowse.TabIndex = 11;
			// 
			// driveLetterLabel
			// 
			this.driveLetterLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.driveLetterLabel.AutoSize = true;
			this.driveLetterLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.driveLetterLabel.Location = new System.Drawing.Point(362, 10);
			this.driveLetterLabel.Name = "driveLetterLabel";
			this.driveLetterLabel.Size = new System.Drawing.Size(24, 14);
			this.driveLetterLabel.TabIndex = 9;
			this.driveLetterLabel.Text = "As:";
			// 
			// driveLetterComboBox
			// 
			this.driveLetterComboBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.driveLetterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.driveLetterComboBox.FormattingEnabled = true;
			this.driveLetterComboBox.Items.AddRange(new object[] {
			"F:",
			"E:"});
			this.driveLetterComboBox.Location = new System.Drawing.Point(392, 7);
			this.driveLetterComboBox.Name = "driveLetterComboBox";
			this.driveLetterComboBox.Size = new System.Drawing.Size(49, 21);
			this.driveLetterComboBox.TabIndex = 12;
			this.driveLetterComboBox.SelectedIndexChanged += new System.EventHandler(this.driveLetterComboBox_SelectedIndexChanged);
			// 
			// mountButton
			// 
			this.mountButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.mountButton.AutoSize = true;
			this.mountButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.mountButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.mountButton.Enabled = false;
			this.mountButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.mountButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mountButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.mountButton.Location = new System.Drawing.Point(447, 6);
			this.mountButton.MinimumSize = new System.Drawing.Size(75, 0);
			this.mountButton.Name = "mountButton";
			this.mountButton.Size = new System.Drawing.Size(75, 23);
			this.mountButton.TabIndex = 13;
			this.mountButton.Text = "Mount";
			this.mountButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.mountButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.mountButton.UseVisualStyleBackColor = true;
			this.mountButton.Click += new System.EventHandler(this.mountButton_Click);
			// 
			// titleLabel
			// 
			this.titleLabel.AutoSize = true;
			this.titleLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.titleLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.titleLabel.ForeColor = System.Drawing.Color.Navy;
			this.titleLabel.Location = new System.Drawing.Point(0, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(149, 16);
			this.titleLabel.TabIndex = 3;
			this.titleLabel.Text = "Mount a specific VHD file";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel1.ColumnCount = 5;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 55F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.mountButton, 4, 0);
			this.tableLayoutPanel1.Controls.Add(this.driveLetterComboBox, 3, 0);
			this.tableLayoutPanel1.Controls.Add(this.driveLetterLabel, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.vhdFileTextBoxWithBrowse, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.vhdFileLabel, 0, 0);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 20);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(525, 35);
			this.tableLayoutPanel1.TabIndex = 4;
			// 
			// MountVHDFileControl
			// 
			this.AutoSize = true;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.titleLabel);
			this.Name = "MountVHDFileControl";
			this.Size = new System.Drawing.Size(525, 58);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label vhdFileLabel;
		private WelmeVio.Windows.Forms.TextBoxWithBrowse vhdFileTextBoxWithBrowse;
		private System.Windows.Forms.Label driveLetterLabel;
		private System.Windows.Forms.ComboBox driveLetterComboBox;
		private WelmeVio.Windows.Forms.Components.CortexButton mountButton;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label titleLabel;
	}
}
