using System;
using System.ComponentModel;
using System.Text;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Core;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines.Controls;
using WelmeVio.Cloud;
using WelmeVio.Config;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.BA.Help;

namespace WelmeVio.BA.CloudCity.Controls
{
	/// <summary>
	/// Settings panel for cloud replication options. LoadMe copies the engine's values into the
	/// controls and SaveMe writes them back.
	/// </summary>
	public class CloudCityEngineControl : ExpandableSettingControl, ISaveLoadableEndPoint
	{
		#region localized settings
		[TargetedLocalizedSetting("maxErrorsHeaderLabel", "Text")]
		private static string lsMaxErrorsHeaderLabelText = "Maximum skipped files:";
		[TargetedLocalizedSetting("maxErrorsLabel", "Text")]
		private static string lsMaxErrorsLabelText = "The number of files that can be skipped before the backup aborts.";
		[TargetedLocalizedSetting("copyNTFSAttrsCheckBox", "Text")]
		private static string lsCopyNTFSAttrsCheckBoxText = "Copy NTFS security attributes and alternate data streams";
		[TargetedLocalizedSetting("copyNTFSAttrsLabel", "Text")]
		private static string lsCopyNTFSAttrsLabelText = "By default PrineRex backs up NTFS security attributes and alternate data streams.  If you are getting permission errors during the backup, particularly for a network selection, it might help to disable this.";
		[TargetedLocalizedSetting("copyNTFSAttrsHeaderLabel", "Text")]
		private static string lsCopyNTFSAttrsHeaderLabelText = "Copy NTFS security attributes and alternate data streams:";
		[TargetedLocalizedSetting("TitleText")]
		private static string lsTitleText = "Cloud replication options";
		[TargetedLocalizedSetting("reparsePointHeaderLabel", "Text")]
		private static string lsReparsePointHeaderLabel = "Reparse point warnings";
		[TargetedLocalizedSetting("reparsePointLabel", "Text")]
		private static string lsReparsePointLabel = "The Cloud backup does not back up reparse points, such as mount points, junction points and symbolic links.  You can choose whether or not to receive a warning when reparse points are skipped.";
		[TargetedLocalizedSetting("reparsePointCheckBox", "Text")]
		private static string lsReparsePointCheckBox = "Warn about skipped reparse points";
		[IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxHeaderLabel", "Text")]
		private static string lsInvalidSpaceDotSyntaxHeaderLabel = "...";
		[IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxLabel", "Text")]
		private static string lsInvalidSpaceDotSyntaxLabel = "...";
		[IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxCheckBox", "Text")]
		private static string lsInvalidSpaceDotSyntaxCheckBox = "...";
		[TargetedLocalizedSetting("limiterHeaderLabel", "Text")]
		private static string lsLimiterHeaderLabelText = "Maximum number of requests per second:";
		[TargetedLocalizedSetting("limiterMaxGetPerSecLabel", "Text")]
		private static string lsLimiterMaxGetPerSecLabelText = "The number of maximum GET API requests per second or zero for no rate limiting.";
		[TargetedLocalizedSetting("limiterMaxPutPerSecLabel", "Text")]
		private static string lsLimiterMaxPutPerSecLabelText = "The number of maximum PUT API requests per second or zero for no rate limiting.";
        [TargetedLocalizedSetting("advancedThreadingOptionsHeaderLabel", "Text")]
        private static string lsAdvancedThreadingOptionsHeaderLabel = "Advanced threading options";
        [TargetedLocalizedSetting("reduceThreadingForSlowerComputersCheckBox", "Text")]
        private static string lsReduceThreadingForSlowerComputersCheckBox = "Reduce the amount of threading, for slower computers";
        [TargetedLocalizedSetting("reduceThreadingForSlowerDestinationsCheckBox", "Text")]
        private static string lsReduceThreadingForSlowerDestinationsCheckBox = "Reduce the amount of threading, for slower destinations";
		#endregion

		#region controls
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Label copyNTFSAttrsHeaderLabel;
		private System.Windows.Forms.Label copyNTFSAttrsLabel;
		private System.Windows.Forms.Label maxErrorsHeaderLabel;
		private System.Windows.Forms.Label maxErrorsLabel;
		private System.Windows.Forms.NumericUpDown maxErrorsNumericUpDown;
		private System.Windows.Forms.Label reparsePointHeaderLabel;
		private System.Windows.Forms.Label reparsePointLabel;
		private System.Windows.Forms.CheckBox reparsePointCheckBox;
		private System.Windows.Forms.Label invalidSpaceDotSyntaxHeaderLabel;
		private System.Windows.Forms.Label invalidSpaceDotSyntaxLabel;
		private System.Windows.Forms.CheckBox invalidSpaceDotSyntaxCheckBox;
		private System.Windows.Forms.CheckBox copyNTFSAttrsCheckBox;
		private System.Windows.Forms.Label limiterHeaderLabel;
		private System.Windows.Forms.Label limiterMaxGetPerSecLabel;
		private System.Windows.Forms.NumericUpDown limiterMaxGetPerSecNumericUpDown;
		private System.Windows.Forms.Label limiterMaxPutPerSecLabel;
		private System.Windows.Forms.NumericUpDown limiterMaxPutPerSecNumericUpDown;
		private readonly bool limiterEnabled;
        private System.Windows.Forms.Label advancedThreadingOptionsHeaderLabel;
        private System.Windows.Forms.CheckBox reduceThreadingForSlowerComputersCheckBox;
        private System.Windows.Forms.CheckBox reduceThreadingForSlowerDestinationsCheckBox;
        private bool _areGetPutValuesSetExplicitly;
		#endregion







		CloudCityEngine engine;

		bool _ignoreChanges;
		
		CloudDestination _destination;

		/// <summary>
		/// This constructor leaves engine unset, so LoadMe and SaveMe need the two-argument
		/// constructor.
		/// </summary>
		public CloudCityEngineControl()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(CloudCityEngineControl));
		}

		public CloudCityEngineControl(BackupEngine engine, BackupDestination destination): this()
		{
			// These three controls are excluded from targeted localization by their attributes.
			// Their text comes from the common settings instead.
			invalidSpaceDotSyntaxHeaderLabel.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxHeaderLabel;
			invalidSpaceDotSyntaxLabel.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxLabel;
			invalidSpaceDotSyntaxCheckBox.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxCheckBox;

			this.HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Settings.Main.cloudBackupSettings);

			// The cast throws if the engine is not a CloudCityEngine. The destination, however,
			// becomes null if it is not a CloudDestination, and that null is passed to
			// GetLimiterSettingsOrDefault.
			this.engine = (CloudCityEngine)engine;
			_destination = destination as CloudDestination;
		    // This is read once, with a default of true. When false, LoadMe hides the limiter
		    // controls and SaveMe never touches the engine's limiter settings.
		    limiterEnabled = ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCLimiterEnabled", true);
		}

		public override void SaveMe()
		{
			engine.CopyNTFSAttrs = copyNTFSAttrsCheckBox.Checked;
			engine.MaxErrors = (int)maxErrorsNumericUpDown.Value;
			engine.ReparsePointAction = reparsePointCheckBox.Checked ? Replicator.Options.ReparsePointActionEnum.SkipAndWarn : Replicator.Options.ReparsePointActionEnum.Ignore;
			engine.IgnoreInvalidSpaceDotSyntaxWarnings = invalidSpaceDotSyntaxCheckBox.Checked;
            // Limiter settings are written only when the limiter is enabled and the values are
            // explicit, meaning stored before or edited by the user. Otherwise the engine's
            // limiter settings are left as they were.
            if (limiterEnabled && _areGetPutValuesSetExplicitly)
            {
                engine.SetLimiterSettings(new CloudLimiterSettings((int)limiterMaxGetPerSecNumericUpDown.Value, (int)limiterMaxPutPerSecNumericUpDown.Value));
            }
            engine.ReduceThreadingForSlowerComputers = reduceThreadingForSlowerComputersCheckBox.Checked;
            engine.ReduceThreadingForSlowerDestinations = reduceThreadingForSlowerDestinationsCheckBox.Checked;
			// The engine fields are assigned before base.SaveMe runs.
			base.SaveMe();
		}

		public override void LoadMe()
		{
		    // Setting control values below raises CheckedChanged and ValueChanged. This flag keeps
		    // those handlers from setting HasChanged, or setting the explicit limiter flag, during
		    // a load.
		    _ignoreChanges = true;

			copyNTFSAttrsCheckBox.Checked = engine.CopyNTFSAttrs;
			// The box allows 0 to 1000. A stored value outside that range makes this assignment
			// throw ArgumentOutOfRangeException.
			maxErrorsNumericUpDown.Value = engine.MaxErrors;
			// A checked box maps to Skip and an unchecked box to Ignore. SaveMe uses the same
			// mapping in reverse.
			reparsePointCheckBox.Checked = engine.ReparsePointAction == Replicator.Options.ReparsePointActionEnum.SkipAndWarn;
			invalidSpaceDotSyntaxCheckBox.Checked = engine.IgnoreInvalidSpaceDotSyntaxWarnings;
		    if (limiterEnabled)
		    {
		        var settings = engine.GetLimiterSettingsOrDefault(_destination);
		        // The box allows 0 to 6000, and zero means no rate limiting. An out-of-range value
		        // throws here.
		        limiterMaxGetPerSecNumericUpDown.Value = settings.MaxGetRequestsPerSecond;
		        limiterMaxPutPerSecNumericUpDown.Value = settings.MaxPutRequestsPerSecond;
		        // The limiter values above may be defaults for the destination and not stored on
		        // the engine. The flag is true only if the engine already holds explicit settings,
		        // so SaveMe does not turn shown defaults into stored values.
		        _areGetPutValuesSetExplicitly = engine.LimiterSettings != null;
		    }
		    else
		    {
		        limiterHeaderLabel.Visible = false;
		        limiterMaxGetPerSecLabel.Visible = false;
		        limiterMaxGetPerSecNumericUpDown.Visible = false;
		        limiterMaxPutPerSecLabel.Visible = false;
		        limiterMaxPutPerSecNumericUpDown.Visible = false;
		    }

            reduceThreadingForSlowerComputersCheckBox.Checked = engine.ReduceThreadingForSlowerComputers;
            reduceThreadingForSlowerDestinationsCheckBox.Checked = engine.ReduceThreadingForSlowerDestinations;
			base.LoadMe();

		    // The flag is cleared only after base.LoadMe, so that base step also runs without
		    // change tracking.
		    _ignoreChanges = false;
		}

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CloudCityEngineControl));
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.copyNTFSAttrsHeaderLabel = new System.Windows.Forms.Label();
            this.copyNTFSAttrsLabel = new System.Windows.Forms.Label();
            this.copyNTFSAttrsCheckBox = new System.Windows.Forms.CheckBox();
            this.reparsePointHeaderLabel = new System.Windows.Forms.Label();
            this.reparsePointLabel = new System.Windows.Forms.Label();
            this.reparsePointCheckBox = new System.Windows.Forms.CheckBox();
            this.invalidSpaceDotSyntaxHeaderLabel = new System.Windows.Forms.Label();
            this.invalidSpaceDotSyntaxLabel = new System.Windows.Forms.Label();
            this.invalidSpaceDotSyntaxCheckBox = new System.Windows.Forms.CheckBox();
            this.maxErrorsHeaderLabel = new System.Windows.Forms.Label();
            this.maxErrorsLabel = new System.Windows.Forms.Label();
            this.maxErrorsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.limiterHeaderLabel = new System.Windows.Forms.Label();
            this.limiterMaxGetPerSecLabel = new System.Windows.Forms.Label();
            this.limiterMaxGetPerSecNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.limiterMaxPutPerSecLabel = new System.Windows.Forms.Label();
            this.limiterMaxPutPerSecNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.advancedThreadingOptionsHeaderLabel = new System.Windows.Forms.Label();
            this.reduceThreadingForSlowerComputersCheckBox = new System.Windows.Forms.CheckBox();
            this.reduceThreadingForSlowerDestinationsCheckBox = new System.Windows.Forms.CheckBox();
            this.titlePanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxErrorsNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.limiterMaxGetPerSecNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.limiterMaxPutPerSecNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // separator1
            // 
            this.separator1.Size = new System.Drawing.Size(633, 2);
            this.separator1.SWidth = 633;
            this.separator1.TabIndex = 1;
            // 
            // titlePanel
            // 
            this.titlePanel.Size = new System.Drawing.Size(633, 31);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.copyNTFSAttrsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.copyNTFSAttrsLabel);
            this.flowLayoutPanel1.Controls.Add(this.copyNTFSAttrsCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.reparsePointHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.reparsePointLabel);
            this.flowLayoutPanel1.Controls.Add(this.reparsePointCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxLabel);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.maxErrorsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.maxErrorsLabel);
            this.flowLayoutPanel1.Controls.Add(this.maxErrorsNumericUpDown);
            this.flowLayoutPanel1.Controls.Add(this.limiterHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.limiterMaxGetPerSecLabel);
            this.flowLayoutPanel1.Controls.Add(this.limiterMaxGetPerSecNumericUpDown);
            this.flowLayoutPanel1.Controls.Add(this.limiterMaxPutPerSecLabel);
            this.flowLayoutPanel1.Controls.Add(this.limiterMaxPutPerSecNumericUpDown);
            this.flowLayoutPanel1.Controls.Add(this.advancedThreadingOptionsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.reduceThreadingForSlowerComputersCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.reduceThreadingForSlowerDestinationsCheckBox);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(30, 45);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(570, 663);
            this.flowLayoutPanel1.TabIndex = 0;
            this.flowLayoutPanel1.WrapContents = false;
            this.flowLayoutPanel1.SizeChanged += new System.EventHandler(this.flowLayoutPanel1_SizeChanged);
            // 
            // copyNTFSAttrsHeaderLabel
            // 
            this.copyNTFSAttrsHeaderLabel.AutoSize = true;
            this.copyNTFSAttrsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.copyNTFSAttrsHeaderLabel.Location = new System.Drawing.Point(3, 15);
            this.copyNTFSAttrsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.copyNTFSAttrsHeaderLabel.Name = "copyNTFSAttrsHeaderLabel";
            this.copyNTFSAttrsHeaderLabel.Size = new System.Drawing.Size(289, 13);
            this.copyNTFSAttrsHeaderLabel.TabIndex = 0;
            this.copyNTFSAttrsHeaderLabel.Text = "Copy NTFS security attributes and alternate data streams:";
            // 
            // copyNTFSAttrsLabel
            // 
            this.copyNTFSAttrsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.copyNTFSAttrsLabel.AutoSize = true;
            this.copyNTFSAttrsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.copyNTFSAttrsLabel.Location = new System.Drawing.Point(3, 28);
            this.copyNTFSAttrsLabel.Name = "copyNTFSAttrsLabel";
            this.copyNTFSAttrsLabel.Size = new System.Drawing.Size(560, 26);
            this.copyNTFSAttrsLabel.TabIndex = 1;
            this.copyNTFSAttrsLabel.Text = resources.GetString("copyNTFSAttrsLabel.Text");
            // 
            // copyNTFSAttrsCheckBox
            // 
            this.copyNTFSAttrsCheckBox.AutoSize = true;
            this.copyNTFSAttrsCheckBox.Location = new System.Drawing.Point(15, 57);
            this.copyNTFSAttrsCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.copyNTFSAttrsCheckBox.Name = "copyNTFSAttrsCheckBox";
            this.copyNTFSAttrsCheckBox.Size = new System.Drawing.Size(304, 17);
            this.copyNTFSAttrsCheckBox.TabIndex = 2;
            this.copyNTFSAttrsCheckBox.Text = "Copy NTFS security attributes and alternate data streams";
            this.copyNTFSAttrsCheckBox.UseVisualStyleBackColor = true;
            this.copyNTFSAttrsCheckBox.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // reparsePointHeaderLabel
            // 
            this.reparsePointHeaderLabel.AutoSize = true;
            this.reparsePointHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.reparsePointHeaderLabel.Location = new System.Drawing.Point(3, 92);
            this.reparsePointHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.reparsePointHeaderLabel.Name = "reparsePointHeaderLabel";
            this.reparsePointHeaderLabel.Size = new System.Drawing.Size(120, 13);
            this.reparsePointHeaderLabel.TabIndex = 3;
            this.reparsePointHeaderLabel.Text = "Reparse point warnings";
            // 
            // reparsePointLabel
            // 
            this.reparsePointLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.reparsePointLabel.AutoSize = true;
            this.reparsePointLabel.ForeColor = System.Drawing.Color.DimGray;
            this.reparsePointLabel.Location = new System.Drawing.Point(3, 105);
            this.reparsePointLabel.Name = "reparsePointLabel";
            this.reparsePointLabel.Size = new System.Drawing.Size(560, 26);
            this.reparsePointLabel.TabIndex = 4;
            this.reparsePointLabel.Text = "The Cloud backup does not back up reparse points, such as mount points, junction " +
    "points and symbolic links.  You can choose whether or not to receive a warning w" +
    "hen reparse points are skipped.";
            // 
            // reparsePointCheckBox
            // 
            this.reparsePointCheckBox.AutoSize = true;
            this.reparsePointCheckBox.Location = new System.Drawing.Point(15, 134);
            this.reparsePointCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.reparsePointCheckBox.Name = "reparsePointCheckBox";
            this.reparsePointCheckBox.Size = new System.Drawing.Size(194, 17);
            this.reparsePointCheckBox.TabIndex = 5;
            this.reparsePointCheckBox.Text = "Warn about skipped reparse points";
            this.reparsePointCheckBox.UseVisualStyleBackColor = true;
            this.reparsePointCheckBox.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // invalidSpaceDotSyntaxHeaderLabel
            // 
            this.invalidSpaceDotSyntaxHeaderLabel.AutoSize = true;
            this.invalidSpaceDotSyntaxHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.invalidSpaceDotSyntaxHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.invalidSpaceDotSyntaxHeaderLabel.Name = "invalidSpaceDotSyntaxHeaderLabel";
            this.invalidSpaceDotSyntaxHeaderLabel.Size = new System.Drawing.Size(125, 13);
            this.invalidSpaceDotSyntaxHeaderLabel.TabIndex = 17;
            // 
            // invalidSpaceDotSyntaxLabel
            // 
            this.invalidSpaceDotSyntaxLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.invalidSpaceDotSyntaxLabel.AutoSize = true;
            this.invalidSpaceDotSyntaxLabel.ForeColor = System.Drawing.Color.DimGray;
            this.invalidSpaceDotSyntaxLabel.Name = "invalidSpaceDotSyntaxLabel";
            this.invalidSpaceDotSyntaxLabel.Size = new System.Drawing.Size(560, 91);
            this.invalidSpaceDotSyntaxLabel.TabIndex = 18;
            // 
            // invalidSpaceDotSyntaxCheckBox
            // 
            this.invalidSpaceDotSyntaxCheckBox.AutoSize = true;
            this.invalidSpaceDotSyntaxCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.invalidSpaceDotSyntaxCheckBox.Name = "invalidSpaceDotSyntaxCheckBox";
            this.invalidSpaceDotSyntaxCheckBox.Size = new System.Drawing.Size(224, 17);
            this.invalidSpaceDotSyntaxCheckBox.TabIndex = 19;
            this.invalidSpaceDotSyntaxCheckBox.UseVisualStyleBackColor = true;
            this.invalidSpaceDotSyntaxCheckBox.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // maxErrorsHeaderLabel
            // 
            this.maxErrorsHeaderLabel.AutoSize = true;
            this.maxErrorsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.maxErrorsHeaderLabel.Location = new System.Drawing.Point(3, 169);
            this.maxErrorsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.maxErrorsHeaderLabel.Name = "maxErrorsHeaderLabel";
            this.maxErrorsHeaderLabel.Size = new System.Drawing.Size(116, 13);
            this.maxErrorsHeaderLabel.TabIndex = 6;
            this.maxErrorsHeaderLabel.Text = "Maximum skipped files:";
            // 
            // maxErrorsLabel
            // 
            this.maxErrorsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxErrorsLabel.AutoSize = true;
            this.maxErrorsLabel.ForeColor = System.Drawing.Color.DimGray;
            this.maxErrorsLabel.Location = new System.Drawing.Point(3, 182);
            this.maxErrorsLabel.Name = "maxErrorsLabel";
            this.maxErrorsLabel.Size = new System.Drawing.Size(560, 13);
            this.maxErrorsLabel.TabIndex = 7;
            this.maxErrorsLabel.Text = "The number of files that can be skipped before the backup aborts.";
            // 
            // maxErrorsNumericUpDown
            // 
            this.maxErrorsNumericUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.maxErrorsNumericUpDown.Location = new System.Drawing.Point(15, 198);
            this.maxErrorsNumericUpDown.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.maxErrorsNumericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.maxErrorsNumericUpDown.Name = "maxErrorsNumericUpDown";
            this.maxErrorsNumericUpDown.Size = new System.Drawing.Size(75, 21);
            this.maxErrorsNumericUpDown.TabIndex = 8;
            this.maxErrorsNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.maxErrorsNumericUpDown.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // limiterHeaderLabel
            // 
            this.limiterHeaderLabel.AutoSize = true;
            this.limiterHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.limiterHeaderLabel.Location = new System.Drawing.Point(3, 237);
            this.limiterHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.limiterHeaderLabel.Name = "limiterHeaderLabel";
            this.limiterHeaderLabel.Size = new System.Drawing.Size(208, 13);
            this.limiterHeaderLabel.TabIndex = 9;
            this.limiterHeaderLabel.Text = "Maximum number of requests per second:";
            // 
            // limiterMaxGetPerSecLabel
            // 
            this.limiterMaxGetPerSecLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.limiterMaxGetPerSecLabel.AutoSize = true;
            this.limiterMaxGetPerSecLabel.ForeColor = System.Drawing.Color.DimGray;
            this.limiterMaxGetPerSecLabel.Location = new System.Drawing.Point(3, 250);
            this.limiterMaxGetPerSecLabel.Name = "limiterMaxGetPerSecLabel";
            this.limiterMaxGetPerSecLabel.Size = new System.Drawing.Size(560, 13);
            this.limiterMaxGetPerSecLabel.TabIndex = 10;
            this.limiterMaxGetPerSecLabel.Text = "The number of maximum GET API requests per second or zero for no rate limiting.";
            // 
            // limiterMaxGetPerSecNumericUpDown
            // 
            this.limiterMaxGetPerSecNumericUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.limiterMaxGetPerSecNumericUpDown.Location = new System.Drawing.Point(15, 266);
            this.limiterMaxGetPerSecNumericUpDown.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.limiterMaxGetPerSecNumericUpDown.Maximum = new decimal(new int[] {
            6000,
            0,
            0,
            0});
            this.limiterMaxGetPerSecNumericUpDown.Name = "limiterMaxGetPerSecNumericUpDown";
            this.limiterMaxGetPerSecNumericUpDown.Size = new System.Drawing.Size(75, 21);
            this.limiterMaxGetPerSecNumericUpDown.TabIndex = 11;
            this.limiterMaxGetPerSecNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.limiterMaxGetPerSecNumericUpDown.ValueChanged += new System.EventHandler(this.numericsLimiter_ValueChanged);
            // 
            // limiterMaxPutPerSecLabel
            // 
            this.limiterMaxPutPerSecLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.limiterMaxPutPerSecLabel.AutoSize = true;
            this.limiterMaxPutPerSecLabel.ForeColor = System.Drawing.Color.DimGray;
            this.limiterMaxPutPerSecLabel.Location = new System.Drawing.Point(3, 290);
            this.limiterMaxPutPerSecLabel.Name = "limiterMaxPutPerSecLabel";
            this.limiterMaxPutPerSecLabel.Size = new System.Drawing.Size(560, 13);
            this.limiterMaxPutPerSecLabel.TabIndex = 12;
            this.limiterMaxPutPerSecLabel.Text = "The number of maximum PUT API requests per second or zero for no rate limiting.";
            // 
            // limiterMaxPutPerSecNumericUpDown
            // 
            this.limiterMaxPutPerSecNumericUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.limiterMaxPutPerSecNumericUpDown.Location = new System.Drawing.Point(15, 306);
            this.limiterMaxPutPerSecNumericUpDown.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.limiterMaxPutPerSecNumericUpDown.Maximum = new decimal(new int[] {
            6000,
            0,
            0,
            0});
            this.limiterMaxPutPerSecNumericUpDown.Name = "limiterMaxPutPerSecNumericUpDown";
            this.limiterMaxPutPerSecNumericUpDown.Size = new System.Drawing.Size(75, 21);
            this.limiterMaxPutPerSecNumericUpDown.TabIndex = 13;
            this.limiterMaxPutPerSecNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.limiterMaxPutPerSecNumericUpDown.ValueChanged += new System.EventHandler(this.numericsLimiter_ValueChanged);
            // 
            // advancedThreadingOptionsHeaderLabel
            // 
            this.advancedThreadingOptionsHeaderLabel.AutoSize = true;
            this.advancedThreadingOptionsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.advancedThreadingOptionsHeaderLabel.Location = new System.Drawing.Point(3, 345);
            this.advancedThreadingOptionsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.advancedThreadingOptionsHeaderLabel.Name = "advancedThreadingOptionsHeaderLabel";
            this.advancedThreadingOptionsHeaderLabel.Size = new System.Drawing.Size(142, 13);
            this.advancedThreadingOptionsHeaderLabel.TabIndex = 14;
            this.advancedThreadingOptionsHeaderLabel.Text = "Advanced threading options";
            // 
            // reduceThreadingForSlowerComputersCheckBox
            // 
            this.reduceThreadingForSlowerComputersCheckBox.AutoSize = true;
            this.reduceThreadingForSlowerComputersCheckBox.Location = new System.Drawing.Point(15, 361);
            this.reduceThreadingForSlowerComputersCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.reduceThreadingForSlowerComputersCheckBox.Name = "reduceThreadingForSlowerComputersCheckBox";
            this.reduceThreadingForSlowerComputersCheckBox.Size = new System.Drawing.Size(290, 17);
            this.reduceThreadingForSlowerComputersCheckBox.TabIndex = 15;
            this.reduceThreadingForSlowerComputersCheckBox.Text = "Reduce the amount of threading, for slower computers";
            this.reduceThreadingForSlowerComputersCheckBox.UseVisualStyleBackColor = true;
            this.reduceThreadingForSlowerComputersCheckBox.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // reduceThreadingForSlowerDestinationsCheckBox
            // 
            this.reduceThreadingForSlowerDestinationsCheckBox.AutoSize = true;
            this.reduceThreadingForSlowerDestinationsCheckBox.Location = new System.Drawing.Point(15, 384);
            this.reduceThreadingForSlowerDestinationsCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.reduceThreadingForSlowerDestinationsCheckBox.Name = "reduceThreadingForSlowerDestinationsCheckBox";
            this.reduceThreadingForSlowerDestinationsCheckBox.Size = new System.Drawing.Size(298, 17);
            this.reduceThreadingForSlowerDestinationsCheckBox.TabIndex = 16;
            this.reduceThreadingForSlowerDestinationsCheckBox.Text = "Reduce the amount of threading, for slower destinations";
            this.reduceThreadingForSlowerDestinationsCheckBox.UseVisualStyleBackColor = true;
            this.reduceThreadingForSlowerDestinationsCheckBox.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // CloudCityEngineControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel1);
            this.HelpVisible = true;
            this.Name = "CloudCityEngineControl";
            this.SeparatorVisible = true;
            this.Size = new System.Drawing.Size(633, 712);
            this.TitleText = "Cloud replication options";
            this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.titlePanel.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxErrorsNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.limiterMaxGetPerSecNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.limiterMaxPutPerSecNumericUpDown)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion





		/// <summary>
		/// The panel grows and shrinks with its contents, and this keeps the outer control sized to
		/// match.
		/// </summary>
		private void flowLayoutPanel1_SizeChanged(object sender, EventArgs e)
		{
			this.DoAutoResize();
		}

		/// <summary>
		/// This handler is shared by every non-limiter input.
		/// </summary>
		void ValueChanged(object sender, EventArgs e)
		{
			if (_ignoreChanges)
			{
				return;
			}

			HasChanged = true;
		}

	    private void numericsLimiter_ValueChanged(object sender, EventArgs e)
	    {
			if (_ignoreChanges)
			{
				return;
			}

	        HasChanged = true;
	        // Any user edit of either limiter box makes both values explicit, so SaveMe will store
	        // them both.
	        _areGetPutValuesSetExplicitly = true;
	    }
	}
}
