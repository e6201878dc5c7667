/*
 * Shows an error dialog for a caught exception, where the user enters an email address and a
 * description and sends them to a SendInfoControlController together with the exception text and,
 * optionally, system diagnostics. The constructor binds the email and message boxes to the
 * controller and shows the new-version panel when VersionInfo reports a newer release. Pressing
 * Send validates the email, appends the exception text to the controller's message, and runs
 * controller.Send2 inside a progress dialog, then shows the outcome in a SubmitResultForm. The
 * closeApp flag decides whether cancelling, or finishing a send, exits the whole application.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Windows.Forms.Validation.Validators;
using WelmeVio.Data;
using WelmeVio.PrineRex;
using WelmeVio.Globalization;
using WelmeVio.BA.WebServices;
using WelmeVio.PrineRex.UI.Popups;
using WelmeVio.PrineRex.Diagnostics.UI;


namespace WelmeVio.PrineRex.Diagnostics.UI
{
    [SettingContext("Information about an error that has occurred", "Exception.jpg")]
    public partial class ExceptionPopup : BannerForm
    {
        /// <summary>
        /// <para>Delimiter used between exceptions in the displayed detailed message text.</para>
        /// </summary>
        public const string EXCEPTION_SEPARATOR = "\n\nException---------------------------------------------\n";

        [TargetedLocalizedSetting("chkIncludeDiagnostics", "Text")]
        static string lsChkIncludeDiagnosticsText = "Submit system diagnostics with your query (Required)";

        [TargetedLocalizedSetting("sendingInfoLinkLabel", "Text")]
        protected static string lsSendingInfoLinkLabelText = "What am I sending?";

        [TargetedLocalizedSetting("messageDescriptionLabel", "Text")]
        protected static string lsMessageDescriptionLabelText = "Please let us know what you were doing when the error occurred.";

        [TargetedLocalizedSetting("label1", "Text")]
        protected static string lsLabel1Text = "Email address";

        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Please submit this error to help us improve PrineRex";

        [TargetedLocalizedSetting("OKButtonText")]
        protected static string lsOKButtonText = "&Send";

        [TargetedLocalizedSetting("Text")]
        protected static string lsText = "PrineRex - Error";

        [TargetedLocalizedSetting("newVersionNoticeLabel", "Text")]
        static string lsNewVersionNoticeLabelText = "A new version is available!";

        [TargetedLocalizedSetting("newVersionDescriptionLabel", "Text")]
        static string lsNewVersionDescriptionLabelText = "A newer version of PrineRex is available, that might fix your problem.  Click this button to download the upgrade.";

        [TargetedLocalizedSetting("label2", "Text")]
        static string lsLabel2Text = "(we do not always reply to exceptions)";

        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle = "Exception occurred ";

        /// <summary>
        /// The single placeholder receives the version string from IsNewVersionAvailable, so a
        /// version "5.2" would display as "5.2 is available!".
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(1)]
        static string lsVersionNotice = "{0} is available!";

        /// <summary>
        /// Defaults to true, so a dialog built with only an exception exits the application on
        /// Cancel and after showing a send result.
        /// </summary>
        bool closeApp = true;
        SendInfoControlController controller;
        Exception exception;
        /// <summary>
        /// One progress dialog serves every Send click; its MethodToRun and ProgressState are
        /// reassigned on each click before it is shown.
        /// </summary>
        ProgressPopup2 popup = new ProgressPopup2();
        /// <summary>
        /// Matches controller.Send2, whose bool return value the progress dialog exposes as Result,
        /// which the Send handler then casts back to bool.
        /// </summary>
        delegate bool sendDiags();
        bool askToIncludeDiagnostics = true; //Tracks if a message confirming diags are included should be shown

        //for the visual designer
        ExceptionPopup()
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ExceptionPopup));

            // Brings the Send button in line with the checkbox's initial state; after that,
            // chkIncludeDiagnostics_CheckedChanged keeps the two in step.
            UpdateSendButton();
        }

        public ExceptionPopup(Exception e)
            : this()
        {
            controller = new SendInfoControlController(SendInfoType.Error);
            controller.Category = 0;

            errorLabel.Text = e.Message;
            exception = e;
            // The panel is resized after the error text is set, so it fits the message; its
            // AutoResize event then sets the form height through dockingPanel_AutoResize.
            dockingPanel.DoAutoResize();

            // These bindings copy the text boxes into controller.Email and controller.Message,
            // which is why the Send handler reads the controller rather than the controls.
            txtEmail.DataBindings.Add("Text", controller, "Email");
            messageTextBox.DataBindings.Add("Text", controller, "Message");

            //check if there is a newer version available
            string newerVersion;
            if (VersionInfo.Current.IsNewVersionAvailable(out newerVersion))
            {
                newVersionNoticeLabel.Text = string.Format(lsVersionNotice, newerVersion);
                newVersionPanel.Visible = true;
            }
        }

        /// <summary>
        /// Constructor which accepts parameter to instruct whether to close the application
        /// after this form is closed, or continue running the application.
        /// </summary>
        public ExceptionPopup(Exception e, bool closeApp)
            : this(e)
        {
            this.closeApp = closeApp;
        }

        string GetExceptionMessage()
        {
            // The result is the separator followed by exception.ToString(), so the sent message is
            // the user's description, two blank lines, a dashed "Exception" header, then the type,
            // message and stack trace.
            string result = EXCEPTION_SEPARATOR;
            result += exception.ToString();
            return result;
        }

        void UpdateSendButton()
        {
            // Send is clickable only while the diagnostics checkbox is ticked.
            OKButtonEnabled = this.chkIncludeDiagnostics.Checked;
        }

        void ExceptionPopup_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            if (e.buttonClicked == BannerFormType.OK)
            {
                //check if valid email address
                EmailAddressValidator emailValidator = new EmailAddressValidator(false);
                // On an invalid address the warning is shown and OkToClose is set to false, which
                // keeps the dialog open so the user can correct the address.
                if (!emailValidator.Validate(controller.Email, string.Empty, new List<string>()))
                {
                    MessageBox.Show(this, SendInfoControl.lsNoEmailWarning, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.OkToClose = false;
                    return;
                }

                if (!chkIncludeDiagnostics.Checked)
                {
                    // The first Send without diagnostics only shows a notice and keeps the dialog
                    // open; once the flag is cleared, the next Send goes ahead without
                    // diagnostics.
                    if (askToIncludeDiagnostics)
                    {
                        MessageBox.Show(this, SendInfoControl.lsAskToIncludeDiagnostics, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        askToIncludeDiagnostics = false;//Default the state is that the diags will be sent. Then if user unchecks we want to confirm hence the flag
                        e.OkToClose = false;
                        return;
                    }
                }

                controller.IncludeDiagnostics = chkIncludeDiagnostics.Checked;

                // The user's description and the exception text travel in the same Message
                // property.
                controller.Message += GetExceptionMessage();
                popup.MethodToRun = new sendDiags(controller.Send2);
                popup.ProgressState = Diagnostics.progressState;
                // Result is read only when the progress dialog returns OK; any other result skips
                // ShowResult and the application exit inside it.
                if (popup.ShowDialog(this) == DialogResult.OK)
                {
                    bool result = (bool)popup.Result;
                    // GetResult turns the bool from Send2 into the SendInfoResult that
                    // SubmitResultForm displays.
                    SendInfoControlController.SendInfoResult sendResult = controller.GetResult(result);
                    ShowResult(sendResult);
                }

            }
            else
            {
                // Any button other than OK, including Cancel, exits the whole application
                // when closeApp is set.
                if (closeApp)
                    Application.Exit();
            }
        }

        private void ShowResult(SendInfoControlController.SendInfoResult result)
        {
            using (SubmitResultForm popup = new SubmitResultForm(result))
            {
                popup.ShowDialog(this);
            }
            // As on Cancel, closeApp decides here; when it is false the caller's application
            // keeps running.
            if (closeApp)
                Application.Exit();
        }

        private void dockingPanel_AutoResize(object sender, EventArgs e)
        {
            // The form height follows the panel, so a panel bottom of 204 gives a form height of
            // 324.
            Height = dockingPanel.Bottom + 120;
        }

        private void sendingInfoLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // This dialog is shown without an owner window, unlike the other dialogs here, which
            // pass this.
            using (DiagnosticsInfoPopup f = new DiagnosticsInfoPopup())
                f.ShowDialog();
        }

        private void errorLabel_DoubleClick(object sender, EventArgs e)
        {
            ExceptionInfoPopup.Show("PrineRex exception", exception);
            // Each popup appears only when its exception is a different object from the outer one;
            // in a chain one level deep, the inner and base exceptions are the same object, so
            // both popups show it.
            Exception inner = exception.InnerException;
            if (inner != null && inner != exception)
            {
                ExceptionInfoPopup.Show("Inner exception", inner);
            }
            Exception baseEx = exception.GetBaseException();
            if (baseEx != null && baseEx != exception)
            {
                ExceptionInfoPopup.Show("Base exception", baseEx);
            }
        }

        private void newVersionButton_Click(object sender, EventArgs e)
        {
            // The form is passed as the owner for whatever windows the download opens.
            VersionInfo.Current.DownloadNewVersion(this);
        }

        private void chkIncludeDiagnostics_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSendButton();
        }

    }
}
