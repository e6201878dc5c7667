/*
 * A settings panel that shows a RalledexDestination's deduplication, compression, encryption,
 * password, relative path and container size, and writes edits back to it. The constructor
 * subscribes to the destination's PropertyChanged, builds and localizes the controls, and runs
 * SetupControls, which fills the combo boxes from the inner destination's capability. LoadMe
 * copies the destination's values into the controls and then clears HasChanged; ValidateMe checks
 * that the two passwords match; SaveMe writes the values back, with capability defaults where
 * nothing is selected. Checkbox handlers call UpdateControls to enable or disable layout rows, and
 * every edit sets HasChanged through DataChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using WelmeVio.Core;
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.Config;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Ralledex.Api;

namespace WelmeVio.RalledexDestination
{
    using Encryption = WelmeVio.Ralledex.Api.Encryption;
    /// <summary>
    /// HasChanged and the LoadMe, SaveMe and ValidateMe members come from SettingContainer; this
    /// class overrides those three methods and calls the base version from each.
    /// </summary>
    public class RalledexDestinationOptionsControl : SettingContainer
    {
        /// <summary>
        /// Each attribute names a control and the property path that the string is applied to;
        /// LocalizeControl in the constructor applies them after the controls exist.
        /// </summary>
        [TargetedLocalizedSetting(nameof(lblPasswordMismatchWarning), nameof(lblPasswordMismatchWarning.Text))]
        private static string? lsLblPasswordMismatchWarningText = "Passwords do not match";
        [TargetedLocalizedSetting(nameof(lblSizeWarning), nameof(lblSizeWarning.Text))]
        private static string? lsLblSizeWarningText = "The maximum size is  GB";
        [TargetedLocalizedSetting(nameof(lblSize), nameof(lblSize.Text))]
        private static string? lsLblSizeText = "Container size (GB):";
        [TargetedLocalizedSetting(nameof(btnInsertVariable), nameof(btnInsertVariable.Text))]
        private static string? lsBtnInsertVariableText = "&Insert variable...";
        [TargetedLocalizedSetting(nameof(btnBrowseLocal), nameof(btnBrowseLocal.Text))]
        private static string? lsBtnBrowseLocalText = "...";
        /// <summary>
        /// The path here has three parts, so the string goes to the validator's FieldDescription
        /// rather than to a property of the text box itself.
        /// </summary>
        [TargetedLocalizedSetting(nameof(txtPath), nameof(txtPath.Validator), nameof(txtPath.Validator.FieldDescription))]
        private static string? lsTxtPathValidatorFieldDescription = "Path on drive";
        [TargetedLocalizedSetting(nameof(lblPath), nameof(lblPath.Text))]
        private static string? lsLblPathText = "Path on drive:";
        [TargetedLocalizedSetting(nameof(lblNoteText), nameof(lblNoteText.Text))]
        private static string? lsLblNoteTextText = "Enabling these features would increase the resource requirements when the backup job is executed.";
        [TargetedLocalizedSetting(nameof(lblNote), nameof(lblNote.Text))]
        private static string? lsLblNoteText = "Note: ";
        [TargetedLocalizedSetting(nameof(lblConfirmPassword), nameof(lblConfirmPassword.Text))]
        private static string? lsLblConfirmPasswordText = "Confirm Password:";
        [TargetedLocalizedSetting(nameof(lblPassword), nameof(lblPassword.Text))]
        private static string? lsLblPasswordText = "Password:";
        [TargetedLocalizedSetting(nameof(chkEncryption), nameof(chkEncryption.Text))]
        private static string? lsChkEncryptionText = "Encryption";
        [TargetedLocalizedSetting(nameof(chkCompression), nameof(chkCompression.Text))]
        private static string? lsChkCompressionText = "Compression";
        [TargetedLocalizedSetting(nameof(chkDeduplication), nameof(chkDeduplication.Text))]
        private static string? lsChkDeduplicationText = "Deduplication";
        [TargetedLocalizedSetting(nameof(lblTitle), nameof(lblTitle.Text))]
        private static string? lsLblTitleText = "Deduplication, Compression and Encryption";
        [TargetedLocalizedSetting(nameof(txtPath), nameof(txtPath.Text))]
        private static string? lsTxtPathText = "\\";
        /// <summary>
        /// This string has no target control; btnBrowseLocal_Click passes it as the prompt of the
        /// folder browser.
        /// </summary>
        [LocalizedSetting]
        private static string? lsPleaseSelectThePath = "Please select the path.";

        /// <summary>
        /// This is null only when the parameterless constructor is used. LoadMe, SaveMe and the
        /// handlers dereference it with "!", so they need a real destination.
        /// </summary>
        private RalledexDestination? _dest;
        /// <summary>
        /// Every read of the two password boxes goes through GetInternalText with this key, while
        /// LoadMe writes them through Text.
        /// </summary>
        private static readonly string passKey = "git9";

        private TableLayoutPanel mainLayout;
        private Label lblTitle;
        private CheckBox chkDeduplication;
        private ComboBox cbxDeduplication;
        private CheckBox chkCompression;
        private CheckBox chkEncryption;
        private ComboBox cbxCompression;
        private ComboBox cbxEncryption;
        private Label lblPassword;
        private Label lblConfirmPassword;
        private PasswordTextBox txtPassword;
        private PasswordTextBox txtConfirmPassword;
        private TableLayoutPanel tableLayoutPanel2;
        private Label lblNote;
        private Label lblNoteText;
        private Label lblPath;
        private FlowLayoutPanel pathFlowLayoutPanel;
        private WelmeVio.Windows.Forms.Components.TextBoxWithInsert txtPath;
        private CortexButton btnBrowseLocal;
        private CortexButton btnInsertVariable;
        private Label lblSize;
        private FlowLayoutPanel sizeFlowLayoutPanel;
        private NumericUpDown VirtualSizeUpDown;
        private FlowLayoutPanel passwordFlowLayoutPanel;
        private WarningLabel lblPasswordMismatchWarning;
        private WarningLabel lblSizeWarning;
        private System.ComponentModel.IContainer? components;

        static RalledexDestinationOptionsControl()
        {
            // The localized strings are loaded once per type, before any instance calls
            // LocalizeControl.
            LocalizedSettings.Load(typeof(RalledexDestinationOptionsControl));
        }

        public RalledexDestinationOptionsControl() : this(null) { }

        /// <summary>
        /// The destination handler is attached before the controls exist, and SetupControls runs
        /// inside SuspendLayout/ResumeLayout, so the row visibility changes are laid out once.
        /// </summary>
        public RalledexDestinationOptionsControl(RalledexDestination? destination)
        {
            _dest = destination;
            // The parameterless constructor passes null; the panel is then built without a destination.
            if (_dest != null)
                _dest.PropertyChanged += OnDestinationPropertyChanged;

            // This must come before LocalizeControl, because localization targets the controls by
            // name.
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(RalledexDestinationOptionsControl));

            SuspendLayout();

            // With a null destination, SetupControls leaves chkDeduplication unchecked, so no
            // CheckedChanged fires and the handler's "_dest!" is never reached.
            SetupControls();

            ResumeLayout();
        }

        /// <summary>
        /// The helpLink argument is passed through unchanged to the wrapper that hosts this panel.
        /// </summary>
        public ExpandableSettingControl ToExpandableControl(String? helpLink)
        {
            return ExpandableSettingControl.Create(this, "", true, PositionPriority.First, helpLink);
        }

        public override void LoadMe()
        {
            // SetupControls runs before the checkboxes and fields are filled, so the combo boxes
            // already hold their items.
            Enabled = true;
            base.LoadMe();
            SetupControls();
            // The combo box selection was already set by SetupControls; only the checkbox is
            // derived here. A stored Compression.None leaves the box unchecked, while None stays
            // the combo box's selected item.
            chkCompression.Checked = _dest!.Compression != Compression.None;
            chkEncryption.Checked = _dest.Encryption != Encryption.None;
            txtPassword.Text = _dest.Password;
            txtConfirmPassword.Text = _dest.Password;
            txtPath.Text = _dest.RelativePath;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum,
            // here 0 to 1000000 from InitializeComponent, so a stored size above that many GB
            // would fail here.
            VirtualSizeUpDown.Value = StorageSizeUnitConverter.BytesToXInt(_dest.VirtualSize, StorageSizeUnit.GB, true);
            // The setters above raise change events that set HasChanged. It is reset here so that
            // a freshly loaded panel does not count as edited.
            HasChanged = false;
        }

        public override void SaveMe()
        {
            // chkDeduplication_CheckedChanged has usually written this already; it is set again so
            // a save always matches the checkbox.
            _dest!.Enabled = chkDeduplication.Checked;

            FingerprintingMode defaultFingerprintingMode = FingerprintingMode.Mode3;
            Compression defaultCompression = Compression.Standard;
            Encryption defaultEncryption = Encryption.AES128;

            // Values from the capability override the built-in defaults above. They are used only
            // when a box is checked with no selection.
            if (CapabilityRegistry<Object>.GetCapability(_dest.InnerDestination, out RalledexDestinationCapability capability))
            {
                defaultFingerprintingMode = capability.DefaultFingerprintingMode;
                defaultCompression = capability.DefaultCompression;
                defaultEncryption = capability.DefaultEncryption;
            }

            // When deduplication is off or nothing is selected, the capability default is saved,
            // or Mode3 if the inner destination has no capability.
            _dest.FingerprintingMode = defaultFingerprintingMode;
            if (chkDeduplication.Checked && cbxDeduplication.SelectedItem != null)
            {
                // The designer strings in this list are removed by SetupControls, so the items are
                // FingerprintingMode values and the cast holds.
                _dest.FingerprintingMode = (FingerprintingMode)cbxDeduplication.SelectedItem;
            }

            // Compression and encryption are first reset to None and an empty password, so an
            // unchecked box always saves as off, whatever the combo box still shows.
            _dest.Compression = Compression.None;
            if (chkCompression.Checked)
            {
                // Example: with the box checked and no item selected, Compression.Standard is
                // saved, or the capability's DefaultCompression if the inner destination has a
                // capability.
                _dest.Compression = cbxCompression.SelectedItem == null ? defaultCompression : (Compression)cbxCompression.SelectedItem;
            }
            _dest.Encryption = Encryption.None;
            _dest.Password = string.Empty;
            if (chkEncryption.Checked)
            {
                _dest.Encryption = cbxEncryption.SelectedItem == null ? defaultEncryption : (Encryption)cbxEncryption.SelectedItem;
                // The password is kept only when both boxes hold the same text; ValidateMe refuses
                // a save where they differ.
                if (txtPassword.GetInternalText(passKey) == txtConfirmPassword.GetInternalText(passKey))
                {
                    // Example: "abc" and "abd" leave the saved password empty while the encryption
                    // type is still set, which is why ValidateMe must run first.
                    _dest.Password = txtPassword.GetInternalText(passKey);
                }
            }
            // The path row is hidden unless the destination allows a subdirectory, and the size
            // row unless configured. Hidden fields are not saved, so the stored values stay as
            // they were.
            if (txtPath.Visible)
                _dest.RelativePath = txtPath.Text;
            if (VirtualSizeUpDown.Visible)
                _dest.VirtualSize = StorageSizeUnitConverter.ToBytesFrom(Convert.ToUInt64(VirtualSizeUpDown.Value), StorageSizeUnit.GB);

            base.SaveMe();
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            // With encryption checked, the two password boxes must match. Validation of the path
            // field comes from the validator set in InitializeComponent, which requires content
            // and adds a trailing slash.
            bool result = true;
            if (chkEncryption.Checked && txtPassword.GetInternalText(passKey) != txtConfirmPassword.GetInternalText(passKey))
            {
                errorStringList.Add(lsLblPasswordMismatchWarningText!);
                result = false;
            }
            // The non-short-circuit "&" makes base.ValidateMe run even after a mismatch, so its
            // errors are added to the list as well.
            return result & base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
        }

        /// <summary>
        /// Rebuilds the combo box items from the capability and sets each row's visibility and the
        /// deduplication checkbox. Without a destination or a capability, the lists stay empty and
        /// deduplication stays off.
        /// </summary>
        private void SetupControls()
        {
            bool deduplicationState = false;
            // The lists are cleared each time, so repeated calls from the constructor and LoadMe
            // do not build up duplicates.
            cbxDeduplication.Items.Clear();
            cbxCompression.Items.Clear();
            cbxEncryption.Items.Clear();
            if (_dest != null && CapabilityRegistry<Object>.GetCapability(_dest.InnerDestination, out RalledexDestinationCapability capability))
            {
                // Only the values the helper returns for the capability's supported set are
                // offered; the stored value is added below if it is missing.
                foreach (FingerprintingMode fingerprintingMode in RalledexDestinationHelper.Default.GetSupportedValues<FingerprintingMode>(capability.SupportedFingerprintingModes, "AvaliableFingerprintingModes"))
                {
                    cbxDeduplication.Items.Add(fingerprintingMode);
                }
                foreach (Compression compression in RalledexDestinationHelper.Default.GetSupportedValues<Compression>(capability.SupportedCompressionTypes, "AvaliableCompressionTypes"))
                {
                    cbxCompression.Items.Add(compression);
                }
                foreach (Encryption encryption in RalledexDestinationHelper.Default.GetSupportedValues<Encryption>(capability.SupportedEncryptionTypes, "AvailableEncryptionTypes"))
                {
                    cbxEncryption.Items.Add(encryption);
                }

                // This is applied only at the end of the method, after the lists are filled.
                // Setting Checked raises chkDeduplication_CheckedChanged, which writes
                // _dest.Enabled and marks the panel as changed.
                deduplicationState = _dest.Enabled;

                // The current value is added when the capability does not list it. Without it,
                // setting SelectedItem would find no match and the combo box would not show the
                // stored setting.
                if (!cbxDeduplication.Items.Contains(_dest.FingerprintingMode))
                {
                    cbxDeduplication.Items.Add(_dest.FingerprintingMode);
                }
                // Setting SelectedItem raises SelectedIndexChanged, which calls DataChanged. After
                // LoadMe this is undone by its final reset; after the constructor HasChanged can
                // stay set.
                cbxDeduplication.SelectedItem = _dest.FingerprintingMode;

                if (!cbxCompression.Items.Contains(_dest.Compression))
                {
                    cbxCompression.Items.Add(_dest.Compression);
                }
                cbxCompression.SelectedItem = _dest.Compression;

                if (!cbxEncryption.Items.Contains(_dest.Encryption))
                {
                    cbxEncryption.Items.Add(_dest.Encryption);
                }
                cbxEncryption.SelectedItem = _dest.Encryption;
            }
            // This call covers the case where the last line leaves Checked unchanged; then no
            // CheckedChanged fires and the handler would not update the rows.
            UpdateControls();

            // Row 7 holds the path controls and row 8 the size controls, as placed in
            // InitializeComponent. Moving those rows means changing these indices.
            mainLayout.RowVisible(7, _dest != null && _dest.AllowsSubdirectory);
            if (_dest != null && _dest.AllowsSubdirectory)
                txtPath.Text = "";

            // The setting is read on every call, so a configuration change takes effect at the
            // next load.
            bool allowSettingSize = ConfigHelper.GetPropertyAsBool("Ralledex", "AllowSettingSize", false);
            mainLayout.RowVisible(8, allowSettingSize);

            // The checkbox is enabled before it is checked; with a null destination it stays
            // disabled and unchecked, which keeps the handler from dereferencing null.
            chkDeduplication.Enabled = _dest != null;
            chkDeduplication.Checked = deduplicationState;
        }

        private void UpdateControls()
        {
            // Every row below the deduplication checkbox follows it, except the two rows after the
            // encryption row, which hold the password boxes and follow the encryption checkbox.
            // With encryption at row 4, that means rows 5 and 6.
            int fingerprintingModeRow = mainLayout.GetRow(chkDeduplication);
            int encryptionRow = mainLayout.GetRow(chkEncryption);

            // With deduplication at row 2 and RowCount 10, rows 3 to 9 are visited: rows 3, 4, 7,
            // 8 and 9 follow deduplication, and rows 5 and 6 follow encryption.
            for (int i = fingerprintingModeRow + 1; i <= mainLayout.RowCount - 1; i++)
            {
                if (encryptionRow < i && i <= encryptionRow + 2)
                {
                    mainLayout.RowEnabled(i, chkEncryption.Enabled && chkEncryption.Checked);
                }
                else
                {
                    mainLayout.RowEnabled(i, chkDeduplication.Enabled && chkDeduplication.Checked);
                }
            }

            // The mode selector stays hidden unless the configuration allows choosing a
            // fingerprinting mode. Its value is still saved.
            cbxDeduplication.Visible = ConfigHelper.GetPropertyAsBool("Ralledex", "AllowFingerprintingModeSelection", false);
            // A combo box is usable only while its own checkbox is both enabled and checked.
            cbxDeduplication.Enabled = chkDeduplication.Enabled && chkDeduplication.Checked;
            cbxCompression.Enabled = chkCompression.Enabled && chkCompression.Checked;
            cbxEncryption.Enabled = chkEncryption.Enabled && chkEncryption.Checked;
        }

        /// <summary>
        /// The destination's Enabled flag can change outside this panel, so the enabled rows are
        /// refreshed to match it.
        /// </summary>
        private void OnDestinationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of Enabled triggers a refresh; other property names are ignored.
            if (e.PropertyName == _dest!.GetMemberName(d => d.Enabled))
            {
                UpdateControls();
            }
        }

        #region Component Designer generated code

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();

            if (disposing && _dest != null)
            {
                // The handler is removed so the destination no longer holds a reference to this
                // disposed control.
                _dest.PropertyChanged -= OnDestinationPropertyChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Row layout used by index elsewhere: 0 title, 1 note, 2 deduplication, 3 compression, 4
        /// encryption, 5 password, 6 confirm box with mismatch warning, 7 path, 8 size, 9 a
        /// 10-pixel spacer. UpdateControls and SetupControls depend on these positions.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainLayout = new TableLayoutPanel();
            this.lblTitle = new Label();
            this.chkDeduplication = new CheckBox();
            this.cbxDeduplication = new ComboBox();
            this.chkCompression = new CheckBox();
            this.chkEncryption = new CheckBox();
            this.cbxCompression = new ComboBox();
            this.cbxEncryption = new ComboBox();
            this.lblPassword = new Label();
            this.lblConfirmPassword = new Label();
            this.txtPassword = new PasswordTextBox();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.lblNote = new Label();
            this.lblNoteText = new Label();
            this.lblPath = new Label();
            this.pathFlowLayoutPanel = new FlowLayoutPanel();
            this.txtPath = new WelmeVio.Windows.Forms.Components.TextBoxWithInsert();
            this.btnBrowseLocal = new CortexButton();
            this.btnInsertVariable = new CortexButton();
            this.lblSize = new Label();
            this.sizeFlowLayoutPanel = new FlowLayoutPanel();
            this.VirtualSizeUpDown = new NumericUpDown();
            this.lblSizeWarning = new WarningLabel();
            this.passwordFlowLayoutPanel = new FlowLayoutPanel();
            this.txtConfirmPassword = new PasswordTextBox();
            this.lblPasswordMismatchWarning = new WarningLabel();
            this.mainLayout.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.pathFlowLayoutPanel.SuspendLayout();
            this.sizeFlowLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.VirtualSizeUpDown)).BeginInit();
            this.passwordFlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainLayout
            // 
            this.mainLayout.AutoSize = true;
            this.mainLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.mainLayout.ColumnCount = 2;
            this.mainLayout.ColumnStyles.Add(new ColumnStyle());
            this.mainLayout.ColumnStyles.Add(new ColumnStyle());
            this.mainLayout.Controls.Add(this.lblTitle, 0, 0);
            this.mainLayout.Controls.Add(this.chkDeduplication, 0, 2);
            this.mainLayout.Controls.Add(this.cbxDeduplication, 1, 2);
            this.mainLayout.Controls.Add(this.chkCompression, 0, 3);
            this.mainLayout.Controls.Add(this.chkEncryption, 0, 4);
            this.mainLayout.Controls.Add(this.cbxCompression, 1, 3);
            this.mainLayout.Controls.Add(this.cbxEncryption, 1, 4);
            this.mainLayout.Controls.Add(this.lblPassword, 0, 5);
            this.mainLayout.Controls.Add(this.lblConfirmPassword, 0, 6);
            this.mainLayout.Controls.Add(this.txtPassword, 1, 5);
            this.mainLayout.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.mainLayout.Controls.Add(this.lblPath, 0, 7);
            this.mainLayout.Controls.Add(this.pathFlowLayoutPanel, 1, 7);
            this.mainLayout.Controls.Add(this.lblSize, 0, 8);
            this.mainLayout.Controls.Add(this.sizeFlowLayoutPanel, 1, 8);
            this.mainLayout.Controls.Add(this.passwordFlowLayoutPanel, 1, 6);
            this.mainLayout.Dock = DockStyle.Fill;
            this.mainLayout.Location = new System.Drawing.Point(0, 0);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.RowCount = 10;
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.RowStyles.Add(new RowStyle());
            this.mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.mainLayout.Size = new System.Drawing.Size(569, 258);
            this.mainLayout.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.mainLayout.SetColumnSpan(this.lblTitle, 2);
            this.lblTitle.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblTitle.Location = new System.Drawing.Point(0, 6);
            this.lblTitle.Margin = new Padding(0, 6, 3, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(214, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Deduplication, Compression and Encryption";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkDeduplication
            // 
            this.chkDeduplication.AutoSize = true;
            this.chkDeduplication.Dock = DockStyle.Left;
            this.chkDeduplication.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkDeduplication.Location = new System.Drawing.Point(15, 62);
            this.chkDeduplication.Margin = new Padding(15, 3, 3, 3);
            this.chkDeduplication.Name = "chkDeduplication";
            this.chkDeduplication.Size = new System.Drawing.Size(90, 21);
            this.chkDeduplication.TabIndex = 1;
            this.chkDeduplication.Text = "Deduplication";
            this.chkDeduplication.UseVisualStyleBackColor = true;
            this.chkDeduplication.CheckedChanged += new System.EventHandler(this.chkDeduplication_CheckedChanged);
            // 
            // cbxDeduplication
            // 
            this.cbxDeduplication.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxDeduplication.FormattingEnabled = true;
            this.cbxDeduplication.Items.AddRange(new object[] {
            "(Default)",
            "Mode 0",
            "Mode 1",
            "Mode 2",
            "Mode 3",
            "Mode 4"});
            this.cbxDeduplication.Location = new System.Drawing.Point(158, 62);
            this.cbxDeduplication.Name = "cbxDeduplication";
            this.cbxDeduplication.Size = new System.Drawing.Size(121, 21);
            this.cbxDeduplication.TabIndex = 2;
            this.cbxDeduplication.Visible = false;
            this.cbxDeduplication.SelectedIndexChanged += new System.EventHandler(this.DataChanged);
            // 
            // chkCompression
            // 
            this.chkCompression.AutoSize = true;
            this.chkCompression.Location = new System.Drawing.Point(40, 89);
            this.chkCompression.Margin = new Padding(40, 3, 3, 3);
            this.chkCompression.Name = "chkCompression";
            this.chkCompression.Size = new System.Drawing.Size(87, 17);
            this.chkCompression.TabIndex = 3;
            this.chkCompression.Text = "Compression";
            this.chkCompression.UseVisualStyleBackColor = true;
            this.chkCompression.CheckedChanged += new System.EventHandler(this.chkCompression_CheckedChanged);
            // 
            // chkEncryption
            // 
            this.chkEncryption.AutoSize = true;
            this.chkEncryption.Location = new System.Drawing.Point(40, 116);
            this.chkEncryption.Margin = new Padding(40, 3, 3, 3);
            this.chkEncryption.Name = "chkEncryption";
            this.chkEncryption.Size = new System.Drawing.Size(77, 17);
            this.chkEncryption.TabIndex = 5;
            this.chkEncryption.Text = "Encryption";
            this.chkEncryption.UseVisualStyleBackColor = true;
            this.chkEncryption.CheckedChanged += new System.EventHandler(this.chkEncryption_CheckedChanged);
            // 
            // cbxCompression
            // 
            this.cbxCompression.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxCompression.FormattingEnabled = true;
            this.cbxCompression.Location = new System.Drawing.Point(158, 89);
            this.cbxCompression.Name = "cbxCompression";
            this.cbxCompression.Size = new System.Drawing.Size(121, 21);
            this.cbxCompression.TabIndex = 4;
            this.cbxCompression.SelectedIndexChanged += new System.EventHandler(this.DataChanged);
            // 
            // cbxEncryption
            // 
            this.cbxEncryption.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxEncryption.FormattingEnabled = true;
            this.cbxEncryption.Location = new System.Drawing.Point(158, 116);
            this.cbxEncryption.Name = "cbxEncryption";
            this.cbxEncryption.Size = new System.Drawing.Size(121, 21);
            this.cbxEncryption.TabIndex = 6;
            this.cbxEncryption.SelectedIndexChanged += new System.EventHandler(this.DataChanged);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Dock = DockStyle.Left;
            this.lblPassword.Location = new System.Drawing.Point(55, 140);
            this.lblPassword.Margin = new Padding(55, 0, 3, 0);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(57, 27);
            this.lblPassword.TabIndex = 7;
            this.lblPassword.Text = "Password:";
            this.lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblConfirmPassword
            // 
            this.lblConfirmPassword.AutoSize = true;
            this.lblConfirmPassword.Dock = DockStyle.Left;
            this.lblConfirmPassword.Location = new System.Drawing.Point(55, 167);
            this.lblConfirmPassword.Margin = new Padding(55, 0, 3, 0);
            this.lblConfirmPassword.Name = "lblConfirmPassword";
            this.lblConfirmPassword.Size = new System.Drawing.Size(97, 27);
            this.lblConfirmPassword.TabIndex = 9;
            this.lblConfirmPassword.Text = "Confirm Password:";
            this.lblConfirmPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(158, 143);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(200, 21);
            this.txtPassword.TabIndex = 8;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.mainLayout.SetColumnSpan(this.tableLayoutPanel2, 2);
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.lblNote, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblNoteText, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 19);
            this.tableLayoutPanel2.Margin = new Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(569, 40);
            this.tableLayoutPanel2.TabIndex = 14;
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Dock = DockStyle.Left;
            this.lblNote.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNote.Location = new System.Drawing.Point(10, 0);
            this.lblNote.Margin = new Padding(10, 0, 0, 0);
            this.lblNote.Name = "lblNote";
            this.lblNote.Padding = new Padding(3, 0, 0, 0);
            this.lblNote.Size = new System.Drawing.Size(42, 40);
            this.lblNote.TabIndex = 0;
            this.lblNote.Text = "Note: ";
            this.lblNote.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblNoteText
            // 
            this.lblNoteText.AutoSize = true;
            this.lblNoteText.Dock = DockStyle.Left;
            this.lblNoteText.Location = new System.Drawing.Point(52, 0);
            this.lblNoteText.Margin = new Padding(0, 0, 3, 0);
            this.lblNoteText.Name = "lblNoteText";
            this.lblNoteText.Size = new System.Drawing.Size(490, 40);
            this.lblNoteText.TabIndex = 0;
            this.lblNoteText.Text = "Enabling these features would increase the resource requirements when the backup " +
    "job is executed.";
            this.lblNoteText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Dock = DockStyle.Left;
            this.lblPath.Location = new System.Drawing.Point(40, 197);
            this.lblPath.Margin = new Padding(40, 3, 3, 3);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(75, 21);
            this.lblPath.TabIndex = 11;
            this.lblPath.Text = "Path on drive:";
            this.lblPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pathFlowLayoutPanel
            // 
            this.pathFlowLayoutPanel.Controls.Add(this.txtPath);
            this.pathFlowLayoutPanel.Controls.Add(this.btnBrowseLocal);
            this.pathFlowLayoutPanel.Controls.Add(this.btnInsertVariable);
            this.pathFlowLayoutPanel.Dock = DockStyle.Fill;
            this.pathFlowLayoutPanel.Location = new System.Drawing.Point(155, 194);
            this.pathFlowLayoutPanel.Margin = new Padding(0);
            this.pathFlowLayoutPanel.Name = "pathFlowLayoutPanel";
            this.pathFlowLayoutPanel.Size = new System.Drawing.Size(414, 27);
            this.pathFlowLayoutPanel.TabIndex = 12;
            this.pathFlowLayoutPanel.TabStop = true;
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(3, 3);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(250, 21);
            this.txtPath.TabIndex = 0;
            this.txtPath.Text = "\\";
            this.txtPath.Validator.Converters.ConvertToEndWithSlash = true;
            this.txtPath.Validator.FieldDescription = "Path on drive";
            this.txtPath.Validator.Validators.RequireContent = true;
            this.txtPath.TextChanged += new System.EventHandler(this.DataChanged);
            // 
            // btnBrowseLocal
            // 
            this.btnBrowseLocal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.btnBrowseLocal.DialogResult = DialogResult.None;
            this.btnBrowseLocal.FlatStyle = FlatStyle.Standard;
            this.btnBrowseLocal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowseLocal.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBrowseLocal.Location = new System.Drawing.Point(259, 2);
            this.btnBrowseLocal.Margin = new Padding(3, 2, 3, 3);
            this.btnBrowseLocal.Name = "btnBrowseLocal";
            this.btnBrowseLocal.Size = new System.Drawing.Size(25, 23);
            this.btnBrowseLocal.TabIndex = 1;
            this.btnBrowseLocal.Text = "...";
            this.btnBrowseLocal.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnBrowseLocal.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnBrowseLocal.UseVisualStyleBackColor = true;
            this.btnBrowseLocal.Click += new System.EventHandler(this.btnBrowseLocal_Click);
            // 
            // btnInsertVariable
            // 
            this.btnInsertVariable.AutoSize = true;
            this.btnInsertVariable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.btnInsertVariable.DialogResult = DialogResult.None;
            this.btnInsertVariable.FlatStyle = FlatStyle.Standard;
            this.btnInsertVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInsertVariable.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnInsertVariable.Location = new System.Drawing.Point(290, 2);
            this.btnInsertVariable.Margin = new Padding(3, 2, 3, 3);
            this.btnInsertVariable.Name = "btnInsertVariable";
            this.btnInsertVariable.Size = new System.Drawing.Size(113, 23);
            this.btnInsertVariable.TabIndex = 2;
            this.btnInsertVariable.Text = "&Insert variable...";
            this.btnInsertVariable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnInsertVariable.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnInsertVariable.UseVisualStyleBackColor = true;
            this.btnInsertVariable.Click += new System.EventHandler(this.btnInsertVariable_Click);
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Dock = DockStyle.Left;
            this.lblSize.Location = new System.Drawing.Point(40, 224);
            this.lblSize.Margin = new Padding(40, 3, 3, 3);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(103, 21);
            this.lblSize.TabIndex = 13;
            this.lblSize.Text = "Container size (GB):";
            this.lblSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sizeFlowLayoutPanel
            // 
            this.sizeFlowLayoutPanel.AutoSize = true;
            this.sizeFlowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.sizeFlowLayoutPanel.Controls.Add(this.VirtualSizeUpDown);
            this.sizeFlowLayoutPanel.Controls.Add(this.lblSizeWarning);
            this.sizeFlowLayoutPanel.Dock = DockStyle.Fill;
            this.sizeFlowLayoutPanel.Location = new System.Drawing.Point(155, 221);
            this.sizeFlowLayoutPanel.Margin = new Padding(0);
            this.sizeFlowLayoutPanel.Name = "sizeFlowLayoutPanel";
            this.sizeFlowLayoutPanel.Size = new System.Drawing.Size(414, 27);
            this.sizeFlowLayoutPanel.TabIndex = 14;
            // 
            // VirtualSizeUpDown
            // 
            this.VirtualSizeUpDown.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.VirtualSizeUpDown.Location = new System.Drawing.Point(3, 3);
            this.VirtualSizeUpDown.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.VirtualSizeUpDown.Name = "VirtualSizeUpDown";
            this.VirtualSizeUpDown.Size = new System.Drawing.Size(88, 21);
            this.VirtualSizeUpDown.TabIndex = 0;
            this.VirtualSizeUpDown.TextAlign = HorizontalAlignment.Right;
            this.VirtualSizeUpDown.ValueChanged += new System.EventHandler(this.DataChanged);
            // 
            // lblSizeWarning
            // 
            this.lblSizeWarning.AutoSize = true;
            this.lblSizeWarning.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.lblSizeWarning.ForeColor = System.Drawing.Color.Red;
            this.lblSizeWarning.Location = new System.Drawing.Point(97, 3);
            this.lblSizeWarning.Name = "lblSizeWarning";
            this.lblSizeWarning.Size = new System.Drawing.Size(187, 20);
            this.lblSizeWarning.TabIndex = 1;
            this.lblSizeWarning.Text = "The maximum size is {0} GB";
            this.lblSizeWarning.Visible = false;
            // 
            // passwordFlowLayoutPanel
            // 
            this.passwordFlowLayoutPanel.AutoSize = true;
            this.passwordFlowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.passwordFlowLayoutPanel.Controls.Add(this.txtConfirmPassword);
            this.passwordFlowLayoutPanel.Controls.Add(this.lblPasswordMismatchWarning);
            this.passwordFlowLayoutPanel.Location = new System.Drawing.Point(155, 167);
            this.passwordFlowLayoutPanel.Margin = new Padding(0);
            this.passwordFlowLayoutPanel.Name = "passwordFlowLayoutPanel";
            this.passwordFlowLayoutPanel.Size = new System.Drawing.Size(379, 27);
            this.passwordFlowLayoutPanel.TabIndex = 10;
            this.passwordFlowLayoutPanel.TabStop = true;
            // 
            // txtConfirmPassword
            // 
            this.txtConfirmPassword.Location = new System.Drawing.Point(3, 3);
            this.txtConfirmPassword.Name = "txtConfirmPassword";
            this.txtConfirmPassword.PasswordChar = '*';
            this.txtConfirmPassword.Size = new System.Drawing.Size(200, 21);
            this.txtConfirmPassword.TabIndex = 1;
            this.txtConfirmPassword.UseSystemPasswordChar = true;
            this.txtConfirmPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
            // 
            // lblPasswordMismatchWarning
            // 
            this.lblPasswordMismatchWarning.AutoSize = true;
            this.lblPasswordMismatchWarning.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.lblPasswordMismatchWarning.ForeColor = System.Drawing.Color.Red;
            this.lblPasswordMismatchWarning.Location = new System.Drawing.Point(209, 3);
            this.lblPasswordMismatchWarning.Name = "lblPasswordMismatchWarning";
            this.lblPasswordMismatchWarning.Size = new System.Drawing.Size(167, 20);
            this.lblPasswordMismatchWarning.TabIndex = 1;
            this.lblPasswordMismatchWarning.Text = "Passwords do not match";
            this.lblPasswordMismatchWarning.Visible = false;
            // 
            // RalledexDestinationOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.mainLayout);
            this.Name = "RalledexDestinationOptionsControl";
            this.Size = new System.Drawing.Size(569, 258);
            this.mainLayout.ResumeLayout(false);
            this.mainLayout.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.pathFlowLayoutPanel.ResumeLayout(false);
            this.pathFlowLayoutPanel.PerformLayout();
            this.sizeFlowLayoutPanel.ResumeLayout(false);
            this.sizeFlowLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.VirtualSizeUpDown)).EndInit();
            this.passwordFlowLayoutPanel.ResumeLayout(false);
            this.passwordFlowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Writing Enabled here needs a destination; SetupControls keeps this checkbox disabled
        /// when there is none.
        /// </summary>
        private void chkDeduplication_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
            // Enabled is written through at once, not only in SaveMe, so that other listeners of
            // the destination see the change.
            _dest!.Enabled = chkDeduplication.Checked;
            DataChanged(sender, e);
        }

        private void chkCompression_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
            DataChanged(sender, e);
        }

        private void chkEncryption_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
            DataChanged(sender, e);
        }

        private void txtPassword_TextChanged(object sender, EventArgs e)
        {
            // Both password boxes share this handler. The warning shows whenever their texts
            // differ, including while the second box is still being typed.
            lblPasswordMismatchWarning.Visible = txtPassword.GetInternalText(passKey) != txtConfirmPassword.GetInternalText(passKey);
            DataChanged(sender, e);
        }

        /// <summary>
        /// This is the common sink for every edit. Only LoadMe clears the flag again.
        /// </summary>
        private void DataChanged(object sender, EventArgs e)
            => HasChanged = true;

        private void btnBrowseLocal_Click(object sender, EventArgs e)
        {
            // The inner destination must implement IBackupDestinationWithDestinationPath;
            // otherwise this cast throws InvalidCastException.
            string currentPath = ((IBackupDestinationWithDestinationPath)_dest!.InnerDestination).DestinationPath;
            FolderBrowser fb = new FolderBrowser(currentPath, lsPleaseSelectThePath!);
            fb.Show(this);
            // An empty path means no folder was picked, and the field is left unchanged.
            if (fb.Path != string.Empty)
            {
                // The first two characters are taken as the drive part. For example, "D:\Backups"
                // becomes the relative path "\Backups\", and "D:" becomes the destination path
                // only if none was set.
                string localPath = fb.Path.Substring(2);
                txtPath.Text = localPath.EndsWith("\\") ? localPath : localPath + "\\";
                // This puts the caret at the end of the field: for "D:\Backups" it is 11 against
                // the 9-character text "\Backups\", and the text box limits a start past the end
                // to the end.
                txtPath.SelectionStart = fb.Path.Length + 1;

                // Like Enabled, the relative path is written to the destination at once rather
                // than waiting for SaveMe.
                _dest.RelativePath = txtPath.Text;

                if (string.IsNullOrWhiteSpace(currentPath))
                {
                    ((IBackupDestinationWithDestinationPath)_dest.InnerDestination).DestinationPath = fb.Path.Substring(0, 2);
                }
            }
        }

        private void btnInsertVariable_Click(object sender, EventArgs e)
        {
            // ShowDialog does not dispose the form when it closes, so it is disposed explicitly
            // below on both the OK and cancel paths.
            InsertVariableForm insertVariableForm = new InsertVariableForm(true, true);
            if (insertVariableForm.ShowDialog() == DialogResult.OK)
            {
                // A caret at position zero is treated as having no position, so the variable is
                // appended at the end rather than put before the existing text.
                if (txtPath.SelectionStart == 0)
                {
                    txtPath.SelectionStart = txtPath.Text.Length;
                }
                txtPath.InsertText(insertVariableForm.Variable);
            }
            insertVariableForm.Dispose();
        }

        #endregion
    }
}
