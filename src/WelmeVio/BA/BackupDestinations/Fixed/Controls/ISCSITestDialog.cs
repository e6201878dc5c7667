/*
 * Shows a dialog that runs a configured iSCSI target through a fixed sequence of checks on a
 * background worker and reports the outcome. On load it builds one activity entry per step. A
 * one-shot timer then starts the worker, whose Test loop runs each step through TestConnectionStep
 * in activity order. After the first failure or a cancel request, the remaining steps are marked
 * as errors without doing their work, except that the service check and the logout step still make
 * their calls. The worker hands back a Result, which the completion handler turns into the
 * coloured result text, the TestResult status and an enabled OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using WelmeVio.Activities;
using System.ServiceProcess;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.HelperApplications;

using IDesign.Threading;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    [SettingContextAttribute("Text displayed on the testing dialog for iSCSI connection details", "FTP_set_test.jpg")]
    public class ISCSITestDialog : BannerForm 
    {
        /// <summary>
        /// Each targeted setting pairs a default text with the member path in its array, and these
        /// defaults match the text InitializeComponent assigns to the same members.
        /// </summary>
        [TargetedLocalizedSettingAttribute(new string[] { "CustomButtonText" })]
               static string lsCustomButtonText = "&Skip";
        [TargetedLocalizedSettingAttribute(new string[] { "label2", "Text" })]
        protected  static string lsLabel2Text = "Test progress";
        [TargetedLocalizedSettingAttribute(new string[] { "label1", "Text" })]
        protected static string lsLabel1Text = "Result:";
        [TargetedLocalizedSettingAttribute(new string[] { "Description" })]
        protected static string lsDescription = "Please wait while PrineRex tests your iSCSI Settings";
        [TargetedLocalizedSettingAttribute(new string[] { "Title" })]
        protected static string lsTitle = "Testing iSCSI Target";
        [TargetedLocalizedSettingAttribute(new string[] { "Text" })]
        protected static string lsText = "PrineRex - iSCSI";

        /// <summary>
        /// These untargeted strings are not bound to controls; the test code reads them for step
        /// captions and result messages.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsErrorInitializingTarget = "Unable to initialize the target";
        [LocalizedSettingAttribute]
        private static string lsErrorInitializingTargetPreVista = "Unable to initialize the target\r\nTargets must be manually initialized on this OS";
        [LocalizedSettingAttribute]
        private static string lsTargetIsNotInitialized = "The target is not initialized";
        [LocalizedSettingAttribute]
        private static string lsTestSuccessful = "Test successful";
        /// <summary>
        /// Captions are added to the activity tree in this order, and each caption's position must
        /// match the case number TestConnectionStep runs for it.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsStep0 = "Start service";
        [LocalizedSettingAttribute]
        private static string lsStep1 = "Add target portal";
        [LocalizedSettingAttribute]
        private static string lsStep2 = "Log in to target";
        [LocalizedSettingAttribute]
        private static string lsStep3 = "Checking target state";
        [LocalizedSettingAttribute]
        private static string lsStep4 = "Initializing target";
        [LocalizedSettingAttribute]
        private static string lsStep5 = "Create test file";
        [LocalizedSettingAttribute]
        private static string lsStep6 = "Log out from target";

        /// <summary>
        /// Static field initializers run before this body, so every default above is already set
        /// when Load is called for the type.
        /// </summary>
        static ISCSITestDialog()
        {
            LocalizedSettings.Load(typeof(ISCSITestDialog));
        }

        public enum TestStatus
        {
            NotRun = 0,
            InProgress = 1,
            Success = 2,
            Failed = 3
        }

        /// <summary>
        /// LocalizeControl runs after InitializeComponent so the controls it handles already exist;
        /// OK stays disabled until the worker reports completion.
        /// </summary>
        public ISCSITestDialog(ISCSI iscsi)
        {
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(ISCSITestDialog));

            this.iscsi = iscsi;
            this.OKButtonEnabled = false;
            this.TestResult = TestStatus.NotRun;
        }

        /// <summary>
        /// Moves from NotRun to InProgress when the timer starts the worker, then to Success or
        /// Failed in the completion handler.
        /// </summary>
        public TestStatus TestResult { get; set; }

        #region ISCSI TEST
        /// <summary>
        /// Create the UI elements that correspond to the activity steps build by Test_Activity
        /// </summary>
        private void CreateActivityTree()
        {
            this.myActivity = new ActivityCollection("iSCSITest", "iSCSI Test");

            // Ids 0 to 5 are always added, so Test's loop over NumSubActivities visits six steps,
            // or seven when AttemptDisconnect adds the logout step.
            this.myActivity.AddActivityAtomic("0", lsStep0);
            this.myActivity.AddActivityAtomic("1", lsStep1);
            this.myActivity.AddActivityAtomic("2", lsStep2);
            this.myActivity.AddActivityAtomic("3", lsStep3);
            this.myActivity.AddActivityAtomic("4", lsStep4);
            this.myActivity.AddActivityAtomic("5", lsStep5);

            if(this.iscsi.AttemptDisconnect)
                this.myActivity.AddActivityAtomic("6", lsStep6);

            this.activityMonitorControl1.BindToActivity(this.myActivity);
        }

        /// <summary>
        /// Called from the completion handler; success gets a 12-point bold font on dark blue,
        /// while failure keeps the designer font on dark red and shows the collected error text.
        /// </summary>
        private void TestComplete(bool success, string errorMessage)
        {
            if (success)
            {
                txtResult.Text = lsTestSuccessful;
                txtResult.Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
                txtResult.BackColor = Color.DarkBlue;
            }
            else
            {
                txtResult.Text = errorMessage;
                txtResult.BackColor = Color.DarkRed;
            }

            txtResult.ForeColor = Color.White;
        }

        /// <summary>
        /// A DirectoryNotFoundException from GetDiskVolume is read as not initialized; any other
        /// exception escapes to TestConnectionStep, which fails the step.
        /// </summary>
        private bool IsTargetInitialized()
        {
            // This is a little on the rough side...
            try
            {
                this.iscsi.GetDiskVolume();
                return true;
            }
            catch (System.IO.DirectoryNotFoundException) { }

            return false;
        }

        // This check just to police use of GPT - not comprehensive
        private bool RecommendGPT()
        {
            // True only when DiskPart reports GPT support and the raw size is strictly greater
            // than minSize; a size exactly equal to minSize gives false.
            bool recommend = false;
            if (DiskPart.SupportsGPT())
            {
                ulong minSize = 2200000000000;
                ulong size = iscsi.GetRawSize();

                if (size > minSize)
                    recommend = true;
            }

            return recommend;
        }

        /// <summary>
        /// Does the hard work of formatting the iscsi disk
        /// </summary>
        private bool InitializeTarget()
        {
            // Returns true or throws: any failure from DeviceNumber or DiskPart is rethrown with a
            // localized message chosen by OS version, with the original as inner exception, and
            // TestConnectionStep then shows that message.
            try
            {
                uint device = this.iscsi.DeviceNumber();

                DiskPart.InitializeWithSingleVolume((int)device, "ntfs", "BA_iSCSI", 16384);
            }
            catch(Exception e)
            {
                if(WindowsInfo.Instance.PreVista)
                    throw new Exception(lsErrorInitializingTargetPreVista, e);
                else
                    throw new Exception(lsErrorInitializingTarget, e);
            }

            return true;
        }

        /// <summary>
        /// Runs one step by number and returns whether it passed. retVal starts as !skip, so a
        /// skipped step fails unless its case overrides that; steps 0 and 6 ignore skip and still
        /// make their calls. Exceptions are caught here and become false plus errorMessage,
        /// replacing any earlier text.
        /// </summary>
        private bool TestConnectionStep(int stepNum, bool skip, ref string errorMessage)
        {
            bool retVal = !skip;

            // Holds the dialog's monitor for the whole step, so a step never overlaps other code
            // that locks this instance.
            lock (this)
            {
                try
                {
                    switch (stepNum)
                    {
                        case 0:
                            this.iscsi.CheckServiceState();
                            break;
                        case 1:
                            if (!skip)
                                this.iscsi.AddTargetPortal();
                            break;
                        case 2:
                            if (!skip)
                            {
                                this.iscsi.Login();
                                // loggedIn is set only after Login returns, so a failed login
                                // leaves the logout step nothing to undo.
                                this.loggedIn = true;
                            }
                            break;
                        case 3:
                            // The value found here decides in step 4 whether the disk is
                            // initialized before mounting.
                            if (!skip)
                                this.isInitialized = IsTargetInitialized();
                            break;
                        case 4:
                            if (!skip)
                            {
                                // Only an uninitialized target is formatted; one that is already
                                // initialized goes straight to the mount.
                                if (!this.isInitialized)
                                {
                                    this.isInitialized = InitializeTarget();
                                }

                                if (this.isInitialized)
                                {
                                    this.iscsi.MountOption = ISCSIMountOptions.MountInTempFolder;
                                    this.iscsi.Mount();
                                }
                                else
                                {
                                    errorMessage = lsTargetIsNotInitialized;
                                    retVal = false;
                                }
                            }
                            break;
                        case 5:
                            if (!skip)
                                this.iscsi.TestTarget();
                            break;
                        case 6:
                            // Logout runs even after an earlier failure, so a session opened in
                            // step 2 is still ended; its message fills errorMessage only when no
                            // earlier step left one, which keeps the first cause. Without a login
                            // this step reports false.
                            string message = string.Empty;
                            if (loggedIn == true)
                            {
                                retVal = iscsi.Deauthenticate(ref message);

                                if (string.IsNullOrEmpty(errorMessage))
                                    errorMessage = message;

                                iscsi.CleanUp();
                            }
                            else
                            {
                                retVal = false;
                            }
                            break;
                        default: retVal = true; break;
                    }
                }
                catch (ISCSIException e)
                {
                    retVal = false;

                    // A code with a localized explanation puts that explanation above the
                    // exception text; otherwise only the exception text is kept.
                    string lError = ISCSI.GetLocalizedErrorMessage((ISDSC)e.Code);
                    if (string.IsNullOrEmpty(lError))
                        errorMessage = e.Message;
                    else
                        errorMessage = lError + "\r\n" + e.Message;
                }
                catch (Exception e)
                {
                    retVal = false;
                    errorMessage = e.Message;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Carries the outcome from the worker thread back through DoWorkEventArgs.Result to
        /// bw_RunWorkerCompleted.
        /// </summary>
        [Serializable]
        class Result
        {
            internal bool success = false;
            internal string errorMessage = null;

            internal Result(bool success, string errorMessage)
            {
                this.success = success;
                this.errorMessage = errorMessage;
            }
        }

        /// <summary>
        /// Example: if Login throws at step 2, that step ends in Error and skip turns on. Steps 3
        /// to 5 then end in Error without calling the target, step 6 (when present) fails because
        /// loggedIn is false, and Result carries false with the login error text.
        /// </summary>
        public void Test(DoWorkEventArgs e)
        {
            string errorMessage = string.Empty;
            bool skip = false;
            for (int stepNum = 0; stepNum < this.myActivity.NumSubActivities; stepNum++)
            {
                if (this.bw.CancellationPending)
                    skip = true;

                this.myActivity[stepNum].Start();

                bool retVal = TestConnectionStep(stepNum, skip, ref errorMessage);

                // Once a failure or a cancel sets skip, nothing clears it, so every later step is
                // marked Error.
                if (retVal == true)
                    this.myActivity[stepNum].End(ActivityStatus.Success);
                else
                {
                    this.myActivity[stepNum].End(ActivityStatus.Error);
                    skip = true;
                }

            }

            // The overall status and the reported success both come from skip, so a cancel
            // requested while the last step runs is never seen and the test can still report
            // success.
            if (skip == true)
                this.myActivity.End(ActivityStatus.Error);
            else
                this.myActivity.End(ActivityStatus.Success);

            e.Result = new Result(!skip, errorMessage);
        }
        #endregion ISCSI TEST /////////////////////////////////////////////////////////////

        // Data Members
        private ActivityCollection myActivity;
        private BackgroundWorker bw = new BackgroundWorker();

        // Controls
        private Button btnCancel;

        private System.ComponentModel.IContainer components;
        private ActivityTreeControl activityMonitorControl1;
        private Label label2;
        private TextBox txtResult;
        private Label label1;
        /// <summary>
        /// Delays the test start by its 500 ms interval after Load, and is disabled on its first
        /// tick.
        /// </summary>
        private System.Windows.Forms.Timer tmrOneShot;
        /// <summary>
        /// Supplied by the constructor; every step calls into it.
        /// </summary>
        private ISCSI iscsi;
        /// <summary>
        /// Set by step 2 and read by step 6 to decide whether to log out.
        /// </summary>
        private bool loggedIn;
        /// <summary>
        /// Written by step 3 and read by step 4.
        /// </summary>
        private bool isInitialized;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label2 = new System.Windows.Forms.Label();
            this.txtResult = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tmrOneShot = new System.Windows.Forms.Timer(this.components);
            this.activityMonitorControl1 = new WelmeVio.BA.Activities.Controls.ActivityTreeControl();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(20, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Test progress";
            // 
            // txtResult
            // 
            this.txtResult.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.txtResult.Location = new System.Drawing.Point(20, 325);
            this.txtResult.Multiline = true;
            this.txtResult.Name = "txtResult";
            this.txtResult.ReadOnly = true;
            this.txtResult.Size = new System.Drawing.Size(505, 35);
            this.txtResult.TabIndex = 6;
            this.txtResult.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(20, 310);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Result:";
            // 
            // tmrOneShot
            // 
            this.tmrOneShot.Interval = 500;
            this.tmrOneShot.Tick += new System.EventHandler(this.tmrOneShot_Tick);
            // 
            // activityMonitorControl1
            // 
            this.activityMonitorControl1.AutoScroll = true;
            this.activityMonitorControl1.BackColor = System.Drawing.Color.White;
            this.activityMonitorControl1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.activityMonitorControl1.GroupSubActivities = true;
            this.activityMonitorControl1.Location = new System.Drawing.Point(20, 91);
            this.activityMonitorControl1.Name = "activityMonitorControl1";
            this.activityMonitorControl1.Size = new System.Drawing.Size(505, 207);
            this.activityMonitorControl1.TabIndex = 0;
            // 
            // ISCSITestDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Ok_Cancel;
            this.ClientSize = new System.Drawing.Size(543, 412);
            this.Controls.Add(this.activityMonitorControl1);
            this.Controls.Add(this.txtResult);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.CustomButtonText = "&Skip";
            this.Description = "Please wait while PrineRex tests your iSCSI Settings";
            this.Name = "ISCSITestDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PrineRex - iSCSI";
            this.Title = "Testing iSCSI Target";
            this.Load += new System.EventHandler(this.ISCSITestDialog_Load);
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.ISCSITestDialog_OnButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ISCSITestDialog_FormClosing);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.txtResult, 0);
            this.Controls.SetChildIndex(this.activityMonitorControl1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        void ISCSITestDialog_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            // Cancel only asks the worker to stop; Test checks this between steps,
            // and the current step finishes first.
            if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.Cancel)
            {
                this.bw.CancelAsync();
            }
        }

        /// <summary>
        /// The tree is built before the timer is enabled because the worker's loop reads myActivity
        /// for its step count.
        /// </summary>
        private void ISCSITestDialog_Load(object sender, EventArgs e)
        {
            CreateActivityTree();
            tmrOneShot.Enabled = true;
        }


        /// <summary>
        /// Disabling the timer first makes this run once, so the worker handlers are attached and
        /// the worker is started a single time.
        /// </summary>
        private void tmrOneShot_Tick(object sender, EventArgs e)
        {
            tmrOneShot.Enabled = false;
            bw.DoWork +=  new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync();

            this.TestResult = TestStatus.InProgress;
        }

        /// <summary>
        /// Raised after Test returns. A missing Result leaves txtResult unchanged but still records
        /// Failed, and OK is enabled whatever the outcome.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Result result = e.Result as Result;

            if (result != null)
                this.TestComplete(result.success, result.errorMessage);

            if (result != null && result.success == true)
                this.TestResult = TestStatus.Success;
            else
                this.TestResult = TestStatus.Failed;
            
            this.OKButtonEnabled = true;
        }

        /// <summary>
        /// BackgroundWorker runs this on a pool thread, not the UI thread.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Test(e);
        }

        
        /// <summary>
        /// Stopping the timer keeps a close within the first 500 ms from starting the worker;
        /// CancelAsync asks a running test to skip the steps not yet started.
        /// </summary>
        void ISCSITestDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.tmrOneShot.Stop();
            this.bw.CancelAsync();
        }
    }
}
