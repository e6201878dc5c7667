/*
 * Supplies the cloud flavour of the backup verification engine. It reports its engine type, allows
 * a heartbeat timeout of 600 seconds, and creates a cloud-specific status object for each run.
 * Before verification it passes a configured GET-request rate limit to the verifier. While the run
 * goes on it pulls cloud request statistics out of the verifier's progress information.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Activities;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.CloudCity.Restore;
using WelmeVio.BA.Core;
using WelmeVio.Settings;
using WelmeVio.Statistics;

namespace WelmeVio.BA.CloudCity.BackupVerification
{
    [ClassSetting(ClassSectionType.BackupEngine)]
    [Serializable]
    public class CloudBackupVerificationEngine : BackupVerificationEngine
    {
        public CloudBackupVerificationEngine()
        {
        }

        public CloudBackupVerificationEngine( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        public override BackupEngineType BackupEngineType
        {
            get
            {
                return BackupEngineType.CloudBackupVerificationEngine;
            }
        }

        protected override int HeartbeatTimeoutSecondsDefault
        {
            get
            {
                return 600;             // timeout after 10 minutes, which should be plenty.
            }
        }

        [Setting]
        private int _cloudMaxGetRequestsPerSecond;

        public int CloudMaxGetRequestsPerSecond
        {
            get
            {
                return _cloudMaxGetRequestsPerSecond;
            }
            set
            {
                _cloudMaxGetRequestsPerSecond = value;
            }
        }

        /// <summary>
        /// Each execution key gets a CloudBackupVerificationEngineStatus, which can hold the cloud
        /// request statistics passed to Progress.
        /// </summary>
        protected override BackupVerificationEngineStatus CreateStatus( string executionKey )
        {
            return new CloudBackupVerificationEngineStatus( executionKey );
        }

        protected override void ConfigureVerifier( IBackupVerifier verifier )
        {
            // Example: with a setting of 20, only a verifier that implements
            // ICloudLimiterSettingsAware receives 20; a setting of 0 or a verifier without that
            // interface gets no call.
            if ( _cloudMaxGetRequestsPerSecond > 0 )
            {
                ICloudLimiterSettingsAware cloudLimiterAwareVerifier = verifier as ICloudLimiterSettingsAware;
                if ( cloudLimiterAwareVerifier != null )
                {
                    cloudLimiterAwareVerifier.SetMaxGetRequestsPerSecond( _cloudMaxGetRequestsPerSecond );
                }
            }
        }

        protected override WelmeVio.Statistics.ICloudLimiterRequestsStats ExtractProgressStats( IProgressInfo2 progress )
        {
            if ( progress == null )
            {
                return null;
            }
            // Gives null both when progress has no RequestsStatsFunc and when the function itself
            // returns null.
            return progress.RequestsStatsFunc?.Invoke();
        }
    }
}
