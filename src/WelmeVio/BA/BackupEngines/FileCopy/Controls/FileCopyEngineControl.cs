/*
 * Shows a file-copy backup engine's options in a settings panel and moves them between the panel
 * and the engine. The constructor builds the controls, localizes them, stores the engine and
 * decides whether the Hyper-V catalogue option is shown. LoadMe copies each engine property into
 * its control, and SaveMe writes each control back to the same property, so the two methods must
 * stay in step when an option is added. Every change handler sets HasChanged. The re-create
 * integrity database box is kept dependent on the integrity checking box. SaveMe relies on LoadMe
 * having filled the NTFS combo box first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines.Controls;
using WelmeVio.BA.Help;
using WelmeVio.BA.IO.HyperVGuest;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Preferences;
using static WelmeVio.Replicator.Options;
using WelmeVio.Software;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.FileCopy.Controls
{
    public sealed partial class FileCopyEngineControl : ExpandableSettingControl, ISaveLoadableEndPoint
    {

        #region Fields (39) 

        /// <summary>
        /// The engine whose settings are shown, cast once in the constructor; LoadMe reads from it
        /// and SaveMe writes to it.
        /// </summary>
        private FileCopyEngine engine;

        #pragma warning disable 1591

        /// <summary>
        /// Each static string below is the default text for the control and property named in its
        /// attribute, presumably the key LocalizedSettings.LocalizeControl uses in the constructor.
        /// The designer texts are duplicated here, so a wording change in one place does not reach
        /// the other.
        /// </summary>
        [TargetedLocalizedSettingAttribute(new string[] { "checkBoxCatalogueHyperVGuests", "Text" })]
        private static string lsCheckBoxCatalogueHyperVGuestsText = "Catalogue Hyper-V Guests";
        [TargetedLocalizedSettingAttribute(new string[] { "labelCatalogueDescription", "Text" })]
        private static string lsLabelCatalogueDescriptionText = "Allows search in backed up Hyper-V guests.";
        [TargetedLocalizedSettingAttribute(new string[] { "labelCatalogue", "Text" })]
        private static string lsLabelCatalogueText = "Catalogue";
        [TargetedLocalizedSettingAttribute(new string[] { "enableMediaUsageCheckBox", "Text" })]
        private static string lsEnableMediaUsageCheckBoxText = "Enable media usage report";
        [TargetedLocalizedSettingAttribute(new string[] { "enableMediaUsageLabel", "Text" })]
        private static string lsEnableMediaUsageLabelText = "Enable compilation of a media usage report section for each job run.";
        [TargetedLocalizedSettingAttribute(new string[] { "enableMediaUsageHeaderLabel", "Text" })]
        private static string lsEnableMediaUsageHeaderLabelText = "Media usage report:";
        [TargetedLocalizedSettingAttribute(new string[] { "maxHardLinkLabel", "Text" })]
        private static string lsMaxHardLinkLabelText = "Maximum number of hard links to a file.  Changing this from the default value of 0 (meaning no limit) will cause PrineRex to limit the number of hard links to an individual file.  If you are experiencing a significant increase in backup time as the number of backups increases, we suggest you try changing this value.  We recommend a value between 50 and 100.";
        [TargetedLocalizedSettingAttribute(new string[] { "sisHeaderLabel", "Text" })]
        private static string lsSisHeaderLabelText = "Single instance store options";
        [TargetedLocalizedSettingAttribute(new string[] { "preserveAttrsHeaderLabel", "Text" })]
        private static string lsPreserveAttrsHeaderLabelText = "File attributes warnings";
        [TargetedLocalizedSettingAttribute(new string[] { "preserveAttrsLabel", "Text" })]
        private static string lsPreserveAttrsLabelText = "Select whether PrineRex should give a warning if the destination does not support Hidden and System attributes (e.g. some Samba-based NAS devices).";
        [TargetedLocalizedSettingAttribute(new string[] { "preserveHiddenCheckBox", "Text" })]
        private static string lsPreserveHiddenCheckBoxText = "Warn about Hidden attribute";
        [TargetedLocalizedSettingAttribute(new string[] { "preserveSystemCheckBox", "Text" })]
        private static string lsPreserveSystemCheckBoxText = "Warn about System attribute";
        [TargetedLocalizedSettingAttribute(new string[] { "maxErrorsHeaderLabel", "Text" })]
        private static string lsMaxErrorsHeaderLabelText = "Maximum skipped files:";
        [TargetedLocalizedSettingAttribute(new string[] { "maxErrorsLabel", "Text" })]
        private static string lsMaxErrorsLabelText = "The number of files that can be skipped before the backup aborts.";
        [TargetedLocalizedSettingAttribute(new string[] { "copyNTFSAttrsLabel", "Text" })]
        private static string lsCopyNTFSAttrsLabelText = "By default, PrineRex copies NTFS security attributes and alternate data streams for VSS backups.  Set this value to Always if you always want this to happen. Setting this value to Never may help if you are getting permission errors during the backup.";
        [TargetedLocalizedSettingAttribute(new string[] { "copyNTFSAttrsHeaderLabel", "Text" })]
        private static string lsCopyNTFSAttrsHeaderLabelText = "Copy NTFS security attributes and alternate data streams:";
        [TargetedLocalizedSettingAttribute(new string[] { "TitleText" })]
        private static string lsTitleText = "File replication options";
        [TargetedLocalizedSettingAttribute(new string[] { "useFullPathCheckBox", "Text" })]
        private static string lsUseFullPathCheckBoxText = "Use full path";
        [TargetedLocalizedSettingAttribute(new string[] { "useFullPathHeaderLabel", "Text" })]
        private static string lsUseFullPathHeaderLabelText = "Use the full path for backed up files:";
        [TargetedLocalizedSettingAttribute(new string[] { "useFullPathLabel", "Text" })]
        private static string lsUseFullPathLabelText = "By default PrineRex copies files and folders with their full path. If this option is unchecked PrineRex will ignore directories that are common to all selections.  Unchecking this option might be better for some mirror backup jobs.";
        [TargetedLocalizedSettingAttribute(new string[] { "useFullPathExampleLabel", "Text" })]
        private static string lsFullPathLabelTextOn = "C:\\Folder\\sample.txt -> D:\\Folder\\sample.txt";
        /// <summary>
        /// Has no target control and is read only by useFullPathCheckBox_CheckedChanged, which puts
        /// it in the example label when the box is unchecked.
        /// </summary>
        [LocalizedSettingAttribute()]
        private static string lsFullPathLabelTextOff = @"C:\Folder\sample.txt -> D:\Folder\sample.txt";
        [TargetedLocalizedSettingAttribute(new string[] { "mediaUsageTimeoutHeaderLabel", "Text" })]
        private static string lsMediaUsageTimeoutHeaderLabel = "Media usage timeout";
        [TargetedLocalizedSettingAttribute(new string[] { "mediaUsageTimeoutLabel", "Text" })]
        private static string lsMediaUsageTimeoutLabel = "Minutes to wait before aborting generation of the media usage report.";
        [TargetedLocalizedSettingAttribute(new string[] { "reparsePointHeaderLabel", "Text" })]
        private static string lsReparsePointHeaderLabel = "Reparse point warnings";
        [TargetedLocalizedSettingAttribute(new string[] { "reparsePointLabel", "Text" })]
        private static string lsReparsePointLabel = "The file replication engine does not back up reparse points, such as mount points, junction points and symbolic links.  You can choose whether or not to receive a warning when reparse points are skipped.";
        [TargetedLocalizedSettingAttribute(new string[] { "reparsePointCheckBox", "Text" })]
        private static string lsReparsePointCheckBox = "Warn about skipped reparse points";

        /// <summary>
        /// These three carry the Ignore attribute, and the constructor sets the same labels from
        /// CommonLocalizedSettings, so the "..." values are not the text that is shown.
        /// </summary>
        [IgnoreTargetedLocalizedSettingAttribute(new string[] { "invalidSpaceDotSyntaxHeaderLabel", "Text" })]
        private static string lsInvalidSpaceDotSyntaxHeaderLabel = "...";
        [IgnoreTargetedLocalizedSettingAttribute(new string[] { "invalidSpaceDotSyntaxLabel", "Text" })]
        private static string lsInvalidSpaceDotSyntaxLabel = "...";
        [IgnoreTargetedLocalizedSettingAttribute(new string[] { "invalidSpaceDotSyntaxCheckBox", "Text" })]
        private static string lsInvalidSpaceDotSyntaxCheckBox = "...";

        [TargetedLocalizedSettingAttribute(new string[] { "keepDeletedCheckBox", "Text" })]
        private static string lsKeepDeletedCheckBoxText = "Keep deleted files";
        [TargetedLocalizedSettingAttribute(new string[] { "keepDeletedHeaderLabel", "Text" })]
        private static string lsKeepDeletedHeaderLabelText = "Keep deleted files:";
        [TargetedLocalizedSettingAttribute(new string[] { "keepDeletedLabel", "Text" })]
        private static string lsKeepDeletedLabelText = "By default, when updating an old backup (e.g. previous mirror backups), PrineRex will remove files that have since been deleted." + "\n" +
                    "Select this option to prevent PrineRex from removing deleted files.\n";

        [TargetedLocalizedSettingAttribute(new string[] { "enableFileIntegrityCheckingHeaderLabel", "Text" })]
        private static string lsEnableFileIntegrityCheckingHeaderLabelText = "File integrity options";
        [TargetedLocalizedSettingAttribute(new string[] { "enableFileIntegrityCheckingLabel", "Text" })]
        private static string lsEnableFileIntegrityCheckingLabelText = "Enable file integrity checking for Test Restores of this job’s backups";        
        [TargetedLocalizedSettingAttribute(new string[] { "enableFileIntegrityCheckingCheckBox", "Text" })]
        private static string lsEnableFileIntegrityCheckingCheckBoxText = "Enable file integrity checking";
        [TargetedLocalizedSettingAttribute(new string[] { "reCreateFileIntegrityDatabaseLabel", "Text" })]
        private static string lsreCreateFileIntegrityDatabaseLabelText = "One-time file integrity database re-creation. Only use this option if directed by PrineRex technical support staff. It will run once only on whatever destination is connected at the next backup, and will be automatically deselected after that backup completes. Use it to fix rare issues for the jobs created initially by BA pre-v14";
        [TargetedLocalizedSettingAttribute(new string[] { "reCreateFileIntegrityDatabaseCheckBox", "Text" })]
        private static string lsReCreateFileIntegrityDatabaseCheckBoxText = "Enable one-time file integrity database re-creation on the next backup run.\r\nBe aware that the backup time will increase in order to recreate the file integrity database.";

        #pragma warning restore 1591

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="FileCopyEngineControl"/> class.
        /// </summary>
        /// <param name="engine">The backup engine.</param>
        public FileCopyEngineControl(BackupEngine engine)
        {
            // Must run first: every control field used below stays null until InitializeComponent
            // creates it.
            InitializeComponent();

            // Localization
            LocalizedSettings.LocalizeControl(this, typeof(FileCopyEngineControl));

            // These assignments come after LocalizeControl and take their text from
            // CommonLocalizedSettings instead of this class's fields, so this wording is shared
            // with other code that uses those settings.
            invalidSpaceDotSyntaxHeaderLabel.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxHeaderLabel;
            invalidSpaceDotSyntaxLabel.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxLabel;
            invalidSpaceDotSyntaxCheckBox.Text = CommonLocalizedSettings.lsInvalidSpaceDotSyntaxCheckBox;

            HelpLink = HelpFactory.GetHelpDictionary().Get(Help.Keys.Manage.Main.replicationOptions);

            // A BackupEngine that is not a FileCopyEngine throws InvalidCastException here, so
            // this control only works for the file copy engine.
            this.engine = (FileCopyEngine)engine;

            // The checks short-circuit left to right, so HyperVUtils.IsHyperV is only called when
            // support mode is off and the engine has cataloguing off. Because the engine's own
            // flag is included, a job that already catalogues guests still shows the box even on a
            // machine that is not Hyper-V.
            bool cataloguing = Preferences.BasicPreferences.SupportMode
                || this.engine.CatalogueHyperVGuests
                || HyperVUtils.IsHyperV();

            // The three catalogue controls sit in the auto-sized flow panel, so hiding them
            // shrinks it and raises its SizeChanged handler.
            labelCatalogue.Visible = cataloguing;
            labelCatalogueDescription.Visible = cataloguing;
            checkBoxCatalogueHyperVGuests.Visible = cataloguing;
            // Enabled follows the same flag as Visible, so a hidden box also cannot be changed in
            // code paths that check Enabled.
            checkBoxCatalogueHyperVGuests.Enabled = cataloguing;

            // Makes the combo box show each NTFSAttributesCopyType's Description property instead
            // of its ToString result.
            copyNTFSAttrsComboBox.DisplayMember = "Description";
        }

        #endregion Constructors 

        #region Private Methods (18) 
        
        /// <summary>
        /// The flow panel grows and shrinks with its contents. Any change in label height or
        /// control visibility therefore resizes it, and this passes the change on to DoAutoResize.
        /// </summary>
        private void flowLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            DoAutoResize();
        }

        private void copyNTFSAttrsLabel_Click(object sender, EventArgs e)
        {}

        private void copyNTFSAttrsHeaderLabel_Click(object sender, EventArgs e)
        {}

        /// <summary>
        /// Like the other one-line handlers below, this only sets HasChanged. Setting a control's
        /// value in LoadMe raises it whenever the new value differs from the current one.
        /// </summary>
        private void maxErrors_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Besides marking the change, the example line below the box is switched between the two
        /// static example strings to match the box.
        /// </summary>
        private void useFullPathCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            if (useFullPathCheckBox.Checked)
                useFullPathExampleLabel.Text = lsFullPathLabelTextOn;
            else
                useFullPathExampleLabel.Text = lsFullPathLabelTextOff;
        }

        private void preserveHiddenCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void preserveSystemCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void mediaUsageTimeoutUpDown_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void reparsePointCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void invalidSpaceDotSyntaxCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }
        
        private void keepDeletedCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void maxHardLinkUpDown_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void enableMediaUsageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void checkBoxCatalogueHyperVGuests_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Keeps the rule that re-creation can only be chosen while integrity checking is on.
        /// Unchecking clears the re-create box, which raises that box's own handler as well.
        /// </summary>
        private void enableFileIntegrityCheckingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            reCreateFileIntegrityDatabaseLabel.Enabled = enableFileIntegrityCheckingCheckBox.Checked;
            reCreateFileIntegrityDatabaseCheckBox.Enabled = enableFileIntegrityCheckingCheckBox.Checked;
            if(!enableFileIntegrityCheckingCheckBox.Checked)
            {
                reCreateFileIntegrityDatabaseCheckBox.Checked = false;
            }
        }

        private void reCreateFileIntegrityDatabaseCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Rebuilds the list on every call, so calling LoadMe repeatedly does not duplicate items.
        /// The item whose CopyType matches is selected as it is added; Items.Count - 1 is its
        /// index, so if the third type matches, index 2 is selected. If several types match, the
        /// last one wins. If none match, nothing is selected after Clear.
        /// </summary>
        private void PopulateCopyNTFSAttrs(CopyNTFSAttributesEnum copyType)
        {            
            copyNTFSAttrsComboBox.Items.Clear();
            foreach (NTFSAttributesCopyType t in NTFSAttributesCopyType.GetAllTypes())
            {
                copyNTFSAttrsComboBox.Items.Add(t);
                // Setting SelectedIndex raises copyNTFSAttrsComboBox_SelectedIndexChanged, so
                // loading a selection sets HasChanged.
                if (t.CopyType == copyType)
                    copyNTFSAttrsComboBox.SelectedIndex = copyNTFSAttrsComboBox.Items.Count - 1;
            }
        }

        private void copyNTFSAttrsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        #endregion Private Methods 

        #region Public Methods (2) 

        /// <summary>
        /// Loads setting from BackupEngine into controls.
        /// </summary>
        public override void LoadMe()
        {
            // Each assignment raises the control's change handler only when the value really
            // changes, so HasChanged may or may not be set by the time base.LoadMe runs at the
            // end.
            useFullPathCheckBox.Checked = engine.UseFullPath;
            keepDeletedCheckBox.Checked = engine.KeepDeletedFiles;
            PopulateCopyNTFSAttrs(engine.CopyNTFSAttrs);
            preserveHiddenCheckBox.Checked = engine.PreserveHiddenAttribute;
            preserveSystemCheckBox.Checked = engine.PreserveSystemAttribute;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside the designer limits:
            // 0 to 1000 for skipped files, 1 to 300 minutes for the media timeout, and 0 to 1024
            // for hard links. An engine value outside these ranges stops LoadMe here.
            maxErrorsNumericUpDown.Value = engine.MaxErrors;
            // The timeout is shown in whole or fractional minutes; a TimeSpan of 2 hours gives
            // TotalMinutes 120, which is within the 1 to 300 range.
            mediaUsageTimeoutUpDown.Value = (decimal)engine.MediaUsageTimeout.TotalMinutes;
            enableMediaUsageCheckBox.Checked = engine.EnableMediaUsageReport;
            maxHardLinkUpDown.Value = engine.MaxLinkCount;
            // Only SkipAndWarn maps to a checked box. Any other action loads as unchecked and is saved
            // back as Ignore.
            reparsePointCheckBox.Checked = engine.ReparsePointAction == ReparsePointActionEnum.SkipAndWarn;
            invalidSpaceDotSyntaxCheckBox.Checked = engine.IgnoreInvalidSpaceDotSyntaxWarnings;
            checkBoxCatalogueHyperVGuests.Checked = engine.CatalogueHyperVGuests;
            enableFileIntegrityCheckingCheckBox.Checked = engine.IncludeBackupIntegrityData;

            // The enabled state is set here as well as in the handler because CheckedChanged does
            // not fire when the checkbox already holds the loaded value, for example false loaded
            // onto an unchecked box.
            reCreateFileIntegrityDatabaseLabel.Enabled = enableFileIntegrityCheckingCheckBox.Checked;
            reCreateFileIntegrityDatabaseCheckBox.Enabled = enableFileIntegrityCheckingCheckBox.Checked;

            // A stored one-time re-create flag is only shown when integrity checking is on;
            // otherwise the box is cleared, and the next SaveMe writes false back to the engine.
            if (!enableFileIntegrityCheckingCheckBox.Checked)
            {
                reCreateFileIntegrityDatabaseCheckBox.Checked = false;
            }
            else
            {
                reCreateFileIntegrityDatabaseCheckBox.Checked = engine.ReCreateFileIntegrityDatabaseOneTime;
            }
            
            // Runs after every control is filled, so the base class sees the loaded state.
            base.LoadMe();
        }

        /// <summary>
        /// Saves settings from controls into BackupEngine.
        /// </summary>
        public override void SaveMe()
        {
            // Writes every option back, not only the changed ones; each line mirrors one line of
            // LoadMe.
            engine.UseFullPath = useFullPathCheckBox.Checked;
            engine.KeepDeletedFiles = keepDeletedCheckBox.Checked;
            // Needs a selected item. It has one when LoadMe ran and the engine's CopyType matched
            // a listed type; otherwise SelectedItem is null and reading CopyType throws
            // NullReferenceException.
            engine.CopyNTFSAttrs = ((NTFSAttributesCopyType)copyNTFSAttrsComboBox.SelectedItem).CopyType;
            engine.PreserveHiddenAttribute = preserveHiddenCheckBox.Checked;
            engine.PreserveSystemAttribute = preserveSystemCheckBox.Checked;
            // The cast to int drops any fraction, so 25.0 becomes 25; the designer increment of 10
            // and the range 0 to 1000 keep the values whole.
            engine.MaxErrors = (int)maxErrorsNumericUpDown.Value;
            // Converts back from minutes, so a value of 15 in the box becomes a 15-minute
            // TimeSpan, the inverse of the TotalMinutes read in LoadMe.
            engine.MediaUsageTimeout = TimeSpan.FromMinutes((double)mediaUsageTimeoutUpDown.Value);
            engine.EnableMediaUsageReport = enableMediaUsageCheckBox.Checked;
            engine.MaxLinkCount = (int)maxHardLinkUpDown.Value;
            // This mapping only gives two values, so a checked box always saves SkipAndWarn and an
            // unchecked one always saves Ignore.
            engine.ReparsePointAction = reparsePointCheckBox.Checked ? ReparsePointActionEnum.SkipAndWarn : ReparsePointActionEnum.Ignore;
            engine.IgnoreInvalidSpaceDotSyntaxWarnings = invalidSpaceDotSyntaxCheckBox.Checked;
            engine.CatalogueHyperVGuests = checkBoxCatalogueHyperVGuests.Checked;
            engine.IncludeBackupIntegrityData = enableFileIntegrityCheckingCheckBox.Checked;
            // Because the integrity handler clears this box when checking is turned off, a true
            // value is only saved together with IncludeBackupIntegrityData true.
            engine.ReCreateFileIntegrityDatabaseOneTime = reCreateFileIntegrityDatabaseCheckBox.Checked;
            
            // Called last, after all engine properties are assigned.
            base.SaveMe();
        }

        #endregion Public Methods 

        #region Other (1) 

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is the designer container, which starts as null and is only disposed when
            // it has been created and managed resources are being released.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }

            // Always called, whether or not disposing is true, so the base control also releases
            // its own resources.
            base.Dispose(disposing);
        }

        #endregion Other 
    }
}
