/*
 * Shows why connecting to a network path failed and lets the user choose how to authenticate to
 * it: with the backup user identity, or with an explicit username, password and domain. The
 * constructor fills the form from the path's stored logon and the error text. The caller reads the
 * choice back through GetLogonUPD, and ErrorMessage lets it replace the error text shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.UserId;

namespace WelmeVio.BA.GlobalSelections 
{
    #region UNCAuthFailureForm

    [SettingContextAttribute("The edit network path authentication form", "MC_tm_set_MND_edit.jpg")]
    public partial class UNCAuthFailureForm : BannerForm
    {
        #region members

        /// <summary>
        /// These fields hold the texts that LocalizeControl applies to the control properties named
        /// in their attributes.
        /// </summary>
        [TargetedLocalizedSetting("domainLabel", "Text")]
        protected static string lsDomainLabelText = "Domain:";
        
        [TargetedLocalizedSetting("passwordLabel", "Text")]
        protected static string lsPasswordLabelText = "Password:";
        
        [TargetedLocalizedSetting("usernameLabel", "Text")]
        protected static string lsUsernameLabelText = "Username:";
        
        [TargetedLocalizedSetting("useBackupUserIdentityRadioButton", "Text")]
        protected static string lsUseBackupUserIdentityRadioButtonText = "Authenticate using your PrineRex User Identity";
       
        [TargetedLocalizedSetting("specifyLogonRadioButton", "Text")]
        protected static string lsSpecifyLogonRadioButtonText = "Specify authentication details for this path";
        
        [TargetedLocalizedSetting("pathDescriptionLabel", "Text")]
        protected static string lsPathDescriptionLabelText = "PrineRex could not connect to:";
        
        [TargetedLocalizedSetting("suggestionLabel", "Text")]
        protected static string lsSuggestionLabelText = "If you are confident that these authentication details are correct and you wish to continue without further checks by PrineRex, click 'Bypass'.  Click 'OK' to check these settings or click 'Cancel' if you don't want to add a network path at this time.";
        
        [TargetedLocalizedSetting("errorMessageLabel", "Text")]
        protected static string lsErrorMessageLabelText = "The error message returned was:";
        
        /// <summary>
        /// This one is marked to be ignored. The constructor writes the UNC path into pathLabel in
        /// any case.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("pathLabel", "Text")]
        protected static string lsPathLabelText = "pathLabel";
        
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Could not authenticate to chosen path.";
        
        [TargetedLocalizedSetting("Text")]
        protected static string lsText = "PrineRex - Authentication";
        
        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle = "Global network connections";
        
        #endregion

        #region constructors

        public UNCAuthFailureForm(NetworkPath path, string errorMessage)
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(UNCAuthFailureForm));
            
            usernameTextBox.Text = path.Logon.UsernameSetting;
            passwordTextBox.Text = path.Logon.PasswordSetting;
            pathLabel.Text = path.UNCPath;
            errorMessageTextBox.Text = errorMessage;

            // Checking a radio button fires CheckedChanged, so checking specifyLogonRadioButton
            // here also enables the logon panel.
            if (path.Logon.UseBackupUserIdentity)
            {
                useBackupUserIdentityRadioButton.Checked = true;
            }
            else
            {
                specifyLogonRadioButton.Checked = true;
            }

            // The domain list starts with the user's domain and adds the machine name only when
            // the two differ. A local account, whose domain equals the machine name, therefore
            // gets one entry. Index 0 is the default.
            domainComboBox.Items.Add(Environment.UserDomainName);
            if (Environment.UserDomainName != Environment.MachineName)
            {
                domainComboBox.Items.Add(Environment.MachineName);
            }
            domainComboBox.SelectedIndex = 0;
            // A non-empty stored domain is appended and selected over that default. SelectedItem
            // picks the first item equal to it, which may be one of the entries added above.
            if (!string.IsNullOrEmpty(path.Logon.DomainSetting))
            {
                domainComboBox.Items.Add(path.Logon.DomainSetting);
                domainComboBox.SelectedItem = path.Logon.DomainSetting;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Builds the result from the text boxes and the combo's Text (the selected or typed
        /// domain) whichever option is checked. Username, password and domain are therefore
        /// returned even with the backup identity chosen, and UseBackupUserIdentity records which
        /// option was checked.
        /// </summary>
        public LogonUPD GetLogonUPD()
        {
            LogonUPD logonUPD = new LogonUPD(usernameTextBox.Text, passwordTextBox.Text, domainComboBox.Text);
            logonUPD.UseBackupUserIdentity = useBackupUserIdentityRadioButton.Checked;
            return logonUPD;
        }

        public string ErrorMessage
        {
            set
            {
                errorMessageTextBox.Text = value;
            }
        }

        #endregion

        #region event handler

        private void specifyLogonRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // The panel's fields are usable only while explicit details are chosen. The designer
            // starts the panel disabled, with the backup identity option checked.
            specifyLogonPanel.Enabled = specifyLogonRadioButton.Checked;
        }

        #endregion
    }
    #endregion

}
