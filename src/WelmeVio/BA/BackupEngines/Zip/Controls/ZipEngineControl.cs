/*
 * Edits the options of one ZipEngine: a three-position compression slider, an optional custom
 * count of compressor threads, two warning-suppression checkboxes and concurrent execution. The
 * constructor builds the controls, then applies the static localized strings and sets the thread
 * box's upper bound and help link. LoadMe copies values from the engine into the controls, and
 * SaveMe copies them back; each ends with the base call. Both read the engine passed to the
 * overload constructor. Change events wired in InitializeComponent go to SetHasChanged, which sets
 * HasChanged.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.Zip.Controls
{
	/// <summary>
	/// Summary description for ZipEngineControl.
	/// </summary>
	public sealed class ZipEngineControl : WelmeVio.Windows.Forms.Components.ExpandableSettingControl	// IMPORTANT CONSTRAINT: to use LocalizedSettings effectively, the constructor should do the same initialization every time it gets called. The first time, is performed by VisualStudio.NET
	{
		/// <summary>
		/// Each static field holds a default text, and its attribute names the target control by
		/// the Name set in InitializeComponent, plus the property. The one-argument form names
		/// TitleText, a property this control sets on itself in InitializeComponent.
		/// </summary>
		[TargetedLocalizedSetting("TitleText")]
		private static string lsTitleText = "Zip engine options";

		/// <summary>
		/// These three fields target the controls placed inside flowLayoutPanel1.
		/// </summary>
		[TargetedLocalizedSetting("checkbox_EnableConcurrentBackup", "Text")]
		private static string lsCheckbox_EnableConcurrentBackupText = "Enable concurrent backup";
		[TargetedLocalizedSetting("label_ConcurrentBackupDescription", "Text")]
		private static string lsLabel_ConcurrentBackupDescriptionText = "A File Archiving backup can run at the same time as another File Archiving backup if it has 'Enable concurrent backup' selected. For a list of limitations and considerations, click the help icon inside this screen.";
		[TargetedLocalizedSetting("label_ConcurrentBackupExecution", "Text")]
		private static string lsLabel_ConcurrentBackupExecutionText = "Concurrent backup execution:";

		[TargetedLocalizedSetting("label1", "Text")]
		private static string lsLabel1Text = "Compression ratio:";
		[TargetedLocalizedSetting("label4", "Text")]
		private static string lsLabel4Text = "No compression\r\n(stored)";
		[TargetedLocalizedSetting("label5", "Text")]
		private static string lsLabel5Text = "Most compression";
		[TargetedLocalizedSetting("label7", "Text")]
		private static string lsLabel7Text = "Set compression ratio";
		[TargetedLocalizedSetting("label8", "Text")]
		private static string lsLabel8Text = "Adjust how much time to spend compressing your backup.  Slower compression allows for a smaller backup, while faster compression will result in a larger backup.";
		[TargetedLocalizedSetting("label9", "Text")]
		private static string lsLabel9Text = "Copying NTFS security attributes and alternate data streams:";
		[TargetedLocalizedSetting("label10", "Text")]
		private static string lsLabel10Text = "PrineRex attempts to copy NTFS security attributes and alternate data streams.  This enables exact file and directory restores - including all security information.  If PrineRex is unable to copy these attributes it will generate a warning.  Check this option to suppress these warnings.";
		/// <summary>
		/// The attribute, not the field name, picks the target: this field sets label2, the caption
		/// under the slider's middle position.
		/// </summary>
		[TargetedLocalizedSetting("label2", "Text")]
		private static string lsLabel2xText = "Fast compression";
		[TargetedLocalizedSetting("lblNumberOfThreadsHeading", "Text")]
		private static string lsLblNumberOfThreadsHeadingText = "Specify the number of compression/encryption threads";
		[TargetedLocalizedSetting("lblNumberOfThreadsExplanation", "Text")]
		private static string lsLblNumberOfThreadsExplanationText = "Set a lower limit to free up processors for other tasks during the backup. The default number of compression/encryption threads equals to a number of logical processors minus one.";
		[TargetedLocalizedSetting("chkNumberOfThreads", "Text")]
		private static string lsChkNumberOfThreadsText = "Set number of threads";
		[TargetedLocalizedSetting("ntfsStreamsSuppressWarningsCheckBox", "Text")]
		private static string lsNtfsStreamsSuppressWarningsCheckBoxText = "Suppress NTFS streams warnings";

		/// <summary>
		/// Fields marked IgnoreTargetedLocalizedSetting are not applied to their controls. Their
		/// text is set in the constructor.
		/// </summary>
		[IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxHeaderLabel", "Text")]
		private static string lsInvalidSpaceDotSyntaxHeaderLabelText = "...";
		[IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxLabel", "Text")]
		private static string lsInvalidSpaceDotSyntaxLabelText = "...";
		[IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxCheckBox", "Text")]
		private static string lsInvalidSpaceDotSyntaxCheckBoxText = "...";

		private System.Windows.Forms.CheckBox ntfsStreamsSuppressWarningsCheckBox;
		/// <summary>
		/// Enabled only while chkNumberOfThreads is checked. Its range runs from the designer's
		/// Minimum of 1 to the default thread count, which is set in the constructor and again in
		/// LoadMe.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nUpDnNumberOfThreads;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// The engine whose options LoadMe shows and SaveMe writes; this control never creates it.
		/// </summary>
		private ZipEngine setting;
		private System.Windows.Forms.CheckBox chkNumberOfThreads;
		private System.Windows.Forms.Label lblNumberOfThreadsExplanation;
		private TableLayoutPanel optionsTableLayoutPanel;
		private Label label7;
		private Label label8;
		private Label label9;
		private Label label10;
		private Label lblNumberOfThreadsHeading;
		private Label label1;
		/// <summary>
		/// Slider with positions 0 to 2, read and written only through the ConvertCompressionLevel
		/// pair.
		/// </summary>
		private TrackBar trackBar1;
		private Label label4;
		private Label label5;
		private FlowLayoutPanel flowLayoutPanel1;
		private Label label_ConcurrentBackupExecution;
		private Label label_ConcurrentBackupDescription;
		private CheckBox checkbox_EnableConcurrentBackup;
		private Label invalidSpaceDotSyntaxHeaderLabel;
		private Label invalidSpaceDotSyntaxLabel;
		private CheckBox invalidSpaceDotSyntaxCheckBox;


		public ZipEngineControl()
		{
			InitializeComponent();
			// Runs after InitializeComponent so that the named controls exist when the localized
			// strings are applied.
			LocalizedSettings.LocalizeControl(this, this.GetType());

			// These three texts come from the shared settings, and their own fields are marked to
			// be skipped by the localizer.
			invalidSpaceDotSyntaxHeaderLabel.Text = WelmeVio.BA.BackupEngines.Controls.CommonLocalizedSettings.lsInvalidSpaceDotSyntaxHeaderLabel;
			invalidSpaceDotSyntaxLabel.Text = WelmeVio.BA.BackupEngines.Controls.CommonLocalizedSettings.lsInvalidSpaceDotSyntaxLabel;
			invalidSpaceDotSyntaxCheckBox.Text = WelmeVio.BA.BackupEngines.Controls.CommonLocalizedSettings.lsInvalidSpaceDotSyntaxCheckBox;

			// The upper bound of the thread count is the engine's default count. The lower bound
			// stays at the designer's 1.
			this.nUpDnNumberOfThreads.Maximum = new decimal(new int[] { WelmeVio.BA.BackupEngines.Zip.ZipEngine.GetDefaultNumberOfCompressorThreads(), 0, 0, 0 });
			// Looks up the help target for this screen under the zipOptions key of the shared help
			// dictionary.
			this.HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.zipOptions);
		}

		/// <summary>
		/// The parameterless constructor leaves setting null, so LoadMe and SaveMe need this
		/// overload.
		/// </summary>
		public ZipEngineControl(ZipEngine setting) : this()
		{
			this.setting = setting;
		}

		/// <summary>
		/// A null setting makes the first line throw. An unmapped compression level also throws
		/// before any other control is updated, so the rest keep their previous values.
		/// </summary>
		public override void LoadMe()
		{
			// Throws ApplicationException for any level other than the three the slider can show.
			this.trackBar1.Value = ConvertCompressionLevel(setting.CompressionLevel);
			// The checkbox means "set a custom count", so it is the inverse of
			// UseDefaultNumberOfThreads: checked means the stored count is used.
			bool autoCalcNumberOfThreads = !setting.UseDefaultNumberOfThreads;
			// Assigning Checked in code does not raise Click, so this line does not call
			// SetHasChanged by itself.
			this.chkNumberOfThreads.Checked = autoCalcNumberOfThreads;
			// Maximum is set again here, before the clamp reads it, so the bounds come from the
			// current default count.
			this.nUpDnNumberOfThreads.Maximum = WelmeVio.BA.BackupEngines.Zip.ZipEngine.GetDefaultNumberOfCompressorThreads();
			// While the checkbox is unchecked the box shows the default count instead of the
			// stored one.
			int value = (autoCalcNumberOfThreads == true) ? setting.NumberOfCompressorThreads : WelmeVio.BA.BackupEngines.Zip.ZipEngine.GetDefaultNumberOfCompressorThreads();
			int minValue = Convert.ToInt32(this.nUpDnNumberOfThreads.Minimum);
			int maxValue = Convert.ToInt32(this.nUpDnNumberOfThreads.Maximum);
			// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
			// the stored count is clamped first. With a default of 3, a stored 8 shows as 3 and a
			// stored 0 shows as 1, the designer's Minimum.
			if (value < minValue)
				value = minValue;
			else if (value > maxValue)
				value = maxValue;
			this.nUpDnNumberOfThreads.Value = value;

			// Both of these checkboxes report changes through Click, so loading them here leaves
			// HasChanged untouched. The concurrent backup checkbox below is different because it
			// is wired to CheckedChanged.
			this.ntfsStreamsSuppressWarningsCheckBox.Checked = setting.SuppressNTFSStreamsWarning;
			this.invalidSpaceDotSyntaxCheckBox.Checked = setting.IgnoreInvalidSpaceDotSyntaxWarnings;
			// Loading through ValueChanged and CheckedChanged handlers runs SetHasChanged before
			// base.LoadMe is called.
			this.checkbox_EnableConcurrentBackup.Checked = setting.EnableParallelExecution;

			// base.LoadMe is reached only if every step above succeeded.
			base.LoadMe();
		}

		public override void SaveMe()
		{
			// Every control is written back to the engine whether or not the user touched it;
			// nothing here checks HasChanged.
			this.setting.SuppressNTFSStreamsWarning = this.ntfsStreamsSuppressWarningsCheckBox.Checked;
			this.setting.IgnoreInvalidSpaceDotSyntaxWarnings = this.invalidSpaceDotSyntaxCheckBox.Checked;

			// A slider position outside 0..2 throws here. At that point the two warning flags are
			// already written, but the thread and concurrency fields are not.
			this.setting.CompressionLevel = ConvertCompressionLevel(trackBar1.Value);
			this.setting.UseDefaultNumberOfThreads = !chkNumberOfThreads.Checked;
			// The count is saved even when the checkbox is unchecked. In that case the box holds
			// whatever LoadMe put there, usually the default.
			this.setting.NumberOfCompressorThreads = (int)nUpDnNumberOfThreads.Value;
			this.setting.EnableParallelExecution = this.checkbox_EnableConcurrentBackup.Checked;

			base.SaveMe();
		}

		#region Conversion Methods
		/// <summary>
		/// Returns the slider position for a <see cref="WelmeVio.Zip.ZLibCompressionLevel"/>.
		/// </summary>
		/// <param name="compressionLevel">A <see cref="WelmeVio.Zip.ZLibCompressionLevel"/> that represents a valid compression level.</param>
		/// <returns>An Integer representing the slider position corresponding to the compressionLevel.</returns>
		private int ConvertCompressionLevel(WelmeVio.Zip.ZLibCompressionLevel compressionLevel)
		{
			// Slider positions 0..2 match trackBar1.Maximum = 2. This switch and its reverse
			// overload must stay in step.
			switch (compressionLevel)
			{
				// Worked example: a stored Z_BEST_COMPRESSION maps to 2, the right end beside the
				// 'Most compression' label, and SaveMe maps 2 back to the same level.
				case WelmeVio.Zip.ZLibCompressionLevel.Z_NO_COMPRESSION:
					return 0;
				case WelmeVio.Zip.ZLibCompressionLevel.Z_BEST_SPEED:
					return 1;
				case WelmeVio.Zip.ZLibCompressionLevel.Z_BEST_COMPRESSION:
					return 2;
				default:
					throw new ApplicationException("can't convert " + compressionLevel.ToString() + "to int");
			}
		}

		/// <summary>
		/// Returns the <see cref="WelmeVio.Zip.ZLibCompressionLevel"/> for a slider position.
		/// </summary>
		/// <param name="compressionLevel">The position of the compression slider.</param>
		/// <returns>A <see cref="WelmeVio.Zip.ZLibCompressionLevel"/>that represents the compression level.</returns>
		private WelmeVio.Zip.ZLibCompressionLevel ConvertCompressionLevel(int compressionLevel)
		{
			// Throws for any position outside 0..2. The designer limits the slider to that range.
			switch (compressionLevel)
			{
				// Position 1, the designer's starting value, is the middle of the slider, and
				// label2 in the row below captions it as fast compression.
				case 0:
					return WelmeVio.Zip.ZLibCompressionLevel.Z_NO_COMPRESSION;
				case 1:
					return WelmeVio.Zip.ZLibCompressionLevel.Z_BEST_SPEED;
				case 2:
					return WelmeVio.Zip.ZLibCompressionLevel.Z_BEST_COMPRESSION;
				default:
					throw new ApplicationException("can't convert " + compressionLevel.ToString() + "to ZLibCompressionLevel");
			}
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the managed pass releases the designer container, while base.Dispose runs in
			// both passes.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZipEngineControl));
			this.label1 = new System.Windows.Forms.Label();
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.chkNumberOfThreads = new System.Windows.Forms.CheckBox();
			this.lblNumberOfThreadsExplanation = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.lblNumberOfThreadsHeading = new System.Windows.Forms.Label();
			this.optionsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.label_ConcurrentBackupExecution = new System.Windows.Forms.Label();
			this.label_ConcurrentBackupDescription = new System.Windows.Forms.Label();
			this.checkbox_EnableConcurrentBackup = new System.Windows.Forms.CheckBox();
			this.nUpDnNumberOfThreads = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.ntfsStreamsSuppressWarningsCheckBox = new System.Windows.Forms.CheckBox();
			this.invalidSpaceDotSyntaxHeaderLabel = new System.Windows.Forms.Label();
			this.invalidSpaceDotSyntaxLabel = new System.Windows.Forms.Label();
			this.invalidSpaceDotSyntaxCheckBox = new System.Windows.Forms.CheckBox();
			this.titlePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.optionsTableLayoutPanel.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nUpDnNumberOfThreads)).BeginInit();
			this.SuspendLayout();
			// 
			// titlePanel
			// 
			this.titlePanel.Size = new System.Drawing.Size(667, 31);
			// 
			// separator1
			// 
			this.separator1.Size = new System.Drawing.Size(667, 2);
			this.separator1.SWidth = 667;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 57);
			this.label1.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(97, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Compression ratio:";
			// 
			// trackBar1
			// 
			this.trackBar1.AutoSize = false;
			this.trackBar1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.trackBar1.LargeChange = 1;
			this.trackBar1.Location = new System.Drawing.Point(155, 70);
			this.trackBar1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.trackBar1.Maximum = 2;
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Size = new System.Drawing.Size(188, 29);
			this.trackBar1.TabIndex = 4;
			this.trackBar1.TickFrequency = 2;
			this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trackBar1.Value = 1;
			this.trackBar1.Scroll += new System.EventHandler(this.SetHasChanged);
			this.trackBar1.ValueChanged += new System.EventHandler(this.SetHasChanged);
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label4.AutoSize = true;
			this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label4.Location = new System.Drawing.Point(67, 73);
			this.label4.Margin = new System.Windows.Forms.Padding(16, 3, 3, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(82, 26);
			this.label4.TabIndex = 3;
			this.label4.Text = "No compression\r\n(stored)";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label5.Location = new System.Drawing.Point(349, 73);
			this.label5.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(92, 13);
			this.label5.TabIndex = 5;
			this.label5.Text = "Most compression";
			this.label5.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// chkNumberOfThreads
			// 
			this.chkNumberOfThreads.AutoSize = true;
			this.chkNumberOfThreads.Location = new System.Drawing.Point(15, 267);
			this.chkNumberOfThreads.Margin = new System.Windows.Forms.Padding(15, 2, 3, 3);
			this.chkNumberOfThreads.Name = "chkNumberOfThreads";
			this.chkNumberOfThreads.Size = new System.Drawing.Size(134, 17);
			this.chkNumberOfThreads.TabIndex = 10;
			this.chkNumberOfThreads.Text = "Set number of threads";
			this.chkNumberOfThreads.UseVisualStyleBackColor = true;
			this.chkNumberOfThreads.CheckedChanged += new System.EventHandler(this.chkNumberOfThreads_CheckedChanged);
			this.chkNumberOfThreads.Click += new System.EventHandler(this.SetHasChanged);
			// 
			// lblNumberOfThreadsExplanation
			// 
			this.lblNumberOfThreadsExplanation.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.lblNumberOfThreadsExplanation, 4);
			this.lblNumberOfThreadsExplanation.ForeColor = System.Drawing.Color.DimGray;
			this.lblNumberOfThreadsExplanation.Location = new System.Drawing.Point(3, 239);
			this.lblNumberOfThreadsExplanation.Name = "lblNumberOfThreadsExplanation";
			this.lblNumberOfThreadsExplanation.Size = new System.Drawing.Size(585, 26);
			this.lblNumberOfThreadsExplanation.TabIndex = 9;
			this.lblNumberOfThreadsExplanation.Text = "Set a lower limit to free up processors for other tasks during the backup. The def" +
    "ault number of compression/encryption threads equals to a number of logical proc" +
    "essors minus one.";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.label7, 4);
			this.label7.ForeColor = System.Drawing.Color.DarkBlue;
			this.label7.Location = new System.Drawing.Point(3, 15);
			this.label7.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(110, 13);
			this.label7.TabIndex = 0;
			this.label7.Text = "Set compression ratio";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.label8, 4);
			this.label8.ForeColor = System.Drawing.Color.DimGray;
			this.label8.Location = new System.Drawing.Point(3, 28);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(582, 26);
			this.label8.TabIndex = 1;
			this.label8.Text = "Adjust how much time to spend compressing your backup.  Slower compression allows" +
    " for a smaller backup, while faster compression will result in a larger backup.";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.label9, 4);
			this.label9.ForeColor = System.Drawing.Color.DarkBlue;
			this.label9.Location = new System.Drawing.Point(3, 304);
			this.label9.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(303, 13);
			this.label9.TabIndex = 12;
			this.label9.Text = "Copying NTFS security attributes and alternate data streams:";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.label10, 4);
			this.label10.ForeColor = System.Drawing.Color.DimGray;
			this.label10.Location = new System.Drawing.Point(3, 317);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(593, 39);
			this.label10.TabIndex = 13;
			this.label10.Text = resources.GetString("label10.Text");
			// 
			// lblNumberOfThreadsHeading
			// 
			this.lblNumberOfThreadsHeading.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.lblNumberOfThreadsHeading, 4);
			this.lblNumberOfThreadsHeading.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblNumberOfThreadsHeading.Location = new System.Drawing.Point(3, 226);
			this.lblNumberOfThreadsHeading.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
			this.lblNumberOfThreadsHeading.Name = "lblNumberOfThreadsHeading";
			this.lblNumberOfThreadsHeading.Size = new System.Drawing.Size(270, 13);
			this.lblNumberOfThreadsHeading.TabIndex = 8;
			this.lblNumberOfThreadsHeading.Text = "Specify the number of compression/encryption threads";
			// 
			// optionsTableLayoutPanel
			// 
			this.optionsTableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.optionsTableLayoutPanel.AutoSize = true;
			this.optionsTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.optionsTableLayoutPanel.ColumnCount = 4;
			this.optionsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.optionsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.optionsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.optionsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.optionsTableLayoutPanel.Controls.Add(this.flowLayoutPanel1, 0, 17);
			this.optionsTableLayoutPanel.Controls.Add(this.chkNumberOfThreads, 0, 8);
			this.optionsTableLayoutPanel.Controls.Add(this.lblNumberOfThreadsExplanation, 0, 7);
			this.optionsTableLayoutPanel.Controls.Add(this.lblNumberOfThreadsHeading, 0, 6);
			this.optionsTableLayoutPanel.Controls.Add(this.label7, 0, 0);
			this.optionsTableLayoutPanel.Controls.Add(this.label8, 0, 1);
			this.optionsTableLayoutPanel.Controls.Add(this.label9, 0, 9);
			this.optionsTableLayoutPanel.Controls.Add(this.label1, 0, 2);
			this.optionsTableLayoutPanel.Controls.Add(this.label4, 0, 3);
			this.optionsTableLayoutPanel.Controls.Add(this.trackBar1, 1, 3);
			this.optionsTableLayoutPanel.Controls.Add(this.label5, 2, 3);
			this.optionsTableLayoutPanel.Controls.Add(this.nUpDnNumberOfThreads, 1, 8);
			this.optionsTableLayoutPanel.Controls.Add(this.label2, 1, 4);
			this.optionsTableLayoutPanel.Controls.Add(this.label10, 0, 10);
			this.optionsTableLayoutPanel.Controls.Add(this.ntfsStreamsSuppressWarningsCheckBox, 0, 13);
			this.optionsTableLayoutPanel.Controls.Add(this.invalidSpaceDotSyntaxHeaderLabel, 0, 14);
			this.optionsTableLayoutPanel.Controls.Add(this.invalidSpaceDotSyntaxLabel, 0, 15);
			this.optionsTableLayoutPanel.Controls.Add(this.invalidSpaceDotSyntaxCheckBox, 0, 16);
			this.optionsTableLayoutPanel.Location = new System.Drawing.Point(30, 30);
			this.optionsTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.optionsTableLayoutPanel.Name = "optionsTableLayoutPanel";
			this.optionsTableLayoutPanel.RowCount = 18;
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.optionsTableLayoutPanel.Size = new System.Drawing.Size(607, 494);
			this.optionsTableLayoutPanel.TabIndex = 1;
			this.optionsTableLayoutPanel.SizeChanged += new System.EventHandler(this.optionsTableLayoutPanel_SizeChanged);
			// 
			// flowLayoutPanel1
			// 
			this.optionsTableLayoutPanel.SetColumnSpan(this.flowLayoutPanel1, 4);
			this.flowLayoutPanel1.Controls.Add(this.label_ConcurrentBackupExecution);
			this.flowLayoutPanel1.Controls.Add(this.label_ConcurrentBackupDescription);
			this.flowLayoutPanel1.Controls.Add(this.checkbox_EnableConcurrentBackup);
			this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 385);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(601, 106);
			this.flowLayoutPanel1.TabIndex = 15;
			// 
			// label_ConcurrentBackupExecution
			// 
			this.label_ConcurrentBackupExecution.AutoSize = true;
			this.label_ConcurrentBackupExecution.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label_ConcurrentBackupExecution.ForeColor = System.Drawing.Color.DarkBlue;
			this.label_ConcurrentBackupExecution.Location = new System.Drawing.Point(3, 3);
			this.label_ConcurrentBackupExecution.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.label_ConcurrentBackupExecution.Name = "label_ConcurrentBackupExecution";
			this.label_ConcurrentBackupExecution.Size = new System.Drawing.Size(152, 13);
			this.label_ConcurrentBackupExecution.TabIndex = 2;
			this.label_ConcurrentBackupExecution.Text = "Concurrent backup execution:";
			// 
			// label_ConcurrentBackupDescription
			// 
			this.label_ConcurrentBackupDescription.AutoSize = true;
			this.label_ConcurrentBackupDescription.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.label_ConcurrentBackupDescription.ForeColor = System.Drawing.Color.DimGray;
			this.label_ConcurrentBackupDescription.Location = new System.Drawing.Point(3, 16);
			this.label_ConcurrentBackupDescription.Name = "label_ConcurrentBackupDescription";
			this.label_ConcurrentBackupDescription.Size = new System.Drawing.Size(569, 26);
			this.label_ConcurrentBackupDescription.TabIndex = 3;
			this.label_ConcurrentBackupDescription.Text = resources.GetString("label_ConcurrentBackupDescription.Text");
			// 
			// checkbox_EnableConcurrentBackup
			// 
			this.checkbox_EnableConcurrentBackup.AutoSize = true;
			this.checkbox_EnableConcurrentBackup.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkbox_EnableConcurrentBackup.Location = new System.Drawing.Point(15, 44);
			this.checkbox_EnableConcurrentBackup.Margin = new System.Windows.Forms.Padding(15, 2, 3, 0);
			this.checkbox_EnableConcurrentBackup.Name = "checkbox_EnableConcurrentBackup";
			this.checkbox_EnableConcurrentBackup.Size = new System.Drawing.Size(156, 18);
			this.checkbox_EnableConcurrentBackup.TabIndex = 5;
			this.checkbox_EnableConcurrentBackup.Text = "Enable concurrent backup";
			this.checkbox_EnableConcurrentBackup.UseVisualStyleBackColor = true;
			this.checkbox_EnableConcurrentBackup.CheckedChanged += new System.EventHandler(this.SetHasChanged);
			// 
			// nUpDnNumberOfThreads
			// 
			this.nUpDnNumberOfThreads.Enabled = false;
			this.nUpDnNumberOfThreads.Location = new System.Drawing.Point(155, 265);
			this.nUpDnNumberOfThreads.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.nUpDnNumberOfThreads.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nUpDnNumberOfThreads.Name = "nUpDnNumberOfThreads";
			this.nUpDnNumberOfThreads.Size = new System.Drawing.Size(45, 21);
			this.nUpDnNumberOfThreads.TabIndex = 11;
			this.nUpDnNumberOfThreads.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.nUpDnNumberOfThreads.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nUpDnNumberOfThreads.ValueChanged += new System.EventHandler(this.SetHasChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.Location = new System.Drawing.Point(155, 99);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(188, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "Fast compression";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// ntfsStreamsSuppressWarningsCheckBox
			// 
			this.ntfsStreamsSuppressWarningsCheckBox.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.ntfsStreamsSuppressWarningsCheckBox, 3);
			this.ntfsStreamsSuppressWarningsCheckBox.Location = new System.Drawing.Point(15, 359);
			this.ntfsStreamsSuppressWarningsCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
			this.ntfsStreamsSuppressWarningsCheckBox.Name = "ntfsStreamsSuppressWarningsCheckBox";
			this.ntfsStreamsSuppressWarningsCheckBox.Size = new System.Drawing.Size(185, 17);
			this.ntfsStreamsSuppressWarningsCheckBox.TabIndex = 14;
			this.ntfsStreamsSuppressWarningsCheckBox.Text = "Suppress NTFS streams warnings";
			this.ntfsStreamsSuppressWarningsCheckBox.UseVisualStyleBackColor = true;
			this.ntfsStreamsSuppressWarningsCheckBox.Click += new System.EventHandler(this.SetHasChanged);
			// 
			// invalidSpaceDotSyntaxHeaderLabel
			// 
			this.invalidSpaceDotSyntaxHeaderLabel.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.invalidSpaceDotSyntaxHeaderLabel, 4);
			this.invalidSpaceDotSyntaxHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
			this.invalidSpaceDotSyntaxHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
			this.invalidSpaceDotSyntaxHeaderLabel.Name = "invalidSpaceDotSyntaxHeaderLabel";
			this.invalidSpaceDotSyntaxHeaderLabel.TabIndex = 16;
			// 
			// invalidSpaceDotSyntaxLabel
			// 
			this.invalidSpaceDotSyntaxLabel.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.invalidSpaceDotSyntaxLabel, 4);
			this.invalidSpaceDotSyntaxLabel.ForeColor = System.Drawing.Color.DimGray;
			this.invalidSpaceDotSyntaxLabel.Name = "invalidSpaceDotSyntaxLabel";
			this.invalidSpaceDotSyntaxLabel.TabIndex = 17;
			// 
			// invalidSpaceDotSyntaxCheckBox
			// 
			this.invalidSpaceDotSyntaxCheckBox.AutoSize = true;
			this.optionsTableLayoutPanel.SetColumnSpan(this.invalidSpaceDotSyntaxCheckBox, 3);
			this.invalidSpaceDotSyntaxCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
			this.invalidSpaceDotSyntaxCheckBox.Name = "invalidSpaceDotSyntaxCheckBox";
			this.invalidSpaceDotSyntaxCheckBox.TabIndex = 18;
			this.invalidSpaceDotSyntaxCheckBox.UseVisualStyleBackColor = true;
			this.invalidSpaceDotSyntaxCheckBox.Click += new System.EventHandler(this.SetHasChanged);
			// 
			// ZipEngineControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.optionsTableLayoutPanel);
			this.HelpVisible = true;
			this.Name = "ZipEngineControl";
			this.SeparatorVisible = true;
			this.Size = new System.Drawing.Size(667, 508);
			this.TitleText = "Zip engine options";
			this.Controls.SetChildIndex(this.titlePanel, 0);
			this.Controls.SetChildIndex(this.optionsTableLayoutPanel, 0);
			this.titlePanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.optionsTableLayoutPanel.ResumeLayout(false);
			this.optionsTableLayoutPanel.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nUpDnNumberOfThreads)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Sets the same flag as SetHasChanged.
		/// </summary>
		private void txtWorkingDirectory_TextChanged(object sender, System.EventArgs e)
		{
			this.HasChanged = true;
		}

		/// <summary>
		/// Shared handler for the slider's Scroll and ValueChanged, the thread box's ValueChanged,
		/// the concurrent checkbox's CheckedChanged and the other checkboxes' Click. It only ever
		/// sets HasChanged to true and never clears it.
		/// </summary>
		private void SetHasChanged(object sender, System.EventArgs e)
		{
			this.HasChanged = true;
		}

		/// <summary>
		/// Re-runs the auto-resize whenever the auto-sized options table grows or shrinks.
		/// </summary>
		private void optionsTableLayoutPanel_SizeChanged(object sender, EventArgs e)
		{
			// The table uses GrowAndShrink auto-sizing, so its size follows its content, for
			// example when label texts change length.
			this.DoAutoResize();
		}

		private void chkNumberOfThreads_CheckedChanged(object sender, EventArgs e)
		{
			// Setting Checked in LoadMe raises this event whenever the value changes, so the box's
			// enabled state follows the loaded choice.
			nUpDnNumberOfThreads.Enabled = chkNumberOfThreads.Checked;
		}
	}
}
