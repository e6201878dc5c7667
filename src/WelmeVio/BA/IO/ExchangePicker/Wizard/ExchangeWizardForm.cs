/*
 * Dialog around the Exchange wizard control; on closing, for any reason, it copies the control's
 * serverSelections into its public field for the caller to read afterwards.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.ExchangePicker.Wizard
{
    [IgnoreLocalizedSettings]
    public partial class ExchangeWizardForm : Form
    {
        public ExchangeServerSelections serverSelections;

        [TargetedLocalizedSetting(new String[] {"Text"})]
        protected static string lsText = "Add Exchange server wizard";
        
        public ExchangeWizardForm()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ExchangeWizardForm));
        }

        private void ExchangeWizardForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Copied on every close, so the field holds whatever the control held then, null
            // included.
            serverSelections = exchangeWizardControl1.serverSelections;
        }
    }
}
