/*
 * Provides a settings panel that picks the drive letter of a LocalDirectory destination from a
 * combo box of logical drives. LoadMe fills the list and picks an initial value. The combo text
 * and the setting's DestinationPath are kept in sync in both directions: combo TextChanged writes
 * to the setting, and the setting's PropertyChanged writes back to the combo. The
 * _changingDestinationPath flag stops each side from echoing back to the other. The connection
 * tester receives a clone holding the current text, and Dispose removes the PropertyChanged
 * subscription made in the constructor.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    [SettingContext("Local directory options, used in wizard and when editing a Local directory job",
        "Local_set.jpg")]
    public sealed class LocalDriveOptionsControl : SettingContainer, ISaveLoadableEndPoint, IHasDestinationCheckUI, IRunInDestinationUIContext
    {
        [TargetedLocalizedSetting("connectionTesterControl1", "DefaultFailMessage")]
        private static string lsConnectionTesterControl1DefaultFailMessage = "Check failed.";
        [TargetedLocalizedSetting("cboDrives", "Validator", "FieldDescription")]
        private static string lsCboDrivesValidatorFieldDescription = "Backup drive";
        [TargetedLocalizedSetting("lblPath", "Text")]
        private static string lsLblPathText = "Backup drive:";
        
        [LocalizedSetting]
        private static string lsOptionsTitle = "Local drive options";

        private ComboBoxWithValidator cboDrives;

        private LocalDirectory setting;

        private Label lblPath;
        private TableLayoutPanel tableLayoutPanel1;
        private ConnectionTesterControl connectionTesterControl1;

        private readonly IConnectionTesterInfo connectionTesterInfo;

        private IContainer components;

        /// <summary>
        /// Set while one side of the combo/setting sync is writing to the other, so the resulting
        /// change event on the other side returns without writing back.
        /// </summary>
        private bool _changingDestinationPath;

        static LocalDriveOptionsControl()
        {
            LocalizedSettings.Load(typeof(LocalDriveOptionsControl));
        }

        public LocalDriveOptionsControl()
            : this(null, null)
        {
        }

        public LocalDriveOptionsControl(LocalDirectory setting, IConnectionTesterInfo connectionTesterInfo)
        {
            this.setting = setting;
            this.connectionTesterInfo = connectionTesterInfo;
            // Subscribes only when a setting is supplied; Dispose makes the matching unsubscribe
            // under the same null check.
            if (this.setting != null)
            {
                this.setting.PropertyChanged += DestinationPropertyChanged;
            }
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(LocalDriveOptionsControl));
            SetUpConnectionTesterControl();
        }

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true,
                PositionPriority.Middle, helpLink);
        }

        public override void LoadMe()
        {
            Enabled = true;
            base.LoadMe();

            cboDrives.BeginUpdate();
            
            // Trimming turns "C:\" into "C:", which fits the combo's MaxLength of 2.
            string[] logicalDriveStrings = System.Environment.GetLogicalDrives();
            foreach (var driveString in logicalDriveStrings)
                cboDrives.Items.Add(driveString.TrimEnd('\\'));

            // With an empty path, the last drive is selected; for example, among C:, D: and E:, E:
            // is chosen. Otherwise the stored path is shown even if it is not in the list. Either
            // assignment raises cboDrives_TextChanged, which copies the text into setting.
            if (setting.DestinationPath == string.Empty && cboDrives.Items.Count > 0)
                cboDrives.SelectedIndex = cboDrives.Items.Count - 1;
            else
                cboDrives.Text = setting.DestinationPath;

            cboDrives.EndUpdate();
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        /// <summary>
        /// Copies the combo text as is, with no trailing-backslash handling.
        /// </summary>
        private void SaveSettings(LocalDirectory s)
        {
            s.DestinationPath = cboDrives.Text;
        }

        #region Connection Tester
        private ITestConnection connectionTesterControl1_GetTestConnectionObject()
        {
            // The clone receives the current combo text, so the test never writes to the real
            // setting.
            LocalDirectory cTestObject = WelmeVio.Settings.SettingsBase.CloneLocal(setting);
            SaveSettings(cTestObject);
            return cTestObject;
        }

        /// <summary>
        /// Initialize, configure and setup for using a ConnectionTesterControl
        /// </summary>
        private void SetUpConnectionTesterControl()
        {
            // Only the test-object callback is attached here; no validation callback is
            // registered.
            connectionTesterControl1.SetConnectionTesterInfo(connectionTesterInfo);
            connectionTesterControl1.GetTestConnectionObject += connectionTesterControl1_GetTestConnectionObject;
        }
        #endregion

        /// <summary>
        /// Unlike visibility alone, this also disables the tester when it is hidden.
        /// </summary>
        public bool ShowDestinationCheckUI
        {
            set
            {
                connectionTesterControl1.Visible = value;
                connectionTesterControl1.Enabled = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing stops the setting from calling back into a disposed control.
            if (disposing && this.setting != null)
            {
                this.setting.PropertyChanged -= DestinationPropertyChanged;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            lblPath = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            connectionTesterControl1 = new ConnectionTesterControl();
            cboDrives = new ComboBoxWithValidator(components);
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // lblPath
            // 
            lblPath.AutoSize = true;
            lblPath.ForeColor = Color.DarkBlue;
            lblPath.Location = new Point(0, 6);
            lblPath.Margin = new Padding(0, 6, 3, 0);
            lblPath.Name = "lblPath";
            lblPath.Size = new Size(72, 13);
            lblPath.TabIndex = 0;
            lblPath.Text = "Backup drive:";
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(connectionTesterControl1, 1, 1);
            tableLayoutPanel1.Controls.Add(cboDrives, 1, 0);
            tableLayoutPanel1.Controls.Add(lblPath, 0, 0);
            tableLayoutPanel1.Location = new Point(3, 3);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(542, 63);
            tableLayoutPanel1.TabIndex = 3;
            // 
            // connectionTesterControl1
            // 
            connectionTesterControl1.AutoSize = true;
            connectionTesterControl1.DefaultFailMessage = "Check failed.";
            connectionTesterControl1.Location = new Point(75, 27);
            connectionTesterControl1.Margin = new Padding(0);
            connectionTesterControl1.Name = "connectionTesterControl1";
            connectionTesterControl1.Size = new Size(412, 36);
            connectionTesterControl1.TabIndex = 11;
            // 
            // cboDrives
            // 
            cboDrives.FormattingEnabled = true;
            cboDrives.Location = new Point(81, 3);
            cboDrives.Margin = new Padding(6, 3, 3, 3);
            cboDrives.MaxDropDownItems = 26;
            cboDrives.MaxLength = 2;
            cboDrives.Name = "cboDrives";
            cboDrives.Size = new Size(65, 21);
            cboDrives.TabIndex = 1;
            cboDrives.Validator.Converters.ConvertToDriveLetter = true;
            cboDrives.Validator.FieldDescription = "Backup drive";
            cboDrives.Validator.Validators.RequireContent = true;
            cboDrives.Validator.Validators.RequireDriveLetter = true;
            cboDrives.Validator.Validators.RequireLocal = true;
            cboDrives.SelectionChangeCommitted += cboDrives_SelectionChangeCommitted;
            cboDrives.TextChanged += cboDrives_TextChanged;
            // 
            // LocalDriveOptionsControl
            // 
            AutoSize = true;
            Controls.Add(tableLayoutPanel1);
            Name = "LocalDriveOptionsControl";
            Size = new Size(548, 69);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// User edits mark the control changed and push the text into setting. The resulting
        /// PropertyChanged reaches DestinationPropertyChanged, which returns early because the flag
        /// is still set.
        /// </summary>
        private void cboDrives_TextChanged(object sender, System.EventArgs e)
        {
            HasChanged = true;

            if (!_changingDestinationPath)
            {
                _changingDestinationPath = true;
                setting.DestinationPath = cboDrives.Text;
                _changingDestinationPath = false;
            }
        }

        private void cboDrives_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Reacts only to the DestinationPath property, matched by the name returned from
        /// GetMemberName; changes to any other property are ignored.
        /// </summary>
        private void DestinationPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_changingDestinationPath)
            {
                return;
            }

            if (setting.GetMemberName(o => o.DestinationPath) == args.PropertyName)
            {
                _changingDestinationPath = true;
                // Assigning Text raises cboDrives_TextChanged, which still sets HasChanged but
                // skips the write-back because the flag is set.
                cboDrives.Text = setting.DestinationPath;
                _changingDestinationPath = false;
            }
        }

        void IRunInDestinationUIContext.SetDestinationUIContextKind(DestinationUIContextKind destinationUIContextKind)
        {
            // Backup removes the left padding, undocks the control and turns off auto-size.
            // BackupSimplified only changes the auto-size mode. Restore and Recovery dock to the
            // top and auto-size. Any other kind leaves the layout unchanged.
            switch (destinationUIContextKind)
            {
                case DestinationUIContextKind.Backup:
                    var newLeftPadding = Padding;
                    newLeftPadding.Left = 0;
                    Padding = newLeftPadding;

                    Dock = DockStyle.None;
                    AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    tableLayoutPanel1.Dock = DockStyle.Top;
                    AutoSize = false;
                    tableLayoutPanel1.AutoSize = false;
                    break;
                case DestinationUIContextKind.BackupSimplified:
                    AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    break;
                case DestinationUIContextKind.Restore:
                case DestinationUIContextKind.Recovery:
                    newLeftPadding = Padding;
                    // The left padding is set to the control's own Left coordinate.
                    newLeftPadding.Left = Left;
                    Padding = newLeftPadding;

                    Dock = DockStyle.Top;
                    AutoSizeMode = AutoSizeMode.GrowOnly;
                    tableLayoutPanel1.Dock = DockStyle.Top;
                    tableLayoutPanel1.AutoSize = true;
                    AutoSize = true;
                    break;
            }
        }
    }
}
