/*
 * Runs a destination test through the daemon proxy and polls until it finishes. StartTest runs the
 * optional validation and the cancellable BeforeTest event. It then builds a DestinationAnalyser
 * from the connection that GetTestConnectionObject supplies, ConnectionTesterInfo and
 * MediumToTest, and asks the daemon to start it. Once the daemon has started it, a one-second
 * timer keeps checking whether analysis is still running. When it stops, the analyser's saved
 * state is read back, and OnTestCompleted records the outcome, copies any report, deletes the
 * saved file and raises TestCompleted. Subclasses can change each step by overriding the protected
 * On methods.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Functional;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupDestinations.Controls
{
    public partial class DestinationTesterBaseControl : UserControl
    {
        public delegate ITestConnection TestConnectionRetriever();

        /// <summary>
        /// Fallback error text, used when neither the saved analyser nor the daemon gives one.
        /// </summary>
        public string DefaultFailMessage { get; set; } = "";

        public DestinationTesterBaseControl()
        {
            InitializeComponent();
        }

        public bool TestSucceeded { get; private set; }

        /// <summary>
        /// With several handlers, only the last handler's return value decides whether the test
        /// goes ahead.
        /// </summary>
        public event Func<bool> DoValidation;

        public event System.ComponentModel.CancelEventHandler BeforeTest;

        public event Action TestStarted;

        public event Action<Maybe<BA.BackupReporting.BackupReport>> TestCompleted;

        public event TestConnectionRetriever GetTestConnectionObject;

        public void SetConnectionTesterInfo(IConnectionTesterInfo connectionTesterInfo)
        {
            this.ConnectionTesterInfo = connectionTesterInfo;
        }
        
        /// <summary>
        /// Stays null unless SetConnectionTesterInfo is called, and StartTest hands it to the
        /// analyser as it is.
        /// </summary>
        protected IConnectionTesterInfo ConnectionTesterInfo { get; set; }

        public virtual void StartTest()
        {
            if (this.DoValidation != null)
            {
                // A failed validation returns without raising any event or starting the timer.
                if (DoValidation() == false) return;
            }

            CancelEventArgs args = new CancelEventArgs();

            if (this.BeforeTest != null)
            {
                // All handlers share one args object, so any of them can set Cancel and stop the
                // test before it starts.
                this.BeforeTest(this, args);

                if (args.Cancel)
                {
                    return;
                }
            }

            // Null when no GetTestConnectionObject handler is attached.
            ITestConnection testConnection = OnGetTestConnectionObject();
            DestinationAnalyser destinationAnalyser = new DestinationAnalyser(testConnection, ConnectionTesterInfo);
            destinationAnalyser.Medium = MediumToTest;
            if (FlexibleBADaemonProxy.Instance.Jobs.DestinationAnalysis_Start(destinationAnalyser))
            {
                OnTestStarted();
            }
            else
            {
                // destination analyser failed to start, perhaps because the daemon failed to respond
                // attempt to retrieve the saved destination analysis failure
                DestinationAnalyser retrievedDestinationAnalyser = DestinationAnalyser.CreateFromSettings();
                if (retrievedDestinationAnalyser.Completed)
                {
                    // the retrieved analyser is completed, but OnTestStarted() wasn't run, so we call
                    // OnTestCompleted to return the results
                    // this could happen if the daemon crashed and saved the analyser's results 
                    // before failing to respond
                    OnTestCompleted(retrievedDestinationAnalyser.Succeeded, retrievedDestinationAnalyser.Details);
                    return;
                }
                else
                {
                    // With the default empty DefaultFailMessage, listeners get an empty error
                    // string.
                    OnTestCompleted(false, DefaultFailMessage);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Replaced on each completion whose saved analyser has a report. Otherwise it keeps the
        /// value from the previous completion.
        /// </summary>
        protected BackupReporting.BackupReport Report { get; set; }

        /// <summary>
        /// Copied into the analyser's Medium each time StartTest runs.
        /// </summary>
        protected GenericMedium MediumToTest { get; set; }

        protected virtual ITestConnection OnGetTestConnectionObject()
        {
            if (GetTestConnectionObject == null)
                return null;
            return GetTestConnectionObject();
        }

        protected virtual void OnTestStarted()
        {
            this.TestStarted?.Invoke();
            // Reset after the TestStarted handlers have run, so a handler that reads it still sees
            // the previous result.
            this.TestSucceeded = false;
            timerTest.Start();
        }

        protected void timerTest_Tick(object sender, EventArgs e)
        {
            OnTestTick();
        }

        protected virtual void OnTestTick()
        {
            // The timer is stopped while polling and restarted only while analysis is still
            // running, so polls never overlap and the loop ends when the daemon finishes.
            this.timerTest.Stop();

            string err = string.Empty;
            if (FlexibleBADaemonProxy.Instance.Jobs.DestinationAnalysis_IsRunning(out err))
            {
                timerTest.Start();
            }
            else
            {
                try
                {
                    DestinationAnalyser destinationAnalyser = DestinationAnalyser.CreateFromSettings();
                    if (destinationAnalyser.Completed)
                    {
                        OnTestCompleted(destinationAnalyser.Succeeded, destinationAnalyser.Details);
                    }
                    else
                    {
                        // Reports the daemon's error text if it gave one, and DefaultFailMessage
                        // otherwise.
                        OnTestCompleted(false,
                            String.IsNullOrEmpty(err) ? this.DefaultFailMessage : err);
                    }
                }
                catch (ArgumentException)
                {
                    // An ArgumentException while reading the saved state is treated as not ready
                    // yet, and the read is retried one tick, about 1000 ms, later.
                    this.timerTest.Start();
                }
            }
        }

        protected virtual void OnTestCompleted(bool testSucceeded, string errorIfFailed)
        {
            // Needed because StartTest can call this method directly, outside the polling loop.
            this.timerTest.Stop();
            this.TestSucceeded = testSucceeded;
            DestinationAnalyser destinationAnalyser = DestinationAnalyser.CreateFromSettings();
                if (destinationAnalyser.Report != null)
                {
                    this.Report = new BackupReporting.BackupReport(string.Empty);
                    this.Report.Add(destinationAnalyser.Report);
                }
            // Runs after the report has been copied, and clears the saved result that StartTest's
            // fallback and OnTestTick read back.
            destinationAnalyser.DeleteFile();

            // The outcome is not passed in the event, so listeners read it from TestSucceeded.
            TestCompleted?.Invoke(Maybe<BackupReporting.BackupReport>.Just(this.Report));
        }
    }
}
