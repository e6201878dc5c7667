/*
 * Provides a settings panel that edits the destination path of a backup destination through a
 * free-text path box. LoadMe copies the setting's DestinationPath into the box. SaveMe adds a
 * trailing backslash and writes the text back. The browse button fills the box from a folder
 * picker and refuses network selections with a warning, and the insert-variable button puts a
 * variable into the text. The connection tester is given a clone of the setting holding the
 * current text, and it runs ValidateMe first. The destination UI context decides whether the
 * insert-variable button and the tester are visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Popups;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    [SettingContext("Local directory options, used in wizard and when editing a Local directory job",
        "Local_set.jpg")]
    public sealed class LocalDirectoryOptionsControl : SettingContainer, ISaveLoadableEndPoint, IHasDestinationCheckUI, IRunInDestinationUIContext
    {
        /// <summary>
        /// Each targeted string carries the same value that InitializeComponent assigns to the
        /// named control member, such as txtPath.Validator.FieldDescription; LocalizeControl in the
        /// constructor applies the loaded versions over the designer values.
        /// </summary>
        [TargetedLocalizedSetting("txtPath", "Validator", "FieldDescription")] 
        private static string lsTxtPathValidatorFieldDescription = "Backup directory";
        [LocalizedSetting]
        private static string lsPleaseSelectThePath = "Please select the path.";
        [LocalizedSetting]
        private static string lsPrineRexLocalDirectory = "PrineRex - Local directory";
        [LocalizedSetting]
        private static string lsThePathYouHaveSelectedIsNotALocalPathIfYouWouldL = "The path you have selected is not a local path.  If you would like to back up to a network path, try using the 'NAS' destination instead";
        [TargetedLocalizedSetting("browseButton", "Text")]
        private static string lsBrowseButtonText = "...";
        [TargetedLocalizedSetting("btnInsertVariable", "Text")]
        private static string lsBtnInsertVariableText = "Insert variable...";
        [TargetedLocalizedSetting("lblPathExample", "Text")]
        private static string lsLblPathExampleText = "eg. D:\\Backups\\Daily\\";
        [TargetedLocalizedSetting("lblPath", "Text")]
        private static string lsLblPathText = "Backup directory:";
        [LocalizedSetting]
        private static string lsOptionsTitle = "Local directory options";
        [LocalizedSetting]
        private static string vsPath = "The Path cannot be blank";
        [LocalizedSetting]
        private static string vsVirtualPath = "Please select a non-virtual, non-UNC path";
        [LocalizedSetting]
        private static string STR_UNCPathsCanNotBeEnteredAsTheBackupDirectoryPleas = "UNC paths can not be entered as the backup directory.  Please use the NAS destination instead.";
        [LocalizedSetting]
        private static string STR_MappedNetworkDriveCanNotBeEnteredInTheBackupDire = "Mapped network drive can not be entered in the backup directory.  Please use the NAS destination instead.";

        /// <summary>
        /// Left null by the parameterless constructor; LoadMe, SaveMe and the connection tester
        /// callback all dereference it, so they need a constructor-supplied setting.
        /// </summary>
        private IBackupDestinationWithDestinationPath setting;

        private ConnectionTesterControl connectionTesterControl1;
        private CortexButton browseButton;
        private CortexButton btnInsertVariable;
        private Label lblPathExample;
        private TextBoxWithInsert txtPath;
        private Label lblPath;

        private readonly IConnectionTesterInfo connectionTesterInfo;

        private IContainer components;

        /// <summary>
        /// Runs once before any instance exists, so the strings are loaded before the instance
        /// constructor calls LocalizeControl.
        /// </summary>
        static LocalDirectoryOptionsControl()
        {
            LocalizedSettings.Load(typeof(LocalDirectoryOptionsControl));
        }

        public LocalDirectoryOptionsControl()
            : this(null, null)
        {
        }

        public LocalDirectoryOptionsControl(IBackupDestinationWithDestinationPath setting,
            IConnectionTesterInfo connectionTesterInfo)
        {
            this.setting = setting;
            this.connectionTesterInfo = connectionTesterInfo;
            // Must come before LocalizeControl and SetUpConnectionTesterControl, because both use
            // controls created here.
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(LocalDirectoryOptionsControl));

            SetUpConnectionTesterControl();
        }

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true,
                PositionPriority.Middle, helpLink);
        }

        /// <summary>
        /// Defaults to false, which means the space-dot syntax check is skipped unless a caller
        /// turns it on.
        /// </summary>
        public bool SpaceDotValidationEnabled { get; set; }

        /// <summary>
        /// The space-dot check runs first; if it fails, bypass is disabled and the base validators
        /// (the txtPath validator rules) are not run at all.
        /// </summary>
        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            if (SpaceDotValidationEnabled && !SpaceDotSyntaxValidator.ValidateDestinationPath(txtPath.Text, errorStringList))
            {
                disableBypass = true;
                return false;
            }

            return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
        }

        public override void LoadMe()
        {
            Enabled = true;
            base.LoadMe();
            // Assigning Text raises txtPath_TextChanged, which sets HasChanged.
            txtPath.Text = setting.DestinationPath;
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        /// <summary>
        /// Shared by SaveMe and the test clone, and it also rewrites the visible text. For example,
        /// "D:\Backups" or "D:\Backups\\" both become "D:\Backups\". Empty or whitespace-only text
        /// is saved unchanged.
        /// </summary>
        private void SaveSettings(IBackupDestinationWithDestinationPath s)
        {
            if (!String.IsNullOrWhiteSpace(txtPath.Text))
                txtPath.Text = txtPath.Text.TrimEnd('\\') + "\\";
            s.DestinationPath = txtPath.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            browseButton = new CortexButton();
            btnInsertVariable = new CortexButton();
            lblPathExample = new Label();
            txtPath = new TextBoxWithInsert();
            lblPath = new Label();
            connectionTesterControl1 = new ConnectionTesterControl();
            SuspendLayout();
            // 
            // browseButton
            // 
            browseButton.BackColor = Color.FromArgb(0, 240, 240, 240);
            browseButton.DialogResult = DialogResult.None;
            browseButton.FlatStyle = FlatStyle.Standard;
            browseButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            browseButton.ForeColor = SystemColors.ControlText;
            browseButton.Location = new Point(270, 22);
            browseButton.Name = "browseButton";
            browseButton.Size = new Size(25, 23);
            browseButton.TabIndex = 2;
            browseButton.Text = "...";
            browseButton.TextAlign = ContentAlignment.MiddleCenter;
            browseButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            browseButton.UseVisualStyleBackColor = true;
            browseButton.Click += browseButton_Click;
            // 
            // btnInsertVariable
            // 
            btnInsertVariable.AutoSize = true;
            btnInsertVariable.BackColor = Color.FromArgb(0, 240, 240, 240);
            btnInsertVariable.DialogResult = DialogResult.None;
            btnInsertVariable.FlatStyle = FlatStyle.Standard;
            btnInsertVariable.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            btnInsertVariable.ForeColor = SystemColors.ControlText;
            btnInsertVariable.Location = new Point(300, 22);
            btnInsertVariable.Name = "btnInsertVariable";
            btnInsertVariable.Size = new Size(106, 23);
            btnInsertVariable.TabIndex = 3;
            btnInsertVariable.Text = "Insert variable...";
            btnInsertVariable.TextAlign = ContentAlignment.MiddleCenter;
            btnInsertVariable.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnInsertVariable.UseVisualStyleBackColor = true;
            btnInsertVariable.Click += btnInsertVariable_Click;
            // 
            // lblPathExample
            // 
            lblPathExample.AutoSize = true;
            lblPathExample.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblPathExample.ForeColor = Color.DimGray;
            lblPathExample.Location = new Point(15, 46);
            lblPathExample.Name = "lblPathExample";
            lblPathExample.Size = new Size(111, 13);
            lblPathExample.TabIndex = 4;
            lblPathExample.Text = "eg. D:\\Backups\\Daily\\";
            // 
            // txtPath
            // 
            txtPath.Location = new Point(15, 23);
            txtPath.Name = "txtPath";
            txtPath.Size = new Size(250, 21);
            txtPath.TabIndex = 1;
            txtPath.Validator.Converters.ConvertToEndWithSlash = true;
            txtPath.Validator.FieldDescription = "Backup directory";
            txtPath.Validator.Validators.RequireContent = true;
            txtPath.Validator.Validators.RequireLocalPath = true;
            txtPath.TextChanged += txtPath_TextChanged;
            // 
            // lblPath
            // 
            lblPath.AutoSize = true;
            lblPath.ForeColor = Color.DarkBlue;
            lblPath.Location = new Point(0, 5);
            lblPath.Name = "lblPath";
            lblPath.Size = new Size(91, 13);
            lblPath.TabIndex = 0;
            lblPath.Text = "Backup directory:";
            // 
            // connectionTesterControl1
            // 
            connectionTesterControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            connectionTesterControl1.Location = new Point(11, 65);
            connectionTesterControl1.Margin = new Padding(0);
            connectionTesterControl1.Name = "connectionTesterControl1";
            connectionTesterControl1.Size = new Size(414, 44);
            connectionTesterControl1.TabIndex = 12;
            // 
            // LocalDirectoryOptionsControl
            // 
            Controls.Add(browseButton);
            Controls.Add(btnInsertVariable);
            Controls.Add(lblPathExample);
            Controls.Add(txtPath);
            Controls.Add(lblPath);
            Controls.Add(connectionTesterControl1);
            Name = "LocalDirectoryOptionsControl";
            Size = new Size(425, 113);
            ResumeLayout(false);
            PerformLayout();
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            var folderBrowser = new FolderBrowser(SpecialFolderType.MyComputer, lsPleaseSelectThePath);
            folderBrowser.Show(this);
            // A network selection only shows the warning and leaves txtPath untouched. An empty
            // Path also leaves it untouched.
            if (folderBrowser.IsNetworkPath)
            {
                using (var warningPopup = new WarningPopup(lsPrineRexLocalDirectory, lsThePathYouHaveSelectedIsNotALocalPathIfYouWouldL))
                {
                    warningPopup.OKButtonOnly = true;
                    warningPopup.ShowDialog();
                }
            }
            else if (folderBrowser.Path != string.Empty)
            {
                txtPath.Text = folderBrowser.Path;
                // Places the caret at the end, so a following Insert variable appends to the path.
                txtPath.SelectionStart = folderBrowser.Path.Length;
            }
        }

        private void btnInsertVariable_Click(object sender, EventArgs e)
        {
            var insertVariableForm = new InsertVariableForm(true, true);
            if (insertVariableForm.ShowDialog() == DialogResult.OK)
            {
                // A caret at position 0 is treated as no position, so the variable is appended.
                // For example, with "D:\Backups\" and the caret at 0, the variable goes after the
                // final backslash, and inserting at the very start is not possible.
                if (txtPath.SelectionStart == 0)
                    txtPath.SelectionStart = txtPath.Text.Length;
                txtPath.InsertText(insertVariableForm.Variable);
            }
            insertVariableForm.Dispose();
        }

        private void txtPath_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        #region Connection Tester
        private ITestConnection connectionTesterControl1_GetTestConnectionObject()
        {
            // Cloning lets the test use the on-screen path without writing to the real setting.
            // The direct cast throws if setting is not a SettingsBase. The result is null if the
            // clone does not implement ITestConnection. SaveSettings still normalizes txtPath.Text
            // itself.
            var cTestObject = SettingsBase.CloneLocal((SettingsBase)setting) as IBackupDestinationWithDestinationPath;
            SaveSettings(cTestObject);
            return cTestObject as ITestConnection;
        }

        /// <summary>
        /// Initialize, configure and setup for using a ConnectionTesterControl
        /// </summary>
        private void SetUpConnectionTesterControl()
        {
            // Both callbacks are attached here, so the tester can validate the form and then
            // obtain a test object built from the current text.
            connectionTesterControl1.SetConnectionTesterInfo(connectionTesterInfo);
            connectionTesterControl1.GetTestConnectionObject += connectionTesterControl1_GetTestConnectionObject;
            connectionTesterControl1.DoValidation += connectionTesterControl1_DoValidation;
        }

        /// <summary>
        /// Save settings then ensure setting is valid before performing  any connection tests.
        /// </summary>
        /// <returns>Whether current settings on form are valid or not.</returns>
        private bool connectionTesterControl1_DoValidation()
        {
            bool valid;
            // The tester stays disabled while ValidateMe runs and is enabled again only after it
            // returns.
            connectionTesterControl1.Enabled = false; // Since the validation may save to the profile
            // Validate without disabling bypass, which is already handled.
            valid = ValidateMe();

            connectionTesterControl1.Enabled = true;

            return valid;
        }
        #endregion

        /// <summary>
        /// Write-only; it only toggles visibility, and the tester stays enabled.
        /// </summary>
        public bool ShowDestinationCheckUI
        {
            set { connectionTesterControl1.Visible = value; }
        }

        void IRunInDestinationUIContext.SetDestinationUIContextKind(DestinationUIContextKind destinationUIContextKind)
        {
            // Backup contexts show the insert-variable button and the tester. Restore, recovery
            // and moved-location contexts hide both. Both template kinds, and any value not
            // listed, leave the current visibility as it is.
            switch (destinationUIContextKind)
            {
                case DestinationUIContextKind.Backup:
                case DestinationUIContextKind.BackupSimplified:
                    btnInsertVariable.Visible = true;
                    connectionTesterControl1.Visible = true;
                    ShowDestinationCheckUI = true;
                    break;
                case DestinationUIContextKind.Restore:
                case DestinationUIContextKind.Recovery:
                case DestinationUIContextKind.MovedBackupLocation:
                    btnInsertVariable.Visible = false;
                    connectionTesterControl1.Visible = false;
                    ShowDestinationCheckUI = false;
                    break;
                case DestinationUIContextKind.WFHTemplateCreate:
                case DestinationUIContextKind.WFHTemplateApply:
                    break;
            }
        }
    }
}
