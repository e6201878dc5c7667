using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Config;
using WelmeVio.Settings;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    /// <summary>
    /// This machine's subscription to the central monitoring console: whether it is on and
    /// registered, the account and its key, the organisation, whether every job reports, and the
    /// address the messages go to (none set: nothing is sent). Messages are queued on
    /// CMNotificationWorker, which sends them with the retry settings below (registry values,
    /// in seconds).
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.GlobalMachine)]
    public class CMServices : SettingsBase
    {
        private static readonly Lazy<CMServices> instance = new Lazy<CMServices>(() => new CMServices());

        [Setting] private bool isActive;
        [Setting] private bool isRegistered;
        [EncryptedSetting] private string accountID = string.Empty;
        [EncryptedHiddenSetting] private string authorizationKey = string.Empty;
        [Setting] private string organizationName = string.Empty;
        [Setting] private bool isAllSelected;
        [Setting] private bool sendSummaryReportOnly;
        [Setting] private string serviceUrl = string.Empty;

        /// <summary>
        /// The subscription as last saved.
        /// </summary>
        public CMServices()
        {
            LoadSettings();
        }

        public CMServices(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The shared subscription, loaded on first use.
        /// </summary>
        public static CMServices Instance
        {
            get { return instance.Value; }
        }

        public static int RequestRetryMaxInterval { get { return RetrySetting("CM_RequestRetryMaxIntervalSeconds", 60 * 60); } }
        public static int RequestRetryShortInterval { get { return RetrySetting("CM_RequestRetryShortIntervalSeconds", 60); } }
        public static int RequestRetryMaxAttempts { get { return RetrySetting("CM_RequestRetryMaxAttempts", 5); } }
        public static int jobCompleteRetryLongInterval { get { return RetrySetting("CM_JobCompleteRetryLongIntervalSeconds", 4 * 60 * 60); } }
        public static int jobCompleteRetryShortInterval { get { return RetrySetting("CM_JobCompleteRetryShortIntervalSeconds", 5 * 60); } }
        public static int jobCompleteRetryMax { get { return RetrySetting("CM_JobCompleteRetryMaxAttempts", 10); } }

        /// <summary>
        /// The messages waiting to be sent.
        /// </summary>
        public static int QueueLength
        {
            get { return CMNotificationWorker.Instance.QueueLength; }
        }

        private static int RetrySetting(string name, int defaultValue)
        {
            return ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, name, defaultValue);
        }

        public bool IsActive { get { return isActive; } set { isActive = value; } }
        public bool IsRegistered { get { return isRegistered; } set { isRegistered = value; } }
        public string AccountID { get { return accountID; } set { accountID = value; } }
        public string AuthorizationKey { get { return authorizationKey; } set { authorizationKey = value; } }
        public string OrganizationName { get { return organizationName; } set { organizationName = value; } }
        public bool IsAllSelected { get { return isAllSelected; } set { isAllSelected = value; } }
        public bool SendSummaryReportOnly { get { return sendSummaryReportOnly; } set { sendSummaryReportOnly = value; } }
        public string ServiceUrl { get { return serviceUrl; } set { serviceUrl = value; } }

        public void SaveMe()
        {
            SaveSettings();
        }

        /// <summary>
        /// Queues the report of a finished run; it is sent in the background.
        /// </summary>
        public void JobCompleteAsync(BackupJob job, BackupJobExecution execution)
        {
            JobComplete message = new JobComplete(job);
            message.LoadFromExecution(execution);
            CMNotificationWorker.Instance.Enqueue(message);
        }
    }
}
