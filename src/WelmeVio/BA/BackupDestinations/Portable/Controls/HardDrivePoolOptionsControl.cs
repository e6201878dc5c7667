/*
 * Edits a hard drive pool's destination: either a local drive letter with a path on that drive, or
 * a UNC share, along with eject, drive-letter reassignment and NTFS compression or encryption
 * flags. The constructor shapes the form from the pool's capability flags. LoadMe copies the
 * HardDrivePool into the controls and enables them. ValidateMe checks the local path or
 * authenticates to the share, and SaveMe writes the controls back into the same HardDrivePool
 * instance. PopulateCombobox fills the drive list from matching attached drives and calls
 * CheckNTFSVolume, which toggles the NTFS warning and options; SetDestinationUIContextKind then
 * hides options and changes layout for the hosting screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Validation.Validators;
using WelmeVio.UserId;
using WelmeVio.IO;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
    /// <summary>
    /// Wraps one HardDrivePool passed to the constructor, reading it in LoadMe and writing it in
    /// SaveMe, so the caller sees edits only after SaveMe has run.
    /// </summary>
    [SettingContext("Hard drive options, used in the wizard and when editing a Hard drive job", "Exthdd_set.jpg")]
    public sealed class HardDrivePoolOptionsControl : AutosizingSettingContainer, ISaveLoadableEndPoint, IRunInDestinationUIContext
    {
        /// <summary>
        /// Pending logon that SaveMe writes into the pool. It is null until LoadMe runs, so SaveMe
        /// called before LoadMe would write null into the pool.
        /// </summary>
        private LogonUPD logon;
        /// <summary>
        /// The pool being edited, shared with the caller. Its AllowsSubdirectory,
        /// AllowsNTFSEncryption, AllowsNTFSCompression and AllowsNetworkConnection flags decide
        /// which controls are shown.
        /// </summary>
        private HardDrivePool setting;
        /// <summary>
        /// Set by the first PopulateCombobox call and never cleared. Later switches to the local
        /// radio therefore do not rescan, while the Detect button still rescans on demand.
        /// </summary>
        private bool hasAutodetected;
        /// <summary>
        /// Drive types accepted by PopulateCombobox. The field is created once in the constructor
        /// and only its contents change after that.
        /// </summary>
        private List<DriveType> driveTypeFilter;

        /// <summary>
        /// The static strings below are default texts read by the localization system. Each
        /// Targeted entry names a control and the property it fills, and LocalizeControl in the
        /// constructor applies them. lsOptionsTitle takes the pool's UI_OptionsName in place of
        /// {0}.
        /// </summary>
        [LocalizedSettingVerification(1)]
        [LocalizedSetting]
        private static string lsOptionsTitle = "{0} pool options";
        [TargetedLocalizedSetting("nonNTFSWarningLabel", "Text")]
        private static string lsNonNTFSWarningLabelText = "Warning: We recommend using NTFS volumes only";
        [TargetedLocalizedSetting("lblWhere", "Text")]
        private static string lsLblWhereText = "Where are your hard drives connected?";
        [TargetedLocalizedSetting("radLocal", "Text")]
        private static string lsRadLocalText = "Locally - directly to this computer";
        [TargetedLocalizedSetting("chkEject", "Text")]
        private static string lsChkEjectText = "Safely eject the hard drive after the backup has completed ";
        [TargetedLocalizedSetting("lblDrive", "Text")]
        private static string lsLblDriveText = "Drive letter:";
        [TargetedLocalizedSetting("lblUNC", "Text")]
        private static string lsLblUNCText = "UNC path to drive:";
        [TargetedLocalizedSetting("radRemote", "Text")]
        private static string lsRadRemoteText = "Remotely - to another computer, and shared over the network";
        [TargetedLocalizedSetting("btnInsertVariable", "Text")]
        private static string lsBtnInsertVariableText = "&Insert variable...";
        [TargetedLocalizedSetting("lblPath", "Text")]
        private static string lsLblPathText = "Path on drive:";
        [TargetedLocalizedSetting("chkReassignDriveLetter", "Text")]
        private static string lsChkReassignDriveLetterText = "Back up to my prepared media, even if it is at the wrong drive letter";
        [TargetedLocalizedSetting("chkNTFSCompression", "Text")]
        private static string lsChkNTFSCompressionText = "Turn on NTFS Compression";
        [TargetedLocalizedSetting("chkNTFSEncryption", "Text")]
        private static string lsChkNTFSEncryptionText = "Turn on NTFS Encryption (incompatible with ASR restoration)";
        /// <summary>
        /// These three texts fill the Validator.FieldDescription of the matching controls, which
        /// the designer also sets to the same English words.
        /// </summary>
        [TargetedLocalizedSetting("cboDriveLetter", "Validator", "FieldDescription")]
        private static string lsCboDriveLetterValidatorFieldDescription = "Drive letter";
        [TargetedLocalizedSetting("txtUNCPath", "Validator", "FieldDescription")]
        private static string lsTxtUNCPathValidatorFieldDescription = "UNC path to drive";
        [TargetedLocalizedSetting("txtLocalPath", "Validator", "FieldDescription")]
        private static string lsTxtLocalPathValidatorFieldDescription = "Path on drive";
        [TargetedLocalizedSetting("btnBrowseLocal", "Text")]
        private static string lsBtnBrowseLocalText = "...";
        [TargetedLocalizedSetting("detectButton", "Text")]
        private static string lsDetectButtonText = "&Detect";
        [TargetedLocalizedSetting("browseUNCButton", "Text")]
        private static string lsBrowseUNCButtonText = "...";
        /// <summary>
        /// Shown by PopulateCombobox only when its caller asks for a popup, which only the Detect
        /// button does.
        /// </summary>
        [LocalizedSetting]
        private static string lsNoDrivesFound = "No USB or Firewire external drives were detected.\n\nPlease ensure it is plugged in, and assigned a valid drive letter.\n\nIf you are using an eSata device, you will need to manually type in its drive letter.";
        [LocalizedSetting]
        private static string vsDriveLetter = "The Drive letter cannot be blank";
        [LocalizedSetting]
        private static string vsLocalPath = "The Local path cannot be blank";
        [LocalizedSetting]
        private static string vsUNCPath = "The UNC Path cannot be blank";
        [LocalizedSetting]
        private static string vsVirtualPath = "Please select a non-virtual path";
        [LocalizedSetting]
        private static string vsInvalidUNCPath = "The UNC path is invalid. It should be of the format \\\\Server\\Share\\Directory";

        /// <summary>
        /// The designer leaves the control disabled, so a caller must run LoadMe before the user
        /// can edit anything.
        /// </summary>
        public HardDrivePoolOptionsControl(HardDrivePool setting)
        {
            // The setting is stored before InitializeComponent runs because the designer code
            // reads setting.DisallowReassigningDriveLetter to decide whether the reassign checkbox
            // is added to the table.
            this.setting = setting;
            // Only removable drives are offered by default. Callers can replace this list through
            // DriveTypeFilter before the combo box is populated.
            driveTypeFilter = new List<DriveType>();
            driveTypeFilter.Add(DriveType.Removable);
            InitializeComponent();
            // Localization must follow InitializeComponent, because the targeted strings are
            // applied to the controls it creates.
            LocalizedSettings.LocalizeControl(this, typeof(HardDrivePoolOptionsControl));

            //set up visibility on paths
            lblPath.Visible = pathOnDriveFlowLayoutPanel.Visible = setting.AllowsSubdirectory;
            // The default folder is filled in only when the pool allows subdirectories. Otherwise
            // the path row stays hidden and keeps the designer value "\".
            if (pathOnDriveFlowLayoutPanel.Visible)
            {
                // This default replaces the designer's "\" value. LoadMe may overwrite it again
                // with the path stored in the pool.
                this.txtLocalPath.Text = "\\PrineRex\\%JOB_NAME%\\";
            }

            // SetDestinationUIContextKind may change these visibilities later; the Restore and
            // Recovery screens hide both checkboxes regardless of these flags.
            chkNTFSEncryption.Visible = setting.AllowsNTFSEncryption;
            chkNTFSCompression.Visible = setting.AllowsNTFSCompression;
        }

        /// <summary>
        /// Overrides the default list of DriveTypes that can be shown in the drive letter combobox.
        /// </summary>
        public IList<DriveType> DriveTypeFilter
        {
            get
            {
                // The live list is returned, so callers can also add or remove types directly.
                // Changes take effect at the next PopulateCombobox call.
                return driveTypeFilter;
            }
            // The list's contents are replaced rather than the list itself, so driveTypeFilter is
            // never null. Assigning null leaves the filter empty, and then no drive passes it in
            // PopulateCombobox.
            set
            {
                driveTypeFilter.Clear();
                if (value != null)
                    driveTypeFilter.AddRange(value);
            }
        }

        /// <summary>
        /// The drive letter as selected from the combo
        /// </summary>
        public DriveLetter DriveLetter
        {
            // Only the first character of the combo text is used, so "E:" and "E" both give drive
            // E. Blank or whitespace text gives DriveLetter.None.
            get
            {
                if (string.IsNullOrWhiteSpace(this.cboDriveLetter.Text))
                    return DriveLetter.None;
                return new DriveLetter(this.cboDriveLetter.Text[0]);
            }
        }

        /// <summary>
        /// Puts this control in an ExpandableSettingControl titled from lsOptionsTitle. For
        /// example, a UI_OptionsName of "USB" gives the title "USB pool options".
        /// </summary>
        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            ExpandableSettingControl exsc = ExpandableSettingControl.Create(this,
                String.Format(lsOptionsTitle, setting.UI_OptionsName),
                true,
                PositionPriority.Top, helpLink);

            return exsc;
        }

        #region Loading/Saving

        /// <summary>
        /// The designer starts the control disabled, and it becomes usable only once settings have
        /// been loaded here.
        /// </summary>
        public override void LoadMe()
        {
            this.Enabled = true;

            //Load location settings
            if (setting.IsLocal() == false)
            {
                // radLocal and radRemote share tableLayoutPanel1, so checking remote unchecks
                // local. Both CheckedChanged handlers then fire: the UNC row is enabled and the
                // local controls are disabled.
                radRemote.Checked = true;
                txtUNCPath.Text = setting.DestinationPath;
            }
            else
            {
                // If radLocal is already checked, as the designer leaves it, this assignment
                // raises no CheckedChanged. The drive list is then filled by the PopulateCombobox
                // call below rather than by radLocal_CheckedChanged.
                radLocal.Checked = true;
                // A local DestinationPath is split into a letter and a path, as SaveMe joins them.
                // For example, "E:\Backup\" becomes letter "E" and path "\Backup\". A path shorter
                // than two characters keeps the current path text and passes no letter.
                if (setting.DestinationPath.Length < 2)
                {
                    // isLoading is true on both branches, so PopulateCombobox does not move the
                    // selection. A stored letter is written back as text instead, even if that
                    // drive is not currently attached.
                    PopulateCombobox(String.Empty, false, true);
                }
                else
                {
                    this.txtLocalPath.Text = setting.DestinationPath.Substring(2);
                    PopulateCombobox(setting.DestinationPath.Substring(0, 1), false, true);
                }
            }

            // The logon is kept in a field so that SaveMe writes back the same one, or the one
            // ValidateMe replaced after authenticating.
            logon = setting.logon;

            // Each assignment raises its CheckedChanged handler, which sets HasChanged. Order
            // matters for the NTFS pair: if both flags are stored, compression is checked first
            // and then cleared by the encryption handler, so the control loads with only
            // encryption checked.
            chkEject.Checked = setting.EjectAfterBackup;
            chkNTFSCompression.Checked = setting.NTFSCompression;
            chkNTFSEncryption.Checked = setting.NTFSEncryption;
            chkReassignDriveLetter.Checked = setting.ReassignIncorrectDriveLetter;

            //Check remote support
            if (setting.AllowsNetworkConnection == false)
            {
                // When the pool cannot use a network path, the location choice is hidden and local
                // is forced. Forcing local also fires radLocal_CheckedChanged when remote had been
                // selected, which re-enables the local controls.
                List<Control> stuffToHide = new List<Control> { radLocal, radRemote, flowLayoutPanelWithRemoteControls };
                foreach (Control c in stuffToHide)
                    c.Visible = false;
                radLocal.Checked = true;
            }

            base.LoadMe();
        }

        /// <summary>
        /// Every flag is written on each save, including flags whose checkboxes are hidden, so
        /// hidden options keep the values LoadMe put into them.
        /// </summary>
        public override void SaveMe()
        {
            // The letter text and the path are concatenated without a separator. "E:" + "\Backup\"
            // gives "E:\Backup\", which LoadMe later splits at index 2.
            if (radLocal.Checked)
                setting.DestinationPath = cboDriveLetter.Text + this.txtLocalPath.Text;
            else
                setting.DestinationPath = txtUNCPath.Text;

            setting.logon = logon;
            setting.EjectAfterBackup = chkEject.Checked;
            setting.NTFSCompression = chkNTFSCompression.Checked;
            setting.NTFSEncryption = chkNTFSEncryption.Checked;
            setting.ReassignIncorrectDriveLetter = chkReassignDriveLetter.Checked;

            base.SaveMe();
        }

        /// <summary>
        /// The local path is checked only if base validation passed, because &amp;&amp;
        /// short-circuits. The network branch also runs only on success, since ConfirmAuth can
        /// prompt the user.
        /// </summary>
        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            bool result = base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);

            if (radLocal.Checked)
            {
                // The path passed for checking is joined exactly as SaveMe joins it, for example
                // "E:" plus "\Backup\". The path label's text and the shared error list are passed
                // along with it.
                LocalPathValidator lpv = new LocalPathValidator();
                result = result && lpv.Validate((cboDriveLetter.Text + this.txtLocalPath.Text), lblPath.Text, errorStringList);
            }
            else if (result)
            {
                // ConfirmAuth starts from a fresh logon and may show UI owned by this control. On
                // success, its logon replaces the stored one, and SaveMe persists it.
                NetworkPath np = new NetworkPath(txtUNCPath.Text, new LogonUPD(true));

                if (np.ConfirmAuth(this))
                    logon = np.Logon;
                else
                    result = false;
            }

            // The final result is false if either base validation or the branch-specific check
            // failed.
            return result;
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Shows the non-NTFS warning and enables the NTFS options depending on whether the volume is NTFS
        /// </summary>
        /// <param name="drive">The drive</param>
        private void CheckNTFSVolume(string drive)
        {
            // Starts as true, so an empty drive or a failed file-system lookup counts as NTFS and
            // hides the warning.
            bool isNTFS = true;
            if (!string.IsNullOrEmpty(drive))
            {
                try
                {
                    // Only the first character is used, so "E:", "E:\" and "E" all query drive E,
                    // and the comparison ignores case.
                    isNTFS = string.Equals(Drive.GetDriveFileSystem(drive[0]), "NTFS", StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                }
            }
            // The warning and the two NTFS options always move together: a non-NTFS volume shows
            // the warning and disables both checkboxes.
            nonNTFSWarningLabel.Visible = !isNTFS;
            chkNTFSCompression.Enabled = isNTFS;
            chkNTFSEncryption.Enabled = isNTFS;
        }

        /// <summary>
        /// Rebuilds the drive list from logical drives that match the type filter and are USB or
        /// Firewire. When isLoading is true, the selection is never changed, so a letter restored
        /// by LoadMe is not overwritten with the first item. Callers always pass a non-null
        /// selectedLetter.
        /// </summary>
        private void PopulateCombobox(string selectedLetter, bool showPopupIfNoDevices, bool isLoading)
        {
            // Clearing Items also resets SelectedIndex to -1, and the check after the loop relies
            // on that.
            cboDriveLetter.Items.Clear();

            #region populate cboDriveLetter

            // check in support mode. removeable drives are protected, and so
            // discounted for FeatureBlocking according to Remote Desktop Override
            if (BasicPreferences.SupportMode == false)
            {
                // In support mode this block is skipped and the list stays empty. Only the
                // fallback below then runs, and Detect shows its no-drives popup.
                string[] drives = Environment.GetLogicalDrives();

                // LoadMe, IsLoading is true, code has finished loading when IsLoading is false
                // LoadMe also regenerates the combo box list
                // when regenerating the list, we don't need or want to reset the index to 0
                // because the code has just loaded, and is restoring the selections the
                // user made last time. it ends up overwriting it with 0 instead of their selection
                // so to get around this, we can only set back to 0 if IsLoading is false.

                foreach (string drive in drives)
                {
                    // A drive must both match a type in driveTypeFilter and pass IsUSBOrFirewire.
                    // GetDriveType receives the full root string, while IsUSBOrFirewire receives
                    // only its letter.
                    if ((driveTypeFilter.Contains(Drive.GetDriveType(driveLetter: drive)) && Drive.IsUSBOrFirewire(drive[0]))) //get specific device type custom method. the getdrivetype.
                    {
                        // GetLogicalDrives returns entries such as "E:\", and only "E:" is kept,
                        // matching the two-character MaxLength of the combo.
                        cboDriveLetter.Items.Add(drive.Substring(0, 2));

                        // The letter is compared after upper-casing, so "e" matches "E:\".
                        if (drive.Substring(0, 1) == selectedLetter.ToUpper() && !isLoading)
                        {
                            // Setting SelectedIndex raises cboDriveLetter_SelectedIndexChanged,
                            // which also runs CheckNTFSVolume and sets HasChanged before the
                            // explicit call below.
                            cboDriveLetter.SelectedIndex = cboDriveLetter.Items.Count - 1;
                            CheckNTFSVolume(drive);
                        }
                    }
                }
            }
            #endregion

            // When nothing was selected, the warning is cleared. The requested letter is then
            // shown as text even if it was not found; if no letter was requested, the first
            // detected drive is picked, but only outside loading.
            if (cboDriveLetter.SelectedIndex == -1)
            {
                // Passing null hides the warning and enables both NTFS checkboxes. For example, a
                // requested "f" that is not attached then shows as the text "F:" with no NTFS
                // warning.
                CheckNTFSVolume(null);
                if (!String.IsNullOrEmpty(selectedLetter))
                    cboDriveLetter.Text = selectedLetter.ToUpper() + ":";
                else if (cboDriveLetter.Items.Count > 0 && !isLoading)
                    cboDriveLetter.SelectedIndex = 0;
            }

            // if there are 0 items, show a message box to inform them no device found.
            if (cboDriveLetter.Items.Count == 0 & showPopupIfNoDevices)
                MessageBox.Show(lsNoDrivesFound);

            // Once set, switching to the local option no longer triggers its own detection pass.
            hasAutodetected = true;
        }

        /// <summary>
        /// This switches all local options together. It re-enables the NTFS checkboxes even on a
        /// non-NTFS volume until CheckNTFSVolume runs again.
        /// </summary>
        private void EnableLocalControls(bool value)
        {
            // Layout is suspended so that the eight Enabled changes do not each trigger a
            // relayout.
            this.SuspendLayout();
            lblDrive.Enabled = value;
            lblPath.Enabled = value;
            driveLetterFlowLayoutPanel.Enabled = value;
            pathOnDriveFlowLayoutPanel.Enabled = value;
            chkEject.Enabled = value;
            chkNTFSCompression.Enabled = value;
            chkNTFSEncryption.Enabled = value;
            chkReassignDriveLetter.Enabled = value;
            // false resumes layout without forcing an immediate layout pass.
            this.ResumeLayout(false);
        }
        #endregion
        #region Event handlers

        /// <summary>
        /// Fires both for user picks and for SelectedIndex changes made in PopulateCombobox.
        /// </summary>
        private void cboDriveLetter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Exit method if combo box an options are empty.
            if (cboDriveLetter.SelectedItem == null)
                return;

            CheckNTFSVolume(cboDriveLetter.SelectedItem.ToString());
            HasChanged = true;
        }

        private void txtLocalPath_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void chkEject_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void txtUNCPath_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Fires on both check and uncheck, so the UNC row follows the radio. The designer starts
        /// these three controls disabled to match radLocal being checked.
        /// </summary>
        private void radRemote_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            lblUNC.Enabled = radRemote.Checked;
            this.txtUNCPath.Enabled = radRemote.Checked;
            this.browseUNCButton.Enabled = radRemote.Checked;
        }

        /// <summary>
        /// Also fires when radRemote is checked, because the two radios are exclusive, and that
        /// call disables the local controls.
        /// </summary>
        private void radLocal_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            EnableLocalControls(radLocal.Checked);

            // Detection runs only the first time local is chosen and only if LoadMe has not
            // already populated the list.
            if (radLocal.Checked && !hasAutodetected)
                PopulateCombobox(String.Empty, false, false);
        }

        /// <summary>
        /// The form is disposed after use, whether or not OK was chosen.
        /// </summary>
        private void btnInsertVariable_Click(object sender, EventArgs e)
        {
            WelmeVio.BA.BackupJobs.InsertVariableForm f = new WelmeVio.BA.BackupJobs.InsertVariableForm(true, true);
            if (f.ShowDialog() == DialogResult.OK)
            {
                // A caret at position 0 usually means the box was never focused, so the variable
                // is appended at the end instead of being prefixed.
                if (txtLocalPath.SelectionStart == 0)
                    txtLocalPath.SelectionStart = txtLocalPath.Text.Length;

                txtLocalPath.InsertText(f.Variable);
            }
            f.Dispose();
        }

        /// <summary>
        /// Shared handler wired in InitializeComponent to chkEject, chkReassignDriveLetter,
        /// txtLocalPath and the combo's SelectionChangeCommitted.
        /// </summary>
        private void control_Changed(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void browseUNCButton_Click(object sender, EventArgs e)
        {
            // The selected path is read from f.Path right after Show returns.
            FolderBrowser f = new FolderBrowser(SpecialFolderType.Network, "Please select the path to your removable hard drive.");
            f.Show(this);
            // An empty path means the browser was cancelled.
            if (f.Path != String.Empty)
            {
                // A trailing backslash is added if missing, as the validator's
                // ConvertToEndWithSlash would do.
                txtUNCPath.Text = f.Path.EndsWith("\\") ? f.Path : f.Path + "\\";
                txtUNCPath.SelectionStart = f.Path.Length + 1;
            }
        }

        /// <summary>
        /// Uses the combo text as the preferred letter and asks for the popup when no drive is
        /// found.
        /// </summary>
        private void detectButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Failures of the device rescan are ignored, and the drive list is still rebuilt
                // from whatever is visible.
                Devcon.Rescan();
            }
            catch { }

            // The current letter is kept as the preferred selection. "E:" is trimmed to "E" before
            // matching.
            PopulateCombobox(cboDriveLetter.Text.TrimEnd(':'), true, false);
        }

        /// <summary>
        /// The browser starts from the drive letter in the combo, for example "E:".
        /// </summary>
        private void btnBrowseLocal_Click(object sender, EventArgs e)
        {
            FolderBrowser f = new FolderBrowser(cboDriveLetter.Text, "Please select the path to your removable hard drive.");
            f.Show(this);
            if (f.Path != String.Empty)
            {
                // The first two characters, for example "E:", are dropped so that only the folder
                // part lands in the path box. The drive letter comes from the combo.
                string folderPath = f.Path.Substring(2);
                // For example, "E:\Data" becomes "\Data\".
                this.txtLocalPath.Text = folderPath.EndsWith("\\") ? folderPath : folderPath + "\\";
                this.txtLocalPath.SelectionStart = f.Path.Length + 1;
            }
        }

        /// <summary>
        /// TextUpdate fires as the user types. The typed text, such as "F:", goes to
        /// CheckNTFSVolume, which reads only its first character.
        /// </summary>
        private void cboDriveLetter_TextUpdate(object sender, EventArgs e)
        {
            CheckNTFSVolume(this.cboDriveLetter.Text);
            HasChanged = true;
        }

        private void chkNTFSCompression_CheckedChanged(object sender, EventArgs e)
        {
            // Compression and encryption are mutually exclusive. Clearing the other box raises its
            // handler with Checked false, so the two handlers do not loop.
            if (this.chkNTFSCompression.Checked)
                chkNTFSEncryption.Checked = false;
            HasChanged = true;
        }

        private void chkNTFSEncryption_CheckedChanged(object sender, EventArgs e)
        {
            if (chkNTFSEncryption.Checked)
                chkNTFSCompression.Checked = false;
            HasChanged = true;
        }

        /// <summary>
        /// Runs the base DoAutoResize whenever the table's size changes, for example when rows are
        /// hidden or shown.
        /// </summary>
        private void tableLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            DoAutoResize();
        }

        #endregion

        /// <summary>
        /// Adjusts visibility and layout for the hosting screen. The Restore and Recovery screens
        /// always hide the NTFS, eject and reassign options, whatever the pool allows. The other
        /// screens show the NTFS options only as the setting permits.
        /// </summary>
        void IRunInDestinationUIContext.SetDestinationUIContextKind(DestinationUIContextKind destinationUIContextKind)
        {
            // Any kind not listed leaves visibility and layout unchanged.
            switch (destinationUIContextKind)
            {
                // Shows every option the pool allows, removes the left padding and lets the
                // control size itself from its content.
                case DestinationUIContextKind.Backup:
                    {
                        //Backup dialog
                        this.lblWhere.Visible = true;
                        this.chkEject.Visible = true;
                        this.chkReassignDriveLetter.Visible = true;
                        this.chkNTFSEncryption.Visible = setting.AllowsNTFSEncryption;
                        this.chkNTFSCompression.Visible = setting.AllowsNTFSCompression;
                        this.btnInsertVariable.Visible = true;
                        var padding = this.Padding;
                        padding.Left = 0;
                        this.Padding = padding;

                        this.Dock = DockStyle.None;
                        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                        this.tableLayoutPanel1.Dock = DockStyle.Top;
                    }
                    break;
                // Hides the location choice and the eject and reassign options. Unlike Backup,
                // padding and docking are left unchanged.
                case DestinationUIContextKind.BackupSimplified:
                    {
                        //BackupSimplified dialog
                        this.lblWhere.Visible = false;
                        this.radLocal.Visible = false;
                        this.radRemote.Visible = false;
                        this.flowLayoutPanelWithRemoteControls.Visible = false;

                        this.chkEject.Visible = false;
                        this.chkReassignDriveLetter.Visible = false;
                        this.chkNTFSEncryption.Visible = setting.AllowsNTFSEncryption;
                        this.chkNTFSCompression.Visible = setting.AllowsNTFSCompression;
                        this.btnInsertVariable.Visible = true;

                        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    }
                    break;
                // Both kinds share the same block: editing is limited to location, drive and path.
                case DestinationUIContextKind.Restore:
                case DestinationUIContextKind.Recovery:
                    {
                        //Restore wizard
                        //Recovery assist wizard
                        this.lblWhere.Visible = false;
                        this.chkEject.Visible = false;
                        this.chkReassignDriveLetter.Visible = false;
                        this.chkNTFSEncryption.Visible = false;
                        this.chkNTFSCompression.Visible = false;
                        this.btnInsertVariable.Visible = false;
                        var padding = this.Padding;
                        // The left padding is taken from the control's own Left, so its content
                        // lines up with where it sits in the restore layouts.
                        padding.Left = this.Left;
                        this.Padding = padding;
                        this.Dock = DockStyle.Top;
                        // GrowOnly stops the control from shrinking below its current size once
                        // options are hidden.
                        this.AutoSizeMode = AutoSizeMode.GrowOnly;
                        this.tableLayoutPanel1.Dock = DockStyle.Top;
                    }
                    break;
                // This case matches BackupSimplified, hiding the location choice so that only the
                // local drive and path are edited.
                case DestinationUIContextKind.WFHTemplateApply:
                        // Same settings as BackupSimplified, with padding and docking left as they
                        // are.
                        this.lblWhere.Visible = false;
                        this.radLocal.Visible = false;
                        this.radRemote.Visible = false;
                        this.flowLayoutPanelWithRemoteControls.Visible = false;

                        this.chkEject.Visible = false;
                        this.chkReassignDriveLetter.Visible = false;
                        this.chkNTFSEncryption.Visible = setting.AllowsNTFSEncryption;
                        this.chkNTFSCompression.Visible = setting.AllowsNTFSCompression;
                        this.btnInsertVariable.Visible = true;

                        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    break;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Created in InitializeComponent, passed to the cboDriveLetter constructor and disposed in
        /// Dispose.
        /// </summary>
        private IContainer components;

        private Label nonNTFSWarningLabel;
        private CortexButton browseUNCButton;
        private Label lblWhere;
        private TextBoxWithValidator txtUNCPath;
        private Label lblUNC;
        private RadioButton radRemote;
        private FlowLayoutPanel flowLayoutPanelWithRemoteControls;
        private TableLayoutPanel tableLayoutPanel1;
        private CheckBox chkNTFSEncryption;
        private CheckBox chkReassignDriveLetter;
        private CheckBox chkNTFSCompression;
        private RadioButton radLocal;
        private Label lblDrive;
        private FlowLayoutPanel pathOnDriveFlowLayoutPanel;
        /// <summary>
        /// Validated with RequireContent and ConvertToEndWithSlash, and starts as "\" in the
        /// designer.
        /// </summary>
        private TextBoxWithInsert txtLocalPath;
        private CortexButton btnBrowseLocal;
        private CortexButton btnInsertVariable;
        private Label lblPath;
        private CheckBox chkEject;
        private FlowLayoutPanel driveLetterFlowLayoutPanel;
        /// <summary>
        /// The designer sets MaxLength to 2, so typed text is limited to a letter and a colon, such
        /// as "E:".
        /// </summary>
        private ComboBoxWithValidator cboDriveLetter;
        private CortexButton detectButton;

        /// <summary>
        /// Only components held by the container are disposed here. Child controls are released by
        /// the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components exists only after InitializeComponent has run, hence the null check.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a two-column table with these rows: 0 local radio, 1 drive letter, 2 path, 3
        /// eject, 4 reassign (left out when DisallowReassigningDriveLetter is set), 5 compression,
        /// 6 encryption, 7 remote radio, 8 UNC row. It also configures the validators and leaves
        /// the whole control disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblWhere = new System.Windows.Forms.Label();
            this.lblUNC = new System.Windows.Forms.Label();
            this.radRemote = new System.Windows.Forms.RadioButton();
            this.nonNTFSWarningLabel = new System.Windows.Forms.Label();
            this.browseUNCButton = new CortexButton();
            this.flowLayoutPanelWithRemoteControls = new System.Windows.Forms.FlowLayoutPanel();
            this.txtUNCPath = new TextBoxWithValidator();
            this.driveLetterFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.cboDriveLetter = new ComboBoxWithValidator(this.components);
            this.detectButton = new CortexButton();
            this.chkEject = new System.Windows.Forms.CheckBox();
            this.lblPath = new System.Windows.Forms.Label();
            this.pathOnDriveFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.txtLocalPath = new TextBoxWithInsert();
            this.btnBrowseLocal = new CortexButton();
            this.btnInsertVariable = new CortexButton();
            this.lblDrive = new System.Windows.Forms.Label();
            this.radLocal = new System.Windows.Forms.RadioButton();
            this.chkNTFSCompression = new System.Windows.Forms.CheckBox();
            this.chkReassignDriveLetter = new System.Windows.Forms.CheckBox();
            this.chkNTFSEncryption = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanelWithRemoteControls.SuspendLayout();
            this.driveLetterFlowLayoutPanel.SuspendLayout();
            this.pathOnDriveFlowLayoutPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblWhere
            // 
            this.lblWhere.AutoSize = true;
            this.lblWhere.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblWhere.Location = new System.Drawing.Point(1, 0);
            this.lblWhere.Name = "lblWhere";
            this.lblWhere.Size = new System.Drawing.Size(198, 13);
            this.lblWhere.TabIndex = 0;
            this.lblWhere.Text = "Where are your hard drives connected?";
            // 
            // lblUNC
            // 
            this.lblUNC.AutoSize = true;
            this.lblUNC.Enabled = false;
            this.lblUNC.Location = new System.Drawing.Point(15, 6);
            this.lblUNC.Margin = new System.Windows.Forms.Padding(15, 6, 0, 3);
            this.lblUNC.Name = "lblUNC";
            this.lblUNC.Size = new System.Drawing.Size(97, 13);
            this.lblUNC.TabIndex = 1;
            this.lblUNC.Text = "UNC path to drive:";
            // 
            // radRemote
            // 
            this.radRemote.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.radRemote, 2);
            this.radRemote.Location = new System.Drawing.Point(3, 177);
            this.radRemote.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
            this.radRemote.Name = "radRemote";
            this.radRemote.Size = new System.Drawing.Size(326, 17);
            this.radRemote.TabIndex = 0;
            this.radRemote.Text = "Remotely - to another computer, and shared over the network";
            this.radRemote.UseVisualStyleBackColor = true;
            this.radRemote.CheckedChanged += new System.EventHandler(this.radRemote_CheckedChanged);
            // 
            // nonNTFSWarningLabel
            // 
            this.nonNTFSWarningLabel.AutoSize = true;
            this.nonNTFSWarningLabel.ForeColor = System.Drawing.Color.Red;
            this.nonNTFSWarningLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.nonNTFSWarningLabel.Location = new System.Drawing.Point(205, 0);
            this.nonNTFSWarningLabel.Name = "nonNTFSWarningLabel";
            this.nonNTFSWarningLabel.Size = new System.Drawing.Size(249, 13);
            this.nonNTFSWarningLabel.TabIndex = 1;
            this.nonNTFSWarningLabel.Text = "Warning: We recommend using NTFS volumes only";
            this.nonNTFSWarningLabel.Visible = false;
            // 
            // browseUNCButton
            // 
            this.browseUNCButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.browseUNCButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.browseUNCButton.Enabled = false;
            this.browseUNCButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.browseUNCButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseUNCButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseUNCButton.Location = new System.Drawing.Point(371, 2);
            this.browseUNCButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.browseUNCButton.Name = "browseUNCButton";
            this.browseUNCButton.Size = new System.Drawing.Size(25, 23);
            this.browseUNCButton.TabIndex = 1;
            this.browseUNCButton.Text = "...";
            this.browseUNCButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.browseUNCButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.browseUNCButton.UseVisualStyleBackColor = true;
            this.browseUNCButton.Click += new System.EventHandler(this.browseUNCButton_Click);
            // 
            // flowLayoutPanelWithRemoteControls
            // 
            this.flowLayoutPanelWithRemoteControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanelWithRemoteControls.AutoSize = true;
            this.flowLayoutPanelWithRemoteControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanelWithRemoteControls, 2);
            this.flowLayoutPanelWithRemoteControls.Controls.Add(this.lblUNC);
            this.flowLayoutPanelWithRemoteControls.Controls.Add(this.txtUNCPath);
            this.flowLayoutPanelWithRemoteControls.Controls.Add(this.browseUNCButton);
            this.flowLayoutPanelWithRemoteControls.Location = new System.Drawing.Point(0, 197);
            this.flowLayoutPanelWithRemoteControls.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelWithRemoteControls.Name = "flowLayoutPanelWithRemoteControls";
            this.flowLayoutPanelWithRemoteControls.Size = new System.Drawing.Size(508, 28);
            this.flowLayoutPanelWithRemoteControls.TabIndex = 17;
            // 
            // txtUNCPath
            // 
            this.txtUNCPath.Enabled = false;
            this.txtUNCPath.Location = new System.Drawing.Point(115, 3);
            this.txtUNCPath.Name = "txtUNCPath";
            this.txtUNCPath.Size = new System.Drawing.Size(250, 21);
            this.txtUNCPath.TabIndex = 0;
            this.txtUNCPath.Validator.Converters.ConvertFromMappedToUNC = true;
            this.txtUNCPath.Validator.Converters.ConvertToEndWithSlash = true;
            this.txtUNCPath.Validator.FieldDescription = "UNC path to drive";
            this.txtUNCPath.Validator.Validators.RequireContent = true;
            this.txtUNCPath.Validator.Validators.RequireNetworkPath = true;
            this.txtUNCPath.Validator.Validators.RequireNonVirtualPath = true;
            this.txtUNCPath.TextChanged += new System.EventHandler(this.txtUNCPath_TextChanged);
            // 
            // driveLetterFlowLayoutPanel
            // 
            this.driveLetterFlowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.driveLetterFlowLayoutPanel.Controls.Add(this.cboDriveLetter);
            this.driveLetterFlowLayoutPanel.Controls.Add(this.detectButton);
            this.driveLetterFlowLayoutPanel.Location = new System.Drawing.Point(90, 23);
            this.driveLetterFlowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.driveLetterFlowLayoutPanel.Name = "driveLetterFlowLayoutPanel";
            this.driveLetterFlowLayoutPanel.Size = new System.Drawing.Size(418, 28);
            this.driveLetterFlowLayoutPanel.TabIndex = 1;
            // 
            // cboDriveLetter
            // 
            this.cboDriveLetter.FormattingEnabled = true;
            this.cboDriveLetter.Location = new System.Drawing.Point(3, 3);
            this.cboDriveLetter.MaxLength = 2;
            this.cboDriveLetter.Name = "cboDriveLetter";
            this.cboDriveLetter.Size = new System.Drawing.Size(65, 21);
            this.cboDriveLetter.TabIndex = 0;
            this.cboDriveLetter.Validator.Converters.ConvertToDriveLetter = true;
            this.cboDriveLetter.Validator.FieldDescription = "Drive letter";
            this.cboDriveLetter.Validator.Validators.RequireContent = true;
            this.cboDriveLetter.Validator.Validators.RequireDriveLetter = true;
            this.cboDriveLetter.SelectedIndexChanged += new System.EventHandler(this.cboDriveLetter_SelectedIndexChanged);
            this.cboDriveLetter.SelectionChangeCommitted += new System.EventHandler(this.control_Changed);
            this.cboDriveLetter.TextUpdate += new System.EventHandler(this.cboDriveLetter_TextUpdate);
            // 
            // detectButton
            // 
            this.detectButton.AutoSize = true;
            this.detectButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.detectButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.detectButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.detectButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.detectButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.detectButton.Location = new System.Drawing.Point(74, 2);
            this.detectButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.detectButton.MinimumSize = new System.Drawing.Size(75, 0);
            this.detectButton.Name = "detectButton";
            this.detectButton.Size = new System.Drawing.Size(75, 23);
            this.detectButton.TabIndex = 1;
            this.detectButton.Text = "&Detect";
            this.detectButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.detectButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.detectButton.UseVisualStyleBackColor = true;
            this.detectButton.Click += new System.EventHandler(this.detectButton_Click);
            // 
            // chkEject
            // 
            this.chkEject.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chkEject, 2);
            this.chkEject.Location = new System.Drawing.Point(16, 82);
            this.chkEject.Margin = new System.Windows.Forms.Padding(16, 3, 3, 3);
            this.chkEject.Name = "chkEject";
            this.chkEject.Size = new System.Drawing.Size(312, 17);
            this.chkEject.TabIndex = 4;
            this.chkEject.Text = "Safely eject the hard drive after the backup has completed ";
            this.chkEject.UseVisualStyleBackColor = true;
            this.chkEject.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(15, 57);
            this.lblPath.Margin = new System.Windows.Forms.Padding(15, 6, 0, 0);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(75, 13);
            this.lblPath.TabIndex = 3;
            this.lblPath.Text = "Path on drive:";
            // 
            // pathOnDriveFlowLayoutPanel
            // 
            this.pathOnDriveFlowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pathOnDriveFlowLayoutPanel.AutoSize = true;
            this.pathOnDriveFlowLayoutPanel.Controls.Add(this.txtLocalPath);
            this.pathOnDriveFlowLayoutPanel.Controls.Add(this.btnBrowseLocal);
            this.pathOnDriveFlowLayoutPanel.Controls.Add(this.btnInsertVariable);
            this.pathOnDriveFlowLayoutPanel.Location = new System.Drawing.Point(90, 51);
            this.pathOnDriveFlowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.pathOnDriveFlowLayoutPanel.Name = "pathOnDriveFlowLayoutPanel";
            this.pathOnDriveFlowLayoutPanel.Size = new System.Drawing.Size(418, 28);
            this.pathOnDriveFlowLayoutPanel.TabIndex = 2;
            // 
            // txtLocalPath
            // 
            this.txtLocalPath.Location = new System.Drawing.Point(3, 3);
            this.txtLocalPath.Name = "txtLocalPath";
            this.txtLocalPath.Size = new System.Drawing.Size(250, 21);
            this.txtLocalPath.TabIndex = 0;
            this.txtLocalPath.Text = "\\";
            this.txtLocalPath.Validator.Converters.ConvertToEndWithSlash = true;
            this.txtLocalPath.Validator.FieldDescription = "Path on drive";
            this.txtLocalPath.Validator.Validators.RequireContent = true;
            this.txtLocalPath.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // btnBrowseLocal
            // 
            this.btnBrowseLocal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.btnBrowseLocal.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnBrowseLocal.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnBrowseLocal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowseLocal.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBrowseLocal.Location = new System.Drawing.Point(259, 2);
            this.btnBrowseLocal.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.btnBrowseLocal.Name = "btnBrowseLocal";
            this.btnBrowseLocal.Size = new System.Drawing.Size(25, 23);
            this.btnBrowseLocal.TabIndex = 1;
            this.btnBrowseLocal.Text = "...";
            this.btnBrowseLocal.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnBrowseLocal.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBrowseLocal.UseVisualStyleBackColor = true;
            this.btnBrowseLocal.Click += new System.EventHandler(this.btnBrowseLocal_Click);
            // 
            // btnInsertVariable
            // 
            this.btnInsertVariable.AutoSize = true;
            this.btnInsertVariable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.btnInsertVariable.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnInsertVariable.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnInsertVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInsertVariable.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnInsertVariable.Location = new System.Drawing.Point(290, 2);
            this.btnInsertVariable.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.btnInsertVariable.Name = "btnInsertVariable";
            this.btnInsertVariable.Size = new System.Drawing.Size(113, 23);
            this.btnInsertVariable.TabIndex = 2;
            this.btnInsertVariable.Text = "&Insert variable...";
            this.btnInsertVariable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnInsertVariable.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInsertVariable.UseVisualStyleBackColor = true;
            this.btnInsertVariable.Click += new System.EventHandler(this.btnInsertVariable_Click);
            // 
            // lblDrive
            // 
            this.lblDrive.AutoSize = true;
            this.lblDrive.Location = new System.Drawing.Point(15, 29);
            this.lblDrive.Margin = new System.Windows.Forms.Padding(15, 6, 0, 0);
            this.lblDrive.Name = "lblDrive";
            this.lblDrive.Size = new System.Drawing.Size(65, 13);
            this.lblDrive.TabIndex = 2;
            this.lblDrive.Text = "Drive letter:";
            // 
            // radLocal
            // 
            this.radLocal.AutoSize = true;
            this.radLocal.Checked = true;
            this.tableLayoutPanel1.SetColumnSpan(this.radLocal, 2);
            this.radLocal.Location = new System.Drawing.Point(3, 3);
            this.radLocal.Name = "radLocal";
            this.radLocal.Size = new System.Drawing.Size(183, 17);
            this.radLocal.TabIndex = 1;
            this.radLocal.TabStop = true;
            this.radLocal.Text = "Locally - directly to this computer";
            this.radLocal.UseVisualStyleBackColor = true;
            this.radLocal.CheckedChanged += new System.EventHandler(this.radLocal_CheckedChanged);
            // 
            // chkNTFSCompression
            // 
            this.chkNTFSCompression.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chkNTFSCompression, 2);
            this.chkNTFSCompression.Location = new System.Drawing.Point(16, 125);
            this.chkNTFSCompression.Margin = new System.Windows.Forms.Padding(16, 3, 3, 3);
            this.chkNTFSCompression.Name = "chkNTFSCompression";
            this.chkNTFSCompression.Size = new System.Drawing.Size(155, 17);
            this.chkNTFSCompression.TabIndex = 6;
            this.chkNTFSCompression.Text = "Turn on NTFS Compression";
            this.chkNTFSCompression.UseVisualStyleBackColor = true;
            this.chkNTFSCompression.CheckedChanged += new System.EventHandler(this.chkNTFSCompression_CheckedChanged);
            // 
            // chkReassignDriveLetter
            // 
            this.chkReassignDriveLetter.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chkReassignDriveLetter, 2);
            this.chkReassignDriveLetter.Location = new System.Drawing.Point(16, 102);
            this.chkReassignDriveLetter.Margin = new System.Windows.Forms.Padding(16, 0, 3, 3);
            this.chkReassignDriveLetter.Name = "chkReassignDriveLetter";
            this.chkReassignDriveLetter.Size = new System.Drawing.Size(351, 17);
            this.chkReassignDriveLetter.TabIndex = 5;
            this.chkReassignDriveLetter.Text = "Back up to my prepared media, even if it is at the wrong drive letter";
            this.chkReassignDriveLetter.UseVisualStyleBackColor = true;
            this.chkReassignDriveLetter.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // chkNTFSEncryption
            // 
            this.chkNTFSEncryption.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chkNTFSEncryption, 2);
            this.chkNTFSEncryption.Location = new System.Drawing.Point(16, 145);
            this.chkNTFSEncryption.Margin = new System.Windows.Forms.Padding(16, 0, 3, 3);
            this.chkNTFSEncryption.Name = "chkNTFSEncryption";
            this.chkNTFSEncryption.Size = new System.Drawing.Size(317, 17);
            this.chkNTFSEncryption.TabIndex = 7;
            this.chkNTFSEncryption.Text = "Turn on NTFS Encryption (incompatible with ASR restoration)";
            this.chkNTFSEncryption.UseVisualStyleBackColor = true;
            this.chkNTFSEncryption.CheckedChanged += new System.EventHandler(this.chkNTFSEncryption_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 418F));
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanelWithRemoteControls, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.radRemote, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.chkNTFSEncryption, 0, 6);
            if (!setting.DisallowReassigningDriveLetter)
                this.tableLayoutPanel1.Controls.Add(this.chkReassignDriveLetter, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.chkNTFSCompression, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.radLocal, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblDrive, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.pathOnDriveFlowLayoutPanel, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblPath, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.chkEject, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.driveLetterFlowLayoutPanel, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 15);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 9;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(508, 225);
            this.tableLayoutPanel1.TabIndex = 17;
            this.tableLayoutPanel1.SizeChanged += new System.EventHandler(this.tableLayoutPanel1_SizeChanged);
            // 
            // HardDrivePoolOptionsControl
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.nonNTFSWarningLabel);
            this.Controls.Add(this.lblWhere);
            this.Enabled = false;
            this.Name = "HardDrivePoolOptionsControl";
            this.Size = new System.Drawing.Size(512, 240);
            this.flowLayoutPanelWithRemoteControls.ResumeLayout(false);
            this.flowLayoutPanelWithRemoteControls.PerformLayout();
            this.driveLetterFlowLayoutPanel.ResumeLayout(false);
            this.driveLetterFlowLayoutPanel.PerformLayout();
            this.pathOnDriveFlowLayoutPanel.ResumeLayout(false);
            this.pathOnDriveFlowLayoutPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
