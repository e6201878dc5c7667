using System;
using System.Collections.Generic;
using System.Windows.Forms;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    [Settings.SettingContext("The destination option area for selecting the naming convention for the backup file", "JS_files_bfname.jpg")]
    public sealed partial class BackupFilenameControl : ExpandableSettingControl, ISaveLoadableEndPoint
    {
        [TargetedLocalizedSettingAttribute("txtBackupFilename", "Validator", "FieldDescription")]
        static string lsTxtBackupFilenameValidatorFieldDescription = "File name";
        [TargetedLocalizedSettingAttribute("lblChoose", "Text")]
        static string lsLblChooseText = "Choose a file name for your backups:";
        [TargetedLocalizedSettingAttribute("txtBackupFilename", "Text")]
        static string lsTxtBackupFilenameText = "%FILE_DATE%.bkf";
        [TargetedLocalizedSettingAttribute("lblExample", "Text")]
        static string lsLblExampleText = "eg. 2006-05-04.bkf";
        [TargetedLocalizedSettingAttribute("btnInsertVariable", "Text")]
        static string lsBtnInsertVariableText = "&Insert variable...";
        [TargetedLocalizedSetting("TitleText")]
        static string lsTitleText = "Backup file naming";

        /// <summary>
        /// The {0} placeholder takes the backup file extension, for example ".bkf" gives
        /// "%FILE_DATE%.bkf".
        /// </summary>
        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(1)]
        static string lsTxtBackupFilename = "%FILE_DATE%{0}";

        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(1)]
        static string lsLblExample = "eg. 2006-05-04{0}";

        [LocalizedSettingAttribute]
        static string vsFilenameBlank = "The filename cannot be blank";

        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(1)]
        static string vsExtension = "The filename must end with {0}";

        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(1)]
        static string vsDateMissing = "The filename must contain {0}";

        IFileBasedScheme setting;
        BackupScheme scheme;
        string backupFileExtension;
        bool filenameRequiresDate;


        /// <summary>
        /// Primary Class Constructor
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="scheme"></param>
        /// <param name="backupFileExtension">Pass in an extension if you want to check the backup file name ends with the correct extension. Normally this is ".bkf"</param>
        public BackupFilenameControl(IFileBasedScheme setting, BackupScheme scheme, string backupFileExtension, BackupDestination destination)
        {
            InitializeComponent();
            Globalization.LocalizedSettings.LocalizeControl(this, typeof(BackupFilenameControl));

            // The secondary constructor sets this flag again after this constructor has run, so
            // only that one turns the date check on.
            filenameRequiresDate = false;
            this.setting = setting;
            this.scheme = scheme;
            this.backupFileExtension = backupFileExtension;

            HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.destination);
        }

        /// <summary>
        /// Secondary Class Constructor
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="scheme"></param>
        /// <param name="backupFileExtension">Pass in an extension if you want to check the backup file name ends with the correct extension. Normally this is ".bkf"</param>
        /// <param name="filenameRequiresDate">Validate the filename has the %DATE% variable in it</param>
        public BackupFilenameControl(IFileBasedScheme setting, BackupScheme scheme, string
            backupFileExtension, bool filenameRequiresDate, BackupDestination backupDestination) : this(setting, scheme, backupFileExtension, backupDestination)
        {
            this.filenameRequiresDate = filenameRequiresDate;
        }

        /// <summary>
        /// Flag to determine whether the filename is required to be a date or not.
        /// </summary>
        public bool FilenameRequiresDate
        {
            get { return filenameRequiresDate; }
            set { filenameRequiresDate = value; }
        }


        /// <summary>
        /// Loads up the settings into the control(UI)
        /// </summary>
        public override void LoadMe()
        {
            txtBackupFilename.Text = string.Format(lsTxtBackupFilename, backupFileExtension);
            lblExample.Text = string.Format(lsLblExample, backupFileExtension);
            // The designer creates the control disabled, and it only becomes editable once
            // settings are loaded.
            Enabled = true;

            // The saved name overwrites the default built from the extension just above, so the
            // default only matters while the setting is being read; the example label keeps the
            // formatted extension.
            txtBackupFilename.Text = setting.BackupFilename;
            base.LoadMe();
        }


        /// <summary>
        /// Saves the settings from the control (UI)
        /// </summary>
        public override void SaveMe()
        {
            // The text is stored as typed, with no trimming; the validators on the text box and
            // ValidateMe are expected to have run first.
            setting.BackupFilename = txtBackupFilename.Text;
            base.SaveMe();

            // In case the user has changed the filename with accidental spaces or something it means the default schedule will change..
            // Update their schedule automatically... 
            // This will reset all their time settings.. 
			scheme.CreateDefaultSchedule();
        }


        /// <summary>
        /// Validates the control (UI)
        /// </summary>
        /// <param name="errorStringList">The string list of errors that'll be written into</param>
        /// <param name="abortValidation">If an error occurs abort validation immediately which will cause a fail notice</param>
        /// <param name="disableBypass">Disable the ability to bypass the current error.</param>
        /// <returns>True if validation succeeded else False</returns>
        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            if (filenameRequiresDate)
            {
                // The check is case sensitive and only looks for the date variable wrapped in
                // percent signs; it says nothing about where in the name it appears.
                if (!txtBackupFilename.Text.Contains("%" + RuntimeInstance.nFileDate + "%"))
                {
                    errorStringList.Add(string.Format(BackupFilenameControl.vsDateMissing, "%" + RuntimeInstance.nFileDate + "%"));
                }
            }

            if (!string.IsNullOrEmpty(backupFileExtension) && !txtBackupFilename.Text.EndsWith(backupFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                errorStringList.Add(string.Format(BackupFilenameControl.vsExtension, backupFileExtension));
            }

            // bypass(if exists) failure if there are errors...
            return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass) && errorStringList.Count == 0;
        }

        private void btnInsertVariable_Click(object sender, EventArgs e)
        {
            // The dialog is disposed after use because a form shown with ShowDialog is not
            // disposed when it closes.
            BackupJobs.InsertVariableForm frmVar = new BackupJobs.InsertVariableForm(true, false, true, true);
            if (frmVar.ShowDialog() == DialogResult.OK)
            {
                // The variable is inserted at the caret, which raises TextChanged and marks the
                // control as changed.
                txtBackupFilename.InsertText(frmVar.Variable);
            }

            frmVar.Dispose();
        }

        /// <summary>
        /// Resolve the Has_Changed problem.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtBackupFilename_TextChanged(object sender, EventArgs e)
        {
            // Any edit, including the text set in LoadMe, marks the control as changed, so loading
            // counts as a change unless the base LoadMe clears the flag.
            HasChanged = true;
        }

        private void BackupFilenameControl_Load(object sender, EventArgs e)
        {

        }
    }
}
