/*
 * Runs a five-step check of an FTP server's settings and shows progress, a live protocol log and a
 * final verdict. Load builds the step tree and enables a one-shot timer. The timer's tick starts a
 * background worker that runs Test, which drives the steps in order and hands a Result back
 * through the worker. The completion handler paints the verdict and enables OK. Closing the form
 * asks the worker to cancel, which Test only notices between steps.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Threading;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Activities;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using System.Drawing;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
	[SettingContext("Text displayed on the testing dialog for FTP connection details", "FTP_set_test.jpg")]
	public class FTPServerTestDialog : BannerForm
	{
        /// <summary>
        /// These static strings are the defaults that the static constructor overwrites via
        /// LocalizedSettings.Load, keyed to the named control and property.
        /// </summary>
        [TargetedLocalizedSetting("label2", "Text")]
        protected static string lsLabel2Text = "Test progress";
        [TargetedLocalizedSetting("label3", "Text")]
        protected static string lsLabel3Text = "Communication logs";
        [TargetedLocalizedSetting("label1", "Text")]
        protected static string lsLabel1Text = "Result:";
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Please wait while PrineRex tests your FTP Server Settings";
        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle = "Testing FTP Server";
        [TargetedLocalizedSetting("Text")]
        protected static string lsText = "PrineRex - FTP";
        [TargetedLocalizedSetting("CustomButtonText")]
        protected static string lsCustomButtonText = "&Skip";

        [LocalizedSetting]
        static string lsTestSuccessful = "Test successful";
        [LocalizedSetting]
        static string lsStep1 = "Connect to FTP Server";
        [LocalizedSetting]
        static string lsStep2 = "Log in to FTP Server";
        [LocalizedSetting]
        static string lsStep3 = "Chdir to backup path";
        [LocalizedSetting]
        static string lsStep4 = "Create test file";
        [LocalizedSetting]
        static string lsStep5 = "Delete test file";

        ActivityCollection myActivity;
		ActivityTreeControl activityMonitorControl1;
		System.Windows.Forms.Label label2;
		System.Windows.Forms.Label label3;
		SafeRichTextBox rtfLog;
		System.Windows.Forms.TextBox txtResult;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.Timer tmrOneShot;
        
        private FTPServer ftp;

        /// <summary>
        /// Loads the localized strings once per type, before any instance calls LocalizeControl and
        /// before CreateActivityTree reads the step labels.
        /// </summary>
        static FTPServerTestDialog()
        {
            LocalizedSettings.Load(typeof(FTPServerTestDialog));
        }

		public FTPServerTestDialog(FTPServer ftp)
		{
            // Localization must follow InitializeComponent, because it targets controls that only
            // exist after that call.
            InitializeComponent();
            LocalizedSettings.LocalizeControl((Control)this, typeof(FTPServerTestDialog));

            // OK stays disabled until bw_RunWorkerCompleted runs, whatever the outcome.
            this.OKButtonEnabled = false;
            this.ftp = ftp;
        }

        /// <summary>
        /// Carries the outcome from the worker thread to the completion handler through e.Result.
        /// </summary>
        [Serializable]
        class Result
        {
            internal bool success;
            internal string errorMessage;
            internal Result(bool success, string errorMessage)
            {
                this.success = success;
                this.errorMessage = errorMessage;
            }
        }

        IDesign.Threading.BackgroundWorker bw = new IDesign.Threading.BackgroundWorker();
        
        private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The order of these five atomic activities fixes the indexes 0 to 4 that Test uses with
		/// myActivity[n].
		/// </summary>
		void CreateActivityTree()
		{
            myActivity = new ActivityCollection("FTPTest", "FTP Server test");

            myActivity.AddActivityAtomic("1", lsStep1); // Connect to FTP Server
            myActivity.AddActivityAtomic("2", lsStep2); // Log in to FTP Server
            myActivity.AddActivityAtomic("3", lsStep3); // Chdir to backup path
            myActivity.AddActivityAtomic("4", lsStep4); // Create test file
            myActivity.AddActivityAtomic("5", lsStep5); // Delete test file

            activityMonitorControl1.BindToActivity(myActivity);
        }

        /// <summary>
        /// A success gets a bold 12-point sans-serif font on dark blue; a failure shows the error
        /// text on dark red. Both end with white text.
        /// </summary>
        void TestComplete(bool success, string errorMessage)
        {
            if (success)
            {
                txtResult.Text = lsTestSuccessful;
                txtResult.Font = new Font(FontFamily.GenericSansSerif, 12.0f, FontStyle.Bold);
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
        /// Each step runs only while success is still true, so the first failure marks its own step
        /// as Error and leaves the later steps unstarted. errorMessage is passed by ref to each
        /// client call, so the returned Result holds the message from whichever call set it.
        /// </summary>
        public void Test(IDesign.Threading.DoWorkEventArgs e)
        {
            string errorMessage = string.Empty;
            bool success = true;

            ftp.FTPCommunications += ftp_FTPCommunicationsHandler;

            myActivity.Start();
            // A cancellation check returns without setting e.Result, so the completion handler
            // receives no Result, leaves txtResult unchanged and only enables OK.
            if (bw.CancellationPending)
            {
                return;
            };

            if (success)
            {
                myActivity[0].Start();
                if (success = ftp.Client.Connect(ref errorMessage))
                {
                    myActivity[0].End(ActivityStatus.Success);
                }
                else
                {
                    myActivity[0].End(ActivityStatus.Error);
                };
            }

            if (bw.CancellationPending)
            {
                return;
            };

            if (success)
            {
                myActivity[1].Start();

                // An empty username skips login and leaves success true, so the test goes on
                // unauthenticated.
                if (string.IsNullOrEmpty(ftp.Username))
                    myActivity[1].End(ActivityStatus.Skipped);

                else if (success = ftp.Client.Login(ref errorMessage))
                    myActivity[1].End(ActivityStatus.Success);

                else
                    myActivity[1].End(ActivityStatus.Error);
            }

            if (bw.CancellationPending)
            {
                return;
            };

            if (success)
            {
                myActivity[2].Start();
                // This step is reported under the backup path label, but it calls
                // CreateBackupPath, and the step fails if that returns false.
                if (success = ftp.Client.CreateBackupPath(ref errorMessage))
                {
                    myActivity[2].End(ActivityStatus.Success);
                }
                else
                {
                    myActivity[2].End(ActivityStatus.Error);
                };
            }

            if (bw.CancellationPending)
            {
                return;
            };


            string filename = "ba_test.txt";

            if (success)
            {
                myActivity[3].Start();
           
                // The test file is written locally under the temporary work directory, uploaded,
                // then deleted locally even if the upload failed.
                FileInfo fileInfo = new FileInfo(System.IO.Path.Combine(
                    BasicPreferences.GetInstance().TemporaryWorkDirectory, filename));

                FileStream fileStream = fileInfo.Create();
                StreamWriter sw = new StreamWriter(fileStream);

                sw.WriteLine("This is a test file, used to check that the FTP Server settings are correct. This file should be automatically deleted.");
                sw.Close();
                fileStream.Close();

                if (success = ftp.Client.TransferSingleFile(fileInfo.FullName, null, ref errorMessage))
                {
                    myActivity[3].End(ActivityStatus.Success);
                }
                else
                {
                    myActivity[3].End(ActivityStatus.Error);
                };

                fileInfo.Delete();
            }
            
            if (bw.CancellationPending)
            {
                return;
            };

            if (success)
            {
                myActivity[4].Start();
                // The remote delete uses the bare file name rather than the local full path.
                if (success = ftp.Client.DeleteFile(filename, ref errorMessage))
                {
                    myActivity[4].End(ActivityStatus.Success);
                }
                else
                {
                    myActivity[4].End(ActivityStatus.Error);
                };
            }

            if (bw.CancellationPending)
            {
                return;
            };


            if (success)
            {
                myActivity.End(ActivityStatus.Success);
            }
            else
            {
                myActivity.End(ActivityStatus.Error);
            }


            e.Result = new Result(success, errorMessage);
        }

		/// <summary>
		/// components owns the timer, so disposing it also disposes tmrOneShot.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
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
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(20, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Test progress";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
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
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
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
            // FTPServerTestDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OKCancelWithCustomButton;
            this.ClientSize = new System.Drawing.Size(543, 412);
            this.Controls.Add(this.activityMonitorControl1);
            this.Controls.Add(this.txtResult);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rtfLog);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.CustomButtonText = "&Skip";
            this.Description = "Please wait while PrineRex tests your FTP Server Settings";
            this.Name = "FTPServerTestDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - FTP";
            this.Title = "Testing FTP Server";
            this.Load += new System.EventHandler(this.FTPServerTestDialog_Load);
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(
                this.FTPServerTestDialog_OnButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FTPServerTestDialog_FormClosing);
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

        private void FTPServerTestDialog_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
        }

        private void FTPServerTestDialog_Load(object sender, EventArgs e)
        {
            CreateActivityTree();

            // The worker is not started here. The timer starts it 500 ms later, after Load has
            // finished.
            tmrOneShot.Enabled = true;
        }

        private void tmrOneShot_Tick(object sender, EventArgs e)
        {
            // The worker handlers are attached on the first tick. The timer is then disabled, so
            // the test starts once; another tick would attach the handlers and start the worker
            // again.
            bw.DoWork += bw_DoWork;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
            bw.RunWorkerAsync();

            tmrOneShot.Enabled = false;            
        }

        void bw_RunWorkerCompleted(object sender, IDesign.Threading.RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in Test becomes a failed Result carrying the exception message.
            // A null Result, from an early cancellation return, shows no verdict.
            Result result = e.Error == null ? e.Result as Result : new Result(false, e.Error.Message);
            if (result != null)
            {
                TestComplete(result.success, result.errorMessage);
            }
            this.OKButtonEnabled = true;
        }

        void bw_DoWork(object sender, IDesign.Threading.DoWorkEventArgs e)
        {
            Test(e);
        }

        private void FTPServerTestDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopping the timer keeps a close before the first tick from starting the worker.
            // CancelAsync only sets CancellationPending, so a step in progress runs to its end.
            this.tmrOneShot.Stop();

            bw.CancelAsync();
        }


        /// <summary>
        /// Masks any message that starts with PASS, trims it, ends it with a newline, and marks the
        /// direction. For example, an inbound "220 Ready\r\n" is appended as "&lt; 220 Ready\n" in
        /// dark green, while outbound lines get "&gt; " and dark blue.
        /// </summary>
        private void ftp_FTPCommunicationsHandler(string message, bool isOutbound)
        {
            if (message.StartsWith("PASS"))
                message = "PASS <hidden>";

            message = message.Trim() + "\n";
            message = (isOutbound ? "> " : "< ") + message;

            if (isOutbound)
                rtfLog.AppendText(message, Color.DarkBlue);
            else
                rtfLog.AppendText(message, Color.DarkGreen);
        }
	}
}
