/*
 * Builds a vertical list of imaging options and moves values between it and one LazarusEngine held
 * in the engine field. Construction runs in a fixed order. InitializeComponent creates the
 * controls, and LocalizeControl then replaces their texts by control Name from the
 * attribute-tagged static strings. Finally the constructor overwrites the three invalid-name texts
 * from the shared settings. The engine constructor then stores the engine, and a host calls LoadMe
 * to fill the controls and SaveMe to write them back; both dereference engine, so neither works
 * after the parameterless constructor alone. Between those calls the change handlers only raise
 * HasChanged, except the AutoSave handler, which also toggles the interval panel, while size
 * changes of the inner flow panel go to DoAutoResize so the outer control follows the content
 * height.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Help;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.Controls;
using WelmeVio.BA.Help;
using WelmeVio.Windows.Forms.Components;
namespace WelmeVio.Lazarus.LazarusEngine.Controls
{
    /// <summary>
    /// Settings panel for the imaging options of a LazarusEngine backup job. It copies each option
    /// from the engine into its control in LoadMe and back into the engine in SaveMe. Any user edit
    /// sets HasChanged.
    /// </summary>
    public class LazarusEngineControl : ExpandableSettingControl, ISaveLoadableEndPoint
    {
        /// <summary>
        /// Holds every header, description label and option in a single top-down column, in the
        /// order they are added in InitializeComponent; its SizeChanged event drives the outer
        /// control's resize.
        /// </summary>
        private FlowLayoutPanel flowLayoutPanel1;
        private Label reliabilityOptionsHeaderLabel;
        private Label autoSaveLabel;
        private CheckBox autoSaveCheckBox;
        /// <summary>
        /// Puts the interval label and numeric box side by side, so enabling or disabling this one
        /// panel affects both.
        /// </summary>
        private FlowLayoutPanel autoSaveIntervalPanel;
        private Label autoSaveIntervalLabel;
        /// <summary>
        /// Bounded to 64 through 65536 with an arrow step of 256 and a designer default of 1024,
        /// which stays shown until LoadMe assigns the engine value.
        /// </summary>
        private NumericUpDown autoSaveIntervalNumeric;
        private Label retryOnCopyFailLabel;
        private CheckBox retryOnCopyFailCheckBox;
        private Label retryOnReverseIncrLabel;
        private CheckBox retryOnReverseIncrCheckBox;
        private Label troubleOptionsHeaderLabel;
        private Label reCreateIndexQuickLabel;
        private CheckBox reCreateIndexQuickCheckBox;
        private Label reCreateIndexLabel;
        private CheckBox reCreateIndexCheckBox;
        private Label disableNTFSOptLabel;
        private CheckBox disableNTFSOptCheckBox;
        private Label invalidSpaceDotSyntaxHeaderLabel;
        private Label invalidSpaceDotSyntaxLabel;
        private CheckBox invalidSpaceDotSyntaxCheckBox;
        /// <summary>
        /// The one engine read by LoadMe and written by SaveMe; it stays null unless the
        /// BackupEngine constructor is used.
        /// </summary>
        private LazarusEngine engine;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Leaves engine null. LocalizeControl follows InitializeComponent because the settings it
        /// applies name controls that exist only once InitializeComponent has created them.
        /// </summary>
        public LazarusEngineControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // localize the control
            LocalizedSettings.LocalizeControl(this, typeof(LazarusEngineControl));
            // The three invalid-name texts come from the shared CommonLocalizedSettings, not from
            // this class. Their ls fields below carry IgnoreTargetedLocalizedSetting, and the
            // designer gives these controls no text, so they are assigned here after
            // LocalizeControl.
            invalidSpaceDotSyntaxHeaderLabel.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxHeaderLabel;
            invalidSpaceDotSyntaxLabel.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxLabel;
            invalidSpaceDotSyntaxCheckBox.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxCheckBox;
            // The help link is resolved once here from the shared help dictionary under the
            // imaging-options key.
            HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.imagingOptions);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the engine passed in is not a LazarusEngine.
        /// </summary>
        public LazarusEngineControl(BackupEngine engine) : this()
        {
            // this() runs first, so the controls are built and localized before the engine is
            // stored; they keep their designer values until LoadMe is called.
            this.engine = (LazarusEngine)engine;
        }

        /// <summary>
        /// Requires the engine constructor. With the parameterless one, engine is null and this
        /// throws. Values are written to the engine before base.SaveMe runs.
        /// </summary>
        public override void SaveMe()
        {
            // Every control is written whether or not it changed, so each SaveMe overwrites all
            // eight engine values.
            engine.EnableAutoSave = autoSaveCheckBox.Checked;
            // The numeric box keeps the value between 64 and 65536, so the cast to int never
            // overflows. Typed values need not be multiples of the 256 step, so 1000 is stored as
            // 1000.
            engine.AutoSaveIntervalMB = (int)autoSaveIntervalNumeric.Value;
            // The retry flags are copied as they are, independent of the AutoSave setting.
            engine.EnableRetryOnCopyFileFail = retryOnCopyFailCheckBox.Checked;
            engine.EnableRetryOnReverseIncrFail = retryOnReverseIncrCheckBox.Checked;
            // No cross-check is made between options, so both one-time index re-creation flags can
            // be saved as true in the same run.
            engine.ReCreateIndexQuickOneTime = reCreateIndexQuickCheckBox.Checked;
            engine.ReCreateIndexOneTime = reCreateIndexCheckBox.Checked;
            engine.DisableNTFSOptimization = disableNTFSOptCheckBox.Checked;
            engine.IgnoreInvalidSpaceDotSyntaxWarnings = invalidSpaceDotSyntaxCheckBox.Checked;
            base.SaveMe();
        }

        /// <summary>
        /// Requires the engine constructor, as SaveMe does. Each assignment that changes a
        /// control's value raises its changed handler, which sets HasChanged.
        /// </summary>
        public override void LoadMe()
        {
            // Loading reads the same eight values straight from the engine, with no defaults put
            // in their place.
            autoSaveCheckBox.Checked = engine.EnableAutoSave;
            // The NumericUpDown Value setter throws ArgumentOutOfRangeException for values outside
            // 64 to 65536. A stored value of 32, for example, fails here.
            autoSaveIntervalNumeric.Value = engine.AutoSaveIntervalMB;
            retryOnCopyFailCheckBox.Checked = engine.EnableRetryOnCopyFileFail;
            retryOnReverseIncrCheckBox.Checked = engine.EnableRetryOnReverseIncrFail;
            // CheckedChanged fires only when the value actually differs. If the loaded flag equals
            // the current state, the handler does not run, so the panel's Enabled state is set
            // directly here.
            autoSaveIntervalPanel.Enabled = autoSaveCheckBox.Checked;
            // The troubleshooting and invalid-name flags follow; their handlers only set
            // HasChanged, so their order among themselves has no effect.
            reCreateIndexQuickCheckBox.Checked = engine.ReCreateIndexQuickOneTime;
            reCreateIndexCheckBox.Checked = engine.ReCreateIndexOneTime;
            disableNTFSOptCheckBox.Checked = engine.DisableNTFSOptimization;
            invalidSpaceDotSyntaxCheckBox.Checked = engine.IgnoreInvalidSpaceDotSyntaxWarnings;
            // base.LoadMe runs only after every control holds its engine value.
            base.LoadMe();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit Dispose, not when disposing is
            // false on the finalizer path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // base.Dispose runs in both cases so the base control can release its own resources.
            base.Dispose(disposing);
        }

        #region Windows.Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LazarusEngineControl));
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.reliabilityOptionsHeaderLabel = new System.Windows.Forms.Label();
            this.autoSaveLabel = new System.Windows.Forms.Label();
            this.autoSaveCheckBox = new System.Windows.Forms.CheckBox();
            this.autoSaveIntervalPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.autoSaveIntervalLabel = new System.Windows.Forms.Label();
            this.autoSaveIntervalNumeric = new System.Windows.Forms.NumericUpDown();
            this.retryOnCopyFailLabel = new System.Windows.Forms.Label();
            this.retryOnCopyFailCheckBox = new System.Windows.Forms.CheckBox();
            this.retryOnReverseIncrLabel = new System.Windows.Forms.Label();
            this.retryOnReverseIncrCheckBox = new System.Windows.Forms.CheckBox();
            this.troubleOptionsHeaderLabel = new System.Windows.Forms.Label();
            this.reCreateIndexQuickLabel = new System.Windows.Forms.Label();
            this.reCreateIndexQuickCheckBox = new System.Windows.Forms.CheckBox();
            this.reCreateIndexLabel = new System.Windows.Forms.Label();
            this.reCreateIndexCheckBox = new System.Windows.Forms.CheckBox();
            this.disableNTFSOptLabel = new System.Windows.Forms.Label();
            this.disableNTFSOptCheckBox = new System.Windows.Forms.CheckBox();
            this.invalidSpaceDotSyntaxHeaderLabel = new System.Windows.Forms.Label();
            this.invalidSpaceDotSyntaxLabel = new System.Windows.Forms.Label();
            this.invalidSpaceDotSyntaxCheckBox = new System.Windows.Forms.CheckBox();
            this.titlePanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.autoSaveIntervalPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autoSaveIntervalNumeric)).BeginInit();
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
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.reliabilityOptionsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.autoSaveLabel);
            this.flowLayoutPanel1.Controls.Add(this.autoSaveCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.autoSaveIntervalPanel);
            this.flowLayoutPanel1.Controls.Add(this.retryOnCopyFailLabel);
            this.flowLayoutPanel1.Controls.Add(this.retryOnCopyFailCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.retryOnReverseIncrLabel);
            this.flowLayoutPanel1.Controls.Add(this.retryOnReverseIncrCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.troubleOptionsHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.reCreateIndexQuickLabel);
            this.flowLayoutPanel1.Controls.Add(this.reCreateIndexQuickCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.reCreateIndexLabel);
            this.flowLayoutPanel1.Controls.Add(this.reCreateIndexCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.disableNTFSOptLabel);
            this.flowLayoutPanel1.Controls.Add(this.disableNTFSOptCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxHeaderLabel);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxLabel);
            this.flowLayoutPanel1.Controls.Add(this.invalidSpaceDotSyntaxCheckBox);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(30, 45);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(515, 660);
            this.flowLayoutPanel1.TabIndex = 14;
            this.flowLayoutPanel1.SizeChanged += new System.EventHandler(this.flowLayoutPanel1_SizeChanged);
            // 
            // reliabilityOptionsHeaderLabel
            // 
            this.reliabilityOptionsHeaderLabel.AutoSize = true;
            this.reliabilityOptionsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.reliabilityOptionsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.reliabilityOptionsHeaderLabel.Name = "reliabilityOptionsHeaderLabel";
            this.reliabilityOptionsHeaderLabel.TabIndex = 5;
            this.reliabilityOptionsHeaderLabel.Text = "Reliability options";
            // 
            // autoSaveLabel
            // 
            this.autoSaveLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.autoSaveLabel.AutoSize = true;
            this.autoSaveLabel.ForeColor = System.Drawing.Color.DimGray;
            this.autoSaveLabel.Name = "autoSaveLabel";
            this.autoSaveLabel.TabIndex = 6;
            this.autoSaveLabel.Text = "AutoSave periodically saves the backup state to the destination, so that if the b" +
                "ackup is interrupted the next backup can resume from the last saved point instea" +
                "d of starting from scratch. Recommended for NAS and iSCSI destinations.";
            // 
            // autoSaveCheckBox
            // 
            this.autoSaveCheckBox.AutoSize = true;
            this.autoSaveCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.autoSaveCheckBox.Name = "autoSaveCheckBox";
            this.autoSaveCheckBox.TabIndex = 7;
            this.autoSaveCheckBox.Text = "Enable AutoSave on backup";
            this.autoSaveCheckBox.UseVisualStyleBackColor = true;
            this.autoSaveCheckBox.CheckedChanged += new System.EventHandler(this.autoSaveCheckBox_CheckedChanged);
            // 
            // autoSaveIntervalPanel
            // 
            this.autoSaveIntervalPanel.AutoSize = true;
            this.autoSaveIntervalPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.autoSaveIntervalPanel.Controls.Add(this.autoSaveIntervalLabel);
            this.autoSaveIntervalPanel.Controls.Add(this.autoSaveIntervalNumeric);
            this.autoSaveIntervalPanel.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.autoSaveIntervalPanel.Margin = new System.Windows.Forms.Padding(30, 0, 3, 5);
            this.autoSaveIntervalPanel.Name = "autoSaveIntervalPanel";
            this.autoSaveIntervalPanel.TabIndex = 8;
            // 
            // autoSaveIntervalLabel
            // 
            this.autoSaveIntervalLabel.AutoSize = true;
            this.autoSaveIntervalLabel.Margin = new System.Windows.Forms.Padding(0, 4, 3, 0);
            this.autoSaveIntervalLabel.Name = "autoSaveIntervalLabel";
            this.autoSaveIntervalLabel.TabIndex = 0;
            this.autoSaveIntervalLabel.Text = "Interval (MB):";
            // 
            // autoSaveIntervalNumeric
            // 
            this.autoSaveIntervalNumeric.Minimum = new decimal(new int[] {
            64,
            0,
            0,
            0});
            this.autoSaveIntervalNumeric.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.autoSaveIntervalNumeric.Increment = new decimal(new int[] {
            256,
            0,
            0,
            0});
            this.autoSaveIntervalNumeric.Value = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.autoSaveIntervalNumeric.Name = "autoSaveIntervalNumeric";
            this.autoSaveIntervalNumeric.Size = new System.Drawing.Size(80, 20);
            this.autoSaveIntervalNumeric.TabIndex = 1;
            this.autoSaveIntervalNumeric.ValueChanged += new System.EventHandler(this.autoSaveIntervalNumeric_ValueChanged);
            // 
            // retryOnCopyFailLabel
            // 
            this.retryOnCopyFailLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.retryOnCopyFailLabel.AutoSize = true;
            this.retryOnCopyFailLabel.ForeColor = System.Drawing.Color.DimGray;
            this.retryOnCopyFailLabel.Name = "retryOnCopyFailLabel";
            this.retryOnCopyFailLabel.TabIndex = 9;
            this.retryOnCopyFailLabel.Text = "Retry file copy operations that fail due to transient network or storage errors." +
                " Recommended for NAS and iSCSI destinations.";
            // 
            // retryOnCopyFailCheckBox
            // 
            this.retryOnCopyFailCheckBox.AutoSize = true;
            this.retryOnCopyFailCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 5);
            this.retryOnCopyFailCheckBox.Name = "retryOnCopyFailCheckBox";
            this.retryOnCopyFailCheckBox.TabIndex = 10;
            this.retryOnCopyFailCheckBox.Text = "Enable retry on file copy failure";
            this.retryOnCopyFailCheckBox.UseVisualStyleBackColor = true;
            this.retryOnCopyFailCheckBox.CheckedChanged += new System.EventHandler(this.retryOnCopyFailCheckBox_CheckedChanged);
            // 
            // retryOnReverseIncrLabel
            // 
            this.retryOnReverseIncrLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.retryOnReverseIncrLabel.AutoSize = true;
            this.retryOnReverseIncrLabel.ForeColor = System.Drawing.Color.DimGray;
            this.retryOnReverseIncrLabel.Name = "retryOnReverseIncrLabel";
            this.retryOnReverseIncrLabel.TabIndex = 11;
            this.retryOnReverseIncrLabel.Text = "Retry reverse-incremental operations that fail due to transient network or storag" +
                "e errors. Recommended for NAS and iSCSI destinations.";
            // 
            // retryOnReverseIncrCheckBox
            // 
            this.retryOnReverseIncrCheckBox.AutoSize = true;
            this.retryOnReverseIncrCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 5);
            this.retryOnReverseIncrCheckBox.Name = "retryOnReverseIncrCheckBox";
            this.retryOnReverseIncrCheckBox.TabIndex = 12;
            this.retryOnReverseIncrCheckBox.Text = "Enable retry on reverse-incremental failure";
            this.retryOnReverseIncrCheckBox.UseVisualStyleBackColor = true;
            this.retryOnReverseIncrCheckBox.CheckedChanged += new System.EventHandler(this.retryOnReverseIncrCheckBox_CheckedChanged);
            // 
            // troubleOptionsHeaderLabel
            // 
            this.troubleOptionsHeaderLabel.AutoSize = true;
            this.troubleOptionsHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.troubleOptionsHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.troubleOptionsHeaderLabel.Name = "troubleOptionsHeaderLabel";
            this.troubleOptionsHeaderLabel.TabIndex = 15;
            this.troubleOptionsHeaderLabel.Text = "Troubleshooting options";
            // 
            // reCreateIndexQuickLabel
            // 
            this.reCreateIndexQuickLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.reCreateIndexQuickLabel.AutoSize = true;
            this.reCreateIndexQuickLabel.ForeColor = System.Drawing.Color.DimGray;
            this.reCreateIndexQuickLabel.Name = "reCreateIndexQuickLabel";
            this.reCreateIndexQuickLabel.TabIndex = 20;
            this.reCreateIndexQuickLabel.Text = "One-time quick INDEX re-creation. Use this option if test restore fails. It will " +
                "run once only on whatever destination is connected at the next backup, and will" +
                " be automatically deselected after that backup completes.";
            // 
            // reCreateIndexQuickCheckBox
            // 
            this.reCreateIndexQuickCheckBox.AutoSize = true;
            this.reCreateIndexQuickCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 5);
            this.reCreateIndexQuickCheckBox.Name = "reCreateIndexQuickCheckBox";
            this.reCreateIndexQuickCheckBox.TabIndex = 21;
            this.reCreateIndexQuickCheckBox.Text = "Enable one-time quick INDEX re-creation on the next backup run.";
            this.reCreateIndexQuickCheckBox.UseVisualStyleBackColor = true;
            this.reCreateIndexQuickCheckBox.CheckedChanged += new System.EventHandler(this.reCreateIndexQuickCheckBox_CheckedChanged);
            // 
            // reCreateIndexLabel
            // 
            this.reCreateIndexLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.reCreateIndexLabel.AutoSize = true;
            this.reCreateIndexLabel.ForeColor = System.Drawing.Color.DimGray;
            this.reCreateIndexLabel.Name = "reCreateIndexLabel";
            this.reCreateIndexLabel.TabIndex = 24;
            this.reCreateIndexLabel.Text = "One-time INDEX re-creation. Only use this option if directed by PrineRex tech" +
                "nical support staff. It will run once only on whatever destination is connected" +
                " at the next backup, and will be automatically deselected after that backup comp" +
                "letes. Use it to fix rare issues when the source volumes contain NTFS errors and" +
                " test restore fails for the job.";
            // 
            // reCreateIndexCheckBox
            // 
            this.reCreateIndexCheckBox.AutoSize = true;
            this.reCreateIndexCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 5);
            this.reCreateIndexCheckBox.Name = "reCreateIndexCheckBox";
            this.reCreateIndexCheckBox.TabIndex = 25;
            this.reCreateIndexCheckBox.Text = "Enable one-time INDEX re-creation on the next backup run.\nIMPORTANT: Run chkdsk " +
                "to clean the source disks before setting this option.\nBe aware that the backup" +
                " time will increase in order to recreate the index.";
            this.reCreateIndexCheckBox.UseVisualStyleBackColor = true;
            this.reCreateIndexCheckBox.CheckedChanged += new System.EventHandler(this.reCreateIndexCheckBox_CheckedChanged);
            // 
            // disableNTFSOptLabel
            // 
            this.disableNTFSOptLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.disableNTFSOptLabel.AutoSize = true;
            this.disableNTFSOptLabel.ForeColor = System.Drawing.Color.DimGray;
            this.disableNTFSOptLabel.Name = "disableNTFSOptLabel";
            this.disableNTFSOptLabel.TabIndex = 30;
            this.disableNTFSOptLabel.Text = "Disable NTFS optimization. Use it when there is no possibility to run chkdsk and" +
                " the source volumes contain NTFS errors and test restore fails for the job.";
            // 
            // disableNTFSOptCheckBox
            // 
            this.disableNTFSOptCheckBox.AutoSize = true;
            this.disableNTFSOptCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 5);
            this.disableNTFSOptCheckBox.Name = "disableNTFSOptCheckBox";
            this.disableNTFSOptCheckBox.TabIndex = 31;
            this.disableNTFSOptCheckBox.Text = "Check to disable backup optimization for NTFS volumes. Be aware that the backup t" +
                "ime will increase.";
            this.disableNTFSOptCheckBox.UseVisualStyleBackColor = true;
            this.disableNTFSOptCheckBox.CheckedChanged += new System.EventHandler(this.disableNTFSOptCheckBox_CheckedChanged);
            // 
            // invalidSpaceDotSyntaxHeaderLabel
            // 
            this.invalidSpaceDotSyntaxHeaderLabel.AutoSize = true;
            this.invalidSpaceDotSyntaxHeaderLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.invalidSpaceDotSyntaxHeaderLabel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.invalidSpaceDotSyntaxHeaderLabel.Name = "invalidSpaceDotSyntaxHeaderLabel";
            this.invalidSpaceDotSyntaxHeaderLabel.TabIndex = 35;
            // 
            // invalidSpaceDotSyntaxLabel
            // 
            this.invalidSpaceDotSyntaxLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.invalidSpaceDotSyntaxLabel.AutoSize = true;
            this.invalidSpaceDotSyntaxLabel.ForeColor = System.Drawing.Color.DimGray;
            this.invalidSpaceDotSyntaxLabel.Name = "invalidSpaceDotSyntaxLabel";
            this.invalidSpaceDotSyntaxLabel.TabIndex = 36;
            // 
            // invalidSpaceDotSyntaxCheckBox
            // 
            this.invalidSpaceDotSyntaxCheckBox.AutoSize = true;
            this.invalidSpaceDotSyntaxCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 5);
            this.invalidSpaceDotSyntaxCheckBox.Name = "invalidSpaceDotSyntaxCheckBox";
            this.invalidSpaceDotSyntaxCheckBox.TabIndex = 37;
            this.invalidSpaceDotSyntaxCheckBox.UseVisualStyleBackColor = true;
            this.invalidSpaceDotSyntaxCheckBox.CheckedChanged += new System.EventHandler(this.invalidSpaceDotSyntaxCheckBox_CheckedChanged);
            // 
            // LazarusEngineControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel1);
            this.HelpVisible = true;
            this.Name = "LazarusEngineControl";
            this.SeparatorVisible = true;
            this.Size = new System.Drawing.Size(578, 725);
            this.TitleText = "Imaging options";
            this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.titlePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.autoSaveIntervalNumeric)).EndInit();
            this.autoSaveIntervalPanel.ResumeLayout(false);
            this.autoSaveIntervalPanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Each attribute names a control (and property) by its designer Name. Renaming a control
        /// without updating its key leaves that text unlocalized.
        /// </summary>
        [TargetedLocalizedSetting("TitleText")]
        static private string lsTitleText = "Imaging options";

        /// <summary>
        /// The default English here matches the designer text, so the header reads the same whether
        /// or not a translation exists for this key.
        /// </summary>
        [TargetedLocalizedSetting("reliabilityOptionsHeaderLabel", "Text")]
        static private string lsReliabilityOptionsHeaderLabel = "Reliability options";

        [TargetedLocalizedSetting("autoSaveLabel", "Text")]
        static private string lsAutoSaveLabel = "AutoSave periodically saves the backup state to the destination, so that if the backup is interrupted the next backup can resume from the last saved point instead of starting from scratch. Recommended for NAS and iSCSI destinations.";

        [TargetedLocalizedSetting("autoSaveCheckBox", "Text")]
        static private string lsAutoSaveCheckBox = "Enable AutoSave on backup";

        [TargetedLocalizedSetting("retryOnCopyFailLabel", "Text")]
        static private string lsRetryOnCopyFailLabel = "Retry file copy operations that fail due to transient network or storage errors. Recommended for NAS and iSCSI destinations.";

        [TargetedLocalizedSetting("retryOnCopyFailCheckBox", "Text")]
        static private string lsRetryOnCopyFailCheckBox = "Enable retry on file copy failure";

        [TargetedLocalizedSetting("retryOnReverseIncrLabel", "Text")]
        static private string lsRetryOnReverseIncrLabel = "Retry reverse-incremental operations that fail due to transient network or storage errors. Recommended for NAS and iSCSI destinations.";

        [TargetedLocalizedSetting("retryOnReverseIncrCheckBox", "Text")]
        static private string lsRetryOnReverseIncrCheckBox = "Enable retry on reverse-incremental failure";

        /// <summary>
        /// Headers are localized the same way as the option texts; only the three invalid-name
        /// fields further down are excluded.
        /// </summary>
        [TargetedLocalizedSetting("troubleOptionsHeaderLabel", "Text")]
        static private string lsTroubleOptionsHeaderLabel = "Troubleshooting options";

        [TargetedLocalizedSetting("reCreateIndexQuickLabel", "Text")]
        static private string lsReCreateIndexQuickLabel = "One-time quick INDEX re-creation. Use this option if test restore fails. It will run once only on whatever destination is connected at the next backup, and will be automatically deselected after that backup completes.";

        [TargetedLocalizedSetting("reCreateIndexQuickCheckBox", "Text")]
        static private string lsReCreateIndexQuickCheckBox = "Enable one-time quick INDEX re-creation on the next backup run.";

        [TargetedLocalizedSetting("reCreateIndexLabel", "Text")]
        static private string lsReCreateIndexLabel = "One-time INDEX re-creation. Only use this option if directed by PrineRex technical support staff. It will run once only on whatever destination is connected at the next backup, and will be automatically deselected after that backup completes. Use it to fix rare issues when the source volumes contain NTFS errors and test restore fails for the job.";

        /// <summary>
        /// The embedded \n breaks keep the three sentences on separate lines inside the check box,
        /// as in the designer text.
        /// </summary>
        [TargetedLocalizedSetting("reCreateIndexCheckBox", "Text")]
        static private string lsReCreateIndexCheckBox = "Enable one-time INDEX re-creation on the next backup run.\nIMPORTANT: Run chkdsk to clean the source disks before setting this option.\nBe aware that the backup time will increase in order to recreate the index.";

        [TargetedLocalizedSetting("disableNTFSOptLabel", "Text")]
        static private string lsDisableNTFSOptLabel = "Disable NTFS Optimization. Use it when there is no possibility to run chkdsk and the source volumes contain NTFS errors and test restore fails for the job.";

        [TargetedLocalizedSetting("disableNTFSOptCheckBox", "Text")]
        static private string lsDisableNTFSOptCheckBox = "Check to disable backup optimization for NTFS volumes. Be aware that the backup time will increase.";

        /// <summary>
        /// These fields are excluded from targeted localization. The visible texts come from
        /// CommonLocalizedSettings in the constructor.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxHeaderLabel", "Text")]
        static private string lsInvalidSpaceDotSyntaxHeaderLabel = "...";

        [IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxLabel", "Text")]
        static private string lsInvalidSpaceDotSyntaxLabel = "...";

        [IgnoreTargetedLocalizedSetting("invalidSpaceDotSyntaxCheckBox", "Text")]
        static private string lsInvalidSpaceDotSyntaxCheckBox = "...";

        /// <summary>
        /// flowLayoutPanel1 auto-sizes with GrowAndShrink, so its height follows its contents. The
        /// outer control is resized to match.
        /// </summary>
        private void flowLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            // Fires whenever the panel's content height changes, for instance after longer
            // translated texts are set, and hands the resize to DoAutoResize.
            DoAutoResize();
        }

        /// <summary>
        /// The interval only matters when AutoSave is on, so its panel is enabled with the check
        /// box.
        /// </summary>
        private void autoSaveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Setting HasChanged marks the settings as modified. The same rule applies to each
            // handler below.
            HasChanged = true;
            // Unchecking AutoSave disables the interval box but does not clear it: with the box
            // unchecked and 2048 shown, SaveMe still stores 2048 as AutoSaveIntervalMB.
            autoSaveIntervalPanel.Enabled = autoSaveCheckBox.Checked;
        }

        /// <summary>
        /// Raised both by user edits and by LoadMe when the stored interval differs from the one
        /// shown, for example when 512 is loaded over the default 1024.
        /// </summary>
        private void autoSaveIntervalNumeric_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void retryOnCopyFailCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void retryOnReverseIncrCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Neither one-time index handler touches the other check box, so both can be on at once.
        /// </summary>
        private void reCreateIndexQuickCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void reCreateIndexCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void disableNTFSOptCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// The check box text comes from the shared settings, but its state is saved to this
        /// engine's IgnoreInvalidSpaceDotSyntaxWarnings like any other option.
        /// </summary>
        private void invalidSpaceDotSyntaxCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }
    }
}
