/*
 * Runs a one-off Rsync connection test against a configured server and shows its progress, the
 * replicator's output and a coloured result. On load the dialog builds a one-step activity tree
 * and arms a one-shot timer. The timer tick starts a BackgroundWorker whose Test call builds the
 * options, runs TestConnection and hands a Result back to RunWorkerCompleted on the UI thread.
 * Replicator output arrives on the worker thread and is marshalled to the log box. The dialog
 * registers itself as the replicator's canceller, and the Cancelled and CancelAcknowledged flags
 * are lock-guarded because both threads touch them.
 */
using WelmeVio.Activities;
using WelmeVio.BA.Activities;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.Globalization;
using WelmeVio.Rsync;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using IDesign.Threading;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    [SettingContext("Text displayed on the testing dialog for Rsync connection details", "FTP_set_test.jpg")]
    public class RsyncServerTestDialog : BannerForm, ICancelProperty
    {
        /// <summary>
        /// Each default string here matches the text InitializeComponent assigns to the same
        /// member, so the dialog reads the same whether or not a translation is loaded.
        /// </summary>
        [TargetedLocalizedSetting(new string[] { "label2", "Text" })]
        protected static string lsLabel2Text = "Test progress";

        [TargetedLocalizedSetting(new string[] { "label3", "Text" })]
        protected static string lsLabel3Text = "Communication logs";

        [TargetedLocalizedSetting(new string[] { "label1", "Text" })]
        protected static string lsLabel1Text = "Result:";

        [TargetedLocalizedSetting(new string[] { "Description" })]
        protected static string lsDescription = "Please wait while PrineRex tests your Rsync Server Settings";

        [TargetedLocalizedSetting(new string[] { "Title" })]
        protected static string lsTitle = "Testing Rsync Server";

        [TargetedLocalizedSetting(new string[] { "Text" })]
        protected static string lsText = "PrineRex - Rsync";

        [TargetedLocalizedSetting(new string[] { "CustomButtonText" })]
        protected static string lsCustomButtonText = "&Skip";

        /// <summary>
        /// These strings are used from code rather than bound to a control: the result texts go to
        /// TestComplete and Test, and lsStep1 names the single activity step.
        /// </summary>
        [LocalizedSetting]
        private static string lsTestSuccessful = "Test successful";

        [LocalizedSetting]
        private static string lsTestFailed = "Test failed";
        
        [LocalizedSetting]
        private static string lsStep1 = "Connect to Rsync Server";

        /// <summary>
        /// Created in Load rather than the constructor; Test relies on it already existing, which
        /// holds because the worker only starts from the timer armed in Load.
        /// </summary>
        private ActivityCollection myActivity;

        private ActivityTreeControl activityMonitorControl1;

        private Label label2;

        private Label label3;

        private SafeRichTextBox rtfLog;

        private TextBox txtResult;

        private Label label1;

        private Timer tmrOneShot;

        private RsyncServer rsync;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Its handlers are attached on the first timer tick.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// Separate locks guard cancelled and cancelAcknowledged, which are read and written from
        /// both the UI and worker threads.
        /// </summary>
        private object cancelLock = new object();

        private bool cancelled;

        private object cancelAcknowledgedLock = new object();

        private bool cancelAcknowledged;
        
        /// <summary>
        /// OK stays disabled until bw_RunWorkerCompleted has shown a result.
        /// </summary>
        public RsyncServerTestDialog(RsyncServer rsync)
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(RsyncServerTestDialog));
            this.OKButtonEnabled = false;
            this.rsync = rsync;
        }

        /// <summary>
        /// Loads the localized strings once, before any instance calls LocalizeControl.
        /// </summary>
        static RsyncServerTestDialog()
        {
            LocalizedSettings.Load(typeof(RsyncServerTestDialog));
        }

        private void CreateActivityTree()
        {
            this.myActivity = new ActivityCollection("RsyncTest", "Rsync Server test");
            // The only step; Test addresses it as index 0.
            this.myActivity.AddActivityAtomic("1", lsStep1);
            this.activityMonitorControl1.BindToActivity(this.myActivity);
        }
        
        /// <summary>
        /// Called on the UI thread. Success shows bold 12 pt text on dark blue; failure shows
        /// errorMessage on dark red; both end with white text.
        /// </summary>
        private void TestComplete(bool success, string errorMessage)
        {
            if (success)
            {
                this.txtResult.Text = lsTestSuccessful;
                this.txtResult.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12, System.Drawing.FontStyle.Bold);
                this.txtResult.BackColor = System.Drawing.Color.DarkBlue;
            }
            else
            {
                this.txtResult.Text = errorMessage;
                this.txtResult.BackColor = System.Drawing.Color.DarkRed;
            }

            this.txtResult.ForeColor = System.Drawing.Color.White;
        }
        
        /// <summary>
        /// Runs on the worker thread, so the activity updates and output events here happen off the
        /// UI thread.
        /// </summary>
        private void Test(DoWorkEventArgs e)
        {
            WelmeVio.Rsync.Options Options = new WelmeVio.Rsync.Options();
            Options.Perms = true;
            Options.SetupPackagePaths(WelmeVio.Rsync.RsyncPackage.AvailableVersions.MostRecentlyBuilt_RecommendedForBareMetalBackup_2018);
            // Lets the server add its own destination settings on top of the defaults set above.
            this.rsync.SetDestinationSpecificOptions(Options);

            WelmeVio.Rsync.RsyncReplicator replicator = new WelmeVio.Rsync.RsyncReplicator(Options);
            replicator.OutputEvent += new RsyncWrapper.OutputTextHandler(this.rsync_RsyncCommunicationsHandler);

            // Passes this dialog as the replicator's canceller, the path by which the Cancelled
            // flag can reach the running test.
            replicator.RegisterCanceller(this);

            this.myActivity.Start();
            this.myActivity[0].Start();
            // Only RsyncExitCode.Success counts as a pass; every other code ends the step and the
            // tree with Error.
            RsyncExitCode errLvl = replicator.TestConnection(this.rsync.RemotePath);
            bool success = errLvl == RsyncExitCode.Success;
            ActivityStatus status = (success) ? ActivityStatus.Success : ActivityStatus.Error;
            this.myActivity[0].End(status, default(DateTime));
            this.myActivity.End(status, default(DateTime));
            // Built even on success, where TestComplete ignores it; on failure it reads "Test
            // failed: " followed by the formatted exit code.
            string errorMessage = lsTestFailed + ": " + WelmeVio.Rsync.RsyncExitCodePrinter.Format(errLvl);
            e.Result = new Result(success, errorMessage);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtResult = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tmrOneShot = new System.Windows.Forms.Timer(this.components);
            this.rtfLog = new WelmeVio.BA.BackupDestinations.Fixed.Controls.SafeRichTextBox();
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
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(248, 75);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(121, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Communication logs";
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
            // rtfLog
            // 
            this.rtfLog.Location = new System.Drawing.Point(251, 91);
            this.rtfLog.Name = "rtfLog";
            this.rtfLog.ReadOnly = true;
            this.rtfLog.Size = new System.Drawing.Size(274, 207);
            this.rtfLog.TabIndex = 5;
            this.rtfLog.Text = "";
            // 
            // activityMonitorControl1
            // 
            this.activityMonitorControl1.AutoScroll = true;
            this.activityMonitorControl1.BackColor = System.Drawing.Color.White;
            this.activityMonitorControl1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.activityMonitorControl1.GroupSubActivities = true;
            this.activityMonitorControl1.Location = new System.Drawing.Point(20, 91);
            this.activityMonitorControl1.Name = "activityMonitorControl1";
            this.activityMonitorControl1.Size = new System.Drawing.Size(225, 207);
            this.activityMonitorControl1.TabIndex = 0;
            // 
            // RsyncServerTestDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.ButtonsOKCancel;
            this.ClientSize = new System.Drawing.Size(543, 412);
            this.Controls.Add(this.activityMonitorControl1);
            this.Controls.Add(this.txtResult);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rtfLog);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.CustomButtonText = "&Skip";
            this.Description = "Please wait while PrineRex tests your Rsync Server Settings";
            this.Name = "RsyncServerTestDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - Rsync";
            this.Title = "Testing Rsync Server";
            this.Load += new System.EventHandler(this.RsyncServerTestDialog_Load);
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.RsyncServerTestDialog_OnButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RsyncServerTestDialog_FormClosing);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.rtfLog, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.txtResult, 0);
            this.Controls.SetChildIndex(this.activityMonitorControl1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Skip only raises the Cancelled flag; it does not close the dialog or stop the worker
        /// itself.
        /// </summary>
        private void RsyncServerTestDialog_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {            
            if(e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.Custom)
            {
                this.Cancelled = true;
            }
        }

        private void RsyncServerTestDialog_Load(object sender, EventArgs e)
        {
            this.CreateActivityTree();
            // The 500 ms one-shot delays the test so the form is loaded before the worker starts.
            this.tmrOneShot.Enabled = true;
        }

        private void tmrOneShot_Tick(object sender, EventArgs e)
        {
            // Disabling the timer on this first tick keeps later ticks from attaching the handlers
            // again or calling RunWorkerAsync on a busy worker.
            bw.DoWork += new DoWorkEventHandler(this.bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompleted);
            bw.RunWorkerAsync();
            this.tmrOneShot.Enabled = false;
        }
        
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When Test threw, e.Error is set and reading e.Result would rethrow, so a failure
            // Result is built from the exception message instead; r is null only if no Result was
            // stored.
            Result r = (e.Error == null) ? e.Result as Result : new Result(false, lsTestFailed + ": " + e.Error.Message);

            if (r != null)
            {
                this.TestComplete(r.success, r.errorMessage);
            }
            // OK is enabled whether the test passed or failed.
            this.OKButtonEnabled = true;            
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Test(e);
        }

        /// <summary>
        /// If Skip was pressed, the UI thread polls CancelAcknowledged up to 20 times at 500 ms,
        /// blocking close for at most about 10 seconds, before asking the worker to cancel.
        /// </summary>
        private void RsyncServerTestDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.tmrOneShot.Stop();

            if(this.Cancelled == true)
            {
                for(uint uiIter = 0; uiIter < 20 && this.CancelAcknowledged == false; uiIter++)
                {
                    System.Threading.Thread.Sleep(500);    
                }
            }

            bw.CancelAsync();
        }

        /// <summary>
        /// Carries the outcome from the worker thread to the completion handler through e.Result.
        /// </summary>
        [Serializable]
        private class Result
        {
            internal bool success;
            internal string errorMessage;

            internal Result(bool success, string errorMessage)
            {
                this.success = success;
                this.errorMessage = errorMessage;
            }
        }

        private delegate void rsync_RsyncCommunicationsHandlerDelegate(Functional.Maybe<string> message, bool detailed);

        /// <summary>
        /// Raised on the worker thread; it re-posts itself to the UI thread with BeginInvoke and
        /// returns, then on the second pass appends each string the message yields in dark blue. An
        /// empty message appends nothing, detailed is not used, and any exception is swallowed so
        /// logging cannot end the test.
        /// </summary>
        private void rsync_RsyncCommunicationsHandler(Functional.Maybe<string> message, bool detailed)
        {
            try
            {
                // rtfLog may only be accessed on the UI thread
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new rsync_RsyncCommunicationsHandlerDelegate(rsync_RsyncCommunicationsHandler), new object[] { message, detailed });
                    return;
                }

                foreach (string line in message)
                {
                    this.rtfLog.AppendText(line + "\n", System.Drawing.Color.DarkBlue);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps directly to the banner form's Cancel button state.
        /// </summary>
        public bool CancelEnabled
        {
            set
            {
                this.CancelButtonEnabled = value;
            }
            get
            {
                return this.CancelButtonEnabled;
            }
        }

        public bool Cancelled
        {
            get
            {
                bool ret = false;
                lock (this.cancelLock)
                {
                    ret = this.cancelled;
                }

                return ret;
            }
            set
            {
                lock (this.cancelLock)
                {
                    this.cancelled = value;
                }
            }
        }

        /// <summary>
        /// Polled by FormClosing after a Skip.
        /// </summary>
        public bool CancelAcknowledged
        {
            get
            {
                bool ret = false;
                lock (this.cancelAcknowledgedLock)
                {
                    ret = this.cancelAcknowledged;
                }

                return ret;
            }
            set
            {
                lock (this.cancelAcknowledgedLock)
                {
                    this.cancelAcknowledged = value;
                }
            }
        }
    }

    /// <summary>
    /// RichTextBox that can take coloured text from any thread.
    /// </summary>
    public class SafeRichTextBox : RichTextBox
    {
        public SafeRichTextBox()
        {
        }

        private delegate void AppText(string text, Color color);

        private void AppendTextDel(string text, Color color)
        {

            // SelectionColor is set first so the text appended next takes that colour; the box
            // then scrolls to the end and DoEvents lets it repaint.
            this.SelectionColor = color;
            base.AppendText(text);
            this.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
        }

        public void AppendText(string text, Color color)
        {
            if (this.InvokeRequired)
            {
                // EndInvoke blocks the calling thread until the UI thread has finished the append,
                // so the call behaves synchronously from any thread.
                System.IAsyncResult res = this.BeginInvoke(new AppText(this.AppendTextDel), new object[] { text, color });
                this.EndInvoke(res);
            }
            else
            {
                this.AppendTextDel(text, color);
            }
        }
    }
}
