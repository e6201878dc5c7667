/*
 * Holds the status of a cloud backup verification run. It adds the most recent cloud request
 * statistics on top of the base status. A dedicated display control is registered for it, and it
 * is serializable through the base constructors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Activities;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.Core;
using WelmeVio.Statistics;

namespace WelmeVio.BA.CloudCity.BackupVerification
{
    [ActivityDetailDisplay( "WelmeVio.BA.CloudCity.Controls.CloudBackupVerificationStatusDisplay, WelmeVio.BA.CloudCity" )]
    [WelmeVio.Settings.ClassSetting( WelmeVio.Settings.ClassSectionType.BackupEngine )]
    [Serializable]
    public class CloudBackupVerificationEngineStatus : BackupVerificationEngineStatus
    {
        public CloudBackupVerificationEngineStatus()
        {
        }

        public CloudBackupVerificationEngineStatus( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        public CloudBackupVerificationEngineStatus( string executionKey )
            : base( executionKey )
        {
        }

        public WelmeVio.Statistics.ICloudLimiterRequestsStats RequestsStats { get; private set; }

        public override void Progress( WelmeVio.Activities.Activity a, IEnumerable<string> currentFilePaths, ICloudLimiterRequestsStats requestsStats)
        {
            // A null statistics argument keeps the earlier value, so progress updates without
            // statistics do not clear what the display last showed; the base class still receives
            // the argument unchanged.
            if ( requestsStats != null )
            {
                RequestsStats = requestsStats;
            }
            base.Progress( a, currentFilePaths, requestsStats );
        }
    }
}
