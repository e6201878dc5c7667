namespace WelmeVio.BA.BackupEngines.FileCopy.Controls
{
    partial class FileCopyEngineControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileCopyEngineControl));
            this.useFullPathCheckBox = new System.Windows.Forms.CheckBox();
            this.useFullPathHeaderLabel = new System.Windows.Forms.Label();
            this.useFullPathLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.useFullPathExampleLabel = new System.Windows.Forms.Label();
            this.keepDeletedHeaderLabel = new System.Windows.Forms.Label();
            this.keepDeletedLabel = new System.Windows.Forms.Label();
            this.keepDeletedCheckBox = new System.Windows.Forms.CheckBox();
            this.copyNTFSAttrsHeaderLabel = new System.Windows.Forms.Label();
            this.copyNTFSAttrsLabel = new System.Windows.Forms.Label();
            this.copyNTFSAttrsComboBox = new System.Windows.Forms.ComboBox();
            this.preserveAttrsHeaderLabel = new System.Windows.Forms.Label();
            this.preserveAttrsLabel = new System.Windows.Forms.Label();
            this.preserveHiddenCheckBox = new System.Windows.Forms.CheckBox();
            this.preserveSystemCheckBox = new System.Windows.Forms.CheckBox();
            this.reparsePointHeaderLabel = new System.Windows.Forms.Label();
            this.reparsePointLabel = new System.Windows.Forms.Label();
            this.reparsePointCheckBox = new System.Windows.Forms.CheckBox();
            this.invalidSpaceDotSyntaxHeaderLabel = new System.Windows.Forms.Label();
            this.invalidSpaceDotSyntaxLabel = new System.Windows.Forms.Label();
            this.invalidSpaceDotSyntaxCheckBox = new System.Windows.Forms.CheckBox();
            this.maxErrorsHeaderLabel = new System.Windows.Forms.Label();
            this.maxErrorsLabel = new System.Windows.Forms.Label();
            this.maxErrorsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.mediaUsageTimeoutHeaderLabel = new System.Windows.Forms.Label();
            this.mediaUsageTimeoutLabel = new System.Windows.Forms.Label();
            this.mediaUsageTimeoutUpDown = new System.Windows.Forms.NumericUpDown();
            this.enableMediaUsageHeaderLabel = new System.Windows.Forms.Label();
            this.enableMediaUsageLabel = new System.Windows.Forms.Label();
            this.enableMediaUsageCheckBox = new System.Windows.Forms.CheckBox();
            this.sisHeaderLabel = new System.Windows.Forms.Label();
            this.maxHardLinkLabel = new System.Windows.Forms.Label();
            this.maxHardLinkUpDown = new System.Windows.Forms.NumericUpDown();
            this.labelCatalogue = new System.Windows.Forms.Label();
            this.labelCatalogueDescription = new System.Windows.Forms.Label();
            this.checkBoxCatalogueHyperVGuests = new System.Windows.Forms.CheckBox();
            this.enableFileIntegrityCheckingHeaderLabel = new System.Windows.Forms.Label();
            this.enableFileIntegrityCheckingLabel = new System.Windows.Forms.Label();
            this.enableFileIntegrityCheckingCheckBox = new System.Windows.Forms.CheckBox();
            this.reCreateFileIntegrityDatabaseLabel = new System.Windows.Forms.Label();
            this.reCreateFileIntegrityDatabaseCheckBox = new System.Windows.Forms.CheckBox();
            this.titlePanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxErrorsNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mediaUsageTimeoutUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxHardLinkUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(578, 31);
            // 
            // separator1
            // 
            this.separator1.Size = new System.Drawing.Size(578, 2);
            this.separator1.SWidth = 578;
            // 
            // useFullPathCheckBox
            // 
            this.useFullPathCheckBox.AutoSize = true;
            this.useFullPathCheckBox.Location = new System.Drawing.Point(15, 55);
            this.useFullPathCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.useFullPathCheckBox.Name = "useFullPathCheckBox";
            this.useFullPathCheckBox.Size = new System.Drawing.Size(86, 17);
            this.useFullPathCheckBox.TabIndex = 13;
            this.useFullPathCheckBox.Text = "Use full path";
            this.useFullPathCheckBox.UseVisualStyleBackColor = true;
            this.useFullPathCheckBox.CheckedChanged += new System.EventHandler(this.useFullPathCheckBox_CheckedChanged);
            // 
            // useFullPathHeaderLabel
            // 
            this.useFullPathHeaderLabel.AutoSize = true;
            this.useFullPathHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.useFullPathHeaderLabel.Location = new System.Drawing.Point(3, 0);
            this.useFullPathHeaderLabel.Name = "useFullPathHeaderLabel";
            this.useFullPathHeaderLabel.Size = new System.Drawing.Size(181, 13);
            this.useFullPathHeaderLabel.TabIndex = 11;
            this.useFullPathHeaderLabel.Text = "Use the full path for backed up files:";
            // 
            // useFullPathLabel
            // 
            this.useFullPathLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.useFullPathLabel.AutoSize = true;
            this.useFullPathLabel.ForeColor = System.Drawing.Color.DimGray;
            this.useFullPathLabel.Location = new System.Drawing.Point(3, 13);
            this.useFullPathLabel.Name = "useFullPathLabel";
            this.useFullPathLabel.Size = new System.Drawing.Size(504, 39);
            this.useFullPathLabel.TabIndex = 12;
            this.useFullPathLabel.Text = resources.GetString("useFullPathLabel.Text");
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.useFullPathHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.useFullPathLabel);
            this.flowLayoutPanel1.Controls.Add(this.useFullPathCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.useFullPathExampleLabel);
            this.flowLayoutPanel1.Controls.Add(this.keepDeletedHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.keepDeletedLabel);
            this.flowLayoutPanel1.Controls.Add(this.keepDeletedCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.copyNTFSAttrsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.copyNTFSAttrsLabel);
            this.flowLayoutPanel1.Controls.Add(this.copyNTFSAttrsComboBox);
            this.flowLayoutPanel1.Controls.Add(this.preserveAttrsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.preserveAttrsLabel);
            this.flowLayoutPanel1.Controls.Add(this.preserveHiddenCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.preserveSystemCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.reparsePointHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.reparsePointLabel);
            this.flowLayoutPanel1.Controls.Add(this.reparsePointCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxLabel);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.maxErrorsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.maxErrorsLabel);
            this.flowLayoutPanel1.Controls.Add(this.maxErrorsNumericUpDown);
            this.flowLayoutPanel1.Controls.Add(this.mediaUsageTimeoutHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.mediaUsageTimeoutLabel);
            this.flowLayoutPanel1.Controls.Add(this.mediaUsageTimeoutUpDown);
            this.flowLayoutPanel1.Controls.Add(this.enableMediaUsageHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.enableMediaUsageLabel);
            this.flowLayoutPanel1.Controls.Add(this.enableMediaUsageCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.sisHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.maxHardLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this.maxHardLinkUpDown);
            this.flowLayoutPanel1.Controls.Add(this.labelCatalogue);
            this.flowLayoutPanel1.Controls.Add(this.labelCatalogueDescription);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxCatalogueHyperVGuests);
            this.flowLayoutPanel1.Controls.Add(this.enableFileIntegrityCheckingHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.enableFileIntegrityCheckingLabel);
            this.flowLayoutPanel1.Controls.Add(this.enableFileIntegrityCheckingCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.reCreateFileIntegrityDatabaseLabel);
            this.flowLayoutPanel1.Controls.Add(this.reCreateFileIntegrityDatabaseCheckBox);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(30, 45);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(510, 815);
            this.flowLayoutPanel1.TabIndex = 14;
            this.flowLayoutPanel1.SizeChanged += new System.EventHandler(this.flowLayoutPanel1_SizeChanged);
            // 
            // useFullPathExampleLabel
            // 
            this.useFullPathExampleLabel.AutoSize = true;
            this.useFullPathExampleLabel.ForeColor = System.Drawing.Color.DimGray;
            this.useFullPathExampleLabel.Location = new System.Drawing.Point(15, 75);
            this.useFullPathExampleLabel.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
            this.useFullPathExampleLabel.Name = "useFullPathExampleLabel";
            this.useFullPathExampleLabel.Size = new System.Drawing.Size(225, 13);
            this.useFullPathExampleLabel.TabIndex = 17;
            this.useFullPathExampleLabel.Text = "C:\\Folder\\sample.txt -> D:\\Folder\\sample.txt";
            // 
            // keepDeletedHeaderLabel
            // 
            this.keepDeletedHeaderLabel.AutoSize = true;
            this.keepDeletedHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.keepDeletedHeaderLabel.Location = new System.Drawing.Point(3, 103);
            this.keepDeletedHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.keepDeletedHeaderLabel.Name = "keepDeletedHeaderLabel";
            this.keepDeletedHeaderLabel.Size = new System.Drawing.Size(96, 13);
            this.keepDeletedHeaderLabel.TabIndex = 31;
            this.keepDeletedHeaderLabel.Text = "Keep deleted files:";
            // 
            // keepDeletedLabel
            // 
            this.keepDeletedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.keepDeletedLabel.AutoSize = true;
            this.keepDeletedLabel.ForeColor = System.Drawing.Color.DimGray;
            this.keepDeletedLabel.Location = new System.Drawing.Point(3, 116);
            this.keepDeletedLabel.Name = "keepDeletedLabel";
            this.keepDeletedLabel.Size = new System.Drawing.Size(504, 39);
            this.keepDeletedLabel.TabIndex = 29;
            this.keepDeletedLabel.Text = resources.GetString("keepDeletedLabel.Text");
            // 
            // keepDeletedCheckBox
            // 
            this.keepDeletedCheckBox.AutoSize = true;
            this.keepDeletedCheckBox.Location = new System.Drawing.Point(15, 158);
            this.keepDeletedCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.keepDeletedCheckBox.Name = "keepDeletedCheckBox";
            this.keepDeletedCheckBox.Size = new System.Drawing.Size(111, 17);
            this.keepDeletedCheckBox.TabIndex = 30;
            this.keepDeletedCheckBox.Text = "Keep deleted files";
            this.keepDeletedCheckBox.UseVisualStyleBackColor = true;
            this.keepDeletedCheckBox.CheckedChanged += new System.EventHandler(this.keepDeletedCheckBox_CheckedChanged);
            // 
            // copyNTFSAttrsHeaderLabel
            // 
            this.copyNTFSAttrsHeaderLabel.AutoSize = true;
            this.copyNTFSAttrsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.copyNTFSAttrsHeaderLabel.Location = new System.Drawing.Point(3, 193);
            this.copyNTFSAttrsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.copyNTFSAttrsHeaderLabel.Name = "copyNTFSAttrsHeaderLabel";
            this.copyNTFSAttrsHeaderLabel.Size = new System.Drawing.Size(289, 13);
            this.copyNTFSAttrsHeaderLabel.TabIndex = 11;
            this.copyNTFSAttrsHeaderLabel.Text = "Copy NTFS security attributes and alternate data streams:";
            this.copyNTFSAttrsHeaderLabel.Click += new System.EventHandler(this.copyNTFSAttrsHeaderLabel_Click);
            // 
            // copyNTFSAttrsLabel
            // 
            this.copyNTFSAttrsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.copyNTFSAttrsLabel.AutoSize = true;
            this.copyNTFSAttrsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.copyNTFSAttrsLabel.Location = new System.Drawing.Point(3, 206);
            this.copyNTFSAttrsLabel.Name = "copyNTFSAttrsLabel";
            this.copyNTFSAttrsLabel.Size = new System.Drawing.Size(504, 39);
            this.copyNTFSAttrsLabel.TabIndex = 12;
            this.copyNTFSAttrsLabel.Text = resources.GetString("copyNTFSAttrsLabel.Text");
            this.copyNTFSAttrsLabel.Click += new System.EventHandler(this.copyNTFSAttrsLabel_Click);
            // 
            // copyNTFSAttrsComboBox
            // 
            this.copyNTFSAttrsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.copyNTFSAttrsComboBox.FormattingEnabled = true;
            this.copyNTFSAttrsComboBox.Location = new System.Drawing.Point(15, 248);
            this.copyNTFSAttrsComboBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.copyNTFSAttrsComboBox.Name = "copyNTFSAttrsComboBox";
            this.copyNTFSAttrsComboBox.Size = new System.Drawing.Size(225, 21);
            this.copyNTFSAttrsComboBox.TabIndex = 41;
            this.copyNTFSAttrsComboBox.SelectedIndexChanged += new System.EventHandler(this.copyNTFSAttrsComboBox_SelectedIndexChanged);
            // 
            // preserveAttrsHeaderLabel
            // 
            this.preserveAttrsHeaderLabel.AutoSize = true;
            this.preserveAttrsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.preserveAttrsHeaderLabel.Location = new System.Drawing.Point(3, 287);
            this.preserveAttrsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.preserveAttrsHeaderLabel.Name = "preserveAttrsHeaderLabel";
            this.preserveAttrsHeaderLabel.Size = new System.Drawing.Size(119, 13);
            this.preserveAttrsHeaderLabel.TabIndex = 18;
            this.preserveAttrsHeaderLabel.Text = "File attributes warnings";
            // 
            // preserveAttrsLabel
            // 
            this.preserveAttrsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.preserveAttrsLabel.AutoSize = true;
            this.preserveAttrsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.preserveAttrsLabel.Location = new System.Drawing.Point(3, 300);
            this.preserveAttrsLabel.Name = "preserveAttrsLabel";
            this.preserveAttrsLabel.Size = new System.Drawing.Size(504, 26);
            this.preserveAttrsLabel.TabIndex = 19;
            this.preserveAttrsLabel.Text = "Select whether PrineRex should give a warning if the destination does not support Hidden and System attributes (e.g. some Samba-based NAS devices).";
            // 
            // preserveHiddenCheckBox
            // 
            this.preserveHiddenCheckBox.AutoSize = true;
            this.preserveHiddenCheckBox.Location = new System.Drawing.Point(15, 329);
            this.preserveHiddenCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.preserveHiddenCheckBox.Name = "preserveHiddenCheckBox";
            this.preserveHiddenCheckBox.Size = new System.Drawing.Size(164, 17);
            this.preserveHiddenCheckBox.TabIndex = 20;
            this.preserveHiddenCheckBox.Text = "Warn about Hidden attribute";
            this.preserveHiddenCheckBox.UseVisualStyleBackColor = true;
            this.preserveHiddenCheckBox.CheckedChanged += new System.EventHandler(this.preserveHiddenCheckbox_CheckedChanged);
            // 
            // preserveSystemCheckBox
            // 
            this.preserveSystemCheckBox.AutoSize = true;
            this.preserveSystemCheckBox.Location = new System.Drawing.Point(15, 352);
            this.preserveSystemCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.preserveSystemCheckBox.Name = "preserveSystemCheckBox";
            this.preserveSystemCheckBox.Size = new System.Drawing.Size(166, 17);
            this.preserveSystemCheckBox.TabIndex = 21;
            this.preserveSystemCheckBox.Text = "Warn about System attribute";
            this.preserveSystemCheckBox.UseVisualStyleBackColor = true;
            this.preserveSystemCheckBox.CheckedChanged += new System.EventHandler(this.preserveSystemCheckBox_CheckedChanged);
            // 
            // reparsePointHeaderLabel
            // 
            this.reparsePointHeaderLabel.AutoSize = true;
            this.reparsePointHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.reparsePointHeaderLabel.Location = new System.Drawing.Point(3, 387);
            this.reparsePointHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.reparsePointHeaderLabel.Name = "reparsePointHeaderLabel";
            this.reparsePointHeaderLabel.Size = new System.Drawing.Size(120, 13);
            this.reparsePointHeaderLabel.TabIndex = 25;
            this.reparsePointHeaderLabel.Text = "Reparse point warnings";
            // 
            // reparsePointLabel
            // 
            this.reparsePointLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.reparsePointLabel.AutoSize = true;
            this.reparsePointLabel.ForeColor = System.Drawing.Color.DimGray;
            this.reparsePointLabel.Location = new System.Drawing.Point(3, 400);
            this.reparsePointLabel.Name = "reparsePointLabel";
            this.reparsePointLabel.Size = new System.Drawing.Size(504, 26);
            this.reparsePointLabel.TabIndex = 26;
            this.reparsePointLabel.Text = resources.GetString("reparsePointLabel.Text");
            // 
            // reparsePointCheckBox
            // 
            this.reparsePointCheckBox.AutoSize = true;
            this.reparsePointCheckBox.Location = new System.Drawing.Point(15, 429);
            this.reparsePointCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.reparsePointCheckBox.Name = "reparsePointCheckBox";
            this.reparsePointCheckBox.Size = new System.Drawing.Size(194, 17);
            this.reparsePointCheckBox.TabIndex = 27;
            this.reparsePointCheckBox.Text = "Warn about skipped reparse points";
            this.reparsePointCheckBox.UseVisualStyleBackColor = true;
            this.reparsePointCheckBox.CheckedChanged += new System.EventHandler(this.reparsePointCheckBox_CheckedChanged);
            // 
            // invalidSpaceDotSyntaxHeaderLabel
            // 
            this.invalidSpaceDotSyntaxHeaderLabel.AutoSize = true;
            this.invalidSpaceDotSyntaxHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.invalidSpaceDotSyntaxHeaderLabel.Location = new System.Drawing.Point(3, 464);
            this.invalidSpaceDotSyntaxHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.invalidSpaceDotSyntaxHeaderLabel.Name = "invalidSpaceDotSyntaxHeaderLabel";
            this.invalidSpaceDotSyntaxHeaderLabel.Size = new System.Drawing.Size(125, 13);
            this.invalidSpaceDotSyntaxHeaderLabel.TabIndex = 46;
            // 
            // invalidSpaceDotSyntaxLabel
            // 
            this.invalidSpaceDotSyntaxLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.invalidSpaceDotSyntaxLabel.AutoSize = true;
            this.invalidSpaceDotSyntaxLabel.ForeColor = System.Drawing.Color.DimGray;
            this.invalidSpaceDotSyntaxLabel.Location = new System.Drawing.Point(3, 477);
            this.invalidSpaceDotSyntaxLabel.Name = "invalidSpaceDotSyntaxLabel";
            this.invalidSpaceDotSyntaxLabel.Size = new System.Drawing.Size(504, 91);
            this.invalidSpaceDotSyntaxLabel.TabIndex = 47;
            // 
            // invalidSpaceDotSyntaxCheckBox
            // 
            this.invalidSpaceDotSyntaxCheckBox.AutoSize = true;
            this.invalidSpaceDotSyntaxCheckBox.Location = new System.Drawing.Point(15, 571);
            this.invalidSpaceDotSyntaxCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.invalidSpaceDotSyntaxCheckBox.Name = "invalidSpaceDotSyntaxCheckBox";
            this.invalidSpaceDotSyntaxCheckBox.Size = new System.Drawing.Size(224, 17);
            this.invalidSpaceDotSyntaxCheckBox.TabIndex = 48;
            this.invalidSpaceDotSyntaxCheckBox.UseVisualStyleBackColor = true;
            this.invalidSpaceDotSyntaxCheckBox.CheckedChanged += new System.EventHandler(this.invalidSpaceDotSyntaxCheckBox_CheckedChanged);
            // 
            // maxErrorsHeaderLabel
            // 
            this.maxErrorsHeaderLabel.AutoSize = true;
            this.maxErrorsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.maxErrorsHeaderLabel.Location = new System.Drawing.Point(3, 464);
            this.maxErrorsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.maxErrorsHeaderLabel.Name = "maxErrorsHeaderLabel";
            this.maxErrorsHeaderLabel.Size = new System.Drawing.Size(116, 13);
            this.maxErrorsHeaderLabel.TabIndex = 14;
            this.maxErrorsHeaderLabel.Text = "Maximum skipped files:";
            // 
            // maxErrorsLabel
            // 
            this.maxErrorsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxErrorsLabel.AutoSize = true;
            this.maxErrorsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.maxErrorsLabel.Location = new System.Drawing.Point(3, 477);
            this.maxErrorsLabel.Name = "maxErrorsLabel";
            this.maxErrorsLabel.Size = new System.Drawing.Size(504, 13);
            this.maxErrorsLabel.TabIndex = 15;
            this.maxErrorsLabel.Text = "The number of files that can be skipped before the backup aborts.";
            // 
            // maxErrorsNumericUpDown
            // 
            this.maxErrorsNumericUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.maxErrorsNumericUpDown.Location = new System.Drawing.Point(15, 493);
            this.maxErrorsNumericUpDown.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.maxErrorsNumericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.maxErrorsNumericUpDown.Name = "maxErrorsNumericUpDown";
            this.maxErrorsNumericUpDown.Size = new System.Drawing.Size(75, 21);
            this.maxErrorsNumericUpDown.TabIndex = 16;
            this.maxErrorsNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.maxErrorsNumericUpDown.ValueChanged += new System.EventHandler(this.maxErrors_ValueChanged);
            // 
            // mediaUsageTimeoutHeaderLabel
            // 
            this.mediaUsageTimeoutHeaderLabel.AutoSize = true;
            this.mediaUsageTimeoutHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.mediaUsageTimeoutHeaderLabel.Location = new System.Drawing.Point(3, 532);
            this.mediaUsageTimeoutHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.mediaUsageTimeoutHeaderLabel.Name = "mediaUsageTimeoutHeaderLabel";
            this.mediaUsageTimeoutHeaderLabel.Size = new System.Drawing.Size(106, 13);
            this.mediaUsageTimeoutHeaderLabel.TabIndex = 22;
            this.mediaUsageTimeoutHeaderLabel.Text = "Media usage timeout";
            // 
            // mediaUsageTimeoutLabel
            // 
            this.mediaUsageTimeoutLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mediaUsageTimeoutLabel.AutoSize = true;
            this.mediaUsageTimeoutLabel.ForeColor = System.Drawing.Color.DimGray;
            this.mediaUsageTimeoutLabel.Location = new System.Drawing.Point(3, 545);
            this.mediaUsageTimeoutLabel.Name = "mediaUsageTimeoutLabel";
            this.mediaUsageTimeoutLabel.Size = new System.Drawing.Size(504, 13);
            this.mediaUsageTimeoutLabel.TabIndex = 23;
            this.mediaUsageTimeoutLabel.Text = "Minutes to wait before aborting generation of the media usage report.";
            // 
            // mediaUsageTimeoutUpDown
            // 
            this.mediaUsageTimeoutUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.mediaUsageTimeoutUpDown.Location = new System.Drawing.Point(15, 561);
            this.mediaUsageTimeoutUpDown.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.mediaUsageTimeoutUpDown.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.mediaUsageTimeoutUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.mediaUsageTimeoutUpDown.Name = "mediaUsageTimeoutUpDown";
            this.mediaUsageTimeoutUpDown.Size = new System.Drawing.Size(75, 21);
            this.mediaUsageTimeoutUpDown.TabIndex = 24;
            this.mediaUsageTimeoutUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.mediaUsageTimeoutUpDown.ValueChanged += new System.EventHandler(this.mediaUsageTimeoutUpDown_ValueChanged);
            // 
            // enableMediaUsageHeaderLabel
            // 
            this.enableMediaUsageHeaderLabel.AutoSize = true;
            this.enableMediaUsageHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.enableMediaUsageHeaderLabel.Location = new System.Drawing.Point(3, 600);
            this.enableMediaUsageHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.enableMediaUsageHeaderLabel.Name = "enableMediaUsageHeaderLabel";
            this.enableMediaUsageHeaderLabel.Size = new System.Drawing.Size(104, 13);
            this.enableMediaUsageHeaderLabel.TabIndex = 35;
            this.enableMediaUsageHeaderLabel.Text = "Media usage report:";
            // 
            // enableMediaUsageLabel
            // 
            this.enableMediaUsageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.enableMediaUsageLabel.AutoSize = true;
            this.enableMediaUsageLabel.ForeColor = System.Drawing.Color.DimGray;
            this.enableMediaUsageLabel.Location = new System.Drawing.Point(3, 613);
            this.enableMediaUsageLabel.Name = "enableMediaUsageLabel";
            this.enableMediaUsageLabel.Size = new System.Drawing.Size(504, 13);
            this.enableMediaUsageLabel.TabIndex = 36;
            this.enableMediaUsageLabel.Text = "Enable compilation of a media usage report section for each job run.";
            // 
            // enableMediaUsageCheckBox
            // 
            this.enableMediaUsageCheckBox.AutoSize = true;
            this.enableMediaUsageCheckBox.Location = new System.Drawing.Point(18, 626);
            this.enableMediaUsageCheckBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.enableMediaUsageCheckBox.Name = "enableMediaUsageCheckBox";
            this.enableMediaUsageCheckBox.Size = new System.Drawing.Size(154, 17);
            this.enableMediaUsageCheckBox.TabIndex = 37;
            this.enableMediaUsageCheckBox.Text = "Enable media usage report";
            this.enableMediaUsageCheckBox.UseVisualStyleBackColor = true;
            this.enableMediaUsageCheckBox.CheckedChanged += new System.EventHandler(this.enableMediaUsageCheckBox_CheckedChanged);
            // 
            // sisHeaderLabel
            // 
            this.sisHeaderLabel.AutoSize = true;
            this.sisHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.sisHeaderLabel.Location = new System.Drawing.Point(3, 661);
            this.sisHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.sisHeaderLabel.Name = "sisHeaderLabel";
            this.sisHeaderLabel.Size = new System.Drawing.Size(144, 13);
            this.sisHeaderLabel.TabIndex = 32;
            this.sisHeaderLabel.Text = "Single instance store options";
            // 
            // maxHardLinkLabel
            // 
            this.maxHardLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxHardLinkLabel.AutoSize = true;
            this.maxHardLinkLabel.ForeColor = System.Drawing.Color.DimGray;
            this.maxHardLinkLabel.Location = new System.Drawing.Point(3, 674);
            this.maxHardLinkLabel.Name = "maxHardLinkLabel";
            this.maxHardLinkLabel.Size = new System.Drawing.Size(504, 52);
            this.maxHardLinkLabel.TabIndex = 33;
            this.maxHardLinkLabel.Text = resources.GetString("maxHardLinkLabel.Text");
            // 
            // maxHardLinkUpDown
            // 
            this.maxHardLinkUpDown.Location = new System.Drawing.Point(15, 729);
            this.maxHardLinkUpDown.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.maxHardLinkUpDown.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.maxHardLinkUpDown.Name = "maxHardLinkUpDown";
            this.maxHardLinkUpDown.Size = new System.Drawing.Size(75, 21);
            this.maxHardLinkUpDown.TabIndex = 34;
            this.maxHardLinkUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.maxHardLinkUpDown.Value = new decimal(new int[] {
            140,
            0,
            0,
            0});
            this.maxHardLinkUpDown.ValueChanged += new System.EventHandler(this.maxHardLinkUpDown_ValueChanged);
            // 
            // labelCatalogue
            // 
            this.labelCatalogue.AutoSize = true;
            this.labelCatalogue.ForeColor = System.Drawing.Color.DarkBlue;
            this.labelCatalogue.Location = new System.Drawing.Point(3, 768);
            this.labelCatalogue.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.labelCatalogue.Name = "labelCatalogue";
            this.labelCatalogue.Size = new System.Drawing.Size(56, 13);
            this.labelCatalogue.TabIndex = 38;
            this.labelCatalogue.Text = "Catalogue";
            // 
            // labelCatalogueDescription
            // 
            this.labelCatalogueDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCatalogueDescription.AutoSize = true;
            this.labelCatalogueDescription.ForeColor = System.Drawing.Color.DimGray;
            this.labelCatalogueDescription.Location = new System.Drawing.Point(3, 781);
            this.labelCatalogueDescription.Name = "labelCatalogueDescription";
            this.labelCatalogueDescription.Size = new System.Drawing.Size(504, 13);
            this.labelCatalogueDescription.TabIndex = 39;
            this.labelCatalogueDescription.Text = "Allows search in backed up Hyper-V guests.";
            // 
            // checkBoxCatalogueHyperVGuests
            // 
            this.checkBoxCatalogueHyperVGuests.AutoSize = true;
            this.checkBoxCatalogueHyperVGuests.Location = new System.Drawing.Point(18, 795);
            this.checkBoxCatalogueHyperVGuests.Margin = new System.Windows.Forms.Padding(18, 1, 3, 3);
            this.checkBoxCatalogueHyperVGuests.Name = "checkBoxCatalogueHyperVGuests";
            this.checkBoxCatalogueHyperVGuests.Size = new System.Drawing.Size(153, 17);
            this.checkBoxCatalogueHyperVGuests.TabIndex = 40;
            this.checkBoxCatalogueHyperVGuests.Text = "Catalogue Hyper-V Guests";
            this.checkBoxCatalogueHyperVGuests.UseVisualStyleBackColor = true;
            this.checkBoxCatalogueHyperVGuests.CheckedChanged += new System.EventHandler(this.checkBoxCatalogueHyperVGuests_CheckedChanged);
            // 
            // enableFileIntegrityCheckingHeaderLabel
            // 
            this.enableFileIntegrityCheckingHeaderLabel.AutoSize = true;
            this.enableFileIntegrityCheckingHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.enableFileIntegrityCheckingHeaderLabel.Location = new System.Drawing.Point(3, 0);
            this.enableFileIntegrityCheckingHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.enableFileIntegrityCheckingHeaderLabel.Name = "enableFileIntegrityCheckingHeaderLabel";
            this.enableFileIntegrityCheckingHeaderLabel.Size = new System.Drawing.Size(181, 13);
            this.enableFileIntegrityCheckingHeaderLabel.TabIndex = 41;
            this.enableFileIntegrityCheckingHeaderLabel.Text = "File integrity options";
            // 
            // enableFileIntegrityCheckingLabel
            // 
            this.enableFileIntegrityCheckingLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.enableFileIntegrityCheckingLabel.AutoSize = true;
            this.enableFileIntegrityCheckingLabel.ForeColor = System.Drawing.Color.DimGray;
            this.enableFileIntegrityCheckingLabel.Location = new System.Drawing.Point(3, 13);
            this.enableFileIntegrityCheckingLabel.Name = "enableFileIntegrityCheckingLabel";
            this.enableFileIntegrityCheckingLabel.Size = new System.Drawing.Size(504, 39);
            this.enableFileIntegrityCheckingLabel.TabIndex = 42;
            this.enableFileIntegrityCheckingLabel.Text = "Enable file integrity checking for Test Restores of this job’s backups";
            // 
            // enableFileIntegrityCheckingCheckBox
            // 
            this.enableFileIntegrityCheckingCheckBox.AutoSize = true;
            this.enableFileIntegrityCheckingCheckBox.Location = new System.Drawing.Point(15, 55);
            this.enableFileIntegrityCheckingCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.enableFileIntegrityCheckingCheckBox.Name = "enableFileIntegrityCheckingCheckBox";
            this.enableFileIntegrityCheckingCheckBox.Size = new System.Drawing.Size(86, 17);
            this.enableFileIntegrityCheckingCheckBox.TabIndex = 43;
            this.enableFileIntegrityCheckingCheckBox.Text = "Enable file integrity checking";
            this.enableFileIntegrityCheckingCheckBox.UseVisualStyleBackColor = true;
            this.enableFileIntegrityCheckingCheckBox.CheckedChanged += new System.EventHandler(this.enableFileIntegrityCheckingCheckBox_CheckedChanged);
            // 
            // reCreateFileIntegrityDatabaseLabel
            // 
            this.reCreateFileIntegrityDatabaseLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.reCreateFileIntegrityDatabaseLabel.AutoSize = true;
            this.reCreateFileIntegrityDatabaseLabel.ForeColor = System.Drawing.Color.DimGray;
            this.reCreateFileIntegrityDatabaseLabel.Location = new System.Drawing.Point(3, 13);
            this.reCreateFileIntegrityDatabaseLabel.Name = "reCreateFileIntegrityDatabaseLabel";
            this.reCreateFileIntegrityDatabaseLabel.Size = new System.Drawing.Size(504, 39);
            this.reCreateFileIntegrityDatabaseLabel.TabIndex = 44;
            this.reCreateFileIntegrityDatabaseLabel.Text = "One-time file integrity database re-creation. Only use this option if directed by PrineRex technical support staff. It will run once only on whatever destination is connected at the next backup, and will be automatically deselected after that backup completes. Use it to fix rare issues for the jobs created initially by BA pre-v14";
            // 
            // reCreateFileIntegrityDatabaseCheckBox
            // 
            this.reCreateFileIntegrityDatabaseCheckBox.AutoSize = true;
            this.reCreateFileIntegrityDatabaseCheckBox.Location = new System.Drawing.Point(15, 55);
            this.reCreateFileIntegrityDatabaseCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.reCreateFileIntegrityDatabaseCheckBox.Name = "reCreateFileIntegrityDatabaseCheckBox";
            this.reCreateFileIntegrityDatabaseCheckBox.Size = new System.Drawing.Size(86, 17);
            this.reCreateFileIntegrityDatabaseCheckBox.TabIndex = 45;
            this.reCreateFileIntegrityDatabaseCheckBox.Text = "Enable one-time file integrity database re-creation on the next backup run.\r\nBe aware that the backup time will increase in order to recreate the file integrity database.";
            this.reCreateFileIntegrityDatabaseCheckBox.UseVisualStyleBackColor = true;
            this.reCreateFileIntegrityDatabaseCheckBox.CheckedChanged += new System.EventHandler(this.reCreateFileIntegrityDatabaseCheckBox_CheckedChanged);
            // 
            // FileCopyEngineControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel1);
            this.HelpVisible = true;
            this.Name = "FileCopyEngineControl";
            this.SeparatorVisible = true;
            this.Size = new System.Drawing.Size(578, 862);
            this.TitleText = "File replication options";
            this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.titlePanel.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxErrorsNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mediaUsageTimeoutUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxHardLinkUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label copyNTFSAttrsHeaderLabel;
        private System.Windows.Forms.Label copyNTFSAttrsLabel;
        private System.Windows.Forms.Label maxErrorsHeaderLabel;
        private System.Windows.Forms.Label maxErrorsLabel;
        private System.Windows.Forms.NumericUpDown maxErrorsNumericUpDown;
        private System.Windows.Forms.Label useFullPathExampleLabel;
        private System.Windows.Forms.Label preserveAttrsHeaderLabel;
        private System.Windows.Forms.Label preserveAttrsLabel;
        private System.Windows.Forms.CheckBox preserveHiddenCheckBox;
        private System.Windows.Forms.CheckBox preserveSystemCheckBox;
        private System.Windows.Forms.Label mediaUsageTimeoutHeaderLabel;
        private System.Windows.Forms.Label mediaUsageTimeoutLabel;
        private System.Windows.Forms.NumericUpDown mediaUsageTimeoutUpDown;
        private System.Windows.Forms.Label reparsePointHeaderLabel;
        private System.Windows.Forms.Label reparsePointLabel;
        private System.Windows.Forms.CheckBox reparsePointCheckBox;
        private System.Windows.Forms.Label invalidSpaceDotSyntaxHeaderLabel;
        private System.Windows.Forms.Label invalidSpaceDotSyntaxLabel;
        private System.Windows.Forms.CheckBox invalidSpaceDotSyntaxCheckBox;
        private System.Windows.Forms.Label keepDeletedHeaderLabel;
        private System.Windows.Forms.Label keepDeletedLabel;
        private System.Windows.Forms.CheckBox keepDeletedCheckBox;
        private System.Windows.Forms.Label sisHeaderLabel;
        private System.Windows.Forms.Label maxHardLinkLabel;
        private System.Windows.Forms.NumericUpDown maxHardLinkUpDown;
        private System.Windows.Forms.Label enableMediaUsageHeaderLabel;
        private System.Windows.Forms.Label enableMediaUsageLabel;
        private System.Windows.Forms.CheckBox enableMediaUsageCheckBox;
        private System.Windows.Forms.Label labelCatalogue;
        private System.Windows.Forms.Label labelCatalogueDescription;
        private System.Windows.Forms.CheckBox checkBoxCatalogueHyperVGuests;
        private System.Windows.Forms.ComboBox copyNTFSAttrsComboBox;
        private System.Windows.Forms.Label enableFileIntegrityCheckingHeaderLabel;
        private System.Windows.Forms.Label enableFileIntegrityCheckingLabel;
        private System.Windows.Forms.CheckBox enableFileIntegrityCheckingCheckBox;
        private System.Windows.Forms.Label reCreateFileIntegrityDatabaseLabel;
        private System.Windows.Forms.CheckBox reCreateFileIntegrityDatabaseCheckBox;
        private System.Windows.Forms.CheckBox useFullPathCheckBox;
        private System.Windows.Forms.Label useFullPathHeaderLabel;
        private System.Windows.Forms.Label useFullPathLabel;
    }
}
