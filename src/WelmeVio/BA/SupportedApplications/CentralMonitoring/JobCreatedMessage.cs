/*
 * Builds central monitoring messages that describe a backup job's current state. JobUpdated writes
 * the job's key, name, suspended and subscribed flags and its next run date. JobCreated reuses
 * that payload unchanged through inheritance.
 */
using System;
using System.Web;

using WelmeVio.Preferences;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.Traverser;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Notifications;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    /// <summary>
    /// A created job sends the same payload as an updated job.
    /// </summary>
    [Serializable]
    public class JobCreated : JobUpdated
    {
        public JobCreated(BackupJob job) : base(job) { }
    }

    [Serializable]
    public class JobUpdated : BaseMessage
    {
        protected BackupJob _job;

        /// <summary>
        /// The job must not be null. The payload reads its key, name, suspension, notifications and
        /// schedule at send time, not here, so later changes to the job show up in the message.
        /// </summary>
        public JobUpdated(BackupJob job)
            : base()
        {
            _job = job;
            _isDiscardable = false;
        }

        /// <summary>
        /// A suspended job reports DateTime.MinValue as its next run date.
        /// </summary>
        protected override void WritePayloadToStream(string accountID, string authKey, string organizationName)
        {
            WriteParameter(JobKeyParameter, _job.Key);
            WriteParameter(JobNameParameter, _job.Name);

            bool jobIsSuspended = _job.Suspended;
            WriteParameter(IsSuspendedParameter, jobIsSuspended.ToString());
            WriteParameter(IsSubscribedParameter, _job.Notifications.IsCentralizedMonitoringEnabled.ToString());

            var next = _job.Suspended ? DateTime.MinValue : _job.GetNextBackupTime(BackupJob.NextRunFutureDaysSearch);
            // The date goes through CMFormatDateTime before it is written as a parameter.
            WriteParameter(NextRunDateParameter, CMFormatDateTime(next));
        }

        public override bool IsPersistable
        {
            get
            {
                return true;
            }
        }
    }
}
