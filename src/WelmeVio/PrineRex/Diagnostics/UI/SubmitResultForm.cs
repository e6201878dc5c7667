/*
 * Collects a support request's subject, message, email, category and diagnostics flag, sends it
 * through Diagnostics.CompileAndSendDiagnostics in Send2, and records the compiled diagnostics
 * path when a bundle exists. GetResult then turns Send2's boolean into a SendInfoResult. On
 * failure it checks the bundle's size and runs the diagnostics tests to tell a too-large or
 * failed-to-compile bundle apart from a failed post. SubmitResultForm takes that result and shows
 * a title, a link line with its placeholders filled in, an optional second line pointing at a
 * file, and a success or error image. Send2 must run before GetResult, because GetResult reads the
 * SavedDiagnostics that Send2 sets.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Web;
using System.Windows.Forms;
using WelmeVio.BA.Images;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Licensing;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Custom;
using WelmeVio.Traverser;
using WelmeVio.Text;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Software;
using WelmeVio.Logging;
using WelmeVio.Web;
using WelmeVio.Windows.Forms;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.PrineRex.Diagnostics.UI
{
    /// <summary>
    /// Holds the inputs for one submission and turns its outcome into the messages and result that
    /// the submit and thank-you forms show.
    /// </summary>
    [SettingContext("Dynamic content available on the submit bug/feedback/query form", "MC_sup_bug.jpg")]
    [Serializable]
    public class SendInfoControlController
    {
        /// <summary>
        /// Used by FailureMessage outside beta builds, with {0} replaced by the support email
        /// address.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string STR_PrineRexWasUnableToSendYourPleaseSendYourEma1 = "PrineRex was unable to submit this support request. It is possible that a required file is in use, so try closing the console, stopping the PrineRex Service and running the diagnostics.exe that is in the PrineRex install directory. If this also fails, then please send an email to {0}.";

        /// <summary>
        /// Beta-build variant of the failure text, with no email placeholder to fill.
        /// </summary>
        [LocalizedSetting]
        private static string STR_PrineRexWasUnableToSendYourBeta = "PrineRex was unable to submit this support request. It is possible that a required file is in use, so try closing the console, stopping the PrineRex Service and running the diagnostics.exe that is in the PrineRex install directory.";

        [LocalizedSetting]
        public static string STR_ThankYouForSubmittingYour = "Thank you for submitting this support request. You should receive an auto-response email shortly to confirm that our support team has received this request.";

        [LocalizedSetting]
        public static string STR_ThankYouForSubmittingYourBeta = "Thank you for submitting this Beta support/feedback email.";

        /// <summary>
        /// Filled in by GetResult with the formatted byte size of a bundle that failed the size
        /// check.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsCompiledDiagnosticsSizeFormat = "The compiled diagnostics size is {0}";

        /// <summary>
        /// Outcome of one submission. Its constructors are private, so instances come only from the
        /// ForSuccess and ForFailure factories.
        /// </summary>
        [Serializable]
        public class SendInfoResult
        {
            private SendInfoResultType type;
            private string message;
            private Maybe<Path> savedDiagnostics;

            /// <summary>
            /// Used by the parameterless ForFailure, giving a result with no message and no saved
            /// diagnostics.
            /// </summary>
            private SendInfoResult(SendInfoResultType type) : this(type, null, Maybe<Path>.Nothing)
            {
            }

            private SendInfoResult(SendInfoResultType type, string message, Maybe<Path> savedDiagnostics)
            {
                this.type = type;
                this.message = message;
                this.savedDiagnostics = savedDiagnostics;
            }

            /// <summary>
            /// Carries the saved diagnostics path, which is Nothing when no bundle was included or
            /// compiled.
            /// </summary>
            public static SendInfoResult ForSuccess(Maybe<Path> savedDiagnostics)
            {
                return new SendInfoResult(SendInfoResultType.Success, null, savedDiagnostics);
            }

            public static SendInfoResult ForFailure()
            {
                return new SendInfoResult(SendInfoResultType.GenericFailure);
            }

            public static SendInfoResult ForFailure(SendInfoResultType type, string message, Maybe<Path> savedDiagnostics)
            {
                return new SendInfoResult(type, message, savedDiagnostics);
            }

            public SendInfoResultType Type
            {
                get
                {
                    return this.type;
                }
            }

            /// <summary>
            /// Localized text of the result type; SubmitResultForm uses it as the title line.
            /// </summary>
            public string TypeMessage
            {
                get
                {
                    return LocalizedEnums.ToString(type);
                }
            }

            public string Message
            {
                get
                {
                    return this.message;
                }
            }

            public Maybe<Path> SavedDiagnostics
            {
                get
                {
                    return this.savedDiagnostics;
                }
            }

            public bool Success
            {
                get
                {
                    return this.type == SendInfoResultType.Success;
                }
            }

            /// <summary>
            /// With type FailedToPost and message "x" this gives "&lt;type text&gt;: x". A null or
            /// whitespace-only message gives the type text alone.
            /// </summary>
            public override string ToString()
            {
                if (!String.IsNullOrWhiteSpace(Message))
                    return String.Format("{0}: {1}", TypeMessage, Message);
                else
                    return TypeMessage;
            }
        }

        private SendInfoType sendInfoType;

        private string subject = String.Empty;
        private string message = String.Empty;
        private string email = String.Empty;
        /// <summary>
        /// Typed as Enum so it can hold whichever per-type category enum the Category setter casts
        /// to.
        /// </summary>
        private Enum category;
        private Exception exception;
        private bool includeDiagnostics;

        [ObsoleteStaticSetting]
        private static string betaCode = String.Empty;

        /// <summary>
        /// Static setting that is loaded in the static constructor and saved by Send2, so an email
        /// entered once prefills every later controller.
        /// </summary>
        [StaticSetting]
        private static string defaultEmail = String.Empty;
        
        /// <summary>
        /// Reset at the start of each Send2 and set only once a compiled bundle is known to exist.
        /// </summary>
        private Maybe<Path> savedDiagnostics = Maybe<Path>.Nothing;

        /// <summary>
        /// Error requests start in the Exception category and every other type starts with None.
        /// The email field is prefilled from the saved default.
        /// </summary>
        public SendInfoControlController(SendInfoType type)
        {
            this.sendInfoType = type;
            if (this.sendInfoType == SendInfoType.Error)
                this.category = SendInfoErrorCategory.Exception;
            else
                this.category = SendInfoNoCategory.None;
            this.email = SendInfoControlController.defaultEmail;
            this.includeDiagnostics = false;
        }

        /// <summary>
        /// Loads the static settings before any instance exists, so the constructor reads an
        /// already loaded defaultEmail.
        /// </summary>
        static SendInfoControlController()
        {
            StaticSettings.Load(typeof(SendInfoControlController));
        }

        public string Subject
        {
            get
            {
                return this.subject;
            }

            set
            {
                this.subject = value;
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                this.message = value;
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }

            set
            {
                this.email = value;
            }
        }

        public string SuccessMessage
        {
            get
            {
                if (BetaVersion.Instance.IsBetaVersion)
                    return STR_ThankYouForSubmittingYourBeta;
                else
                    return STR_ThankYouForSubmittingYour;
            }
        }

        public string FailureMessage
        {
            get
            {
                if (BetaVersion.Instance.IsBetaVersion)
                    return STR_PrineRexWasUnableToSendYourBeta;
                else
                    return String.Format(STR_PrineRexWasUnableToSendYourPleaseSendYourEma1, BetaVersion.Instance.SupportEmailAddress);
            }
        }

        /// <summary>
        /// A true result is success. On false with diagnostics included, a missing bundle or any
        /// exception becomes FailedToCompile, and an oversize bundle becomes DiagnosticsTooBig. A
        /// bundle that passes both checks, or a request without diagnostics, falls through to
        /// FailedToPost. Every failure carries SavedDiagnostics so the form can point at the file.
        /// </summary>
        public SendInfoResult GetResult(bool result)
        {
            if (result)
            {
                return SendInfoResult.ForSuccess(this.SavedDiagnostics);
            }
            else if (this.IncludeDiagnostics)
            {
                try
                {
                    // Throwing here sends a missing bundle through the catch below, so it reports
                    // as FailedToCompile rather than FailedToPost.
                    if (this.SavedDiagnostics.IsEmpty)
                        throw new FileNotFoundException("Diagnostics not created");

                    foreach (Path savedDiagnosticsPath in this.SavedDiagnostics)
                    {
                        // The size check runs for each FileInfo that MaybeFromPath yields. If it
                        // yields none, only the tests below run.
                        foreach(WelmeVio.Traverser.FileInfo diagnostics in WelmeVio.Traverser.FileInfo.MaybeFromPath(savedDiagnosticsPath))
                        {
                            if (false == Diagnostics.DiagnosticSizeOK(diagnostics))
                                return SendInfoResult.ForFailure(SendInfoResultType.DiagnosticsTooBig, String.Format(lsCompiledDiagnosticsSizeFormat, SimpleByteSizeFormatter.FormatSize(diagnostics.Size)), this.SavedDiagnostics);
                        }

                        // If the tests pass, the loop ends and control falls through to the
                        // FailedToPost result.
                        Diagnostics.TestDiagnostics(); // Throws exceptions
                    }
                }
                catch (Exception failedToCompileEx)
                {
                    WelmeVio.Logging.EventLog.LogError(ErrorLevel.Error, "SendInfoControlController", "FailedToCompile", "Compiled diagnostics failed tests", failedToCompileEx);
                    return SendInfoResult.ForFailure(SendInfoResultType.FailedToCompile, failedToCompileEx.Message, this.SavedDiagnostics);
                }
            }

            // Reached only when the send failed and the bundle, if any, passed the size check and
            // the tests.
            WelmeVio.Logging.EventLog.LogError(ErrorLevel.Error, "SendInfoControlController", "FailedToPost", "Support request could not be submitted");
            return SendInfoResult.ForFailure(SendInfoResultType.FailedToPost, Diagnostics.SubmissionFailureMessage, this.SavedDiagnostics);
        }

        /// <summary>
        /// Set-only. The long is cast to the category enum matching the request type. C# enum casts
        /// don't check range, so an undefined value is stored as the raw number. Any other request
        /// type ignores the value and stores None.
        /// </summary>
        public long Category
        {
            set
            {
                switch (this.sendInfoType)
                {
                    case SendInfoType.Error:
                        this.category = (SendInfoErrorCategory)value;
                        break;
                    case SendInfoType.Feedback:
                        this.category = (SendInfoFeedbackCategory)value;
                        break;
                    case SendInfoType.Query:
                        this.category = (SendInfoQueryCategory)value;
                        break;
                    case SendInfoType.Bug:
                        this.category = (SendInfoBugCategory)value;
                        break;
                    default:
                        this.category = SendInfoNoCategory.None;
                        break;
                }
            }
        }

        public Exception Exception
        {
            set
            {
                this.exception = value;
            }
        }

        public bool IncludeDiagnostics
        {
            get
            {
                return this.includeDiagnostics;
            }

            set
            {
                this.includeDiagnostics = value;
            }
        }

        /// <summary>
        /// Displays the help file
        /// </summary>
        public void ShowHelp(IWin32Window owner)
        {
            HelpFile.DisplayTopic(String.Empty);
        }

        public Maybe<Path> SavedDiagnostics
        {
            get
            {
                return this.savedDiagnostics;
            }
        }

        /// <summary>
        /// Steps in order: clear the saved path, remember a non-empty email as the default, send,
        /// then record the bundle path. Any exception from sending becomes false, so GetResult only
        /// ever sees a boolean.
        /// </summary>
        public bool Send2()
        {
            // Cleared first so a path from an earlier call can't leak into this call's result.
            this.savedDiagnostics = Maybe<Path>.Nothing;

            // if user has entered an email, then save it into the program as the default
            if (email != String.Empty)
            {
                defaultEmail = email;
                // A failed settings write is ignored so it can't block the submission. The
                // in-memory default has already been updated.
                try
                {
                    StaticSettings.Save(typeof(SendInfoControlController));
                }
                catch { }
            }

            bool result = false;
            try
            {
                // The arguments capture the current field values at send time.
                result = Diagnostics.CompileAndSendDiagnostics(new SendInfoArguments(this.Subject, this.Message, this.email, this.category, this.includeDiagnostics));
            }
            catch
            {
                result = false;
            }

            // Even when the submission failure, the diagnostics folder should be there to allow the user to send manually.
            try
            {
                if (this.includeDiagnostics && Diagnostics.DiagnosticsCompiled)
                {
                    // Recorded whether the send succeeded, failed or threw (it may throw after the
                    // bundle was compiled), so the results window can point to the file for a
                    // manual upload.
                    this.savedDiagnostics = Maybe<Path>.Just(Path.FromString(Diagnostics.DiagnosticFilePath));
                }
            }
            catch
            {
                // A failure to record the path counts as a failed submission.
                result = false;
            }

            return result;
        }
    }

    /// <summary>
    /// Thank-you or failure window that is built entirely from one SendInfoResult in its
    /// constructor.
    /// </summary>
    [SettingContext("Content available from the thank you page that appears after submitting a bug/feedback/query", "MC_sup_bug_confim.jpg")]
    public class SubmitResultForm : BannerForm
    {
        [IgnoreTargetedLocalizedSetting("label1", "Text")]
        protected static string lsLabel1Text = "label1";

        [LocalizedSetting]
        protected static string lsText = "Feedback";

        [LocalizedSetting]
        [LocalizedSettingVerification("[[SUPPORTEMAIL]]")]
        protected static string lsLinkLabel2TextOnSendFail = "If you cannot upload diagnostics, please contact our support team at [[SUPPORTEMAIL]]";

        [LocalizedSetting]
        [LocalizedSettingVerification("[[SUPPORTEMAIL]]")]
        private static string lsLinkLabel2Text = "If you don't receive the auto-response, please contact our support team at [[SUPPORTEMAIL]]";

        [IgnoreTargetedLocalizedSetting("linkLabel2", "Text")]
        private static string lsLinkLabel2 = "If you don't receive the auto-response, please contact one of our offices using the contact details provided at https://www.vendor.example/support/";

        [LocalizedSetting]
        [LocalizedSettingVerification("[[SUPPORTEMAIL]]")]
        private static string lsLinkMessageCompilationIssue = "It is possible that a required file is in use, so try closing the PrineRex console, stopping the PrineRex Service, and running the diagnostics.exe that is in the PrineRex install directory. If this also fails, please contact our support team at [[SUPPORTEMAIL]]";

        [LocalizedSetting]
        [LocalizedSettingVerification("[[MANUALUPLOADURL]]")]
        private static string lsLinkMessageTooBigIssue = "Please upload the diagnostics manually at [[MANUALUPLOADURL]]";

        [LocalizedSetting]
        [LocalizedSettingVerification("[[MANUALUPLOADURL]]")]              
        private static string lsLinkMessageFailedToPostIssue = "Please upload the diagnostics manually at [[MANUALUPLOADURL]]";
						
        [LocalizedSetting]
        [LocalizedSettingVerification("[[MANUALUPLOADURL]]")]              
        private static string lsLinkMessageGenericFailureIssue = "Please upload the diagnostics manually at [[MANUALUPLOADURL]]";
        
        [LocalizedSetting]
        [LocalizedSettingVerification("[[DIAGNOSTICFILEPATH]]")]              
        private static string lsDiagnosticFilePath = "The diagnostic file path is [[DIAGNOSTICFILEPATH]]";
        
        [LocalizedSetting]
        [LocalizedSettingVerification("[[DIAGNOSTICSEXEPATH]]")]              
        private static string lsDiagnosticsExePath = "The diagnostic executable is at [[DIAGNOSTICSEXEPATH]]";

        [LocalizedSetting]
        [LocalizedSettingVerification("[[SUPPORTEMAIL]]")]              
        private static string lsLinkMessageContactSupportManually = "Please contact our support team directly at [[SUPPORTEMAIL]]";
        
        /// <summary>
        /// Sets the title, picks the link line and the optional file line from the result type,
        /// fills their placeholders, and then sets the image.
        /// </summary>
        public SubmitResultForm(SendInfoControlController.SendInfoResult result) 
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(SubmitResultForm));
            LocalizedSettings.Load(typeof(SubmitResultForm));
            // The window caption comes from the localized lsText.
            this.Text = Software.Software.Instance.GetWindowTitle(lsText);

            // Set 'Title' text:
            this.label1.Text = result.TypeMessage;
            // Only a failure appends its message, after a blank line.
            if (!result.Success && !String.IsNullOrWhiteSpace(result.Message))
            {
                this.label1.Text += "\n\n" + result.Message;
            }

            // Set link area text:
            string linkMessage;
            // filePathMessage holds the second line. It stays empty when there is no file to point at,
            // which keeps linkLabel3 hidden.
            string filePathMessage;
            // FailedToPost with a saved path gives the manual upload line plus the file path line.
            // FailedToPost without a path gives the contact-support line and no file line. Success
            // falls to the default: the auto-response notice, or no text in beta builds.
            // FailedToCompile points the second line at diagnostics.exe instead of the bundle.
            switch (result.Type)
            {
                case SendInfoResultType.FailedToCompile:
                    linkMessage = lsLinkMessageCompilationIssue;
                    filePathMessage = lsDiagnosticsExePath;
                    break;
                case SendInfoResultType.DiagnosticsTooBig:
                    linkMessage = lsLinkMessageTooBigIssue;
                    filePathMessage = lsDiagnosticFilePath;
                    break;
                case SendInfoResultType.FailedToPost:
                    if (result.SavedDiagnostics.IsEmpty)
                    {
                        linkMessage = lsLinkMessageContactSupportManually;
                    }
                    else
                    {
                        linkMessage = lsLinkMessageFailedToPostIssue;
                    }

                    if (result.SavedDiagnostics.IsEmpty)
                    {
                        filePathMessage = "";
                    }
                    else
                    {
                        filePathMessage = lsDiagnosticFilePath;
                    }

                    break;
                case SendInfoResultType.GenericFailure:
                    linkMessage = lsLinkMessageGenericFailureIssue;
                    filePathMessage = "";
                    break;
                default:
                    linkMessage = (BetaVersion.Instance.IsBetaVersion ? "" : lsLinkLabel2Text);
                    filePathMessage = "";
                    break;
            }

            // The build name is URL-encoded because it goes into the upload link's query string.
            string submitUrlId = HttpUtility.UrlEncode(CustomBuild.Instance.Name);
            // Each replacement is wrapped in [U] and [/U] markers. Replace is a no-op when a
            // message lacks the placeholder.
            linkMessage = linkMessage.Replace("[[MANUALUPLOADURL]]", String.Format("[U]https://www.vendor.example/PrineRex/diags/submit.php?build={0}[/U]", submitUrlId));
            linkMessage = linkMessage.Replace("[[SUPPORTEMAIL]]", "[U]" + BetaVersion.Instance.SupportEmailAddress + "[/U]");

            LocalizedSettings.SetupLinkArea(this.linkLabel2, linkMessage);

            // Set link area 3 text:
            this.linkLabel3.Visible = false;
            // linkLabel3 stays hidden unless the switch chose a file line.
            if (filePathMessage != "")
            {
                // The loop runs once for a saved path and not at all for Nothing, leaving the
                // file-path placeholder unreplaced in that case.
                foreach (Path p in result.SavedDiagnostics)
                {
                    filePathMessage = filePathMessage.Replace("[[DIAGNOSTICFILEPATH]]", "[U]" + p.LogicalPath + "[/U]");
                }

                // diagnostics.exe is expected directly in the installation path.
                filePathMessage = filePathMessage.Replace("[[DIAGNOSTICSEXEPATH]]", "[U]" + System.IO.Path.Combine(BasicPreferences.GetInstance().InstallationPath, "diagnostics.exe") + "[/U]");

                LocalizedSettings.SetupLinkArea(this.linkLabel3, filePathMessage);
                this.linkLabel3.Visible = true;
            }

            // Set image:
            if (result.Success)
                this.resultPictureBox.Image = ResultImages.GetImage(ResultImagesType32.Success);
            else
                this.resultPictureBox.Image = ResultImages.GetImage(ResultImagesType32.Error);

            this.TitlePanelVisible = false;
        }

        #region Designer Code

        /// <summary>
        /// Disposes the designer components container before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private PictureBox resultPictureBox;

        private Label label1;

        private LinkLabel linkLabel2;

        private LinkLabel linkLabel3;

        private IContainer components;

        private TableLayoutPanel tableLayoutPanel1;

        private void InitializeComponent()
        {
            this.resultPictureBox = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.linkLabel3 = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Size = new System.Drawing.Size(510, 97);
            // 
            // resultPictureBox
            // 
            this.resultPictureBox.Location = new System.Drawing.Point(3, 3);
            this.resultPictureBox.Name = "resultPictureBox";
            this.resultPictureBox.Size = new System.Drawing.Size(32, 32);
            this.resultPictureBox.TabIndex = 2006;
            this.resultPictureBox.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(41, 6);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 2007;
            this.label1.Text = "label1";
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.linkLabel2.Location = new System.Drawing.Point(41, 38);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new System.Drawing.Size(418, 31);
            this.linkLabel2.TabIndex = 2008;
            this.linkLabel2.Text = "If you don\'t receive the auto-response, please contact one of our offices using th" +
    "e contact details provided at https://www.vendor.example/support/";
            this.linkLabel2.UseCompatibleTextRendering = true;
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // linkLabel3
            // 
            this.linkLabel3.AutoSize = true;
            this.linkLabel3.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.linkLabel3.Location = new System.Drawing.Point(41, 69);
            this.linkLabel3.Name = "linkLabel3";
            this.linkLabel3.Size = new System.Drawing.Size(0, 16);
            this.linkLabel3.TabIndex = 2008;
            this.linkLabel3.UseCompatibleTextRendering = true;
            this.linkLabel3.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel3_LinkClicked);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.resultPictureBox, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.linkLabel2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.linkLabel3, 1, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(20, 15);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(480, 172);
            this.tableLayoutPanel1.TabIndex = 2009;
            this.tableLayoutPanel1.SizeChanged += new System.EventHandler(this.tableLayoutPanel1_SizeChanged);
            // 
            // SubmitResultForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OKButton;
            this.ClientSize = new System.Drawing.Size(510, 226);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "SubmitResultForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.TopMost = true;
            this.Controls.SetChildIndex(this.pnlContent, 0);
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The click handler reads the linked text back from the label as the LinkArea substring.
        /// It opens the text in a browser only when it has no "@" and parses as an absolute URI, so
        /// a support email link does nothing here.
        /// </summary>
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string linkText = this.linkLabel2.Text.Substring(this.linkLabel2.LinkArea.Start, this.linkLabel2.LinkArea.Length);

            Uri tempUri;
            if (!linkText.Contains("@") && Uri.TryCreate(linkText, UriKind.RelativeOrAbsolute, out tempUri) && tempUri.IsAbsoluteUri)
            {
                WebAddress webAddress = new WebAddress(linkText);
                webAddress.ShowInBrowser(this);
                return;
            }
        }

        /// <summary>
        /// The file line's link text is treated as a file path, and a click does nothing unless
        /// that file exists.
        /// </summary>
        private void linkLabel3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string path = this.linkLabel3.Text.Substring(this.linkLabel3.LinkArea.Start, this.linkLabel3.LinkArea.Length);
            
            if (!File.Exists(path))
            {
                return;
            }
            
            // On IsCoreOnly systems this opens a command window in the file's folder and lists
            // that file. Otherwise Process.Start gets the folder path, which the Windows shell
            // opens as a folder window.
            if (WindowsInfo.Instance.IsCoreOnly)
            {
                ProcessStartInfo psi = new ProcessStartInfo("cmd", "/k dir \"" + System.IO.Path.GetFileName(path) + "\"");
                psi.WorkingDirectory = System.IO.Path.GetDirectoryName(path);
                Process.Start(psi);                
            }
            else
            {
                Process.Start(System.IO.Path.GetDirectoryName(path.TrimEnd('\\')));
            }
        }

        private void tableLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the form height at the table height plus a fixed 94 pixels, so the form grows
            // with wrapped link text. For example, a table of 172 gives a height of 266.
            this.Height = this.tableLayoutPanel1.Height + 94;
        }
    }
}
