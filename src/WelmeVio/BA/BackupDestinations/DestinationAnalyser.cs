using System;
using System.Runtime.Serialization;

using WelmeVio.Activities;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// A destination check run out of process: the service saves the analyser and starts
    /// BAExecutorWinApp with "dc &lt;key&gt;", which loads it, checks the destination and saves the
    /// report, progress and result back for the caller that polls it.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Temporal, StoreType.File, "temp", false)]
    public class DestinationAnalyser : SettingsBase, IMachineNameJobKey
    {
        [NonSetting]
        public static readonly int TimeoutValueInSeconds = 60;

        [NonSetting]
        public static readonly string DefaultKey = "DestinationAnalysis";

        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationFlags.Format)]
        private static string lsTimedOut = "The destination check did not complete within {0} seconds.";

        static DestinationAnalyser()
        {
            LocalizedSettings.Load(typeof(DestinationAnalyser));
        }

        [KeySetting]
        private string key = DefaultKey;

        [Setting]
        private ITestConnection test;

        [Setting]
        private GenericMedium medium;

        [Setting]
        private string machineName;

        [Setting]
        private string jobKey;

        [Setting]
        private int analyserProcessId;

        [Setting]
        private DateTime started = DateTime.MinValue;

        [Setting]
        private bool completed;

        [Setting]
        private bool succeeded;

        [Setting]
        private string details = string.Empty;

        [Setting]
        private DestinationCheckSection report;

        [Setting]
        private ProgressState progress = new ProgressState();

        /// <summary>
        /// Only known in the process that made the analyser; the check process runs without it.
        /// </summary>
        [NonSetting]
        [NonSerialized]
        private ICanRequestProtectorAccess protectorAccess;

        public DestinationAnalyser(ITestConnection test, IConnectionTesterInfo connectionTesterInfo)
        {
            if (test == null)
                throw new ArgumentNullException("test");
            this.test = test;
            if (connectionTesterInfo != null)
            {
                protectorAccess = connectionTesterInfo.ProtectorAccess;
                if (connectionTesterInfo.MachineNameJobKey != null)
                {
                    machineName = connectionTesterInfo.MachineNameJobKey.MachineName;
                    jobKey = connectionTesterInfo.MachineNameJobKey.JobKey;
                }
            }
        }

        public DestinationAnalyser(BackupDestination destination)
            : this(destination, null)
        {
            medium = destination.CreateTestGenericMedium();
        }

        public DestinationAnalyser(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private DestinationAnalyser(string key)
        {
            this.key = key;
            LoadFromFile();
        }

        /// <summary>
        /// The analysis saved under the default key.
        /// </summary>
        public static DestinationAnalyser CreateFromSettings()
        {
            return CreateFromSettings(DefaultKey);
        }

        public static DestinationAnalyser CreateFromSettings(string key)
        {
            return new DestinationAnalyser(key);
        }

        #region Properties
        public string Key
        {
            get { return key; }
        }

        public GenericMedium Medium
        {
            get { return medium; }
            set { medium = value; }
        }

        public string MachineName
        {
            get { return machineName; }
        }

        public string JobKey
        {
            get { return jobKey; }
        }

        public DateTime Started
        {
            get { return started; }
        }

        public bool Completed
        {
            get { return completed; }
            set { completed = value; }
        }

        public bool Succeeded
        {
            get { return succeeded; }
        }

        public string Details
        {
            get { return details; }
        }

        public DestinationCheckSection Report
        {
            get { return report; }
        }

        public ProgressState Progress
        {
            get { return progress; }
            set { progress = value; }
        }

        /// <summary>
        /// True once a check process was started and the time it started is known.
        /// </summary>
        public bool HasInfoAboutStartedTestProcess
        {
            get { return analyserProcessId > 0 && started != DateTime.MinValue; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts BAExecutorWinApp to run the check; false where it could not be started, and the
        /// analysis is then completed, unsucceeded, with the reason in Details.
        /// </summary>
        public bool LaunchAnalysisProcess()
        {
            started = DateTime.MinValue;
            analyserProcessId = 0;
            completed = false;
            succeeded = false;
            report = null;
            SaveToFile();

            BAExecutorHelper executor = new BAExecutorHelper("dc " + key, test.IsElevatedRightsRequired, test.IsExecuteHidden, test.IsFullUserEnvironmentRequired);
            analyserProcessId = executor.Start();
            started = DateTimeEx.Now;
            completed = analyserProcessId <= 0;
            if (completed && executor.StartException != null)
                details = executor.StartException.Message;
            SaveToFile();
            return !completed;
        }

        /// <summary>
        /// Checks the destination and saves the report and result.
        /// </summary>
        public void PerformAnalysis()
        {
            string testDetails = string.Empty;
            IMachineNameJobKey machineNameJobKey = string.IsNullOrEmpty(jobKey) ? null : this;
            try
            {
                report = test.TestConnection(ref testDetails, medium, protectorAccess, machineNameJobKey);
                succeeded = report != null && report.Status >= BackupReportStatus.Success && report.Status < BackupReportStatus.Errors;
            }
            catch (Exception e)
            {
                succeeded = false;
                testDetails = e.Message;
            }
            details = testDetails;
            completed = true;
            SaveToFile();
        }

        /// <summary>
        /// The check process did not report in time: the analysis ends unsucceeded.
        /// </summary>
        public void ReportTimeout()
        {
            succeeded = false;
            completed = true;
            details = string.Format(lsTimedOut, TimeoutValueInSeconds);
            SaveToFile();
        }

        public bool DoesAnalysisTakesLongerThanAllowed()
        {
            if (!HasInfoAboutStartedTestProcess)
                return true;
            return DateTimeEx.Now - started > TimeSpan.FromSeconds(TimeoutValueInSeconds);
        }

        public void SaveToFile()
        {
            SaveSettings(true);
        }

        public void LoadFromFile()
        {
            LoadSettings(true);
        }

        public void DeleteFile()
        {
            DeleteSettings();
        }
        #endregion
    }
}
