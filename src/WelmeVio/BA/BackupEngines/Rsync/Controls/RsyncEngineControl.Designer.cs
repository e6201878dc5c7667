using System.Windows.Forms;
namespace WelmeVio.BA.BackupEngines.Rsync.Controls
{
    partial class RsyncEngineControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RsyncEngineControl));
            this.useFullPathCheckBox = new System.Windows.Forms.CheckBox();
            this.useFullPathHeaderLabel = new System.Windows.Forms.Label();
            this.useFullPathLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.keepDeletedHeaderLabel = new System.Windows.Forms.Label();
            this.keepDeletedLabel = new System.Windows.Forms.Label();
            this.keepDeletedCheckBox = new System.Windows.Forms.CheckBox();
            this.rsyncExtraOptionsHeaderLabel = new System.Windows.Forms.Label();
            this.extraRsyncOptionsLabel = new System.Windows.Forms.Label();
            this.rsyncExtraOptionsTextBox = new System.Windows.Forms.TextBox();
            this.sshExtraOptionsHeaderLabel = new System.Windows.Forms.Label();
            this.sshExtraOptionsLabel = new System.Windows.Forms.Label();
            this.sshExtraOptionsTextBox = new System.Windows.Forms.TextBox();
            this.retryOptionsHeaderLabel = new System.Windows.Forms.Label();
            this.retryOptionsLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.maxRetriesLabel = new System.Windows.Forms.Label();
            this.retryIntervalUpDown = new System.Windows.Forms.NumericUpDown();
            this.maxRetriesUpDown = new System.Windows.Forms.NumericUpDown();
            this.retryIntervalLabel = new System.Windows.Forms.Label();
            this.cygwinVersionHeaderLabel = new System.Windows.Forms.Label();
            this.cygwinVersionLabel = new System.Windows.Forms.Label();
            this.cygwinVersionComboBox = new System.Windows.Forms.ComboBox();
            this.bandwidthLimitHeaderLabel = new System.Windows.Forms.Label();
            this.bandwidthLimitLabel = new System.Windows.Forms.Label();
            this.maxDataTransferLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.maxDataUpDown = new System.Windows.Forms.NumericUpDown();
            this.bandwidthLimitUpDown = new System.Windows.Forms.NumericUpDown();
            this.maxDataCheckbox = new System.Windows.Forms.CheckBox();
            this.bandwidthLimitCheckbox = new System.Windows.Forms.CheckBox();
            this.optimizeLocalHeaderLabel = new System.Windows.Forms.Label();
            this.optimizeLocalLabel = new System.Windows.Forms.Label();
            this.optimizeLocalCheckBox = new System.Windows.Forms.CheckBox();
            this.chmodHeaderLabel = new System.Windows.Forms.Label();
            this.chmodLabel = new System.Windows.Forms.Label();
            this.chmodReadCheckBox = new System.Windows.Forms.CheckBox();
            this.chmodWriteCheckBox = new System.Windows.Forms.CheckBox();
            this.enableMediaUsageHeaderLabel = new System.Windows.Forms.Label();
            this.enableMediaUsageLabel = new System.Windows.Forms.Label();
            this.enableMediaUsageCheckBox = new System.Windows.Forms.CheckBox();
            this.datailedLogsHeaderLabel = new System.Windows.Forms.Label();
            this.detailedLoggingLabel = new System.Windows.Forms.Label();
            this.detailedLoggingCheckbox = new System.Windows.Forms.CheckBox();
            this.encryptionControl1 = new WelmeVio.BA.BackupDestinations.Controls.EncryptionOptionWithPassword();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.pictureWarning = new System.Windows.Forms.PictureBox();
            this.labelWarningAboutPath = new System.Windows.Forms.Label();
            this.linkTempPath = new System.Windows.Forms.LinkLabel();
            this.ntfsStreamsHeaderLabel = new System.Windows.Forms.Label();
            this.ntfsStreamsLabel = new System.Windows.Forms.Label();
            this.ntfsStreamsCheckBox = new System.Windows.Forms.CheckBox();
            this.hardLinkHeaderLabel = new System.Windows.Forms.Label();
            this.hardLinkLabel = new System.Windows.Forms.Label();
            this.hardLinkCheckBox = new System.Windows.Forms.CheckBox();
            this.incRecHeaderLabel = new System.Windows.Forms.Label();
            this.incRecLabel = new System.Windows.Forms.Label();
            this.incRecCheckBox = new System.Windows.Forms.CheckBox();
            this.titlePanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.retryIntervalUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxRetriesUpDown)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxDataUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bandwidthLimitUpDown)).BeginInit();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(569, 31);
            // 
            // separator1
            // 
            this.separator1.Size = new System.Drawing.Size(569, 2);
            this.separator1.SWidth = 569;
            // 
            // useFullPathCheckBox
            // 
            this.useFullPathCheckBox.AutoSize = true;
            this.useFullPathCheckBox.Location = new System.Drawing.Point(18, 52);
            this.useFullPathCheckBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.useFullPathCheckBox.Name = "useFullPathCheckBox";
            this.useFullPathCheckBox.Size = new System.Drawing.Size(86, 17);
            this.useFullPathCheckBox.TabIndex = 13;
            this.useFullPathCheckBox.Text = "Use full path";
            this.useFullPathCheckBox.UseVisualStyleBackColor = true;
            this.useFullPathCheckBox.CheckedChanged += new System.EventHandler(this.chkEndProcess_CheckedChanged);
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
            this.useFullPathLabel.Size = new System.Drawing.Size(525, 39);
            this.useFullPathLabel.TabIndex = 12;
            this.useFullPathLabel.Text = resources.GetString("useFullPathLabel.Text");
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanel1.Controls.Add(this.useFullPathHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.useFullPathLabel);
            this.flowLayoutPanel1.Controls.Add(this.useFullPathCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.keepDeletedHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.keepDeletedLabel);
            this.flowLayoutPanel1.Controls.Add(this.keepDeletedCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.rsyncExtraOptionsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.extraRsyncOptionsLabel);
            this.flowLayoutPanel1.Controls.Add(this.rsyncExtraOptionsTextBox);
            this.flowLayoutPanel1.Controls.Add(this.sshExtraOptionsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.sshExtraOptionsLabel);
            this.flowLayoutPanel1.Controls.Add(this.sshExtraOptionsTextBox);
            this.flowLayoutPanel1.Controls.Add(this.retryOptionsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.retryOptionsLabel);
            this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel1);
            this.flowLayoutPanel1.Controls.Add(this.cygwinVersionHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.cygwinVersionLabel);
            this.flowLayoutPanel1.Controls.Add(this.cygwinVersionComboBox);
            this.flowLayoutPanel1.Controls.Add(this.bandwidthLimitHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.bandwidthLimitLabel);
            this.flowLayoutPanel1.Controls.Add(this.maxDataTransferLabel);
            this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel2);
            this.flowLayoutPanel1.Controls.Add(this.optimizeLocalHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.optimizeLocalLabel);
            this.flowLayoutPanel1.Controls.Add(this.optimizeLocalCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.chmodHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.chmodLabel);
            this.flowLayoutPanel1.Controls.Add(this.chmodReadCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.chmodWriteCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.enableMediaUsageHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.enableMediaUsageLabel);
            this.flowLayoutPanel1.Controls.Add(this.enableMediaUsageCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.datailedLogsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.detailedLoggingLabel);
            this.flowLayoutPanel1.Controls.Add(this.detailedLoggingCheckbox);
            this.flowLayoutPanel1.Controls.Add(this.encryptionControl1);
            this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel3);
            this.flowLayoutPanel1.Controls.Add(this.ntfsStreamsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.ntfsStreamsLabel);
            this.flowLayoutPanel1.Controls.Add(this.ntfsStreamsCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.hardLinkHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.hardLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this.hardLinkCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.incRecHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.incRecLabel);
            this.flowLayoutPanel1.Controls.Add(this.incRecCheckBox);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(30, 40);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(531, 1314);
            this.flowLayoutPanel1.TabIndex = 14;
            this.flowLayoutPanel1.SizeChanged += new System.EventHandler(this.flowLayoutPanel1_SizeChanged);
            // 
            // keepDeletedHeaderLabel
            // 
            this.keepDeletedHeaderLabel.AutoSize = true;
            this.keepDeletedHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.keepDeletedHeaderLabel.Location = new System.Drawing.Point(3, 87);
            this.keepDeletedHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.keepDeletedHeaderLabel.Name = "keepDeletedHeaderLabel";
            this.keepDeletedHeaderLabel.Size = new System.Drawing.Size(96, 13);
            this.keepDeletedHeaderLabel.TabIndex = 20;
            this.keepDeletedHeaderLabel.Text = "Keep deleted files:";
            // 
            // keepDeletedLabel
            // 
            this.keepDeletedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.keepDeletedLabel.AutoSize = true;
            this.keepDeletedLabel.ForeColor = System.Drawing.Color.DimGray;
            this.keepDeletedLabel.Location = new System.Drawing.Point(3, 100);
            this.keepDeletedLabel.Name = "keepDeletedLabel";
            this.keepDeletedLabel.Size = new System.Drawing.Size(525, 39);
            this.keepDeletedLabel.TabIndex = 21;
            this.keepDeletedLabel.Text = resources.GetString("keepDeletedLabel.Text");
            // 
            // keepDeletedCheckBox
            // 
            this.keepDeletedCheckBox.AutoSize = true;
            this.keepDeletedCheckBox.Location = new System.Drawing.Point(18, 142);
            this.keepDeletedCheckBox.Margin = new System.Windows.Forms.Padding(18, 3, 3, 3);
            this.keepDeletedCheckBox.Name = "keepDeletedCheckBox";
            this.keepDeletedCheckBox.Size = new System.Drawing.Size(111, 17);
            this.keepDeletedCheckBox.TabIndex = 22;
            this.keepDeletedCheckBox.Text = "Keep deleted files";
            this.keepDeletedCheckBox.UseVisualStyleBackColor = true;
            this.keepDeletedCheckBox.CheckedChanged += new System.EventHandler(this.keepDeletedCheckBox_CheckedChanged);
            // 
            // rsyncExtraOptionsHeaderLabel
            // 
            this.rsyncExtraOptionsHeaderLabel.AutoSize = true;
            this.rsyncExtraOptionsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.rsyncExtraOptionsHeaderLabel.Location = new System.Drawing.Point(3, 177);
            this.rsyncExtraOptionsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.rsyncExtraOptionsHeaderLabel.Name = "rsyncExtraOptionsHeaderLabel";
            this.rsyncExtraOptionsHeaderLabel.Size = new System.Drawing.Size(104, 13);
            this.rsyncExtraOptionsHeaderLabel.TabIndex = 30;
            this.rsyncExtraOptionsHeaderLabel.Text = "Extra rsync options:";
            // 
            // extraRsyncOptionsLabel
            // 
            this.extraRsyncOptionsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.extraRsyncOptionsLabel.AutoSize = true;
            this.extraRsyncOptionsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.extraRsyncOptionsLabel.Location = new System.Drawing.Point(3, 190);
            this.extraRsyncOptionsLabel.Name = "extraRsyncOptionsLabel";
            this.extraRsyncOptionsLabel.Size = new System.Drawing.Size(525, 13);
            this.extraRsyncOptionsLabel.TabIndex = 31;
            this.extraRsyncOptionsLabel.Text = "Extra options to be passed to the rsync command line";
            // 
            // rsyncExtraOptionsTextBox
            // 
            this.rsyncExtraOptionsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rsyncExtraOptionsTextBox.Location = new System.Drawing.Point(18, 203);
            this.rsyncExtraOptionsTextBox.Margin = new System.Windows.Forms.Padding(18, 0, 35, 3);
            this.rsyncExtraOptionsTextBox.Name = "rsyncExtraOptionsTextBox";
            this.rsyncExtraOptionsTextBox.Size = new System.Drawing.Size(478, 21);
            this.rsyncExtraOptionsTextBox.TabIndex = 32;
            this.rsyncExtraOptionsTextBox.TextChanged += new System.EventHandler(this.rsyncExtraOptionsTextBox_TextChanged);
            // 
            // sshExtraOptionsHeaderLabel
            // 
            this.sshExtraOptionsHeaderLabel.AutoSize = true;
            this.sshExtraOptionsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.sshExtraOptionsHeaderLabel.Location = new System.Drawing.Point(3, 242);
            this.sshExtraOptionsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.sshExtraOptionsHeaderLabel.Name = "sshExtraOptionsHeaderLabel";
            this.sshExtraOptionsHeaderLabel.Size = new System.Drawing.Size(94, 13);
            this.sshExtraOptionsHeaderLabel.TabIndex = 40;
            this.sshExtraOptionsHeaderLabel.Text = "Extra ssh options:";
            // 
            // sshExtraOptionsLabel
            // 
            this.sshExtraOptionsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sshExtraOptionsLabel.AutoSize = true;
            this.sshExtraOptionsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.sshExtraOptionsLabel.Location = new System.Drawing.Point(3, 255);
            this.sshExtraOptionsLabel.Name = "sshExtraOptionsLabel";
            this.sshExtraOptionsLabel.Size = new System.Drawing.Size(525, 13);
            this.sshExtraOptionsLabel.TabIndex = 42;
            this.sshExtraOptionsLabel.Text = "Extra options to be passed to the ssh command line";
            // 
            // sshExtraOptionsTextBox
            // 
            this.sshExtraOptionsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sshExtraOptionsTextBox.Location = new System.Drawing.Point(18, 268);
            this.sshExtraOptionsTextBox.Margin = new System.Windows.Forms.Padding(18, 0, 35, 3);
            this.sshExtraOptionsTextBox.Name = "sshExtraOptionsTextBox";
            this.sshExtraOptionsTextBox.Size = new System.Drawing.Size(478, 21);
            this.sshExtraOptionsTextBox.TabIndex = 44;
            this.sshExtraOptionsTextBox.TextChanged += new System.EventHandler(this.sshExtraOptionsTextBox_TextChanged);
            // 
            // retryOptionsHeaderLabel
            // 
            this.retryOptionsHeaderLabel.AutoSize = true;
            this.retryOptionsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.retryOptionsHeaderLabel.Location = new System.Drawing.Point(3, 307);
            this.retryOptionsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.retryOptionsHeaderLabel.Name = "retryOptionsHeaderLabel";
            this.retryOptionsHeaderLabel.Size = new System.Drawing.Size(76, 13);
            this.retryOptionsHeaderLabel.TabIndex = 50;
            this.retryOptionsHeaderLabel.Text = "Retry options:";
            // 
            // retryOptionsLabel
            // 
            this.retryOptionsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.retryOptionsLabel.AutoSize = true;
            this.retryOptionsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.retryOptionsLabel.Location = new System.Drawing.Point(3, 320);
            this.retryOptionsLabel.Name = "retryOptionsLabel";
            this.retryOptionsLabel.Size = new System.Drawing.Size(525, 13);
            this.retryOptionsLabel.TabIndex = 52;
            this.retryOptionsLabel.Text = "Configure options for retrying a failed backup.";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.maxRetriesLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.retryIntervalUpDown, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.maxRetriesUpDown, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.retryIntervalLabel, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(18, 333);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(311, 51);
            this.tableLayoutPanel1.TabIndex = 54;
            // 
            // maxRetriesLabel
            // 
            this.maxRetriesLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxRetriesLabel.AutoSize = true;
            this.maxRetriesLabel.ForeColor = System.Drawing.Color.Black;
            this.maxRetriesLabel.Location = new System.Drawing.Point(0, 24);
            this.maxRetriesLabel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.maxRetriesLabel.Name = "maxRetriesLabel";
            this.maxRetriesLabel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.maxRetriesLabel.Size = new System.Drawing.Size(182, 27);
            this.maxRetriesLabel.TabIndex = 17;
            this.maxRetriesLabel.Text = "Maximum number of times to retry:";
            // 
            // retryIntervalUpDown
            // 
            this.retryIntervalUpDown.Location = new System.Drawing.Point(188, 3);
            this.retryIntervalUpDown.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.retryIntervalUpDown.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.retryIntervalUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.retryIntervalUpDown.Name = "retryIntervalUpDown";
            this.retryIntervalUpDown.Size = new System.Drawing.Size(120, 21);
            this.retryIntervalUpDown.TabIndex = 18;
            this.retryIntervalUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.retryIntervalUpDown.ValueChanged += new System.EventHandler(this.retryIntervalUpDown_ValueChanged);
            // 
            // maxRetriesUpDown
            // 
            this.maxRetriesUpDown.Location = new System.Drawing.Point(188, 27);
            this.maxRetriesUpDown.Name = "maxRetriesUpDown";
            this.maxRetriesUpDown.Size = new System.Drawing.Size(120, 21);
            this.maxRetriesUpDown.TabIndex = 19;
            this.maxRetriesUpDown.ValueChanged += new System.EventHandler(this.maxRetriesUpDown_ValueChanged);
            // 
            // retryIntervalLabel
            // 
            this.retryIntervalLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.retryIntervalLabel.AutoSize = true;
            this.retryIntervalLabel.ForeColor = System.Drawing.Color.Black;
            this.retryIntervalLabel.Location = new System.Drawing.Point(0, 0);
            this.retryIntervalLabel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.retryIntervalLabel.Name = "retryIntervalLabel";
            this.retryIntervalLabel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.retryIntervalLabel.Size = new System.Drawing.Size(182, 24);
            this.retryIntervalLabel.TabIndex = 16;
            this.retryIntervalLabel.Text = "Minutes to wait between each retry:";
            // 
            // cygwinVersionHeaderLabel
            // 
            this.cygwinVersionHeaderLabel.AutoSize = true;
            this.cygwinVersionHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.cygwinVersionHeaderLabel.Location = new System.Drawing.Point(3, 402);
            this.cygwinVersionHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.cygwinVersionHeaderLabel.Name = "cygwinVersionHeaderLabel";
            this.cygwinVersionHeaderLabel.Size = new System.Drawing.Size(84, 13);
            this.cygwinVersionHeaderLabel.TabIndex = 60;
            this.cygwinVersionHeaderLabel.Text = "Cygwin version:";
            // 
            // cygwinVersionLabel
            // 
            this.cygwinVersionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cygwinVersionLabel.AutoSize = true;
            this.cygwinVersionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.cygwinVersionLabel.Location = new System.Drawing.Point(3, 415);
            this.cygwinVersionLabel.Name = "cygwinVersionLabel";
            this.cygwinVersionLabel.Size = new System.Drawing.Size(525, 13);
            this.cygwinVersionLabel.TabIndex = 61;
            this.cygwinVersionLabel.Text = "Select which version of the Cygwin libraries should be used by rsync.";
            // 
            // cygwinVersionComboBox
            // 
            this.cygwinVersionComboBox.FormattingEnabled = true;
            this.cygwinVersionComboBox.Location = new System.Drawing.Point(18, 428);
            this.cygwinVersionComboBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.cygwinVersionComboBox.Name = "cygwinVersionComboBox";
            this.cygwinVersionComboBox.Size = new System.Drawing.Size(121, 21);
            this.cygwinVersionComboBox.TabIndex = 64;
            this.cygwinVersionComboBox.SelectedIndexChanged += new System.EventHandler(this.cygwinVersionComboBox_SelectedIndexChanged);
            // 
            // bandwidthLimitHeaderLabel
            // 
            this.bandwidthLimitHeaderLabel.AutoSize = true;
            this.bandwidthLimitHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.bandwidthLimitHeaderLabel.Location = new System.Drawing.Point(3, 467);
            this.bandwidthLimitHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.bandwidthLimitHeaderLabel.Name = "bandwidthLimitHeaderLabel";
            this.bandwidthLimitHeaderLabel.Size = new System.Drawing.Size(102, 13);
            this.bandwidthLimitHeaderLabel.TabIndex = 70;
            this.bandwidthLimitHeaderLabel.Text = "Data transfer limits:";
            // 
            // bandwidthLimitLabel
            // 
            this.bandwidthLimitLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bandwidthLimitLabel.AutoSize = true;
            this.bandwidthLimitLabel.ForeColor = System.Drawing.Color.DimGray;
            this.bandwidthLimitLabel.Location = new System.Drawing.Point(3, 480);
            this.bandwidthLimitLabel.Name = "bandwidthLimitLabel";
            this.bandwidthLimitLabel.Size = new System.Drawing.Size(525, 26);
            this.bandwidthLimitLabel.TabIndex = 71;
            this.bandwidthLimitLabel.Text = "PrineRex uses all available bandwidth by default, which will slow your connection.  Limit the bandwidth if you require fast internet access during Rsync backups.  ";
            // 
            // maxDataTransferLabel
            // 
            this.maxDataTransferLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxDataTransferLabel.AutoSize = true;
            this.maxDataTransferLabel.ForeColor = System.Drawing.Color.DimGray;
            this.maxDataTransferLabel.Location = new System.Drawing.Point(3, 509);
            this.maxDataTransferLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.maxDataTransferLabel.Name = "maxDataTransferLabel";
            this.maxDataTransferLabel.Size = new System.Drawing.Size(525, 13);
            this.maxDataTransferLabel.TabIndex = 72;
            this.maxDataTransferLabel.Text = "Limit the maximum data transfer per backup if your internet plan has limited uploads.   ";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.maxDataUpDown, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.bandwidthLimitUpDown, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.maxDataCheckbox, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.bandwidthLimitCheckbox, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 522);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(528, 46);
            this.tableLayoutPanel2.TabIndex = 74;
            // 
            // maxDataUpDown
            // 
            this.maxDataUpDown.DecimalPlaces = 3;
            this.maxDataUpDown.Location = new System.Drawing.Point(296, 24);
            this.maxDataUpDown.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.maxDataUpDown.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.maxDataUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.maxDataUpDown.Name = "maxDataUpDown";
            this.maxDataUpDown.Size = new System.Drawing.Size(120, 21);
            this.maxDataUpDown.TabIndex = 25;
            this.maxDataUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.maxDataUpDown.ValueChanged += new System.EventHandler(this.maxDataUpDown_ValueChanged);
            // 
            // bandwidthLimitUpDown
            // 
            this.bandwidthLimitUpDown.Location = new System.Drawing.Point(296, 0);
            this.bandwidthLimitUpDown.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.bandwidthLimitUpDown.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.bandwidthLimitUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.bandwidthLimitUpDown.Name = "bandwidthLimitUpDown";
            this.bandwidthLimitUpDown.Size = new System.Drawing.Size(120, 21);
            this.bandwidthLimitUpDown.TabIndex = 15;
            this.bandwidthLimitUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.bandwidthLimitUpDown.ValueChanged += new System.EventHandler(this.bandwidthLimitUpDown_ValueChanged);
            // 
            // maxDataCheckbox
            // 
            this.maxDataCheckbox.AutoSize = true;
            this.maxDataCheckbox.Location = new System.Drawing.Point(15, 24);
            this.maxDataCheckbox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.maxDataCheckbox.Name = "maxDataCheckbox";
            this.maxDataCheckbox.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.maxDataCheckbox.Size = new System.Drawing.Size(246, 19);
            this.maxDataCheckbox.TabIndex = 20;
            this.maxDataCheckbox.Text = "Limit maximum data transfer.  Maximum in GB:";
            this.maxDataCheckbox.UseVisualStyleBackColor = true;
            this.maxDataCheckbox.CheckedChanged += new System.EventHandler(this.maxDataCheckbox_CheckedChanged);
            // 
            // bandwidthLimitCheckbox
            // 
            this.bandwidthLimitCheckbox.AutoSize = true;
            this.bandwidthLimitCheckbox.Location = new System.Drawing.Point(15, 0);
            this.bandwidthLimitCheckbox.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
            this.bandwidthLimitCheckbox.Name = "bandwidthLimitCheckbox";
            this.bandwidthLimitCheckbox.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.bandwidthLimitCheckbox.Size = new System.Drawing.Size(275, 19);
            this.bandwidthLimitCheckbox.TabIndex = 14;
            this.bandwidthLimitCheckbox.Text = "Limit maximum transfer rate.  Maximum rate in KB/s:";
            this.bandwidthLimitCheckbox.UseVisualStyleBackColor = true;
            this.bandwidthLimitCheckbox.CheckedChanged += new System.EventHandler(this.bandwidthLimitCheckbox_CheckedChanged);
            // 
            // optimizeLocalHeaderLabel
            // 
            this.optimizeLocalHeaderLabel.AutoSize = true;
            this.optimizeLocalHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.optimizeLocalHeaderLabel.Location = new System.Drawing.Point(3, 586);
            this.optimizeLocalHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.optimizeLocalHeaderLabel.Name = "optimizeLocalHeaderLabel";
            this.optimizeLocalHeaderLabel.Size = new System.Drawing.Size(155, 13);
            this.optimizeLocalHeaderLabel.TabIndex = 80;
            this.optimizeLocalHeaderLabel.Text = "Optimize for local network use:";
            // 
            // optimizeLocalLabel
            // 
            this.optimizeLocalLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.optimizeLocalLabel.AutoSize = true;
            this.optimizeLocalLabel.ForeColor = System.Drawing.Color.DimGray;
            this.optimizeLocalLabel.Location = new System.Drawing.Point(3, 599);
            this.optimizeLocalLabel.Name = "optimizeLocalLabel";
            this.optimizeLocalLabel.Size = new System.Drawing.Size(525, 65);
            this.optimizeLocalLabel.TabIndex = 81;
            this.optimizeLocalLabel.Text = resources.GetString("optimizeLocalLabel.Text");
            // 
            // optimizeLocalCheckBox
            // 
            this.optimizeLocalCheckBox.AutoSize = true;
            this.optimizeLocalCheckBox.Location = new System.Drawing.Point(18, 664);
            this.optimizeLocalCheckBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.optimizeLocalCheckBox.Name = "optimizeLocalCheckBox";
            this.optimizeLocalCheckBox.Size = new System.Drawing.Size(170, 17);
            this.optimizeLocalCheckBox.TabIndex = 84;
            this.optimizeLocalCheckBox.Text = "Optimize for local network use";
            this.optimizeLocalCheckBox.UseVisualStyleBackColor = true;
            this.optimizeLocalCheckBox.CheckedChanged += new System.EventHandler(this.optimizeLocalCheckBox_CheckedChanged);
            // 
            // chmodHeaderLabel
            // 
            this.chmodHeaderLabel.AutoSize = true;
            this.chmodHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.chmodHeaderLabel.Location = new System.Drawing.Point(3, 699);
            this.chmodHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.chmodHeaderLabel.Name = "chmodHeaderLabel";
            this.chmodHeaderLabel.Size = new System.Drawing.Size(156, 13);
            this.chmodHeaderLabel.TabIndex = 90;
            this.chmodHeaderLabel.Text = "Set permissions on the backup:";
            // 
            // chmodLabel
            // 
            this.chmodLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chmodLabel.AutoSize = true;
            this.chmodLabel.ForeColor = System.Drawing.Color.DimGray;
            this.chmodLabel.Location = new System.Drawing.Point(3, 712);
            this.chmodLabel.Name = "chmodLabel";
            this.chmodLabel.Size = new System.Drawing.Size(525, 13);
            this.chmodLabel.TabIndex = 91;
            this.chmodLabel.Text = "Determine what access users on the server should have to the backup.";
            // 
            // chmodReadCheckBox
            // 
            this.chmodReadCheckBox.AutoSize = true;
            this.chmodReadCheckBox.Location = new System.Drawing.Point(18, 725);
            this.chmodReadCheckBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 0);
            this.chmodReadCheckBox.Name = "chmodReadCheckBox";
            this.chmodReadCheckBox.Size = new System.Drawing.Size(224, 17);
            this.chmodReadCheckBox.TabIndex = 92;
            this.chmodReadCheckBox.Text = "Grant all users read access to the backup";
            this.chmodReadCheckBox.UseVisualStyleBackColor = true;
            this.chmodReadCheckBox.CheckedChanged += new System.EventHandler(this.chmodReadCheckBox_CheckedChanged);
            // 
            // chmodWriteCheckBox
            // 
            this.chmodWriteCheckBox.AutoSize = true;
            this.chmodWriteCheckBox.Location = new System.Drawing.Point(18, 745);
            this.chmodWriteCheckBox.Margin = new System.Windows.Forms.Padding(18, 3, 3, 3);
            this.chmodWriteCheckBox.Name = "chmodWriteCheckBox";
            this.chmodWriteCheckBox.Size = new System.Drawing.Size(226, 17);
            this.chmodWriteCheckBox.TabIndex = 94;
            this.chmodWriteCheckBox.Text = "Grant all users write access to the backup";
            this.chmodWriteCheckBox.UseVisualStyleBackColor = true;
            this.chmodWriteCheckBox.CheckedChanged += new System.EventHandler(this.chmodWriteCheckBox_CheckedChanged);
            // 
            // enableMediaUsageHeaderLabel
            // 
            this.enableMediaUsageHeaderLabel.AutoSize = true;
            this.enableMediaUsageHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.enableMediaUsageHeaderLabel.Location = new System.Drawing.Point(3, 780);
            this.enableMediaUsageHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.enableMediaUsageHeaderLabel.Name = "enableMediaUsageHeaderLabel";
            this.enableMediaUsageHeaderLabel.Size = new System.Drawing.Size(104, 13);
            this.enableMediaUsageHeaderLabel.TabIndex = 100;
            this.enableMediaUsageHeaderLabel.Text = "Media usage report:";
            // 
            // enableMediaUsageLabel
            // 
            this.enableMediaUsageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.enableMediaUsageLabel.AutoSize = true;
            this.enableMediaUsageLabel.ForeColor = System.Drawing.Color.DimGray;
            this.enableMediaUsageLabel.Location = new System.Drawing.Point(3, 793);
            this.enableMediaUsageLabel.Name = "enableMediaUsageLabel";
            this.enableMediaUsageLabel.Size = new System.Drawing.Size(525, 26);
            this.enableMediaUsageLabel.TabIndex = 101;
            this.enableMediaUsageLabel.Text = "Enable compilation of a media usage report section for each job run.  (Note: curre" +
                "ntly not available for jobs that connect to an rsync daemon.)";
            // 
            // enableMediaUsageCheckBox
            // 
            this.enableMediaUsageCheckBox.AutoSize = true;
            this.enableMediaUsageCheckBox.Location = new System.Drawing.Point(18, 819);
            this.enableMediaUsageCheckBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.enableMediaUsageCheckBox.Name = "enableMediaUsageCheckBox";
            this.enableMediaUsageCheckBox.Size = new System.Drawing.Size(154, 17);
            this.enableMediaUsageCheckBox.TabIndex = 102;
            this.enableMediaUsageCheckBox.Text = "Enable media usage report";
            this.enableMediaUsageCheckBox.UseVisualStyleBackColor = true;
            this.enableMediaUsageCheckBox.CheckedChanged += new System.EventHandler(this.enableMediaUsageCheckBox_CheckedChanged);
            // 
            // datailedLogsHeaderLabel
            // 
            this.datailedLogsHeaderLabel.AutoSize = true;
            this.datailedLogsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.datailedLogsHeaderLabel.Location = new System.Drawing.Point(3, 854);
            this.datailedLogsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.datailedLogsHeaderLabel.Name = "datailedLogsHeaderLabel";
            this.datailedLogsHeaderLabel.Size = new System.Drawing.Size(48, 13);
            this.datailedLogsHeaderLabel.TabIndex = 110;
            this.datailedLogsHeaderLabel.Text = "Logging:";
            // 
            // detailedLoggingLabel
            // 
            this.detailedLoggingLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.detailedLoggingLabel.AutoSize = true;
            this.detailedLoggingLabel.ForeColor = System.Drawing.Color.DimGray;
            this.detailedLoggingLabel.Location = new System.Drawing.Point(3, 867);
            this.detailedLoggingLabel.Name = "detailedLoggingLabel";
            this.detailedLoggingLabel.Size = new System.Drawing.Size(525, 39);
            this.detailedLoggingLabel.TabIndex = 111;
            this.detailedLoggingLabel.Text = resources.GetString("detailedLoggingLabel.Text");
            // 
            // detailedLoggingCheckbox
            // 
            this.detailedLoggingCheckbox.AutoSize = true;
            this.detailedLoggingCheckbox.Location = new System.Drawing.Point(18, 906);
            this.detailedLoggingCheckbox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.detailedLoggingCheckbox.Name = "detailedLoggingCheckbox";
            this.detailedLoggingCheckbox.Size = new System.Drawing.Size(136, 17);
            this.detailedLoggingCheckbox.TabIndex = 112;
            this.detailedLoggingCheckbox.Text = "Enable detailed logging";
            this.detailedLoggingCheckbox.UseVisualStyleBackColor = true;
            this.detailedLoggingCheckbox.CheckedChanged += new System.EventHandler(this.detailedLoggingCheckbox_CheckedChanged);
            // 
            // encryptionControl1
            // 
            this.encryptionControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.encryptionControl1.AutoSize = true;
            this.encryptionControl1.BackColor = System.Drawing.Color.White;
            this.encryptionControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.encryptionControl1.Location = new System.Drawing.Point(0, 929);
            this.encryptionControl1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.encryptionControl1.Name = "encryptionControl1";
            this.encryptionControl1.ScrollLocked = false;
            this.encryptionControl1.Setting = null;
            this.encryptionControl1.Size = new System.Drawing.Size(531, 103);
            this.encryptionControl1.TabIndex = 120;
            this.encryptionControl1.HasChangedChanged += new System.EventHandler(this.zipEncryptionControl1_HasChangedChanged);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.pictureWarning, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.labelWarningAboutPath, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.linkTempPath, 1, 1);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 1038);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(3, 6, 3, 15);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(525, 39);
            this.tableLayoutPanel3.TabIndex = 122;
            // 
            // pictureWarning
            // 
            this.pictureWarning.Image = global::WelmeVio.BA.BackupEngines.Properties.Resources.small_warning;
            this.pictureWarning.Location = new System.Drawing.Point(3, 3);
            this.pictureWarning.Name = "pictureWarning";
            this.pictureWarning.Size = new System.Drawing.Size(17, 17);
            this.pictureWarning.TabIndex = 0;
            this.pictureWarning.TabStop = false;
            // 
            // labelWarningAboutPath
            // 
            this.labelWarningAboutPath.ForeColor = System.Drawing.Color.Maroon;
            this.labelWarningAboutPath.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.labelWarningAboutPath.Location = new System.Drawing.Point(23, 0);
            this.labelWarningAboutPath.Margin = new System.Windows.Forms.Padding(0);
            this.labelWarningAboutPath.MinimumSize = new System.Drawing.Size(0, 15);
            this.labelWarningAboutPath.Name = "labelWarningAboutPath";
            this.labelWarningAboutPath.Size = new System.Drawing.Size(502, 26);
            this.labelWarningAboutPath.TabIndex = 51;
            this.labelWarningAboutPath.Text = "The encryption process will copy the files to be backed up to a temporary folder in the PrineRex directory while the backup is created.";
            // 
            // linkTempPath
            // 
            this.linkTempPath.AutoSize = true;
            this.linkTempPath.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.linkTempPath.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.linkTempPath.Location = new System.Drawing.Point(23, 26);
            this.linkTempPath.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.linkTempPath.Name = "linkTempPath";
            this.linkTempPath.Size = new System.Drawing.Size(418, 13);
            this.linkTempPath.TabIndex = 49;
            this.linkTempPath.Text = "The default location can be changed using the [U]Specify temporary path[/U] setting.";
            this.linkTempPath.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkTempPath_LinkClicked);
            // 
            // ntfsStreamsHeaderLabel
            // 
            this.ntfsStreamsHeaderLabel.AutoSize = true;
            this.ntfsStreamsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.ntfsStreamsHeaderLabel.Location = new System.Drawing.Point(3, 1107);
            this.ntfsStreamsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.ntfsStreamsHeaderLabel.Name = "ntfsStreamsHeaderLabel";
            this.ntfsStreamsHeaderLabel.Size = new System.Drawing.Size(85, 13);
            this.ntfsStreamsHeaderLabel.TabIndex = 140;
            this.ntfsStreamsHeaderLabel.Text = "NTFS metadata:";
            // 
            // ntfsStreamsLabel
            // 
            this.ntfsStreamsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ntfsStreamsLabel.AutoSize = true;
            this.ntfsStreamsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.ntfsStreamsLabel.Location = new System.Drawing.Point(3, 1120);
            this.ntfsStreamsLabel.Name = "ntfsStreamsLabel";
            this.ntfsStreamsLabel.Size = new System.Drawing.Size(525, 39);
            this.ntfsStreamsLabel.TabIndex = 141;
            this.ntfsStreamsLabel.Text = resources.GetString("ntfsStreamsLabel.Text");
            // 
            // ntfsStreamsCheckBox
            // 
            this.ntfsStreamsCheckBox.AutoSize = true;
            this.ntfsStreamsCheckBox.Location = new System.Drawing.Point(18, 1159);
            this.ntfsStreamsCheckBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.ntfsStreamsCheckBox.Name = "ntfsStreamsCheckBox";
            this.ntfsStreamsCheckBox.Size = new System.Drawing.Size(140, 17);
            this.ntfsStreamsCheckBox.TabIndex = 142;
            this.ntfsStreamsCheckBox.Text = "Back up NTFS metadata";
            this.ntfsStreamsCheckBox.UseVisualStyleBackColor = true;
            this.ntfsStreamsCheckBox.CheckedChanged += new System.EventHandler(this.ntfsStreamsCheckBox_CheckedChanged);
            // 
            // hardLinkHeaderLabel
            // 
            this.hardLinkHeaderLabel.AutoSize = true;
            this.hardLinkHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.hardLinkHeaderLabel.Location = new System.Drawing.Point(3, 1194);
            this.hardLinkHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.hardLinkHeaderLabel.Name = "hardLinkHeaderLabel";
            this.hardLinkHeaderLabel.Size = new System.Drawing.Size(57, 13);
            this.hardLinkHeaderLabel.TabIndex = 150;
            this.hardLinkHeaderLabel.Text = "Hard links:";
            // 
            // hardLinkLabel
            // 
            this.hardLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hardLinkLabel.AutoSize = true;
            this.hardLinkLabel.ForeColor = System.Drawing.Color.DimGray;
            this.hardLinkLabel.Location = new System.Drawing.Point(3, 1207);
            this.hardLinkLabel.Name = "hardLinkLabel";
            this.hardLinkLabel.Size = new System.Drawing.Size(525, 13);
            this.hardLinkLabel.TabIndex = 152;
            this.hardLinkLabel.Text = "If this option is selected, hard links on the source will be preserved on the destination.";
            // 
            // hardLinkCheckBox
            // 
            this.hardLinkCheckBox.AutoSize = true;
            this.hardLinkCheckBox.Location = new System.Drawing.Point(18, 1220);
            this.hardLinkCheckBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.hardLinkCheckBox.Name = "hardLinkCheckBox";
            this.hardLinkCheckBox.Size = new System.Drawing.Size(117, 17);
            this.hardLinkCheckBox.TabIndex = 154;
            this.hardLinkCheckBox.Text = "Preserve hard links";
            this.hardLinkCheckBox.UseVisualStyleBackColor = true;
            this.hardLinkCheckBox.CheckedChanged += new System.EventHandler(this.hardLinkCheckBox_CheckedChanged);
            // 
            // incRecHeaderLabel
            // 
            this.incRecHeaderLabel.AutoSize = true;
            this.incRecHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.incRecHeaderLabel.Location = new System.Drawing.Point(3, 1255);
            this.incRecHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.incRecHeaderLabel.Name = "incRecHeaderLabel";
            this.incRecHeaderLabel.Size = new System.Drawing.Size(115, 13);
            this.incRecHeaderLabel.TabIndex = 160;
            this.incRecHeaderLabel.Text = "Incremental recursion:";
            // 
            // incRecLabel
            // 
            this.incRecLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.incRecLabel.AutoSize = true;
            this.incRecLabel.ForeColor = System.Drawing.Color.DimGray;
            this.incRecLabel.Location = new System.Drawing.Point(3, 1268);
            this.incRecLabel.Name = "incRecLabel";
            this.incRecLabel.Size = new System.Drawing.Size(525, 26);
            this.incRecLabel.TabIndex = 162;
            this.incRecLabel.Text = "This option should normally be left enabled for the best performance.  Disabling it may help if you are getting certain types of errors from rsync.";
            // 
            // incRecCheckBox
            // 
            this.incRecCheckBox.AutoSize = true;
            this.incRecCheckBox.Location = new System.Drawing.Point(18, 1294);
            this.incRecCheckBox.Margin = new System.Windows.Forms.Padding(18, 0, 3, 3);
            this.incRecCheckBox.Name = "incRecCheckBox";
            this.incRecCheckBox.Size = new System.Drawing.Size(163, 17);
            this.incRecCheckBox.TabIndex = 164;
            this.incRecCheckBox.Text = "Enable incremental recursion";
            this.incRecCheckBox.UseVisualStyleBackColor = true;
            this.incRecCheckBox.CheckedChanged += new System.EventHandler(this.incRecCheckBox_CheckedChanged);
            // 
            // RsyncEngineControl
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel1);
            this.HelpVisible = true;
            this.Name = "RsyncEngineControl";
            this.SeparatorVisible = true;
            this.Size = new System.Drawing.Size(569, 1357);
            this.TitleText = "Rsync options";
            this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.titlePanel.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.retryIntervalUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxRetriesUpDown)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxDataUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bandwidthLimitUpDown)).EndInit();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureWarning)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label retryOptionsHeaderLabel;
        private System.Windows.Forms.Label retryOptionsLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label maxRetriesLabel;
        private System.Windows.Forms.NumericUpDown retryIntervalUpDown;
        private System.Windows.Forms.NumericUpDown maxRetriesUpDown;
        private System.Windows.Forms.Label retryIntervalLabel;
        private System.Windows.Forms.Label cygwinVersionHeaderLabel;
        private System.Windows.Forms.Label cygwinVersionLabel;
        private System.Windows.Forms.ComboBox cygwinVersionComboBox;
        private System.Windows.Forms.Label bandwidthLimitHeaderLabel;
        private System.Windows.Forms.Label bandwidthLimitLabel;
        private System.Windows.Forms.CheckBox bandwidthLimitCheckbox;
        private System.Windows.Forms.NumericUpDown bandwidthLimitUpDown;
        private System.Windows.Forms.Label optimizeLocalHeaderLabel;
        private System.Windows.Forms.Label optimizeLocalLabel;
        private System.Windows.Forms.CheckBox optimizeLocalCheckBox;
        private System.Windows.Forms.Label chmodHeaderLabel;
        private System.Windows.Forms.Label chmodLabel;
        private System.Windows.Forms.CheckBox chmodReadCheckBox;
        private System.Windows.Forms.CheckBox chmodWriteCheckBox;
        private System.Windows.Forms.Label enableMediaUsageHeaderLabel;
        private System.Windows.Forms.Label enableMediaUsageLabel;
        private System.Windows.Forms.CheckBox enableMediaUsageCheckBox;
        private System.Windows.Forms.Label datailedLogsHeaderLabel;
        private System.Windows.Forms.Label detailedLoggingLabel;
        private System.Windows.Forms.CheckBox detailedLoggingCheckbox;
        private System.Windows.Forms.Label maxDataTransferLabel;
        private System.Windows.Forms.CheckBox maxDataCheckbox;
        private System.Windows.Forms.NumericUpDown maxDataUpDown;
        private System.Windows.Forms.Label keepDeletedHeaderLabel;
        private System.Windows.Forms.Label keepDeletedLabel;
        private System.Windows.Forms.CheckBox keepDeletedCheckBox;
        private System.Windows.Forms.Label ntfsStreamsHeaderLabel;
        private System.Windows.Forms.Label ntfsStreamsLabel;
        private System.Windows.Forms.CheckBox ntfsStreamsCheckBox;
        private System.Windows.Forms.Label hardLinkHeaderLabel;
        private System.Windows.Forms.Label hardLinkLabel;
        private System.Windows.Forms.CheckBox hardLinkCheckBox;
        private System.Windows.Forms.Label incRecHeaderLabel;
        private System.Windows.Forms.Label incRecLabel;
        private System.Windows.Forms.CheckBox incRecCheckBox;
        private System.Windows.Forms.LinkLabel linkTempPath;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private CheckBox useFullPathCheckBox;
        private Label useFullPathHeaderLabel;
        private Label useFullPathLabel;
        private RsyncEngine engine;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label extraRsyncOptionsLabel;
        private Label rsyncExtraOptionsHeaderLabel;
        private TextBox rsyncExtraOptionsTextBox;
        private Label sshExtraOptionsHeaderLabel;
        private Label sshExtraOptionsLabel;
        private TextBox sshExtraOptionsTextBox;
        private Label labelWarningAboutPath;
        private TableLayoutPanel tableLayoutPanel3;
        private PictureBox pictureWarning;
        private BackupDestinations.Controls.EncryptionOptionWithPassword encryptionControl1;
    }
}
