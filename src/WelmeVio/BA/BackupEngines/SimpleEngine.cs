/*
 * A BackupEngine that backs nothing up. Its workflow runs a single progress step that climbs to
 * 100 percent over about ten seconds. Many engine hooks return null, empty arrays or fixed values.
 * CreateActivityTree must run before ExecuteWorkflow, since it builds the activity collection and
 * the child step keyed "1" that Step1 looks up. SetupEngine keeps only the job sequence number,
 * which feeds SequenceNumber and ExecutionKey.
 */
using System;
using System.Threading;
using System.Drawing;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Activities;
using WelmeVio.VSSInterop;
using WelmeVio.Software;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms;
using WelmeVio.Encryption;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupDestinations;
using System.Runtime.Serialization;
using System.Drawing;
using WelmeVio.Logging;
using EventLog = WelmeVio.Logging.EventLog;
using WelmeVio.Settings;
using System.Threading;
using WelmeVio.Activities;
using System.Management;
using WelmeVio.Serialization;
using WelmeVio;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.Software;
using WelmeVio.BA.BackupJobs;

using WelmeVio.BA.BackupReporting;
using System.Windows.Forms;
using System.Runtime.Serialization;
using WelmeVio.FileCatalogue;
using WelmeVio.Windows.Forms;
using WelmeVio.HyperV;
using Ninject;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Ransomware.Common.Services;
using System.ComponentModel.DataAnnotations;

namespace WelmeVio.BA.BackupEngines
{
    [ClassSetting(ClassSectionType.TemplateOptional)]
    [Serializable]
    public class SimpleEngine : BackupEngine
    {
        /// <summary>
        /// Created by CreateActivityTree and not persisted as a setting, so it is null before that
        /// call.
        /// </summary>
        [NonSetting]
        private ActivityCollection activity;

        public SimpleEngine()
        {
            
        }

        public SimpleEngine(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            
        }

        public override void CreateActivityTree(ActivityCollection root, string key, string description)
        {
            // Only root is used. The new collection gets fixed key and description strings, and
            // the key and description parameters are ignored.
            this.activity = root.AddActivityCollection("SimpleEngine", "SimpleEngine description");
            // Step1 finds this child by the key "1", so the two must match.
            this.activity.AddActivityProgressive("1", "Step1", ProgressType.Percent);
        }

        public override void ExecuteWorkflow(bool skip)
        {
            this.activity.Start();
            Step1(skip);
            // The collection ends Skipped when skip is set and Success otherwise; Step1 never
            // reports a failure status.
            this.activity.End(skip ? ActivityStatus.Skipped : ActivityStatus.Success);
        }

        public override BackupReportSection[] BackupReportSections
        {
            // Null rather than an empty array, so callers get no sections to enumerate.
            get { return null; }
        }

        public override SelectionsCollection CreateSelections()
        {
            // A new empty collection on each call.
            return new SelectionsCollection();
        }

        private void Step1(bool skip)
        {
            // The cast relies on the child under "1" being the ActivityProgressive created in
            // CreateActivityTree.
            ActivityProgressive act = (ActivityProgressive)this.activity["1"];
            act.Start();
            if(skip)
            {
                // When skipping, the step is started and ended Skipped straight away, with no
                // progress reported.
                act.End(ActivityStatus.Skipped);
                return;
            }

            // Twenty updates 500 ms apart move progress through 0, 5, …, 95 percent (i * 5), about
            // ten seconds in all, blocking the calling thread.
            for(int i = 0; i < 20; i++) {
                act.CurrentProgress = i * 5.00;
                Thread.Sleep(500);
            }
            // The loop stops at 95, so progress is set to 100 explicitly before the step ends
            // Success.
            act.CurrentProgress = 100;
            act.End(ActivityStatus.Success);
        }

        public override bool IsExecuteHidden { get { return true; } }
        public override bool IsElevatedRightsRequired { get { return false; } }

        public override void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selections, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
        {
            // Only the sequence number is kept; the destination, medium, selections and other
            // arguments are dropped.
            this.sequenceNumber = backupJobSeqNumber;
        }

        [NonSetting]
        private int sequenceNumber;

        /// <summary>
        /// The engine has no report section of its own, scans nothing and keeps no forensics: it
        /// has no selections and no destination.
        /// </summary>
        protected override BackupReportSection CreateBackupReportSection()
        {
            return null;
        }

        protected override WelmeVio.Ransomware.Common.Services.IDetectorService DetectorService => null;

        /// <summary>
        /// No VSS selections are supplied, so there is nothing to snapshot.
        /// </summary>
        protected override WelmeVio.VSSInterop.IVssBackupSelections VssSelections => null;

        /// <summary>
        /// Rebuilt on each read from JobKey and the number stored by SetupEngine, so it follows the
        /// latest SetupEngine call.
        /// </summary>
        protected override string ExecutionKey => new WelmeVio.BA.BackupJobs.ExecutionKey(JobKey, sequenceNumber).Key;

        protected override int SequenceNumber => sequenceNumber;

        protected override string ForensicsPathDestination => null;

        public override WelmeVio.Windows.Forms.Components.AutosizingSettingContainer GetEngineControl()
        {
            return null;
        }

        /// <summary>
        /// Gets the backup destinations supported by this backup engine
        /// </summary>
        public override BackupDestination[] GetDestinations()
        {
            // Empty array: this engine offers no destinations.
            return new BackupDestination[] { };
        }

        public override EngineCapabilities EngineCapabilities
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override IEmbeddedEngine[] EmbeddedEngines
        {
            get { return new IEmbeddedEngine[] { }; }
        }

        public override BackupEngineType BackupEngineType
        {
            get { return BackupEngineType.INVALID; }
        }

        public override string UI_GetName()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override Image UI_GetSmallImage()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override Image UI_GetMediumImage()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string UI_GetShortDescription()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool IsLicensed(bool allowTrial, BackupDestination dest)
        {
            // Licensed for any destination, including null, whatever allowTrial says.
            return true;
        }
    }
}
