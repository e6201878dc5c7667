/*
 * Edits the settings of an rsync backup engine through a scrolling panel of labelled options. The
 * constructor binds the control to the engine. LoadMe copies the engine's properties into the
 * controls, and SaveMe copies them back. Every change handler sets HasChanged. The encryption
 * sub-control is given the same engine object, so its own LoadMe and SaveMe read and write that
 * engine's encryption settings. LoadMe must run before SaveMe, because only LoadMe fills the
 * Cygwin combo box whose selected item SaveMe reads.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using IDesign.Helpers;

using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.Help;
using WelmeVio.Rsync;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows;

namespace WelmeVio.BA.BackupEngines.Rsync.Controls
{
    public sealed partial class RsyncEngineControl : ExpandableSettingControl, ISaveLoadableEndPoint, IRequireUserIdentitySetup
    {
        /// <summary>
        /// Raised when the temporary-path link is clicked, so a listener can open its dialog; it is
        /// raised only when at least one handler is attached.
        /// </summary>
        public event EventHandler<ModalDialogShownEventArgs> eventSetupUserIdentity;

        /// <summary>
        /// The control works only with an RsyncEngine. The as cast gives null for any other engine,
        /// and LoadMe and SaveMe use the field directly without a check.
        /// </summary>
        public RsyncEngineControl(BackupEngine engine)
        {
            this.engine = engine as RsyncEngine;
            // Creates the child controls, which the localization and setup calls below need to
            // exist.
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(RsyncEngineControl));
            HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.rsyncOptions);

            // Makes the combo box show each CygwinVersion item's Description property, the
            // localized enum name, rather than the item's ToString.
            cygwinVersionComboBox.DisplayMember = "Description";

            // Gives the encryption sub-control the same engine object, so its edits land on the
            // engine this control saves.
            encryptionControl1.Setting = this.engine;
            encryptionControl1.Title = Zip.Controls.EncryptionPasswordControl.lsRsyncEncryptionTitle;

            // The text carries [U] and [/U] markers, which the attribute on lsLinkTempPathText
            // verifies. The designer sets LinkArea to (0, 0), so this call is where the link text
            // is set up at run time.
            LocalizedSettings.SetupLinkArea(linkTempPath, lsLinkTempPathText);

        }

        /// <summary>
        /// Writes every control back into the engine, then calls base.SaveMe last, after all engine
        /// properties are set.
        /// </summary>
        public override void SaveMe()
        {
            engine.UseFullPath = useFullPathCheckBox.Checked;
            engine.KeepDeletedFiles = keepDeletedCheckBox.Checked;
            engine.SshExtraOptions = sshExtraOptionsTextBox.Text;
            engine.RsyncExtraOptions = rsyncExtraOptionsTextBox.Text;
            // The up-down is limited to 1 to 1440, so the stored interval runs from one minute to
            // one day.
            engine.RetryInterval = TimeSpan.FromMinutes((double)retryIntervalUpDown.Value);
            // The decimal is cast to int. The designer sets no range here, so the NumericUpDown
            // default of 0 to 100 applies.
            engine.MaxRetries = (int)maxRetriesUpDown.Value;
            // SelectedItem is null when no entry is selected, so this line relies on
            // PopulateCygwinVersions having selected the engine's version.
            engine.CygwinVersion = ((CygwinVersion)cygwinVersionComboBox.SelectedItem).Version;
            // Zero stands for no limit. LoadMe treats 0 the same way and leaves the checkbox
            // unticked.
            engine.BandwidthLimit = bandwidthLimitCheckbox.Checked ? (uint)bandwidthLimitUpDown.Value : 0;
            // Gigabytes become bytes before the cast to ulong, which drops any fractional byte.
            // For example, 0.5 GB gives 0.5 × 1024 × 1024 × 1024 = 536,870,912 bytes. Unticked
            // gives 0, meaning no limit.
            engine.MaxDataTransfer = (maxDataCheckbox.Checked ? (ulong)(maxDataUpDown.Value * 1024 * 1024 * 1024) : 0);
            engine.OptimizeForLocalNetwork = optimizeLocalCheckBox.Checked;
            engine.ChmodAllReadable = chmodReadCheckBox.Checked;
            engine.ChmodAllWriteable = chmodWriteCheckBox.Checked;
            engine.EnableMediaUsageReport = enableMediaUsageCheckBox.Checked;
            engine.DetailedLogs = detailedLoggingCheckbox.Checked;
            
            encryptionControl1.SaveMe();

            engine.BackupNtStreams = ntfsStreamsCheckBox.Checked;
            engine.PreserveHardLinks = hardLinkCheckBox.Checked;

            engine.IncrementalRecursion = incRecCheckBox.Checked;

            // Runs after every engine property above has been written.
            base.SaveMe();
        }

        /// <summary>
        /// Fills the controls from the engine. Each assignment can raise the matching change
        /// handler, which sets HasChanged; base.LoadMe runs last.
        /// </summary>
        public override void LoadMe()
        {
            useFullPathCheckBox.Checked = engine.UseFullPath;
            keepDeletedCheckBox.Checked = engine.KeepDeletedFiles;
            sshExtraOptionsTextBox.Text = engine.SshExtraOptions;
            rsyncExtraOptionsTextBox.Text = engine.RsyncExtraOptions;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
            // the stored interval must be 1 to 1440 minutes. Unlike the data limit below, it is
            // not clamped.
            retryIntervalUpDown.Value = (decimal)engine.RetryInterval.TotalMinutes;
            // Same rule applies: MaxRetries must fall in the up-down's 0 to 100 range.
            maxRetriesUpDown.Value = engine.MaxRetries;

            // Rebuilt on every load, so the selection always reflects the engine's current
            // CygwinVersion.
            PopulateCygwinVersions();

            // A zero limit means unlimited. The up-down is disabled but still gets
            // defaultTransferRate (1024), so ticking the box later starts from that value.
            if (engine.BandwidthLimit == 0)
            {
                bandwidthLimitCheckbox.Checked = false;
                bandwidthLimitUpDown.Enabled = false;
                bandwidthLimitUpDown.Value = defaultTransferRate;
            }
            else
            {
                bandwidthLimitCheckbox.Checked = true;
                bandwidthLimitUpDown.Enabled = true;
                // Not clamped, so a stored limit above 1,000,000 would make the Value setter
                // throw.
                bandwidthLimitUpDown.Value = engine.BandwidthLimit;
            }

            // Same zero-means-off rule as the bandwidth limit, with defaultMaxData (1 GB) as the
            // starting value.
            if (engine.MaxDataTransfer == 0)
            {
                maxDataCheckbox.Checked = false;
                maxDataUpDown.Enabled = false;
                maxDataUpDown.Value = defaultMaxData;
            }
            else
            {
                maxDataCheckbox.Checked = true;
                maxDataUpDown.Enabled = true;

                // Converts bytes back to gigabytes. For example, 2,684,354,560 bytes gives
                // 2,684,354,560 / 1024³ = 2.5 GB.
                decimal dataLimit = (decimal)engine.MaxDataTransfer / 1024 / 1024 / 1024;
                // Clamps into the up-down's range. A stored value of 1,000 bytes is far below the
                // minimum and is raised to it, so the next SaveMe writes the raised value back.
                if (dataLimit < maxDataUpDown.Minimum)
                    dataLimit = maxDataUpDown.Minimum;
                else if (dataLimit > maxDataUpDown.Maximum)
                    dataLimit = maxDataUpDown.Maximum;

                maxDataUpDown.Value = dataLimit;
            }

            optimizeLocalCheckBox.Checked = engine.OptimizeForLocalNetwork;
            chmodReadCheckBox.Checked = engine.ChmodAllReadable;
            chmodWriteCheckBox.Checked = engine.ChmodAllWriteable;
            enableMediaUsageCheckBox.Checked = engine.EnableMediaUsageReport;
            detailedLoggingCheckbox.Checked = engine.DetailedLogs;

            // Loaded in the same position in the sequence as its save call in SaveMe.
            encryptionControl1.LoadMe();

            ntfsStreamsCheckBox.Checked = engine.BackupNtStreams;
            hardLinkCheckBox.Checked = engine.PreserveHardLinks;

            incRecCheckBox.Checked = engine.IncrementalRecursion;

            base.LoadMe();
        }

        /// <summary>
        /// Adds one wrapper item per version reported by RsyncPackage. It selects the entry equal
        /// to the engine's stored version, and the last match wins. If no entry matches, nothing is
        /// selected, and SaveMe needs a selection.
        /// </summary>
        private void PopulateCygwinVersions()
        {
            // Clearing first keeps repeated LoadMe calls from duplicating entries.
            cygwinVersionComboBox.Items.Clear();
            foreach (RsyncPackage.AvailableVersions version in RsyncPackage.GetAvailableVersions())
            {
                cygwinVersionComboBox.Items.Add(new CygwinVersion(version));
                if (version == engine.CygwinVersion)
                    cygwinVersionComboBox.SelectedIndex = cygwinVersionComboBox.Items.Count - 1;
            }
        }

        /// <summary>
        /// Each field below holds the default text for the control property named in its attribute.
        /// Localization replaces that text through LocalizeControl in the constructor.
        /// </summary>
        [TargetedLocalizedSetting("incRecCheckBox", "Text")]
        static string lsIncRecCheckBoxText = "Enable incremental recursion";

        [TargetedLocalizedSetting("incRecLabel", "Text")]
        static string lsIncRecLabelText = "This option should normally be left enabled for the best performance.  Disabling it may help if you are getting certain types of errors from rsync.";

        [TargetedLocalizedSetting("incRecHeaderLabel", "Text")]
        static string lsIncRecHeaderLabelText = "Incremental recursion:";

        [TargetedLocalizedSetting("hardLinkCheckBox", "Text")]
        static string lsHardLinkCheckBoxText = "Preserve hard links";

        [TargetedLocalizedSetting("hardLinkLabel", "Text")]
        static string lsHardLinkLabelText = "If this option is selected, hard links on the source will be preserved on the destination.";

        [TargetedLocalizedSetting("hardLinkHeaderLabel", "Text")]
        static string lsHardLinkHeaderLabelText = "Hard links:";

        [TargetedLocalizedSetting("ntfsStreamsCheckBox", "Text")]
        static string lsNtfsStreamsCheckBoxText = "Back up NTFS metadata";

        [TargetedLocalizedSetting("ntfsStreamsLabel", "Text")]
        static string lsNtfsStreamsLabelText = "If this option is selected, NTFS metadata such as security data (ACLs, etc) and alternate data streams will be backed up in a separate file in a sub-folder called \".nt_streams\" on the destination.  The metadata can then optionally be added back to the file when restoring.";

        [TargetedLocalizedSetting("ntfsStreamsHeaderLabel", "Text")]
        static string lsNtfsStreamsHeaderLabelText = "NTFS metadata:";

        [TargetedLocalizedSetting("datailedLogsHeaderLabel", "Text")]
        static string lsDatailedLogsHeaderLabelText = "Logging:";

        [TargetedLocalizedSetting("detailedLoggingLabel", "Text")]
        static string lsDetailedLoggingLabelText = "Enabling detailed logging will cause PrineRex to log details of every file backed up to the report.  This can lead to very large reports, but can be useful for investigating why a job is transferring more or fewer files than expected.";

        [TargetedLocalizedSetting("detailedLoggingCheckbox", "Text")]
        static string lsDetailedLoggingCheckboxText = "Enable detailed logging";

        [TargetedLocalizedSetting("retryOptionsHeaderLabel", "Text")]
        static string lsRetryOptionsHeaderLabelText = "Retry options:";

        [TargetedLocalizedSetting("retryOptionsLabel", "Text")]
        static string lsRetryOptionsLabelText = "Configure options for retrying a failed backup.";

        [TargetedLocalizedSetting("maxRetriesLabel", "Text")]
        static string lsMaxRetriesLabelText = "Maximum number of times to retry:";

        [TargetedLocalizedSetting("retryIntervalLabel", "Text")]
        static string lsRetryIntervalLabelText = "Minutes to wait between each retry:";

        [TargetedLocalizedSetting("cygwinVersionHeaderLabel", "Text")]
        static string lsCygwinVersionHeaderLabelText = "Cygwin version:";

        [TargetedLocalizedSetting("cygwinVersionLabel", "Text")]
        static string lsCygwinVersionLabelText = "Select which version of the Cygwin libraries should be used by rsync.";

        [TargetedLocalizedSetting("bandwidthLimitHeaderLabel", "Text")]
        static string lsBandwidthLimitHeaderLabelText = "Data transfer limits:";

        [TargetedLocalizedSetting("bandwidthLimitLabel", "Text")]
        static string lsBandwidthLimitLabelText = "PrineRex uses all available bandwidth by default, which will slow your connection.  Limit the bandwidth if you require fast internet access during Rsync backups.  ";

        [TargetedLocalizedSetting("bandwidthLimitCheckbox", "Text")]
        static string lsBandwidthLimitCheckboxText = "Limit maximum transfer rate.  Maximum rate in KB/s:";

        [TargetedLocalizedSetting("maxDataTransferLabel", "Text")]
        static string lsMaxDataTransferLabelText = "Limit the maximum data transfer per backup if your internet plan has limited uploads.   ";

        [TargetedLocalizedSetting("maxDataCheckbox", "Text")]
        static string lsMaxDataCheckboxText = "Limit maximum data transfer.  Maximum in GB:";

        [TargetedLocalizedSetting("optimizeLocalHeaderLabel", "Text")]
        static string lsOptimizeLocalHeaderLabelText = "Optimize for local network use:";

        [TargetedLocalizedSetting("optimizeLocalLabel", "Text")]
        static string lsOptimizeLocalLabelText = "Select this option to optimize the transfer for CPU usage on the client and server, rather than for bandwidth.  Compression will be turned off and the rsync algorithm will not be used (i.e. if a file has changed, the whole file will be transferred rather than just the differences).  This is useful  for backups over a fast local network where minimizing CPU and disk usage is more important than minimizing network usage.";

        [TargetedLocalizedSetting("optimizeLocalCheckBox", "Text")]
        static string lsOptimizeLocalCheckBoxText = "Optimize for local network use";

        [TargetedLocalizedSetting("chmodHeaderLabel", "Text")]
        static string lsChmodHeaderLabelText = "Set permissions on the backup:";

        [TargetedLocalizedSetting("chmodLabel", "Text")]
        static string lsChmodLabelText = "Determine what access users on the server should have to the backup.";

        [TargetedLocalizedSetting("chmodReadCheckBox", "Text")]
        static string lsChmodReadCheckBoxText = "Grant all users read access to the backup";

        [TargetedLocalizedSetting("chmodWriteCheckBox", "Text")]
        static string lsChmodWriteCheckBoxText = "Grant all users write access to the backup";

        [TargetedLocalizedSetting("enableMediaUsageHeaderLabel", "Text")]
        static string lsEnableMediaUsageHeaderLabelText = "Media usage report:";

        [TargetedLocalizedSetting("enableMediaUsageLabel", "Text")]
        static string lsEnableMediaUsageLabelText = "Enable compilation of a media usage report section for each job run.  (Note: currently not available for jobs that connect to an rsync daemon.)";

        [TargetedLocalizedSetting("enableMediaUsageCheckBox", "Text")]
        static string lsEnableMediaUsageCheckBoxText = "Enable media usage report";

        /// <summary>
        /// The single-argument form targets TitleText on this control itself rather than on a child
        /// control.
        /// </summary>
        [TargetedLocalizedSetting("TitleText")]
        static string lsTitleText = "Rsync options";


        [TargetedLocalizedSetting("rsyncExtraOptionsHeaderLabel", "Text")]
        static string lsRsyncExtraOptionsHeaderLabelText = "Extra rsync options:";

        [TargetedLocalizedSetting("extraRsyncOptionsLabel", "Text")]
        static string lsExtraRsyncOptionsLabelText = "Extra options to be passed to the rsync command line";

        [TargetedLocalizedSetting("sshExtraOptionsHeaderLabel", "Text")]
        static string lsSshExtraOptionsHeaderLabelText = "Extra ssh options:";

        [TargetedLocalizedSetting("sshExtraOptionsLabel", "Text")]
        static string lsSshExtraOptionsLabelText = "Extra options to be passed to the ssh command line";

        [TargetedLocalizedSetting("useFullPathCheckBox", "Text")]
        static string lsUseFullPathCheckBoxText = "Use full path";

        [TargetedLocalizedSetting("useFullPathHeaderLabel", "Text")]
        static string lsUseFullPathHeaderLabelText = "Use the full path for backed up files:";

        [TargetedLocalizedSetting("useFullPathLabel", "Text")]
        static string lsUseFullPathLabelText = "By default PrineRex copies files and folders with their full path. If this option is unchecked PrineRex will ignore directories that are common to all selections.  Unchecking this option might be better for some mirror backup jobs.";

        [TargetedLocalizedSetting("keepDeletedCheckBox", "Text")]
        static string lsKeepDeletedCheckBoxText = "Keep deleted files";

        [TargetedLocalizedSetting("keepDeletedHeaderLabel", "Text")]
        static string lsKeepDeletedHeaderLabelText = "Keep deleted files:";

        [TargetedLocalizedSetting("keepDeletedLabel", "Text")]
        static string lsKeepDeletedLabelText = "By default, when updating an old backup (e.g. previous mirror backups), PrineRex will remove files that have since been deleted.\nSelect this option to prevent PrineRex from removing deleted files.\n";

        [TargetedLocalizedSetting("labelWarningAboutPath", "Text")]
        static string lsLabelWarningAboutPathText = "The encryption process will copy the files to be backed up to a temporary folder in the PrineRex directory while the backup is created.";

        /// <summary>
        /// Keeps the link's marked-up text out of the targeted localization of linkTempPath.Text.
        /// The localizable copy is lsLinkTempPathText below, which the constructor passes to
        /// SetupLinkArea.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("linkTempPath", "Text")]
        static string lsLinkTempPathText_Ignored = "The default location can be changed using the [U]Specify temporary path[/U] setting.";

        /// <summary>
        /// The verification attribute checks that the [U] and [/U] markers are present in this
        /// text.
        /// </summary>
        [LocalizedSettingVerification("[U]", "[/U]")]
        [LocalizedSetting]
        static string lsLinkTempPathText = "The default location can be changed using the [U]Specify temporary path[/U] setting.";

        /// <summary>
        /// Start values shown when a limit is off. Bandwidth is in KB/s; data is in GB, matching
        /// the checkbox captions.
        /// </summary>
        private static uint defaultTransferRate = 1024;
        private static uint defaultMaxData = 1;

        #region Event handlers

        /// <summary>
        /// The designer wires this handler to useFullPathCheckBox despite its name.
        /// </summary>
        private void chkEndProcess_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Re-sizes this expandable control whenever the auto-sized flow panel grows or shrinks,
        /// for example after localized text wraps differently.
        /// </summary>
        private void flowLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            DoAutoResize();
        }

        private void rsyncExtraOptionsTextBox_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void sshExtraOptionsTextBox_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void retryIntervalUpDown_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void maxRetriesUpDown_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void cygwinVersionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Keeps the rate up-down enabled only while its checkbox is ticked; LoadMe sets both
        /// explicitly as well.
        /// </summary>
        private void bandwidthLimitCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            bandwidthLimitUpDown.Enabled = bandwidthLimitCheckbox.Checked;
            HasChanged = true;
        }

        private void bandwidthLimitUpDown_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void optimizeLocalCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void chmodReadCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void chmodWriteCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void enableMediaUsageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void detailedLoggingCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Same pairing for the data-transfer checkbox and its up-down.
        /// </summary>
        private void maxDataCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            maxDataUpDown.Enabled = maxDataCheckbox.Checked;
            HasChanged = true;
        }

        private void maxDataUpDown_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void keepDeletedCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Passes a change inside the encryption sub-control up to this control, so its edits also
        /// mark the settings as changed.
        /// </summary>
        private void zipEncryptionControl1_HasChangedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        #endregion


        private void ntfsStreamsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void hardLinkCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void incRecCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Fires eventSetupUserIdentity with fresh ModalDialogShownEventArgs; nothing happens when
        /// no handler is attached.
        /// </summary>
        private void linkTempPath_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (eventSetupUserIdentity != null)
            {
                EventsHelper.Fire(eventSetupUserIdentity, this, new ModalDialogShownEventArgs());
            }
        }

        #region Private helper classes

        /// <summary>
        /// Combo-box item that wraps one RsyncPackage.AvailableVersions value. SaveMe reads Version
        /// back from the selected item, and the combo box displays Description.
        /// </summary>
        private class CygwinVersion
        {
            private RsyncPackage.AvailableVersions version;

            public CygwinVersion(RsyncPackage.AvailableVersions version)
            {
                this.version = version;
            }

            public RsyncPackage.AvailableVersions Version
            {
                get { return version; }
            }

            /// <summary>
            /// Computed on every read from LocalizedEnums, so the text follows the current
            /// localization.
            /// </summary>
            public string Description
            {
                get { return LocalizedEnums.ToString(Version); }
            }
        }

        #endregion
    }
}
