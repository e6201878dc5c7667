/*
 * Runs a connection test in a separate helper process, with the launching side and the test side
 * sharing state through a saved settings file. LaunchTestProcess clears and saves the start info,
 * starts the helper with the "tc" argument, and saves the process id, the start time and whether
 * the start failed. An instance from CreateConnectionTesterFromSettings loads the saved state, and
 * PerformTest runs the test and saves its outcome. The launcher can reload and poll
 * IsTesterProcessRunning and DoesTestTakesLongerThanAllowed to decide when to stop waiting.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Preferences;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations
{
    [Serializable]
    [ClassSettingAttribute(ClassSectionType.Settings, WelmeVio.Serialization.Stores.StoreType.Memory, "temp", false)]
    public class ConnectionTester : SettingsBase
    {
        #region Properties

        [NonSettingAttribute]
        public static readonly int TimeoutValueInSeconds = 30;

        /// <summary>
        /// Marked as a setting, so the test object is saved with the file and restored by the
        /// loading constructor that PerformTest depends on.
        /// </summary>
        [SettingAttribute]
        private ITestConnection test = null;
        protected ITestConnection Test
        {
            get { return test; }
            set { test = value; }
        }

        [SettingAttribute]
        private bool testSucceeded = false;
        public bool TestSucceeded
        {
            get { return testSucceeded; }
            protected set { testSucceeded = value; }
        }

        [SettingAttribute]
        private string testDetails = string.Empty;
        public string TestDetails
        {
            get { return testDetails; }
            set { testDetails = value; }
        }

        [KeySettingAttribute]
        private string fileName = @"TestConnection";
        public string FileName
        {
            // With the default name this yields "TestConnection.config", which FilePath joins to
            // the temp folder from BasicPreferences.
            get { return (this.fileName + ".config"); }
        }

        [SettingAttribute]
        private int testerProcessId = 0;
        public int TesterProcessId
        {
            get { return testerProcessId; }
            set { testerProcessId = value; }
        }

        [SettingAttribute]
        private bool testCompleted = false;
        public bool TestCompleted
        {
            get { return testCompleted; }
            set { testCompleted = value; }
        }

        [SettingAttribute]
        private DateTime testStarted = DateTime.MinValue;
        public DateTime TestStarted
        {
            get { return testStarted; }
            set { testStarted = value; }
        }

        public bool HasInfoAboutStartedTestProcess
        {
            // Both values are reset to these defaults before each launch, so this is true only
            // after a launch that produced a positive process id.
            get { return ((TesterProcessId > 0) && (DateTime.MinValue != TestStarted) ? true : false); }
        }
        
        /// <summary>
        /// Thirty seconds, from TimeoutValueInSeconds.
        /// </summary>
        public readonly TimeSpan TestTimeoutValue = new TimeSpan(0, 0, ConnectionTester.TimeoutValueInSeconds);

        public string FilePath
        {
            get { return Path.Combine(BasicPreferences.GetInstance().TempPath, this.FileName); }
        }

        #endregion

        public ConnectionTester(ITestConnection test)
        {
            this.Test = test;

            if (this.Test == null)
                throw new ArgumentNullException("ITestConnection test");
        }

        public ConnectionTester(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Builds an instance solely from the saved settings, including the stored test object,
        /// rather than from a caller-supplied one.
        /// </summary>
        private ConnectionTester()
        {
            this.LoadFromFile();
        }

        public static ConnectionTester CreateConnectionTesterFromSettings()
        {
            return new ConnectionTester();
        }
        
        #region Methods

        public bool LaunchTestProcess()
        {
            bool isElevatedRightsRequired = this.test.IsElevatedRightsRequired;
            // A session change is always requested from the executor helper.
            bool isSessionChange = true;
            bool isFullUserEnvironmentRequired = this.test.IsFullUserEnvironmentRequired;

            // Saving cleared start info before starting keeps a reader of the file from taking a
            // previous run's process id and start time for the new one.
            this.TestStarted = DateTime.MinValue;
            this.TesterProcessId = 0;
            this.SaveToFile();

            BAExecutorHelper testExecutor = new BAExecutorHelper("tc", isElevatedRightsRequired, isSessionChange, isFullUserEnvironmentRequired);
            this.TesterProcessId = testExecutor.Start();
            this.TestStarted = DateTimeEx.Now;
            // A process id of zero or less means the helper did not start; the test is then marked
            // completed at once, with TestSucceeded set to false.
            this.TestCompleted = (this.TesterProcessId > 0 ? false : true);
            if (this.TestCompleted)
                this.TestSucceeded = false;

            // if the process is not started we have to record that the test is completed with a false result
            if (this.TestCompleted && (testExecutor.StartException != null))
            {
                this.TestDetails = testExecutor.StartException.Message;
            }

            this.SaveToFile();

            // True only when the helper process started.
            return !this.TestCompleted;
        }

        public bool IsTesterProcessRunning()
        {
            if (!this.HasInfoAboutStartedTestProcess)
                return false;

            // Reads only in-memory state, so LoadFromFile must be called first to see a completion
            // saved by the helper.
            return !this.TestCompleted;
        }

        public bool DoesTestTakesLongerThanAllowed()
        {
            // Missing start info counts as timed out, so a poller stops waiting. With a start at
            // 10:00:00, a check at 10:00:31 gives 31 s > 30 s and returns true; at exactly
            // 10:00:30 it returns false.
            if (!this.HasInfoAboutStartedTestProcess)
                return true;
            
            TimeSpan difference = DateTimeEx.Now - TestStarted;
            return difference > TestTimeoutValue;
        }

        public void SaveToFile()
        {
            this.SaveSettings();
        }

        public void LoadFromFile()
        {
            base.LoadSettings();
        }

        public void PerformTest()
        {
            string details = string.Empty;

            BackupReporting.DestinationCheckSection report = this.Test.TestConnection(ref details, null, null, null);
            // Success needs a non-null report whose status is at least Success and below Errors; a
            // null report counts as failure.
            this.TestSucceeded = report != null && report.Status >= BackupReporting.BackupReportStatus.Success && report.Status < BackupReporting.BackupReportStatus.Errors;
            this.TestCompleted = true;

            this.TestDetails = details;
            this.SaveToFile();
        }

        #endregion

    }
}
