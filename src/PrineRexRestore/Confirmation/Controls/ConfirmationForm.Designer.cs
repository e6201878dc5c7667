namespace PrineRexRestore.Confirmation.Controls
{
	partial class ConfirmationForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if ( listView1 != null )
					listView1.SmallImageList = null;
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfirmationForm));
			this.listViewImageList = new System.Windows.Forms.ImageList(this.components);
			this.borderedPanel1 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.restoreOptionsBorderedPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.labelRestoring = new System.Windows.Forms.Label();
			this.listView1 = new System.Windows.Forms.ListView();
			this.resultHeader = new System.Windows.Forms.ColumnHeader();
			this.sourceHeader = new System.Windows.Forms.ColumnHeader();
			this.destinationHeader = new System.Windows.Forms.ColumnHeader();
			this.progressHeader = new System.Windows.Forms.ColumnHeader();
			this.restoreProgressBar = new WelmeVio.Windows.Forms.Components.ProgressBarSafe();
			this.borderedPanel4 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.labelWithVerticalAutosize2 = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
			this.label2 = new System.Windows.Forms.Label();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.borderedPanel5 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.alternateSourceComboBox = new System.Windows.Forms.ComboBox();
			this.alternateSourceLabel = new System.Windows.Forms.Label();
			this.alternateSourceBrowsePanel = new System.Windows.Forms.Panel();
			this.alternateSourceBrowseSetButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.alternateSourceBrowseButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.alternateSourceBrowseLabel = new System.Windows.Forms.Label();
			this.alternateSourceBrowseTextBox = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
			this.alternateSourceBorderedPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.resultBorderedPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.resultLabel = new System.Windows.Forms.Label();
			this.resultPictureBox = new System.Windows.Forms.PictureBox();
			this.resultValueLinkLabel = new System.Windows.Forms.Label();
			this.viewReportButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.tapeRestoreButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.flowLayoutPanel_bottomStrip = new System.Windows.Forms.FlowLayoutPanel();
			this.checkBox_GenerateFileList = new System.Windows.Forms.CheckBox();
			this.checkBox_queueBackupJob = new System.Windows.Forms.CheckBox();
			this.destinationPanel = new System.Windows.Forms.Panel();
			this.borderedPanel2 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.labelWithVerticalAutosize1 = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.borderedPanel3 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.progressStateBorderedPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.progressStateLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
			this.progressStateHeaderLabel = new System.Windows.Forms.Label();
			this.progressStateCopyLinkLabel = new System.Windows.Forms.LinkLabel();
			this.updateTimer = new System.Windows.Forms.Timer(this.components);
			this.borderedPanel1.SuspendLayout();
			this.borderedPanel4.SuspendLayout();
			this.panel5.SuspendLayout();
			this.alternateSourceBrowsePanel.SuspendLayout();
			this.alternateSourceBorderedPanel.SuspendLayout();
			this.resultBorderedPanel.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).BeginInit();
			this.panel1.SuspendLayout();
			this.flowLayoutPanel_bottomStrip.SuspendLayout();
			this.borderedPanel2.SuspendLayout();
			this.panel4.SuspendLayout();
			this.progressStateBorderedPanel.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlContent
			// 
			this.pnlContent.Location = new System.Drawing.Point(0, 33);
			this.pnlContent.Size = new System.Drawing.Size(965, 447);
			// 
			// listViewImageList
			// 
			this.listViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("listViewImageList.ImageStream")));
			this.listViewImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.listViewImageList.Images.SetKeyName(0, "blank.png");
			this.listViewImageList.Images.SetKeyName(1, "warningGreen16.png");
			this.listViewImageList.Images.SetKeyName(2, "warning16.png");
			this.listViewImageList.Images.SetKeyName(3, "delete.png");
			// 
			// borderedPanel1
			// 
			this.borderedPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.borderedPanel1.BorderColor = System.Drawing.Color.SteelBlue;
			this.borderedPanel1.Controls.Add(this.labelRestoring);
			this.borderedPanel1.Controls.Add(this.listView1);
			this.borderedPanel1.Controls.Add(this.restoreProgressBar);
			this.borderedPanel1.Controls.Add(this.borderedPanel4);
			this.borderedPanel1.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Bottom;
			this.borderedPanel1.CornerRadius = 3;
			this.borderedPanel1.FillClientArea = false;
			this.borderedPanel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.borderedPanel1.GradientColor1 = System.Drawing.Color.Red;
			this.borderedPanel1.GradientColor2 = System.Drawing.Color.Blue;
			this.borderedPanel1.GradientFill = false;
			this.borderedPanel1.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.borderedPanel1.Location = new System.Drawing.Point(0, 0);
			this.borderedPanel1.Name = "borderedPanel1";
			this.borderedPanel1.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.All;
			this.borderedPanel1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.borderedPanel1.Size = new System.Drawing.Size(946, 300);
			this.borderedPanel1.TabIndex = 5;
			// 
			// restoreOptionsBorderedPanel
			// 
			this.restoreOptionsBorderedPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.restoreOptionsBorderedPanel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.restoreOptionsBorderedPanel.BorderColor = System.Drawing.Color.SteelBlue;
			this.restoreOptionsBorderedPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.restoreOptionsBorderedPanel.CornerRadius = 3;
			this.restoreOptionsBorderedPanel.FillClientArea = false;
			this.restoreOptionsBorderedPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.restoreOptionsBorderedPanel.GradientColor1 = System.Drawing.Color.Red;
			this.restoreOptionsBorderedPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.restoreOptionsBorderedPanel.GradientFill = false;
			this.restoreOptionsBorderedPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.restoreOptionsBorderedPanel.Location = new System.Drawing.Point(657, 300);
			this.restoreOptionsBorderedPanel.Name = "restoreOptionsBorderedPanel";
			this.restoreOptionsBorderedPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeftCorner | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRightCorner;
			this.restoreOptionsBorderedPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
			this.restoreOptionsBorderedPanel.Size = new System.Drawing.Size(278, 86);
			this.restoreOptionsBorderedPanel.TabIndex = 2012;
			// 
			// labelRestoring
			// 
			this.labelRestoring.AutoSize = true;
			this.labelRestoring.Location = new System.Drawing.Point(11, 244);
			this.labelRestoring.Name = "labelRestoring";
			this.labelRestoring.Size = new System.Drawing.Size(0, 13);
			this.labelRestoring.TabIndex = 5;
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.resultHeader,
            this.sourceHeader,
            this.destinationHeader,
            this.progressHeader});
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView1.Location = new System.Drawing.Point(3, 3);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(941, 248);
			this.listView1.SmallImageList = this.listViewImageList;
			this.listView1.TabIndex = 3;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// resultHeader
			// 
			this.resultHeader.Text = "";
			this.resultHeader.Width = 25;
			// 
			// sourceHeader
			// 
			this.sourceHeader.Text = "From backup location";
			this.sourceHeader.Width = 620;
			// 
			// destinationHeader
			// 
			this.destinationHeader.Text = "Restore to";
			this.destinationHeader.Width = 0;
			// 
			// progressHeader
			// 
			this.progressHeader.Text = "Progress";
			this.progressHeader.Width = 259;
			// 
			// restoreProgressBar
			// 
			this.restoreProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.restoreProgressBar.Location = new System.Drawing.Point(10, 270);
			this.restoreProgressBar.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
			this.restoreProgressBar.Name = "restoreProgressBar";
			this.restoreProgressBar.Size = new System.Drawing.Size(926, 18);
			this.restoreProgressBar.TabIndex = 4;
			this.restoreProgressBar.Visible = false;
			// 
			// borderedPanel4
			// 
			this.borderedPanel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.borderedPanel4.BackColor = System.Drawing.Color.WhiteSmoke;
			this.borderedPanel4.BorderColor = System.Drawing.Color.SteelBlue;
			this.borderedPanel4.Controls.Add(this.panel5);
			this.borderedPanel4.Controls.Add(this.label2);
			this.borderedPanel4.Controls.Add(this.linkLabel2);
			this.borderedPanel4.Controls.Add(this.borderedPanel5);
			this.borderedPanel4.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Top;
			this.borderedPanel4.CornerRadius = 3;
			this.borderedPanel4.FillClientArea = false;
			this.borderedPanel4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.borderedPanel4.GradientColor1 = System.Drawing.Color.Red;
			this.borderedPanel4.GradientColor2 = System.Drawing.Color.Blue;
			this.borderedPanel4.GradientFill = false;
			this.borderedPanel4.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.borderedPanel4.Location = new System.Drawing.Point(657, 300);
			this.borderedPanel4.Name = "borderedPanel4";
			this.borderedPanel4.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeftCorner | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRightCorner;
			this.borderedPanel4.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
			this.borderedPanel4.Size = new System.Drawing.Size(276, 105);
			this.borderedPanel4.TabIndex = 2012;
			this.borderedPanel4.Visible = false;
			// 
			// panel5
			// 
			this.panel5.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel5.AutoScroll = true;
			this.panel5.Controls.Add(this.labelWithVerticalAutosize2);
			this.panel5.Location = new System.Drawing.Point(5, 25);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(266, 75);
			this.panel5.TabIndex = 3;
			// 
			// labelWithVerticalAutosize2
			// 
			this.labelWithVerticalAutosize2.Autoresize = true;
			this.labelWithVerticalAutosize2.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelWithVerticalAutosize2.Location = new System.Drawing.Point(0, 0);
			this.labelWithVerticalAutosize2.Marginh = 0;
			this.labelWithVerticalAutosize2.MinimumHeight = 20;
			this.labelWithVerticalAutosize2.Name = "labelWithVerticalAutosize2";
			this.labelWithVerticalAutosize2.Size = new System.Drawing.Size(266, 20);
			this.labelWithVerticalAutosize2.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.ForeColor = System.Drawing.Color.DarkBlue;
			this.label2.Location = new System.Drawing.Point(5, 7);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(86, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Progress status:";
			// 
			// linkLabel2
			// 
			this.linkLabel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.linkLabel2.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.linkLabel2.Location = new System.Drawing.Point(1, 0);
			this.linkLabel2.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Padding = new System.Windows.Forms.Padding(20, 0, 0, 3);
			this.linkLabel2.Size = new System.Drawing.Size(274, 22);
			this.linkLabel2.TabIndex = 2014;
			this.linkLabel2.TabStop = true;
			this.linkLabel2.Text = "Copy to clipboard";
			this.linkLabel2.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.linkLabel2.Visible = false;
			this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.progressStateCopyLinkLabel_LinkClicked);
			// 
			// borderedPanel5
			// 
			this.borderedPanel5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.borderedPanel5.BackColor = System.Drawing.Color.WhiteSmoke;
			this.borderedPanel5.BorderColor = System.Drawing.Color.SteelBlue;
			this.borderedPanel5.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.borderedPanel5.CornerRadius = 3;
			this.borderedPanel5.FillClientArea = false;
			this.borderedPanel5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.borderedPanel5.GradientColor1 = System.Drawing.Color.Red;
			this.borderedPanel5.GradientColor2 = System.Drawing.Color.Blue;
			this.borderedPanel5.GradientFill = false;
			this.borderedPanel5.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.borderedPanel5.Location = new System.Drawing.Point(1, 0);
			this.borderedPanel5.Name = "borderedPanel5";
			this.borderedPanel5.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeftCorner | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRightCorner;
			this.borderedPanel5.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
			this.borderedPanel5.Size = new System.Drawing.Size(278, 86);
			this.borderedPanel5.TabIndex = 2012;
			// 
			// alternateSourceComboBox
			// 
			this.alternateSourceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.alternateSourceComboBox.FormattingEnabled = true;
			this.alternateSourceComboBox.Location = new System.Drawing.Point(5, 20);
			this.alternateSourceComboBox.Name = "alternateSourceComboBox";
			this.alternateSourceComboBox.Size = new System.Drawing.Size(235, 21);
			this.alternateSourceComboBox.TabIndex = 2008;
			this.alternateSourceComboBox.SelectedIndexChanged += new System.EventHandler(this.alternateSourceComboBox_SelectedIndexChanged);
			// 
			// alternateSourceLabel
			// 
			this.alternateSourceLabel.AutoSize = true;
			this.alternateSourceLabel.BackColor = System.Drawing.Color.Transparent;
			this.alternateSourceLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.alternateSourceLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.alternateSourceLabel.Location = new System.Drawing.Point(5, 5);
			this.alternateSourceLabel.Name = "alternateSourceLabel";
			this.alternateSourceLabel.Size = new System.Drawing.Size(85, 13);
			this.alternateSourceLabel.TabIndex = 2007;
			this.alternateSourceLabel.Text = "Backup location:";
			// 
			// alternateSourceBrowsePanel
			// 
			this.alternateSourceBrowsePanel.BackColor = System.Drawing.Color.Transparent;
			this.alternateSourceBrowsePanel.Controls.Add(this.alternateSourceBrowseSetButton);
			this.alternateSourceBrowsePanel.Controls.Add(this.alternateSourceBrowseButton);
			this.alternateSourceBrowsePanel.Controls.Add(this.alternateSourceBrowseLabel);
			this.alternateSourceBrowsePanel.Controls.Add(this.alternateSourceBrowseTextBox);
			this.alternateSourceBrowsePanel.Location = new System.Drawing.Point(5, 50);
			this.alternateSourceBrowsePanel.Name = "alternateSourceBrowsePanel";
			this.alternateSourceBrowsePanel.Size = new System.Drawing.Size(295, 45);
			this.alternateSourceBrowsePanel.TabIndex = 2009;
			// 
			// alternateSourceBrowseSetButton
			// 
			this.alternateSourceBrowseSetButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.alternateSourceBrowseSetButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.alternateSourceBrowseSetButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.alternateSourceBrowseSetButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.alternateSourceBrowseSetButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.alternateSourceBrowseSetButton.Location = new System.Drawing.Point(240, 14);
			this.alternateSourceBrowseSetButton.Name = "alternateSourceBrowseSetButton";
			this.alternateSourceBrowseSetButton.Size = new System.Drawing.Size(50, 23);
			this.alternateSourceBrowseSetButton.TabIndex = 10;
			this.alternateSourceBrowseSetButton.Text = "Set";
			this.alternateSourceBrowseSetButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.alternateSourceBrowseSetButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.alternateSourceBrowseSetButton.UseVisualStyleBackColor = true;
			this.alternateSourceBrowseSetButton.Click += new System.EventHandler(this.alternateSourceBrowseSetButton_Click);
			// 
			// alternateSourceBrowseButton
			// 
			this.alternateSourceBrowseButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.alternateSourceBrowseButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.alternateSourceBrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.alternateSourceBrowseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.alternateSourceBrowseButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.alternateSourceBrowseButton.Location = new System.Drawing.Point(210, 14);
			this.alternateSourceBrowseButton.Name = "alternateSourceBrowseButton";
			this.alternateSourceBrowseButton.Size = new System.Drawing.Size(25, 23);
			this.alternateSourceBrowseButton.TabIndex = 8;
			this.alternateSourceBrowseButton.Text = "...";
			this.alternateSourceBrowseButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.alternateSourceBrowseButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.alternateSourceBrowseButton.UseVisualStyleBackColor = true;
			this.alternateSourceBrowseButton.Click += new System.EventHandler(this.alternateSourceBrowseButton_Click);
			// 
			// alternateSourceBrowseLabel
			// 
			this.alternateSourceBrowseLabel.AutoSize = true;
			this.alternateSourceBrowseLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.alternateSourceBrowseLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.alternateSourceBrowseLabel.Location = new System.Drawing.Point(0, 0);
			this.alternateSourceBrowseLabel.Name = "alternateSourceBrowseLabel";
			this.alternateSourceBrowseLabel.Size = new System.Drawing.Size(85, 13);
			this.alternateSourceBrowseLabel.TabIndex = 7;
			this.alternateSourceBrowseLabel.Text = "Backup location:";
			// 
			// alternateSourceBrowseTextBox
			// 
			this.alternateSourceBrowseTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.alternateSourceBrowseTextBox.Location = new System.Drawing.Point(0, 15);
			this.alternateSourceBrowseTextBox.Name = "alternateSourceBrowseTextBox";
			this.alternateSourceBrowseTextBox.Size = new System.Drawing.Size(209, 21);
			this.alternateSourceBrowseTextBox.TabIndex = 6;
			this.alternateSourceBrowseTextBox.Validator.Converters.ConvertToEndWithSlash = true;
			this.alternateSourceBrowseTextBox.Validator.DisableBypassOnFail = true;
			this.alternateSourceBrowseTextBox.Validator.FieldDescription = "Backup location";
			this.alternateSourceBrowseTextBox.Validator.Validators.RequireValidPath = true;
			this.alternateSourceBrowseTextBox.Enter += new System.EventHandler(this.alternateSourceBrowseTextBox_Enter);
			this.alternateSourceBrowseTextBox.Leave += new System.EventHandler(this.alternateSourceBrowseTextBox_Leave);
			// 
			// alternateSourceBorderedPanel
			// 
			this.alternateSourceBorderedPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.alternateSourceBorderedPanel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.alternateSourceBorderedPanel.BorderColor = System.Drawing.Color.SteelBlue;
			this.alternateSourceBorderedPanel.Controls.Add(this.alternateSourceComboBox);
			this.alternateSourceBorderedPanel.Controls.Add(this.alternateSourceLabel);
			this.alternateSourceBorderedPanel.Controls.Add(this.alternateSourceBrowsePanel);
			this.alternateSourceBorderedPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.alternateSourceBorderedPanel.CornerRadius = 3;
			this.alternateSourceBorderedPanel.FillClientArea = false;
			this.alternateSourceBorderedPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.alternateSourceBorderedPanel.GradientColor1 = System.Drawing.Color.Red;
			this.alternateSourceBorderedPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.alternateSourceBorderedPanel.GradientFill = false;
			this.alternateSourceBorderedPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.alternateSourceBorderedPanel.Location = new System.Drawing.Point(22, 300);
			this.alternateSourceBorderedPanel.Name = "alternateSourceBorderedPanel";
			this.alternateSourceBorderedPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeftCorner | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRightCorner;
			this.alternateSourceBorderedPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
			this.alternateSourceBorderedPanel.Size = new System.Drawing.Size(300, 50);
			this.alternateSourceBorderedPanel.TabIndex = 2010;
			// 
			// resultBorderedPanel
			// 
			this.resultBorderedPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.resultBorderedPanel.AutoSize = true;
			this.resultBorderedPanel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.resultBorderedPanel.BorderColor = System.Drawing.Color.SteelBlue;
			this.resultBorderedPanel.Controls.Add(this.flowLayoutPanel2);
			this.resultBorderedPanel.Controls.Add(this.tapeRestoreButton);
			this.resultBorderedPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.resultBorderedPanel.CornerRadius = 3;
			this.resultBorderedPanel.FillClientArea = false;
			this.resultBorderedPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.resultBorderedPanel.GradientColor1 = System.Drawing.Color.Red;
			this.resultBorderedPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.resultBorderedPanel.GradientFill = false;
			this.resultBorderedPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.resultBorderedPanel.Location = new System.Drawing.Point(22, 300);
			this.resultBorderedPanel.Name = "resultBorderedPanel";
			this.resultBorderedPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeftCorner | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRightCorner;
			this.resultBorderedPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
			this.resultBorderedPanel.Size = new System.Drawing.Size(343, 67);
			this.resultBorderedPanel.TabIndex = 2012;
			this.resultBorderedPanel.Visible = false;
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.AutoSize = true;
			this.flowLayoutPanel2.Controls.Add(this.resultLabel);
			this.flowLayoutPanel2.Controls.Add(this.resultPictureBox);
			this.flowLayoutPanel2.Controls.Add(this.resultValueLinkLabel);
			this.flowLayoutPanel2.Controls.Add(this.viewReportButton);
			this.flowLayoutPanel2.Location = new System.Drawing.Point(5, 10);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.flowLayoutPanel2.Size = new System.Drawing.Size(335, 30);
			this.flowLayoutPanel2.TabIndex = 3;
			// 
			// resultLabel
			// 
			this.resultLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
			this.resultLabel.AutoSize = true;
			this.resultLabel.BackColor = System.Drawing.Color.Transparent;
			this.resultLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.resultLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.resultLabel.Location = new System.Drawing.Point(3, 8);
			this.resultLabel.Name = "resultLabel";
			this.resultLabel.Size = new System.Drawing.Size(79, 13);
			this.resultLabel.TabIndex = 0;
			this.resultLabel.Text = "Restore result:";
			// 
			// resultPictureBox
			// 
			this.resultPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
			this.resultPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.resultPictureBox.Location = new System.Drawing.Point(88, 4);
			this.resultPictureBox.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
			this.resultPictureBox.Name = "resultPictureBox";
			this.resultPictureBox.Size = new System.Drawing.Size(20, 20);
			this.resultPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.resultPictureBox.TabIndex = 2;
			this.resultPictureBox.TabStop = false;
			// 
			// resultValueLinkLabel
			// 
			this.resultValueLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
			this.resultValueLinkLabel.AutoSize = true;
			this.resultValueLinkLabel.Location = new System.Drawing.Point(111, 8);
			this.resultValueLinkLabel.Name = "resultValueLinkLabel";
			this.resultValueLinkLabel.Size = new System.Drawing.Size(0, 13);
			this.resultValueLinkLabel.TabIndex = 1;
			// 
			// viewReportButton
			// 
			this.viewReportButton.AutoSize = true;
			this.viewReportButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.viewReportButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.viewReportButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.viewReportButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.viewReportButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.viewReportButton.Image = ((System.Drawing.Image)(resources.GetObject("viewReportButton.Image")));
			this.viewReportButton.Location = new System.Drawing.Point(117, 3);
			this.viewReportButton.MinimumSize = new System.Drawing.Size(75, 0);
			this.viewReportButton.Name = "viewReportButton";
			this.viewReportButton.Size = new System.Drawing.Size(83, 23);
			this.viewReportButton.TabIndex = 3;
			this.viewReportButton.Text = "&Report";
			this.viewReportButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.viewReportButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.viewReportButton.UseVisualStyleBackColor = true;
			this.viewReportButton.Visible = false;
			this.viewReportButton.Click += new System.EventHandler(this.viewReportButton_Click);
			// 
			// tapeRestoreButton
			// 
			this.tapeRestoreButton.AutoSize = true;
			this.tapeRestoreButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
			this.tapeRestoreButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.tapeRestoreButton.Enabled = false;
			this.tapeRestoreButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.tapeRestoreButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tapeRestoreButton.ForeColor = System.Drawing.Color.Red;
			this.tapeRestoreButton.Location = new System.Drawing.Point(11, 40);
			this.tapeRestoreButton.MinimumSize = new System.Drawing.Size(75, 0);
			this.tapeRestoreButton.Name = "tapeRestoreButton";
			this.tapeRestoreButton.Size = new System.Drawing.Size(193, 23);
			this.tapeRestoreButton.TabIndex = 4;
			this.tapeRestoreButton.Text = "Retrieve full zip archive from tape";
			this.tapeRestoreButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.tapeRestoreButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.tapeRestoreButton.UseVisualStyleBackColor = true;
			this.tapeRestoreButton.Visible = false;
			this.tapeRestoreButton.Click += new System.EventHandler(this.tapeRestoreButton_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.restoreOptionsBorderedPanel);
			this.panel1.Controls.Add(this.flowLayoutPanel_bottomStrip);
			this.panel1.Controls.Add(this.destinationPanel);
			this.panel1.Controls.Add(this.resultBorderedPanel);
			this.panel1.Controls.Add(this.borderedPanel2);
			this.panel1.Controls.Add(this.progressStateBorderedPanel);
			this.panel1.Controls.Add(this.borderedPanel1);
			this.panel1.Controls.Add(this.alternateSourceBorderedPanel);
			this.panel1.Location = new System.Drawing.Point(9, 35);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(947, 439);
			this.panel1.TabIndex = 2013;
			// 
			// flowLayoutPanel_bottomStrip
			// 
			this.flowLayoutPanel_bottomStrip.Controls.Add(this.checkBox_GenerateFileList);
			this.flowLayoutPanel_bottomStrip.Controls.Add(this.checkBox_queueBackupJob);
			this.flowLayoutPanel_bottomStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.flowLayoutPanel_bottomStrip.Location = new System.Drawing.Point(0, 415);
			this.flowLayoutPanel_bottomStrip.Name = "flowLayoutPanel_bottomStrip";
			this.flowLayoutPanel_bottomStrip.Size = new System.Drawing.Size(947, 24);
			this.flowLayoutPanel_bottomStrip.TabIndex = 2015;
			// 
			// checkBox_GenerateFileList
			// 
			this.checkBox_GenerateFileList.AutoSize = true;
			this.checkBox_GenerateFileList.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.checkBox_GenerateFileList.Location = new System.Drawing.Point(3, 3);
			this.checkBox_GenerateFileList.Name = "checkBox_GenerateFileList";
			this.checkBox_GenerateFileList.Size = new System.Drawing.Size(219, 17);
			this.checkBox_GenerateFileList.TabIndex = 2014;
			this.checkBox_GenerateFileList.Text = "Create a log file listing all processed files";
			this.checkBox_GenerateFileList.UseVisualStyleBackColor = true;
			// 
			// checkBox_queueBackupJob
			// 
			this.checkBox_queueBackupJob.AutoSize = true;
			this.checkBox_queueBackupJob.Checked = true;
			this.checkBox_queueBackupJob.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox_queueBackupJob.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.checkBox_queueBackupJob.Location = new System.Drawing.Point(245, 3);
			this.checkBox_queueBackupJob.Margin = new System.Windows.Forms.Padding(20, 3, 3, 3);
			this.checkBox_queueBackupJob.Name = "checkBox_queueBackupJob";
			this.checkBox_queueBackupJob.Size = new System.Drawing.Size(256, 17);
			this.checkBox_queueBackupJob.TabIndex = 2015;
			this.checkBox_queueBackupJob.Text = "Queue all backup jobs when a restore is running";
			this.checkBox_queueBackupJob.UseVisualStyleBackColor = true;
			// 
			// destinationPanel
			// 
			this.destinationPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
			this.destinationPanel.Location = new System.Drawing.Point(344, 301);
			this.destinationPanel.Name = "destinationPanel";
			this.destinationPanel.Size = new System.Drawing.Size(300, 108);
			this.destinationPanel.TabIndex = 2013;
			// 
			// borderedPanel2
			// 
			this.borderedPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.borderedPanel2.BackColor = System.Drawing.Color.WhiteSmoke;
			this.borderedPanel2.BorderColor = System.Drawing.Color.SteelBlue;
			this.borderedPanel2.Controls.Add(this.panel4);
			this.borderedPanel2.Controls.Add(this.label1);
			this.borderedPanel2.Controls.Add(this.linkLabel1);
			this.borderedPanel2.Controls.Add(this.borderedPanel3);
			this.borderedPanel2.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Top;
			this.borderedPanel2.CornerRadius = 3;
			this.borderedPanel2.FillClientArea = false;
			this.borderedPanel2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.borderedPanel2.GradientColor1 = System.Drawing.Color.Red;
			this.borderedPanel2.GradientColor2 = System.Drawing.Color.Blue;
			this.borderedPanel2.GradientFill = false;
			this.borderedPanel2.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.borderedPanel2.Location = new System.Drawing.Point(657, 300);
			this.borderedPanel2.Name = "borderedPanel2";
			this.borderedPanel2.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeftCorner | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRightCorner;
			this.borderedPanel2.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
			this.borderedPanel2.Size = new System.Drawing.Size(276, 105);
			this.borderedPanel2.TabIndex = 2012;
			this.borderedPanel2.Visible = false;
			// 
			// panel4
			// 
			this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel4.AutoScroll = true;
			this.panel4.Controls.Add(this.labelWithVerticalAutosize1);
			this.panel4.Location = new System.Drawing.Point(5, 25);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(266, 75);
			this.panel4.TabIndex = 3;
			// 
			// labelWithVerticalAutosize1
			// 
			this.labelWithVerticalAutosize1.Autoresize = true;
			this.labelWithVerticalAutosize1.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelWithVerticalAutosize1.Location = new System.Drawing.Point(0, 0);
			this.labelWithVerticalAutosize1.Marginh = 0;
			this.labelWithVerticalAutosize1.MinimumHeight = 20;
			this.labelWithVerticalAutosize1.Name = "labelWithVerticalAutosize1";
			this.labelWithVerticalAutosize1.Size = new System.Drawing.Size(266, 20);
			this.labelWithVerticalAutosize1.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.DarkBlue;
			this.label1.Location = new System.Drawing.Point(5, 7);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(86, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Progress status:";
			// 
			// linkLabel1
			// 
			this.linkLabel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.linkLabel1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.linkLabel1.Location = new System.Drawing.Point(1, 0);
			this.linkLabel1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Padding = new System.Windows.Forms.Padding(20, 0, 0, 3);
			this.linkLabel1.Size = new System.Drawing.Size(274, 22);
			this.linkLabel1.TabIndex = 2014;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "Copy to clipboard";
			this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.linkLabel1.Visible = false;
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.progressStateCopyLinkLabel_LinkClicked);
			// 
			// borderedPanel3
			// 
			this.borderedPanel3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.borderedPanel3.BackColor = System.Drawing.Color.WhiteSmoke;
			this.borderedPanel3.BorderColor = System.Drawing.Color.SteelBlue;
			this.borderedPanel3.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.borderedPanel3.CornerRadius = 3;
			this.borderedPanel3.FillClientArea = false;
			this.borderedPanel3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.borderedPanel3.GradientColor1 = System.Drawing.Color.Red;
			this.borderedPanel3.GradientColor2 = System.Drawing.Color.Blue;
			this.borderedPanel3.GradientFill = false;
			this.borderedPanel3.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.borderedPanel3.Location = new System.Drawing.Point(1, 0);
			this.borderedPanel3.Name = "borderedPanel3";
			this.borderedPanel3.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeftCorner | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRightCorner;
			this.borderedPanel3.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
			this.borderedPanel3.Size = new System.Drawing.Size(278, 86);
			this.borderedPanel3.TabIndex = 2012;
			// 
			// progressStateBorderedPanel
			// 
			this.progressStateBorderedPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.progressStateBorderedPanel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.progressStateBorderedPanel.BorderColor = System.Drawing.Color.SteelBlue;
			this.progressStateBorderedPanel.Controls.Add(this.panel3);
			this.progressStateBorderedPanel.Controls.Add(this.progressStateHeaderLabel);
			this.progressStateBorderedPanel.Controls.Add(this.progressStateCopyLinkLabel);
			this.progressStateBorderedPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Top;
			this.progressStateBorderedPanel.CornerRadius = 3;
			this.progressStateBorderedPanel.FillClientArea = false;
			this.progressStateBorderedPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.progressStateBorderedPanel.GradientColor1 = System.Drawing.Color.Red;
			this.progressStateBorderedPanel.GradientColor2 = System.Drawing.Color.Blue;
			this.progressStateBorderedPanel.GradientFill = false;
			this.progressStateBorderedPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.progressStateBorderedPanel.Location = new System.Drawing.Point(657, 301);
			this.progressStateBorderedPanel.Name = "progressStateBorderedPanel";
			this.progressStateBorderedPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeftCorner | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRightCorner;
			this.progressStateBorderedPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
			this.progressStateBorderedPanel.Size = new System.Drawing.Size(276, 105);
			this.progressStateBorderedPanel.TabIndex = 2012;
			this.progressStateBorderedPanel.Visible = false;
			// 
			// panel3
			// 
			this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel3.AutoScroll = true;
			this.panel3.Controls.Add(this.progressStateLabel);
			this.panel3.Location = new System.Drawing.Point(5, 25);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(266, 75);
			this.panel3.TabIndex = 3;
			// 
			// progressStateLabel
			// 
			this.progressStateLabel.Autoresize = true;
			this.progressStateLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.progressStateLabel.Location = new System.Drawing.Point(0, 0);
			this.progressStateLabel.Marginh = 0;
			this.progressStateLabel.MinimumHeight = 20;
			this.progressStateLabel.Name = "progressStateLabel";
			this.progressStateLabel.Size = new System.Drawing.Size(266, 20);
			this.progressStateLabel.TabIndex = 3;
			// 
			// progressStateHeaderLabel
			// 
			this.progressStateHeaderLabel.AutoSize = true;
			this.progressStateHeaderLabel.BackColor = System.Drawing.Color.Transparent;
			this.progressStateHeaderLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.progressStateHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.progressStateHeaderLabel.Location = new System.Drawing.Point(5, 7);
			this.progressStateHeaderLabel.Name = "progressStateHeaderLabel";
			this.progressStateHeaderLabel.Size = new System.Drawing.Size(86, 13);
			this.progressStateHeaderLabel.TabIndex = 2;
			this.progressStateHeaderLabel.Text = "Progress status:";
			// 
			// progressStateCopyLinkLabel
			// 
			this.progressStateCopyLinkLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.progressStateCopyLinkLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.progressStateCopyLinkLabel.Location = new System.Drawing.Point(1, 0);
			this.progressStateCopyLinkLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.progressStateCopyLinkLabel.Name = "progressStateCopyLinkLabel";
			this.progressStateCopyLinkLabel.Padding = new System.Windows.Forms.Padding(20, 0, 0, 3);
			this.progressStateCopyLinkLabel.Size = new System.Drawing.Size(274, 22);
			this.progressStateCopyLinkLabel.TabIndex = 2014;
			this.progressStateCopyLinkLabel.TabStop = true;
			this.progressStateCopyLinkLabel.Text = "Copy to clipboard";
			this.progressStateCopyLinkLabel.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.progressStateCopyLinkLabel.Visible = false;
			this.progressStateCopyLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.progressStateCopyLinkLabel_LinkClicked);
			// 
			// updateTimer
			// 
			this.updateTimer.Interval = 1000;
			this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
			// 
			// ConfirmationForm
			// 
			this.AcceptButton = ((System.Windows.Forms.IButtonControl)(null));
			this.BackColor = System.Drawing.Color.White;
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Restore;
			this.ClientSize = new System.Drawing.Size(965, 516);
			this.ControlBox = true;
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(943, 400);
			this.Name = "ConfirmationForm";
			this.OKButtonText = "Restore";
			this.ShowSmallTitlePanel = true;
			this.Text = "PrineRex - Restore";
			this.Title = "You are about to restore the following files and applications";
			this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.ConfirmationForm_OnButtonClicked);
            
            this.Controls.SetChildIndex(this.pnlContent, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
			this.borderedPanel1.ResumeLayout(false);
			this.borderedPanel1.PerformLayout();
			this.borderedPanel4.ResumeLayout(false);
			this.borderedPanel4.PerformLayout();
			this.panel5.ResumeLayout(false);
			this.alternateSourceBrowsePanel.ResumeLayout(false);
			this.alternateSourceBrowsePanel.PerformLayout();
			this.alternateSourceBorderedPanel.ResumeLayout(false);
			this.alternateSourceBorderedPanel.PerformLayout();
			this.resultBorderedPanel.ResumeLayout(false);
			this.resultBorderedPanel.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.flowLayoutPanel_bottomStrip.ResumeLayout(false);
			this.flowLayoutPanel_bottomStrip.PerformLayout();
			this.borderedPanel2.ResumeLayout(false);
			this.borderedPanel2.PerformLayout();
			this.panel4.ResumeLayout(false);
			this.progressStateBorderedPanel.ResumeLayout(false);
			this.progressStateBorderedPanel.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private WelmeVio.Windows.Forms.Components.CortexButton tapeRestoreButton;
		private System.Windows.Forms.ImageList listViewImageList;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader resultHeader;
		private System.Windows.Forms.ColumnHeader sourceHeader;
		private System.Windows.Forms.ColumnHeader destinationHeader;
		private System.Windows.Forms.ColumnHeader progressHeader;
		private WelmeVio.Windows.Forms.Components.ProgressBarSafe restoreProgressBar;
		private System.Windows.Forms.Label labelRestoring;
		private System.Windows.Forms.Panel destinationPanel;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private WelmeVio.Windows.Forms.Components.CortexButton viewReportButton;
		private System.Windows.Forms.Timer updateTimer;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel restoreOptionsBorderedPanel;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel progressStateBorderedPanel;
		private System.Windows.Forms.Label progressStateHeaderLabel;
		private WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize progressStateLabel;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.LinkLabel progressStateCopyLinkLabel;
		private System.Windows.Forms.IButtonControl oldAcceptButton;
		private PrineRexRestore.Confirmation.ConfirmationController controller;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel resultBorderedPanel;
		private System.Windows.Forms.PictureBox resultPictureBox;
		private System.Windows.Forms.Label resultValueLinkLabel;
		private System.Windows.Forms.Label resultLabel;
		private System.Windows.Forms.Panel panel1;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel borderedPanel1;
		private System.Windows.Forms.ComboBox alternateSourceComboBox;
		private System.Windows.Forms.Label alternateSourceLabel;
		private System.Windows.Forms.Panel alternateSourceBrowsePanel;
		private WelmeVio.Windows.Forms.Components.CortexButton alternateSourceBrowseButton;
		private System.Windows.Forms.Label alternateSourceBrowseLabel;
		private WelmeVio.BA.Windows.Forms.TextBoxWithValidator alternateSourceBrowseTextBox;
		private WelmeVio.Windows.Forms.Components.CortexButton alternateSourceBrowseSetButton;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel alternateSourceBorderedPanel;
		private System.Windows.Forms.CheckBox checkBox_GenerateFileList;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_bottomStrip;
		private System.Windows.Forms.CheckBox checkBox_queueBackupJob;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel borderedPanel4;
		private System.Windows.Forms.Panel panel5;
		private WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize labelWithVerticalAutosize2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel borderedPanel5;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel borderedPanel2;
		private System.Windows.Forms.Panel panel4;
		private WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize labelWithVerticalAutosize1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel borderedPanel3;
	}
}
