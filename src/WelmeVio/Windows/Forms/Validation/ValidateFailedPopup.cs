/*
 * Builds a dialog that lists validation error messages, one " - " line per message, under a fixed
 * description line. Its size follows the text: the constructor fills the message label, and the
 * two Resize handlers change the form height to fit both labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.Windows.Forms.Validation
{
    public partial class ValidateFailedPopup : BannerForm
    {
        [TargetedLocalizedSetting("lnkHelp", "Text")]
        protected static string lsLnkHelpText = "Learn more about this error.";
        [TargetedLocalizedSetting("standardDescriptionLabel", "Text")]
        protected static string lsStandardDescriptionLabelText = "One or more of your settings are missing or incorrect:";
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Please correct your entries and try again.";
        [TargetedLocalizedSetting("Text")]
        protected static string lsText = "PrineRex - Validation";
        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle = "Validation Failed";
        private string innerDescriptionLabel;
        public ValidateFailedPopup(IEnumerable<string> errorResultList, bool bypassAllowed)
        {
            InitializeComponent();

            // localization for these controls
            LocalizedSettings.LocalizeControl(this, typeof(ValidateFailedPopup));

            // Each message gets a trailing newline, so errors "A" and "B" give " - A\n - B\n";
            // messageLabel has AutoSize on, so each append can resize it and fire
            // messageLabel_Resize.
            foreach (string result in errorResultList)
            {
                messageLabel.Text += " - " + result + "\n";
            }

            if (bypassAllowed)
            {
                this.ButtonSelection = BannerFormType.OkCustom;
            }
            else
            {
                this.ButtonSelection = BannerFormType.Ok;
            }
            
            // The cap is 50 pixels narrower and 80 shorter than the form's size when this line
            // runs, and it is not updated when the height changes later.
            messageLabel.MaximumSize = new Size(this.Width - 50, this.Height - 80);
        }

        public string InnerDescriptionLabel
        {
            get { return innerDescriptionLabel; }
            set
            {
                innerDescriptionLabel = value;
                standardDescriptionLabel.Text = value;
            }
        }

        private void messageLabel_Resize(object sender, EventArgs e)
        {
            // The form height follows the message label: a 13-pixel label gives a height of 203,
            // which leaves 190 pixels for the other content.
            this.Height = messageLabel.Height + 190;
        }

        private void ValidateFailedPopup_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The form sees keys before its focused child controls because KeyPreview is set in the
        /// designer.
        /// </summary>
        private void ValidateFailedPopup_KeyDown(object sender, KeyEventArgs e)
        {
            // if the escape key is pressed the form is closed with a Cancel result
            if (e.KeyCode == Keys.Escape)
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }

        private void standardDescriptionLabel_Resize(object sender, EventArgs e)
        {
            // Adds the gap between the description label's bottom and the message label's top to
            // the form height, then moves the message label up to close it; for example, a bottom
            // of 81 and a top of 68 add 13 pixels.
            this.Height += standardDescriptionLabel.Bottom - messageLabel.Top;
            messageLabel.Top = standardDescriptionLabel.Bottom;
        }
    }
}
