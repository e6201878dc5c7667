/*
 * Builds a recovery-type choice page inside a two-column table, with one radio, a title and a
 * details label per option. Construction turns the backup engine's capabilities and the
 * destination into three availability flags, collapses the table rows of options that are off,
 * applies the bare metal restriction and then mirrors the controller's saved selections into the
 * radios. Each radio's CheckedChanged handler pushes a newly checked option back to the
 * controller, so checks made in code here reach the controller too. The flags are written in
 * DetermineOptionsAvailability and then read by the visibility, default and sync code, while
 * UpdateFromController can be called again later to resync.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.SupportedApplications;

namespace WelmeVio.BA.IO.RecoveryType
{
    /// <summary>
    /// Settings page that offers only the recovery types the backup engine and destination support.
    /// Radio clicks are forwarded to the controller, and the controller's state is mirrored back
    /// into the radios.
    /// </summary>
    public class RecoveryType : SettingContainer
    {
        #region Variables, Properties and Constructor

        /// <summary>
        /// The attribute maps this string onto the Text of the named control when the page is
        /// localized.
        /// </summary>
        [TargetedLocalizedSetting("labelText", "Text")]
        protected static string  lslabelText = @"What type of recovery would you like to be able to perform with your backup?";

        /// <summary>
        /// The &amp; marks the next letter as the label's keyboard mnemonic; the ASR and System
        /// State titles use the same marker, while the Data only title has none.
        /// </summary>
        [TargetedLocalizedSetting("labelBareMetal", "Text")]
        protected static string  lslabelBareMetal = @"System volumes (&Bare Metal Recovery)";
        /// <summary>
        /// These details texts replace the designer's text because LocalizeControl runs after
        /// InitializeComponent.
        /// </summary>
        [TargetedLocalizedSetting("labelBareMetalDetails", "Text")]
        protected static string  lslabelBareMetalDetails = @"All critical Windows system volumes (volumes that contain the operating system's state) are selected for backup to allow for complete disaster recovery, including to dissimilar hardware. You can also choose to backup files on non-critical volumes.";

        [TargetedLocalizedSetting("labelASR", "Text")]
        protected static string  lslabelASR = @"&Automated System Recovery (ASR)";
        [TargetedLocalizedSetting("labelASRDetails", "Text")]
        protected static string  lslabelASRDetails = @"The ASR backup includes a backup of the entire Windows system volume (typically C: drive) and the System State, to allow for complete disaster recovery. You will require a floppy disk for each ASR backup. You can also choose to backup files on non-critical volumes.";

        [TargetedLocalizedSetting("labelSystemState", "Text")]
        protected static string  lslabelSystemState = @"&System State and data";
        [TargetedLocalizedSetting("labelSystemStateDetails", "Text")]
        protected static string  lslabelSystemStateDetails = @"The System State is selected for backup and can be restored together with the files and applications you choose to backup. The System State includes a backup of installed device drivers and related files, as well as most of the Windows directory, and can be used to restore your system settings in the event of system failure or corruption.";

        [TargetedLocalizedSetting("labelDataOnly", "Text")]
        protected static string  lslabelDataOnly = @"Data only";
        [TargetedLocalizedSetting("labelDataOnlyDetails", "Text")]
        protected static string  lslabelDataOnlyDetails = @"Choose the files and applications that you would like to backup. You will not be able to use this backup to perform a bare metal restore of your entire server or to restore the machine's System State.";

        /// <summary>
        /// Replaces the bare metal details text while the controller reports that bare metal cannot
        /// be used.
        /// </summary>
        [LocalizedSetting]
        protected static string lsBareMetalCannotBeUsed = @"Bare Metal is not available because one or more of your drives are not NTFS-formatted.";

        private BackupJob backupJob;
        /// <summary>
        /// Read and written in both directions. The sync code and the radio handlers dereference it
        /// without a check, so it must be non-null for the constructor's first sync to run.
        /// </summary>
        private SystemSelectionsController controller;

        /// <summary>
        /// The three availability flags have no setter. Only DetermineOptionsAvailability writes
        /// them, and the constructor calls it.
        /// </summary>
        public bool BareMetalAvailable
        {
            get { return this.bBareMetalAvailable; }

        }
        private bool bBareMetalAvailable;

        public bool ASRAvailable
        {
            get { return this.bASRAvailable; }

        }
        private bool bASRAvailable;

        public bool SystemStateAvailable
        {
            get { return this.bSystemStateAvailable; }

        }
        private bool bSystemStateAvailable;

        /// <summary>
        /// True when bare metal, ASR and System State are all unavailable, so "Data only" is the
        /// single remaining choice.
        /// </summary>
        public bool OnlyOneOptionIsAvailable
        {
            // Example: an engine that supports only System State, paired with an imaging
            // destination that lacks files and folders selections, leaves all three flags false,
            // so this returns true.
            get { return !BareMetalAvailable && !ASRAvailable && !SystemStateAvailable; }
        }

        /// <summary>
        /// Loads the localized strings once per type, before any instance calls LocalizeControl.
        /// </summary>
        static RecoveryType()
        {
            LocalizedSettings.Load(typeof(RecoveryType));
        }

        /// <summary>
        /// Availability must be set before visibility is adjusted, and visibility before the
        /// controller state is read. Otherwise ChooseTheProperUIOption could check a radio that is
        /// about to be hidden.
        /// </summary>
        public RecoveryType(BackupJob backupJob, SystemSelectionsController controller)
        {
            this.backupJob = backupJob;
            this.controller = controller;
            // Must come before LocalizeControl, which fills the labels this call creates.
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(RecoveryType));
            LocalizedSettings.LocalizeControl(this, typeof(RecoveryType));

            // Passes the constructor argument, which is the same job just stored in the field.
            DetermineOptionsAvailability(backupJob);
            AdjustOptionsVisibility();

            // The first sync may apply a default selection, which reaches the controller through
            // the radio handlers.
            UpdateFromController();
        }

        #endregion // Variables, Properties and Constructor

        /// <summary>
        /// Adds nothing to the base behavior; the chosen option reaches the controller through the
        /// CheckedChanged handlers instead.
        /// </summary>
        public override void SaveMe()
        {
            base.SaveMe();
        }

        public override void LoadMe()
        {
            base.LoadMe();
        }

        /// <summary>
        /// Disables bare metal when the controller reports it cannot be used. Runs only if bare
        /// metal is offered at all. A checked bare metal radio falls back to System State if
        /// available, otherwise to "Data only", so one option always stays checked. Nothing here
        /// re-enables the option if the flag later clears.
        /// </summary>
        protected void OnBareMetalCannotBeUsedChanged()
        {
            // This is the only method here that checks the controller for null.
            if (controller == null)
            {
                return;
            }

            if (controller.BareMetalCannotBeUsed && this.BareMetalAvailable)
            {
                // Unchecking fires radioBareMetal_CheckedChanged, which ignores an unchecked
                // radio. Checking the fallback then fires that radio's handler, so the controller
                // receives the new choice.
                if (radioBareMetal.Checked == true)
                {
                    radioBareMetal.Checked = false;
                    if (this.SystemStateAvailable)
                    {
                        radioSystemState.Checked = true;
                    }
                    else
                    {
                        radioDataOnly.Checked = true;
                    }
                }

                // The radio and its title are both disabled, so the option can't be picked while
                // the red explanation is shown.
                radioBareMetal.Enabled = false;
                labelBareMetal.Enabled = false;
                labelBareMetalDetails.Text = lsBareMetalCannotBeUsed;
                labelBareMetalDetails.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Syncs the radios to the controller's selections. It does nothing while SystemSelections
        /// is null. The first time, with no active selections, a default is picked and the flag is
        /// set so the default is applied only once. After that the priority is bare metal (if
        /// usable), then ASR, then System State, then "Data only".
        /// </summary>
        protected void ChooseTheProperUIOption()
        {
            // With no selections there is nothing to mirror, and no default is applied either.
            if (controller.SystemSelections == null)
            {
                return;
            }

            // Both conditions are needed: a user selection, or an earlier automatic default, must
            // not be overwritten.
            bool shouldSetAutomatically =    (!controller.SystemSelections.ValueWasEverSelectedAutomatically)
                                          && (!controller.SystemSelections.HasActiveSelections);
            if (shouldSetAutomatically)
            {
                MakeDefaultSelection();
                // Setting the flag after the default means an empty selection seen on a later sync
                // skips this branch and falls through to the priority checks below.
                controller.SystemSelections.ValueWasEverSelectedAutomatically = true;
                return;
            }

            // Example: bare metal is available and selected in the controller, but
            // BareMetalCannotBeUsed is true. This branch is skipped, ASR and then System State are
            // tried, and the method ends at Data only if neither matches.
            if (this.BareMetalAvailable &&
                controller.SystemSelections.BareMetal &&
                controller.BareMetalCannotBeUsed == false)
            {
                radioBareMetal.Checked = true;
                return;
            }

            if (this.ASRAvailable &&
                controller.SystemSelections.ASR)
            {
                radioASR.Checked = true;
                return;
            }

            if (this.SystemStateAvailable &&
                controller.SystemSelections.SystemState)
            {
                radioSystemState.Checked = true;
                return;
            }

            // Reached when nothing above matches, so some radio always ends up checked.
            radioDataOnly.Checked = true;
        }

        /// <summary>
        /// Reads engine capabilities; call this before AdjustOptionsVisibility, which relies on
        /// these flags.
        /// </summary>
        protected void DetermineOptionsAvailability(BackupJob backupJob)
        {
            // Each flag starts from the engine's SupportsSelection answer for the matching
            // selection type.
            bBareMetalAvailable = backupJob.BackupEngine.EngineCapabilities.SupportsSelection(SelectionTypeEnum.System_BareMetal);
            // ASR is never offered on Windows 8, even when the engine supports it.
            bASRAvailable = backupJob.BackupEngine.EngineCapabilities.SupportsSelection(SelectionTypeEnum.System_ASR)
                && WindowsInfo.Instance.WindowsVersion != WindowsVersion.Windows8;
            bSystemStateAvailable = backupJob.BackupEngine.EngineCapabilities.SupportsSelection(SelectionTypeEnum.System_SystemState);

            // The as cast yields null for destinations that are not imaging destinations, which
            // leaves the engine result unchanged.
            IBackupDestinationForImaging idestinationForImaging = backupJob.Destination as IBackupDestinationForImaging;
            // The engine check is only narrowed here, never widened: an imaging destination can
            // remove System State but not add it.
            if (bSystemStateAvailable && idestinationForImaging != null)
            {
                // for imaging destinations System State is only offered when files and folders selections are supported
                bSystemStateAvailable = idestinationForImaging.SupportsFilesAndFoldersSelections;
            }
        }

        /// <summary>
        /// Hides unsupported options, then reapplies the bare metal restriction on top of the
        /// visibility state.
        /// </summary>
        protected void AdjustOptionsVisibility()
        {
            // The restriction has to run after these calls. If it ran first, ShowBareMetalOption
            // would set Enabled back to true on the radio it had just disabled.
            ShowBareMetalOption(this.BareMetalAvailable);
            ShowASROption(this.ASRAvailable);
            ShowSystemStateOption(this.SystemStateAvailable);

            OnBareMetalCannotBeUsedChanged();
        }

        /// <summary>
        /// Unchecks a hidden radio so the page can't keep a choice the user can no longer see.
        /// </summary>
        protected void ShowBareMetalOption(bool show)
        {
            // Unchecking fires the radio's handler, which ignores an unchecked state, so the
            // controller is not told anything here.
            if (radioBareMetal.Checked == true && !show)
            {
                radioBareMetal.Checked = false;
            }

            // The details label is hidden but left enabled, unlike the radio and its title.
            radioBareMetal.Enabled = show;
            radioBareMetal.Visible = show;
            labelBareMetal.Enabled = show;
            labelBareMetal.Visible = show;
            labelBareMetalDetails.Visible = show;

            // Rows 0 and 1 take the heights of rows 6 and 7 ("Data only", 25 and 70), which are
            // never collapsed. A hidden option collapses to 0 so no gap is left. The row indexes
            // must match the designer layout.
            this.tableLayoutPanel1.RowStyles[0].Height = show ? this.tableLayoutPanel1.RowStyles[6].Height : 0;
            // These rows use Absolute sizing, so a height of 0 removes their space even though the
            // controls are only made invisible.
            this.tableLayoutPanel1.RowStyles[1].Height = show ? this.tableLayoutPanel1.RowStyles[7].Height : 0;
        }

        /// <summary>
        /// Mirrors ShowBareMetalOption for the ASR radio, title and details;
        /// AdjustOptionsVisibility passes ASRAvailable.
        /// </summary>
        protected void ShowASROption(bool show)
        {
            if (radioASR.Checked == true && !show)
            {
                radioASR.Checked = false;
            }

            radioASR.Enabled = show;
            radioASR.Visible = show;
            labelASR.Enabled = show;
            labelASR.Visible = show;
            labelASRDetails.Visible = show;

            // Same scheme for rows 2 and 3, the ASR rows.
            this.tableLayoutPanel1.RowStyles[2].Height = show ? this.tableLayoutPanel1.RowStyles[6].Height : 0;
            this.tableLayoutPanel1.RowStyles[3].Height = show ? this.tableLayoutPanel1.RowStyles[7].Height : 0;
        }

        /// <summary>
        /// Mirrors ShowBareMetalOption for the System State controls; AdjustOptionsVisibility
        /// passes SystemStateAvailable.
        /// </summary>
        protected void ShowSystemStateOption(bool show)
        {
            if (radioSystemState.Checked == true && !show)
            {
                radioSystemState.Checked = false;
            }

            radioSystemState.Enabled = show;
            radioSystemState.Visible = show;
            labelSystemState.Enabled = show;
            labelSystemState.Visible = show;
            labelSystemStateDetails.Visible = show;

            // Same scheme for rows 4 and 5, the System State rows.
            this.tableLayoutPanel1.RowStyles[4].Height = show ? this.tableLayoutPanel1.RowStyles[6].Height : 0;
            this.tableLayoutPanel1.RowStyles[5].Height = show ? this.tableLayoutPanel1.RowStyles[7].Height : 0;
        }

        /// <summary>
        /// Acts only when no radio is checked. ASR is never chosen as a default; only bare metal,
        /// System State or "Data only" are.
        /// </summary>
        protected void MakeDefaultSelection()
        {
            // Any checked radio blocks the default, including one checked by the user or by the
            // bare metal fallback.
            if (radioBareMetal.Checked || radioASR.Checked || radioSystemState.Checked || radioDataOnly.Checked)
            {
                return;
            }

            // Example: bare metal unavailable and System State available checks System State. Its
            // handler then confirms VSS and calls SetSystemState on the controller.
            if (this.BareMetalAvailable && controller.BareMetalCannotBeUsed == false)
            {
                radioBareMetal.Checked = true;
            }
            else if (this.SystemStateAvailable)
            {
                radioSystemState.Checked = true;
            }
            else
            {
                radioDataOnly.Checked = true;
            }
        }

        #region control event handlers
        /// <summary>
        /// CheckedChanged fires for both the radio being unchecked and the one being checked. Only
        /// the checked one updates the controller, so each change produces one Set call.
        /// </summary>
        private void radioBareMetal_CheckedChanged(object sender, EventArgs e)
        {
            if (radioBareMetal.Checked == true)
            {
                // The VSS confirmation runs before the selection is applied to the controller.
                this.controller.ConfirmVssSelected(SystemSelectionsController.lsFeatureName_BareMetal);
                this.controller.SetBareMetal();
            }
        }

        /// <summary>
        /// Same pattern as the bare metal handler, using the ASR feature name for the VSS
        /// confirmation.
        /// </summary>
        private void radioASR_CheckedChanged(object sender, EventArgs e)
        {
            if (radioASR.Checked == true)
            {
                this.controller.ConfirmVssSelected(SystemSelectionsController.lsFeatureName_ASR);
                this.controller.SetASR();
            }
        }

        /// <summary>
        /// Same pattern as the bare metal handler, using the System State feature name.
        /// </summary>
        private void radioSystemState_CheckedChanged(object sender, EventArgs e)
        {
            if (radioSystemState.Checked == true)
            {
                this.controller.ConfirmVssSelected(SystemSelectionsController.lsFeatureName_SystemState);
                this.controller.SetSystemState();
            }
        }

        private void radioDataOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (radioDataOnly.Checked == true)
            {
                // "Data only" needs no VSS confirmation, unlike the three system options.
                this.controller.SetDataOnly();
            }
        }
        #endregion // control event handlers

        #region Update from controller

        /// <summary>
        /// Restriction first, so the sync below never rechecks bare metal once it is disabled. Can
        /// be called repeatedly when selections change elsewhere.
        /// </summary>
        public void UpdateFromController()
        {
            OnBareMetalCannotBeUsedChanged();
            // Each call re-runs the priority order from the controller's current selections, so
            // the radios follow whatever the controller now reports.
            ChooseTheProperUIOption();
        }

        #endregion // Update from controller

        #region Component Designer generated code

        /// <summary>
        /// Designer-created controls. The table rows they occupy are fixed in InitializeComponent
        /// and referred to by index in the Show methods.
        /// </summary>
        private System.Windows.Forms.Label labelText;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.RadioButton radioBareMetal;
        private System.Windows.Forms.Label labelBareMetal;
        private System.Windows.Forms.Label labelBareMetalDetails;
        private System.Windows.Forms.RadioButton radioASR;
        private System.Windows.Forms.Label labelASR;
        private System.Windows.Forms.Label labelASRDetails;
        private System.Windows.Forms.RadioButton radioSystemState;
        private System.Windows.Forms.Label labelSystemState;
        private System.Windows.Forms.Label labelSystemStateDetails;
        private System.Windows.Forms.RadioButton radioDataOnly;
        private System.Windows.Forms.Label labelDataOnly;
        private System.Windows.Forms.Label labelDataOnlyDetails;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container when one exists, then lets the base class dispose the
        /// control and its children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a two-column table with nine rows. Rows 0 to 7 alternate 25 and 70 pixel absolute
        /// heights, one pair per option in the order bare metal, ASR, System State and Data only,
        /// and row 8 is auto-sized. Each radio spans its pair of rows, with the title in the first
        /// row and the details in the second. The CheckedChanged handlers are wired here, so a
        /// later check made in code reaches the controller. Three of the details texts come from
        /// the resource manager; the Data only text is set inline.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecoveryType));
            this.labelText = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.radioDataOnly = new System.Windows.Forms.RadioButton();
            this.labelDataOnly = new System.Windows.Forms.Label();
            this.labelDataOnlyDetails = new System.Windows.Forms.Label();
            this.radioSystemState = new System.Windows.Forms.RadioButton();
            this.radioASR = new System.Windows.Forms.RadioButton();
            this.labelASR = new System.Windows.Forms.Label();
            this.labelASRDetails = new System.Windows.Forms.Label();
            this.radioBareMetal = new System.Windows.Forms.RadioButton();
            this.labelBareMetal = new System.Windows.Forms.Label();
            this.labelBareMetalDetails = new System.Windows.Forms.Label();
            this.labelSystemState = new System.Windows.Forms.Label();
            this.labelSystemStateDetails = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelText
            // 
            this.labelText.AutoSize = true;
            this.labelText.Location = new System.Drawing.Point(13, 20);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(382, 13);
            this.labelText.TabIndex = 0;
            this.labelText.Text = "What type of recovery would you like to be able to perform with your backup?";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.12903F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 83.87097F));
            this.tableLayoutPanel1.Controls.Add(this.radioDataOnly, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.labelDataOnly, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.labelDataOnlyDetails, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.radioSystemState, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.radioASR, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelASR, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelASRDetails, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.radioBareMetal, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelBareMetal, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelBareMetalDetails, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelSystemState, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.labelSystemStateDetails, 1, 5);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(29, 52);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 9;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(557, 368);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // radioDataOnly
            // 
            this.radioDataOnly.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.radioDataOnly.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioDataOnly.Image = global::WelmeVio.BA.Properties.Resources.Documents48x48;
            this.radioDataOnly.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.radioDataOnly.Location = new System.Drawing.Point(3, 288);
            this.radioDataOnly.Name = "radioDataOnly";
            this.tableLayoutPanel1.SetRowSpan(this.radioDataOnly, 2);
            this.radioDataOnly.Size = new System.Drawing.Size(67, 55);
            this.radioDataOnly.TabIndex = 41;
            this.radioDataOnly.TabStop = true;
            this.radioDataOnly.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.radioDataOnly.UseVisualStyleBackColor = true;
            this.radioDataOnly.CheckedChanged += new System.EventHandler(this.radioDataOnly_CheckedChanged);
            // 
            // labelDataOnly
            // 
            this.labelDataOnly.AutoSize = true;
            this.labelDataOnly.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelDataOnly.Location = new System.Drawing.Point(92, 290);
            this.labelDataOnly.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.labelDataOnly.Name = "labelDataOnly";
            this.labelDataOnly.Size = new System.Drawing.Size(61, 13);
            this.labelDataOnly.TabIndex = 40;
            this.labelDataOnly.Text = "Data only";
            // 
            // labelDataOnlyDetails
            // 
            this.labelDataOnlyDetails.AutoSize = true;
            this.labelDataOnlyDetails.Location = new System.Drawing.Point(92, 310);
            this.labelDataOnlyDetails.Name = "labelDataOnlyDetails";
            this.labelDataOnlyDetails.Size = new System.Drawing.Size(462, 39);
            this.labelDataOnlyDetails.TabIndex = 42;
            this.labelDataOnlyDetails.Text = "Choose the files and applications that you would like to backup. You will not be able to use this backup to perform a bare metal restore of your entire server or to restore the machine's System State.";
            // 
            // radioSystemState
            // 
            this.radioSystemState.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.radioSystemState.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioSystemState.Image = global::WelmeVio.BA.Properties.Resources.Computer48x48;
            this.radioSystemState.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.radioSystemState.Location = new System.Drawing.Point(3, 193);
            this.radioSystemState.Name = "radioSystemState";
            this.tableLayoutPanel1.SetRowSpan(this.radioSystemState, 2);
            this.radioSystemState.Size = new System.Drawing.Size(67, 55);
            this.radioSystemState.TabIndex = 31;
            this.radioSystemState.TabStop = true;
            this.radioSystemState.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.radioSystemState.UseVisualStyleBackColor = true;
            this.radioSystemState.CheckedChanged += new System.EventHandler(this.radioSystemState_CheckedChanged);
            // 
            // radioASR
            // 
            this.radioASR.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.radioASR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioASR.Image = global::WelmeVio.BA.Properties.Resources.ASR48x48;
            this.radioASR.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.radioASR.Location = new System.Drawing.Point(3, 98);
            this.radioASR.Name = "radioASR";
            this.tableLayoutPanel1.SetRowSpan(this.radioASR, 2);
            this.radioASR.Size = new System.Drawing.Size(67, 55);
            this.radioASR.TabIndex = 21;
            this.radioASR.TabStop = true;
            this.radioASR.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.radioASR.UseVisualStyleBackColor = true;
            this.radioASR.CheckedChanged += new System.EventHandler(this.radioASR_CheckedChanged);
            // 
            // labelASR
            // 
            this.labelASR.AutoSize = true;
            this.labelASR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelASR.Location = new System.Drawing.Point(92, 100);
            this.labelASR.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.labelASR.Name = "labelASR";
            this.labelASR.Size = new System.Drawing.Size(206, 13);
            this.labelASR.TabIndex = 20;
            this.labelASR.Text = "&Automated System Recovery (ASR)";
            // 
            // labelASRDetails
            // 
            this.labelASRDetails.AutoSize = true;
            this.labelASRDetails.Location = new System.Drawing.Point(92, 120);
            this.labelASRDetails.Name = "labelASRDetails";
            this.labelASRDetails.Size = new System.Drawing.Size(450, 39);
            this.labelASRDetails.TabIndex = 22;
            this.labelASRDetails.Text = resources.GetString("labelASRDetails.Text");
            // 
            // radioBareMetal
            // 
            this.radioBareMetal.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.radioBareMetal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioBareMetal.Image = global::WelmeVio.BA.Properties.Resources.Server48x48;
            this.radioBareMetal.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.radioBareMetal.Location = new System.Drawing.Point(3, 3);
            this.radioBareMetal.Name = "radioBareMetal";
            this.tableLayoutPanel1.SetRowSpan(this.radioBareMetal, 2);
            this.radioBareMetal.Size = new System.Drawing.Size(67, 55);
            this.radioBareMetal.TabIndex = 11;
            this.radioBareMetal.TabStop = true;
            this.radioBareMetal.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.radioBareMetal.UseVisualStyleBackColor = true;
            this.radioBareMetal.CheckedChanged += new System.EventHandler(this.radioBareMetal_CheckedChanged);
            // 
            // labelBareMetal
            // 
            this.labelBareMetal.AutoSize = true;
            this.labelBareMetal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelBareMetal.Location = new System.Drawing.Point(92, 5);
            this.labelBareMetal.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.labelBareMetal.Name = "labelBareMetal";
            this.labelBareMetal.Size = new System.Drawing.Size(228, 13);
            this.labelBareMetal.TabIndex = 10;
            this.labelBareMetal.Text = "System volumes (&Bare Metal Recovery)";
            // 
            // labelBareMetalDetails
            // 
            this.labelBareMetalDetails.AutoSize = true;
            this.labelBareMetalDetails.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelBareMetalDetails.Location = new System.Drawing.Point(92, 25);
            this.labelBareMetalDetails.Name = "labelBareMetalDetails";
            this.labelBareMetalDetails.Size = new System.Drawing.Size(453, 39);
            this.labelBareMetalDetails.TabIndex = 12;
            this.labelBareMetalDetails.Text = resources.GetString("labelBareMetalDetails.Text");
            // 
            // labelSystemState
            // 
            this.labelSystemState.AutoSize = true;
            this.labelSystemState.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelSystemState.Location = new System.Drawing.Point(92, 195);
            this.labelSystemState.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.labelSystemState.Name = "labelSystemState";
            this.labelSystemState.Size = new System.Drawing.Size(135, 13);
            this.labelSystemState.TabIndex = 30;
            this.labelSystemState.Text = "&System State and data";
            // 
            // labelSystemStateDetails
            // 
            this.labelSystemStateDetails.AutoSize = true;
            this.labelSystemStateDetails.Location = new System.Drawing.Point(92, 215);
            this.labelSystemStateDetails.Name = "labelSystemStateDetails";
            this.labelSystemStateDetails.Size = new System.Drawing.Size(460, 52);
            this.labelSystemStateDetails.TabIndex = 32;
            this.labelSystemStateDetails.Text = resources.GetString("labelSystemStateDetails.Text");
            // 
            // RecoveryType
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.labelText);
            this.Name = "RecoveryType";
            this.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.Size = new System.Drawing.Size(586, 423);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion // Component Designer generated code

    }
    //RecoveryType
}
//WelmeVio.BA.IO.RecoveryType
