/*
 * Edits the BitLocker key location and encryption password of a BitLockerDestination. LoadMe
 * copies the stored drive path and password into the combo box and both password boxes. ValidateMe
 * checks the password pair and then the base field validators, and SaveMe writes the combo text
 * and password back into the destination. PopulateCombobox builds the drive list from logical
 * drives that pass the type filter and are on USB or FireWire; it runs on load and from the Detect
 * button. SetDestinationUIContextKind decides whether the confirmation box is shown and checked,
 * and the change handlers set HasChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Validation;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Globalization;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BitLocker
{
    [SettingContext("BitLocker options, used in the wizard and when editing a BitLocker-enabled job", "Exthdd_set.jpg")]
    public sealed class BitLockerOptionsControl : AutosizingSettingContainer, ISaveLoadableEndPoint, IRunInDestinationUIContext
    {
        /// <summary>
        /// The default is true, so confirmation is required until a destination context says
        /// otherwise.
        /// </summary>
        bool confirmPassword = true;

        /// <summary>
        /// Shown in both password boxes when hidePassword is set. SaveMe treats an unchanged
        /// placeholder as "keep the stored password".
        /// </summary>
        static readonly string dummyPassword = "{60E8E1A32B45}";

        /// <summary>
        /// The destination given to the constructor. LoadMe reads the key path and password from
        /// it, and SaveMe sets both on it.
        /// </summary>
        BitLockerDestination bitLockerDest;

        /// <summary>
        /// Drive types that PopulateCombobox accepts; the DriveTypeFilter property exposes this
        /// same list.
        /// </summary>
        List<DriveType> driveTypeFilter;

        /// <summary>
        /// Each path follows a control name and property chain that InitializeComponent sets, such
        /// as txtBitLockerPasswordConfirm.Validator.FieldDescription, and each default equals the
        /// designer's text for that property.
        /// </summary>
        [TargetedLocalizedSetting(new string[] { "txtBitLockerPasswordConfirm", "Validator", "FieldDescription" })]
        static string lsTxtBitLockerPasswordConfirmValidatorFieldDescription = "Password";
        [TargetedLocalizedSetting(new string[] { "labelConfirm", "Text" })]
        static string lsLabelConfirmText = "Confirm password:";
        [TargetedLocalizedSetting(new string[] { "labelTitleBitLockerPassword", "Text" })]
        static string lsLabelTitleBitLockerPasswordText = "Password for encrypted backup drive:";
        [TargetedLocalizedSetting(new string[] { "txtBitLockerPassword", "Validator", "FieldDescription" })]
        static string lsTxtBitLockerPasswordValidatorFieldDescription = "Password";
        [TargetedLocalizedSetting(new string[] { "labelPasswordDescription", "Text" })]
        static string lsLabelPasswordDescriptionText = "Password can be used for manual restore and recovery.";
        [TargetedLocalizedSetting(new string[] { "lblPassword", "Text" })]
        static string lsLblPasswordText = "Password:";
        [TargetedLocalizedSetting(new string[] { "cboDriveLetter", "Validator", "FieldDescription" })]
        static string lsCboDriveLetterValidatorFieldDescription = "Drive letter";
        [TargetedLocalizedSetting(new string[] { "lblWhere", "Text" })]
        static string lsLblWhereText = "BitLocker encryption key location:";
        [TargetedLocalizedSetting(new string[] { "lblDrive", "Text" })]
        static string lsLblDriveText = "Drive letter:";
        [TargetedLocalizedSetting(new string[] { "detectButton", "Text" })]
        static string lsDetectButtonText = "&Detect";

        /// <summary>
        /// Used by ToExpandableControl as a format string, with the destination's short description
        /// as argument {0}.
        /// </summary>
        [LocalizedSetting]
        static string lsOptionsTitle = "BitLocker options";
        [LocalizedSetting]
        static string lsNoDrivesFound = "No USB or Firewire external drives were detected.\n\nPlease ensure it is plugged in, and assigned a valid drive letter.\n\nIf you are using an eSata device, you will need to manually type in its drive letter.";

        /// <summary>
        /// When true, LoadMe shows dummyPassword instead of the stored password, and SaveMe leaves
        /// the stored password alone unless the box text differs from it.
        /// </summary>
        bool hidePassword;

        /// <summary>
        /// Fields are set before InitializeComponent, and LocalizeControl runs after it because it
        /// is passed this control once its child controls exist. With hidePassword at its default
        /// of false, the real stored password is loaded into the boxes.
        /// </summary>
        public BitLockerOptionsControl(BitLockerDestination setting, bool hidePassword = false)
        {
            bitLockerDest = setting;
            this.hidePassword = hidePassword;
            // By default, both fixed and removable drives are listed, as long as they are also USB
            // or FireWire.
            driveTypeFilter = new List<DriveType> ( );
            driveTypeFilter.Add(DriveType.Fixed);
            driveTypeFilter.Add(DriveType.Removable);

            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(BitLockerOptionsControl));
        }

        #region Properties

        public IList<DriveType> DriveTypeFilter
        {
            get
            {
                return driveTypeFilter;
            }

            set
            {
                // The same list is cleared and refilled, so a reference returned by the getter
                // stays current. Setting null leaves the filter empty, and then no drive is
                // listed.
                driveTypeFilter.Clear();
                if (value != null)
                {
                    driveTypeFilter.AddRange ( value );
                }
            }
        }

        public DriveLetter DriveLetter
        {
            // Only the first character is used, so "E:" gives E. Blank text gives
            // DriveLetter.None.
            get { return string.IsNullOrWhiteSpace(cboDriveLetter.Text) ? DriveLetter.None : new DriveLetter(cboDriveLetter.Text[0]); }
        }

        #endregion

        #region Public Methods

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            // The default title has no {0}, so the short description appears only if a localized
            // title includes it.
            return ExpandableSettingControl.Create ( this, string.Format ( lsOptionsTitle, bitLockerDest.UI_DescriptionShort ), true, PositionPriority.Neutral, helpLink);
        }

        #endregion

        #region ISaveLoadable Members

        /// <summary>
        /// The password check gets both box texts and confirmPassword, which
        /// SetDestinationUIContextKind sets. If the password fails, disableBypass is set and false
        /// is returned even when base passes. If only base fails, false is returned and this method
        /// leaves disableBypass unchanged.
        /// </summary>
        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            bool success = true;

            if (!EncryptionPasswordValidator.ValidateEncryptionPassword(txtBitLockerPassword.Text, txtBitLockerPasswordConfirm.Text, confirmPassword, errorStringList))
            {
                disableBypass = true;
                success = false;
            }

            // base.ValidateMe is called even after a password failure, so all field errors are
            // collected in one pass.
            return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass) && success;
        }

        #endregion

        #region ISaveLoadable Members

        public override void LoadMe()
        {
            // The designer creates the control disabled, so it stays disabled until the first
            // load.
            Enabled = true;
            base.LoadMe();

            // With an empty path, PopulateCombobox gets "" and isLoading true. No item is matched,
            // the empty letter skips the text branch, and isLoading blocks the first-drive
            // fallback, so the combo stays unselected.
            if (bitLockerDest.ExternalUSBKeyDrivePath.IsEmpty)
            {
                PopulateCombobox(string.Empty, false, true);
            }
            else
            {
                cboDriveLetter.Text = bitLockerDest.ExternalUSBKeyDrivePath.LogicalPath.Substring(2); // Skip ':'
                // SaveMe stores paths like "E:\", so this passes just "E". isLoading prevents
                // auto-selecting another drive.
                PopulateCombobox(bitLockerDest.ExternalUSBKeyDrivePath.LogicalPath.Substring(0, 1), false, true);
            }

            // Both boxes get the same value so that confirmation matches before the user edits
            // anything.
            txtBitLockerPassword.Text = txtBitLockerPasswordConfirm.Text = hidePassword ? dummyPassword : bitLockerDest.EncryptionPasswordOrEmpty;
        }

        /// <summary>
        /// The destination is updated before base.SaveMe runs.
        /// </summary>
        public override void SaveMe()
        {
            if (string.IsNullOrWhiteSpace(cboDriveLetter.Text))
            {
                bitLockerDest.ExternalUSBKeyDrivePath = Path.Empty;
            }
            else
            {
                // Trimming and then appending gives exactly one trailing backslash: both "E:" and
                // "E:\" become "E:\".
                bitLockerDest.ExternalUSBKeyDrivePath = Path.FromString(cboDriveLetter.Text.TrimEnd('\\') + "\\");
            }

            // An untouched placeholder is never saved as the password.
            if (!hidePassword || txtBitLockerPassword.Text != dummyPassword)
            {
                // With hidePassword false, the box text is stored as it is, placeholder check or
                // not.
                bitLockerDest.SetEncryptionPassword(txtBitLockerPassword.Text);
            }

            base.SaveMe();
        }

        #endregion

        #region IRunInDestinationUIContext Members

        /// <summary>
        /// Example: Backup or BackupSimplified gives true, so the label and box are visible and
        /// enabled and ValidateMe passes true. Any other kind hides and disables them and passes
        /// false.
        /// </summary>
        void IRunInDestinationUIContext.SetDestinationUIContextKind(DestinationUIContextKind destinationUIContextKind)
        {
            // The confirmation box is shown and checked only where a backup job's destination is
            // set up (the full and the simplified backup contexts).
            confirmPassword = destinationUIContextKind == DestinationUIContextKind.Backup || destinationUIContextKind == DestinationUIContextKind.BackupSimplified;
            labelConfirm.Visible =
                txtBitLockerPasswordConfirm.Visible =
                txtBitLockerPasswordConfirm.Enabled = confirmPassword;
        }

        #endregion

        /// <summary>
        /// Example: drives "C:\" and "E:\", where only E is a USB fixed drive; selectedLetter "e",
        /// isLoading false. Items become ["E:"] and index 0 is selected. With selectedLetter "F",
        /// nothing matches and the text becomes "F:".
        /// </summary>
        void PopulateCombobox(string selectedLetter, bool showPopupIfNoDevices, bool isLoading)
        {
            cboDriveLetter.Items.Clear();

            // In support mode, enumeration is skipped and the list stays empty.
            if (!BasicPreferences.SupportMode)
            {
                // Each entry has the form "C:\", so s[0] is the letter and Substring(0, 2) is
                // "C:".
                string[] logicalDrives = Environment.GetLogicalDrives();
                foreach (string s in logicalDrives)
                {
                    if(driveTypeFilter.Contains(Drive.GetDriveType(s)) && Drive.IsUSBOrFirewire(s[0]))
                    {
                        cboDriveLetter.Items.Add(s.Substring(0, 2));
                        // Items are "E:", taken from "E:\". Matching is case-insensitive, and
                        // nothing is auto-selected while loading.
                        if (s.Substring(0, 1) == selectedLetter.ToUpper() && !isLoading)
                        {
                            // Selecting raises SelectedIndexChanged, and its handler sets
                            // HasChanged because the selected item is not null.
                            cboDriveLetter.SelectedIndex = cboDriveLetter.Items.Count - 1;
                        }
                    }
                }
            }

            // With no match, the requested letter is kept as text even if that drive is absent.
            // Otherwise, the first detected drive is chosen, except while loading.
            if (cboDriveLetter.SelectedIndex == -1)
            {
                if (!string.IsNullOrEmpty(selectedLetter))
                {
                    // Setting Text does not raise TextUpdate, which fires only for user edits, so
                    // this does not mark the settings changed.
                    cboDriveLetter.Text = selectedLetter.ToUpper() + ":";
                }
                else if (cboDriveLetter.Items.Count > 0 && !isLoading)
                {
                    cboDriveLetter.SelectedIndex = 0;
                }
            }

            // Only the Detect button asks for this popup.
            if (cboDriveLetter.Items.Count == 0 & showPopupIfNoDevices)
            {
                // Shown only when no drive passed the filter; in support mode the list is always
                // empty, so the message always appears.
                MessageBox.Show(lsNoDrivesFound);
            }
        }

        #region Local Events

        /// <summary>
        /// Enables or disables every field in the table at once; ResumeLayout(false) does not force
        /// an immediate layout pass.
        /// </summary>
        private void EnableLocalControls ( bool value )
        {
            SuspendLayout();
            tableLayoutPanel1.Enabled = value;
            ResumeLayout(false);
        }

        /// <summary>
        /// Also reached by selections made in PopulateCombobox, not only by the user.
        /// </summary>
        void cboDriveLetter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the items resets the selection. That reset must not mark the settings as
            // changed.
            if (cboDriveLetter.SelectedItem == null)
            {
                return;
            }

            HasChanged = true;
        }

        void chkEject_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Wired to the combo's SelectionChangeCommitted and to both password boxes' TextChanged.
        /// When LoadMe sets the box text, TextChanged also fires and reaches this handler.
        /// </summary>
        void control_Changed(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Unlike loading, isLoading is false here. When the current letter is not found among the
        /// drives, the first detected drive is selected. If no drive passes the filter, the
        /// no-drives message is shown.
        /// </summary>
        void detectButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A failed rescan is ignored, and the list is still rebuilt from the drives
                // currently visible.
                WelmeVio.IO.Devcon.Rescan();
            }
            catch
            {
            }

            // The colon is stripped so the current letter is reselected if that drive is still
            // attached.
            PopulateCombobox(cboDriveLetter.Text.TrimEnd(':'), true, false);
        }

        /// <summary>
        /// TextUpdate fires only when the user edits the combo text, so typing a letter by hand
        /// marks the settings changed.
        /// </summary>
        void cboDriveLetter_TextUpdate(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// The table auto-sizes with GrowAndShrink, so changes such as hiding the confirmation row
        /// resize it, and the outer control follows.
        /// </summary>
        void tableLayoutPanel1_SizeChanged ( object sender, EventArgs e )
        {
            DoAutoResize();
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Disposes the container the combo box was registered with, then lets the base dispose the
        /// child controls.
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
        /// The key location sits in rows 0–1 and the password fields from row 3 on. The confirm
        /// label and box share row 5 alone, so hiding them lets that auto-sized row collapse.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblWhere = new System.Windows.Forms.Label();
            this.cboDriveLetter = new WelmeVio.BA.Windows.Forms.ComboBoxWithValidator(this.components);
            this.detectButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtBitLockerPassword = new WelmeVio.Windows.Forms.Components.TextBoxWithInsert();
            this.labelPasswordDescription = new System.Windows.Forms.Label();
            this.lblDrive = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelTitleBitLockerPassword = new System.Windows.Forms.Label();
            this.txtBitLockerPasswordConfirm = new WelmeVio.Windows.Forms.Components.TextBoxWithInsert();
            this.labelConfirm = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblWhere
            // 
            this.lblWhere.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblWhere, 3);
            this.lblWhere.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblWhere.Location = new System.Drawing.Point(3, 0);
            this.lblWhere.Name = "lblWhere";
            this.lblWhere.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.lblWhere.Size = new System.Drawing.Size(168, 16);
            this.lblWhere.TabIndex = 0;
            this.lblWhere.Text = "BitLocker encryption key location:";
            // 
            // cboDriveLetter
            // 
            this.cboDriveLetter.FormattingEnabled = true;
            this.cboDriveLetter.Location = new System.Drawing.Point(115, 19);
            this.cboDriveLetter.Margin = new System.Windows.Forms.Padding(3, 3, 6, 3);
            this.cboDriveLetter.MaxLength = 2;
            this.cboDriveLetter.Name = "cboDriveLetter";
            this.cboDriveLetter.Size = new System.Drawing.Size(65, 21);
            this.cboDriveLetter.TabIndex = 2;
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
            this.detectButton.BackColor = System.Drawing.Color.FromArgb(0, 240, 240, 240);
            this.detectButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.detectButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.detectButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.detectButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.detectButton.Location = new System.Drawing.Point(189, 18);
            this.detectButton.Margin = new System.Windows.Forms.Padding(3, 2, 30, 3);
            this.detectButton.MinimumSize = new System.Drawing.Size(75, 0);
            this.detectButton.Name = "detectButton";
            this.detectButton.Size = new System.Drawing.Size(75, 23);
            this.detectButton.TabIndex = 3;
            this.detectButton.Text = "&Detect";
            this.detectButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.detectButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.detectButton.UseVisualStyleBackColor = true;
            this.detectButton.Click += new System.EventHandler(this.detectButton_Click);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(15, 78);
            this.lblPassword.Margin = new System.Windows.Forms.Padding(15, 6, 0, 0);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(57, 13);
            this.lblPassword.TabIndex = 6;
            this.lblPassword.Text = "Password:";
            // 
            // txtBitLockerPassword
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.txtBitLockerPassword, 2);
            this.txtBitLockerPassword.Location = new System.Drawing.Point(115, 75);
            this.txtBitLockerPassword.Name = "txtBitLockerPassword";
            this.txtBitLockerPassword.Size = new System.Drawing.Size(250, 21);
            this.txtBitLockerPassword.TabIndex = 7;
            this.txtBitLockerPassword.UseSystemPasswordChar = true;
            this.txtBitLockerPassword.Validator.FieldDescription = "Password";
            this.txtBitLockerPassword.Validator.Validators.RequireContent = true;
            this.txtBitLockerPassword.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // labelPasswordDescription
            // 
            this.labelPasswordDescription.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelPasswordDescription, 2);
            this.labelPasswordDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelPasswordDescription.Location = new System.Drawing.Point(115, 126);
            this.labelPasswordDescription.Name = "labelPasswordDescription";
            this.labelPasswordDescription.Size = new System.Drawing.Size(277, 13);
            this.labelPasswordDescription.TabIndex = 8;
            this.labelPasswordDescription.Text = "Password can be used for manual restore and recovery.";
            // 
            // lblDrive
            // 
            this.lblDrive.AutoSize = true;
            this.lblDrive.Location = new System.Drawing.Point(15, 22);
            this.lblDrive.Margin = new System.Windows.Forms.Padding(15, 6, 0, 0);
            this.lblDrive.Name = "lblDrive";
            this.lblDrive.Size = new System.Drawing.Size(65, 13);
            this.lblDrive.TabIndex = 1;
            this.lblDrive.Text = "Drive letter:";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.lblWhere, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblDrive, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.txtBitLockerPassword, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.detectButton, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblPassword, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.labelTitleBitLockerPassword, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.cboDriveLetter, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.txtBitLockerPasswordConfirm, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.labelPasswordDescription, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.labelConfirm, 0, 5);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 5);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(395, 139);
            this.tableLayoutPanel1.TabIndex = 17;
            this.tableLayoutPanel1.SizeChanged += new System.EventHandler(this.tableLayoutPanel1_SizeChanged);
            // 
            // labelTitleBitLockerPassword
            // 
            this.labelTitleBitLockerPassword.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelTitleBitLockerPassword, 3);
            this.labelTitleBitLockerPassword.ForeColor = System.Drawing.Color.DarkBlue;
            this.labelTitleBitLockerPassword.Location = new System.Drawing.Point(3, 59);
            this.labelTitleBitLockerPassword.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
            this.labelTitleBitLockerPassword.Name = "labelTitleBitLockerPassword";
            this.labelTitleBitLockerPassword.Size = new System.Drawing.Size(190, 13);
            this.labelTitleBitLockerPassword.TabIndex = 5;
            this.labelTitleBitLockerPassword.Text = "Password for encrypted backup drive:";
            // 
            // txtBitLockerPasswordConfirm
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.txtBitLockerPasswordConfirm, 2);
            this.txtBitLockerPasswordConfirm.Location = new System.Drawing.Point(115, 102);
            this.txtBitLockerPasswordConfirm.Name = "txtBitLockerPasswordConfirm";
            this.txtBitLockerPasswordConfirm.Size = new System.Drawing.Size(250, 21);
            this.txtBitLockerPasswordConfirm.TabIndex = 10;
            this.txtBitLockerPasswordConfirm.UseSystemPasswordChar = true;
            this.txtBitLockerPasswordConfirm.Validator.FieldDescription = "Password";
            this.txtBitLockerPasswordConfirm.Validator.Validators.RequireContent = true;
            this.txtBitLockerPasswordConfirm.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // labelConfirm
            // 
            this.labelConfirm.AutoSize = true;
            this.labelConfirm.Location = new System.Drawing.Point(15, 105);
            this.labelConfirm.Margin = new System.Windows.Forms.Padding(15, 6, 0, 0);
            this.labelConfirm.Name = "labelConfirm";
            this.labelConfirm.Size = new System.Drawing.Size(97, 13);
            this.labelConfirm.TabIndex = 9;
            this.labelConfirm.Text = "Confirm password:";
            // 
            // BitLockerOptionsControl
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Enabled = false;
            this.Name = "BitLockerOptionsControl";
            this.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.Size = new System.Drawing.Size(398, 144);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private WelmeVio.Windows.Forms.Components.TextBoxWithInsert txtBitLockerPasswordConfirm;
        private System.Windows.Forms.Label labelConfirm;
        private System.Windows.Forms.Label lblWhere;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblDrive;
        private WelmeVio.Windows.Forms.Components.TextBoxWithInsert txtBitLockerPassword;
        private System.Windows.Forms.Label lblPassword;
        /// <summary>
        /// MaxLength 2 limits typed text to a form such as "E:", which SaveMe turns into "E:\" and
        /// DriveLetter reads as E.
        /// </summary>
        private WelmeVio.BA.Windows.Forms.ComboBoxWithValidator cboDriveLetter;
        private WelmeVio.Windows.Forms.Components.CortexButton detectButton;
        private System.Windows.Forms.Label labelPasswordDescription;
        private System.Windows.Forms.Label labelTitleBitLockerPassword;

        #endregion
    }
}
