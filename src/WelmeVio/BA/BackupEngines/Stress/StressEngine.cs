/*
 * Simulates a backup without moving any data, to put the engine framework under load.
 * CreateActivityTree adds NumSteps progress activities keyed "0", "1" and so on, and keeps the
 * root. ExecuteWorkflow later looks up those same keys and advances each step
 * ProgressUpdatesPerStep times, sleeping SleepTime milliseconds between updates, so the tree must
 * be built first. SetupEngine stores the job's destination, key and sequence number, which back
 * the ExecutionKey, SequenceNumber and ForensicsPathDestination overrides. The report is made of
 * fixed success sections plus a random log.
 */
using System;
using System.Text;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines.Stress.Controls;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Activities;
using System.Drawing;
using WelmeVio.Software;
using WelmeVio.BA.Images;
using WelmeVio.VSSInterop;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Ransomware.Common.Services;
using System.Runtime.Serialization;
using System.Threading;

namespace WelmeVio.BA.BackupEngines.Stress
{
    [ClassSetting(ClassSectionType.Normal)]
    [Serializable]
    public class StressEngine : BackupEngine
    {
        [SettingAttribute]
        internal int ReportLogLength;
        [SettingAttribute]
        internal int NumSteps;
        [SettingAttribute]
        internal int ProgressUpdatesPerStep;
        [SettingAttribute]
        internal int SleepTime;

        /// <summary>
        /// Run state, filled by SetupEngine and CreateActivityTree rather than taken from settings.
        /// </summary>
        [NonSetting]
        private RuntimeInstance runtimeInstance;

        [NonSetting]
        private ActivityCollection root;

        [NonSetting]
        private BackupDestination destination;

        [NonSetting]
        private string executionKey;

        [NonSetting]
        private int sequenceNumber;

        /// <summary>
        /// With these defaults a run makes 10 × 100 progress updates with a 10 ms sleep after each,
        /// about 10 seconds of sleeping, and the report log has 1000 lines.
        /// </summary>
        public StressEngine()
        {
            ReportLogLength = 1000;
            NumSteps = 10;
            ProgressUpdatesPerStep = 100;
            SleepTime = 10;
        }

        // constructor
        public StressEngine(SerializationInfo info, StreamingContext context)
            : base(info, context) { }


        public override BackupEngineType BackupEngineType
        {
            get { return BackupEngineType.Stress; }
        }

        public override AutosizingSettingContainer GetEngineControl()
        {
            return new StressEngineParametersControl(this);
        }

        public override BackupReportSection[] BackupReportSections
        {
            get
            {
                // The sections are built fresh on each read, so the image log differs between
                // reads. The usage figures are fixed at 10,000,000 used of 20,000,000, which is
                // 50%.
                DestinationCheckSection destSection = new DestinationCheckSection();
                ImageSection imageSection = new ImageSection();
                MediaUsageSection mediaUsageSection = new MediaUsageSection();

                destSection.AddSuccessful("Stress testing media");
                imageSection.Log = GenerateRandomLog();
                mediaUsageSection.Capacity = 20000000;
                mediaUsageSection.Used = 10000000;

                destSection.Status = BackupReportStatus.Success;
                imageSection.Status = BackupReportStatus.Success;
                mediaUsageSection.Status = BackupReportStatus.Success;
                return new BackupReportSection[] {destSection , imageSection, mediaUsageSection};
            }
        }

        private string GenerateRandomLog()
        {
            StringBuilder sb = new StringBuilder();
            // A new Random is created per call, and each line holds one double in [0,1). A
            // ReportLogLength of zero or less gives an empty string.
            Random r = new Random();
            for (int i = 0; i < ReportLogLength; i++)
            {
                sb.AppendLine(r.NextDouble().ToString());
            }
            return sb.ToString();
        }

        public override void CreateActivityTree(ActivityCollection root, string key, string description)
        {
            // Kept so ExecuteWorkflow can find the steps later; ExecuteWorkflow depends on this
            // call having run.
            this.root = root;
            for (int i = 0; i < NumSteps; i++)
            {
                // Keys are the step index as text, matching the lookup in ExecuteWorkflow; for
                // example, NumSteps 3 gives keys 0, 1 and 2, titled Step 0 to Step 2.
                ActivityProgressive step = root.AddActivityProgressive(i.ToString(), "Step " + i.ToString(), ProgressType.Steps);
                // Set to the number of updates ExecuteWorkflow makes, so the last update lands
                // exactly on the maximum.
                step.MaxProgress = ProgressUpdatesPerStep;
            }
        }

        public override SelectionsCollection CreateSelections()
        {           
            return new StressEngineSelectionsCollection();
        }
        
        public override IEmbeddedEngine[] EmbeddedEngines
        {
            get { return new IEmbeddedEngine[] { }; }
        }

        public override EngineCapabilities EngineCapabilities
        {
            get { return new StressEngineCapabilities(); }
        }

        public override void ExecuteWorkflow(bool skip)
        {
            for (int i = 0; i < NumSteps; i++)
            {
                // NumSteps must not change between CreateActivityTree and this call, or a key may
                // not exist in the tree.
                ActivityProgressive activity = (ActivityProgressive)root[i.ToString()];
                activity.Start();
                for (int j = 0; j < ProgressUpdatesPerStep; j++)
                {
                    // Progress runs from 1 to ProgressUpdatesPerStep; with 100 updates the last
                    // value is 100, equal to MaxProgress.
                    activity.CurrentProgress = j + 1;
                    Thread.Sleep(SleepTime);
                }
                activity.End(ActivityStatus.Success);
            }
        }

        public override BackupDestination[] GetDestinations()
        {
            // Reads the EngineCapabilities property, which builds a new StressEngineCapabilities
            // on each read.
            return new BackupDestination[] { new StressDestination(EngineCapabilities) };
        }

        public override bool IsExecuteHidden
        {
            get { return true; }
        }

        public override bool IsElevatedRightsRequired
        {
            get { return false; }
        }

        public override void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selectionsCollection, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
        {
            this.runtimeInstance = instance;
            this.destination = destination;
            this.sequenceNumber = backupJobSeqNumber;
            // The key is built from both the job key and the sequence number, so separate runs of
            // one job get separate keys when their numbers differ.
            this.executionKey = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;
        }

        /// <summary>
        /// The section the base engine reports unhandled errors in: the image section, as in the
        /// report the engine gives.
        /// </summary>
        protected override BackupReportSection CreateBackupReportSection()
        {
            return new ImageSection();
        }

        protected override IDetectorService DetectorService
        {
            // This engine supplies neither a detector service nor VSS selections, so the base
            // engine gets null for both.
            get { return null; }
        }

        protected override IVssBackupSelections VssSelections
        {
            get { return null; }
        }

        protected override string ExecutionKey
        {
            get { return executionKey; }
        }

        protected override int SequenceNumber
        {
            get { return sequenceNumber; }
        }

        protected override string ForensicsPathDestination
        {
            // Uses the destination stored by SetupEngine, so it only has meaning after setup.
            get { return GetForensicsPathDestination(destination); }
        }

        public override string UI_GetShortDescription()
        {
            return "Stress engine";
        }

        public override string UI_GetName()
        {
            return "Stress";
        }

        public override Image UI_GetSmallImage()
        {
            return EngineImages.GetImage(EngineImagesType.StressSmall);
        }

        public override Image UI_GetMediumImage()
        {
            return null;
        }

        public override bool IsLicensed(bool allowTrial, BackupDestination dest)
        {
            // Reports itself licensed whatever the trial flag or destination.
            return true;
        }
    }
}
