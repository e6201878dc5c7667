/*
 * Tells central monitoring that a job was removed. The message holds only the job's key, not the
 * job object, so it can still be sent after the job itself is gone.
 */
using System;
using System.Web;
using System.Windows.Forms;

using WelmeVio.Preferences;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Notifications;

using WelmeVio.BA.SupportedApplications.CentralMonitoring;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    [Serializable]
    public class JobDeleted : BaseMessage
    {
        protected string _jobKey;

        /// <summary>
        /// Deletions are not discardable, so they stay queued until the server accepts them.
        /// </summary>
        public JobDeleted(string jobKey) : base() 
        { 
            _jobKey = jobKey;
            _isDiscardable = false;
        }

        //
        // BaseMessage Members
        //
        protected override void WritePayloadToStream(string accountID, string authKey, string organizationName)
        {
            // Only the key is written; the account, auth key and organization arguments are not
            // used here.
            WriteParameter(JobKeyParameter, _jobKey);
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
