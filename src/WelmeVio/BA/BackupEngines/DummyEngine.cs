/*
 * Implements a backup engine that copies nothing and only reports progress on one timed step.
 * CreateActivityTree registers an activity collection holding a single percent-progress step keyed
 * "1" and stores it in a shared field. ExecuteWorkflow starts that collection, runs Step1, then
 * ends the collection. CreateActivityTree must therefore run first. Setup, selection, destination
 * and UI members return empty arrays, new default objects, fixed strings or null.
 */
using System;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.Ransomware.Common.Services;

namespace WelmeVio.BA.BackupEngines
{
    /// <summary>
    /// Test engine that does no backup and only reports timed progress on a single step.
    /// </summary>
    [Serializable]
    [WelmeVio.Settings.ClassSettingAttribute((WelmeVio.Settings.ClassSectionType)6)]
    public class DummyEngine : BackupEngine
    {
        /// <summary>
        /// Null until CreateActivityTree assigns it; ExecuteWorkflow and Step1 dereference it
        /// without a null check.
        /// </summary>
        [WelmeVio.Settings.NonSettingAttribute]
        private ActivityCollection activity;

        public DummyEngine()
        {
        }

        /// <summary>
        /// Passes info and context to the base constructor and restores nothing itself, so activity
        /// stays null until CreateActivityTree runs on the deserialized instance.
        /// </summary>
        public DummyEngine(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The report, detector, VSS, key, sequence and forensics members throw, so this engine
        /// must not be run through paths that read them.
        /// </summary>
        protected override WelmeVio.BA.BackupReporting.BackupReportSection CreateBackupReportSection()
        {
            throw new System.NotImplementedException();
        }

        protected override IDetectorService DetectorService
        {
            get { throw new System.NotImplementedException(); }
        }

        protected override WelmeVio.VSSInterop.IVssBackupSelections VssSelections
        {
            get { throw new System.NotImplementedException(); }
        }

        protected override string ExecutionKey
        {
            get { throw new System.NotImplementedException(); }
        }

        protected override int SequenceNumber
        {
            get { throw new System.NotImplementedException(); }
        }

        protected override string ForensicsPathDestination
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Must run before ExecuteWorkflow, which dereferences the activity built here; key and
        /// description are ignored.
        /// </summary>
        public override void CreateActivityTree(ActivityCollection root, string key, string description)
        {
            // Each call replaces the field with the newly added collection, so the workflow only
            // drives the collection from the latest call.
            activity = root.AddActivityCollection("DummyEngine", "DummyEngine description");
            // With the Percent progress type, the CurrentProgress values Step1 sets, 0 to 100, are
            // read as percentages.
            activity.AddActivityProgressive("1", "Step1",  WelmeVio.Activities.ProgressType.Percent);
        }

        public override void ExecuteWorkflow(bool skip)
        {
            ((Activity)this.activity).Start();

            // Step1 ends its own step before the collection is ended here; with skip true both end
            // as Skipped.
            Step1(skip);

            ((Activity)this.activity).End((skip ? ActivityStatus.Skipped : ActivityStatus.Success));
        }

        /// <summary>
        /// Returns a new empty array on every read, so there are no report sections to build.
        /// </summary>
        public override WelmeVio.BA.BackupReporting.BackupReportSection[] BackupReportSections
        {
            get { return new WelmeVio.BA.BackupReporting.BackupReportSection[] { }; }
        }

        /// <summary>
        /// Hands back a new, empty selections collection on each call.
        /// </summary>
        public override WelmeVio.BA.BackupSelections.SelectionsCollection CreateSelections()
        {
            return new WelmeVio.BA.BackupSelections.SelectionsCollection();
        }

        #region Steps
        private void Step1(bool skip)
        {
            // Looks up the step by the key "1" registered in CreateActivityTree; the two keys must
            // match.
            ActivityProgressive step = (ActivityProgressive)(object)this.activity["1"];
            ((Activity)step).Start();
            // A skipped step ends without any progress being set and without sleeping, so the call
            // returns at once.
            if (skip)
            {
                ((Activity)step).End(ActivityStatus.Skipped);
                return;
            }
            // Twenty ticks of 500 ms take about 10 seconds, with progress 0, 5, ... 95 and then
            // set to 100.
            for (int x = 0; x < 20; x++)
            {
                // For x from 0 to 19 this sets 0, 5, and so on up to 95.
                step.CurrentProgress = (x * 5);
                // Blocks the calling thread for each tick.
                Thread.Sleep(500);
            }
            // The loop's last value is 95 when x is 19, so 100 is set explicitly before ending the
            // step.
            step.CurrentProgress = 100;
            ((Activity)step).End(ActivityStatus.Success);
        }
        #endregion

        public override bool IsExecuteHidden
        {
            get { return true; }
        }

        public override bool IsElevatedRightsRequired
        {
            get { return false;}
        }

        /// <summary>
        /// Ignores every argument; this engine has nothing to configure.
        /// </summary>
        public override void SetupEngine(WelmeVio.BA.BackupSchemes.RuntimeInstance instance, WelmeVio.BA.BackupDestinations.BackupDestination destination, 
            WelmeVio.BA.BackupDestinations.GenericMedium medium, WelmeVio.BA.BackupSelections.SelectionsCollection selections, 
            WelmeVio.BA.BackupJobs.OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
        {
        }

        public override WelmeVio.Windows.Forms.Components.AutosizingSettingContainer GetEngineControl()
        {
            // Returns null, so there is no settings control for this engine.
            return null;
        }

        /// <summary>
        /// Reports no destinations; the array is new on each call.
        /// </summary>
        public override WelmeVio.BA.BackupDestinations.BackupDestination[] GetDestinations()
        {
            return new WelmeVio.BA.BackupDestinations.BackupDestination[] { };
        }

        public override EngineCapabilities EngineCapabilities
        {
            // A new default capabilities object is built on each read.
            get { return new EngineCapabilities(); }
        }

        public override IEmbeddedEngine[] EmbeddedEngines
        {
            // Has no embedded engines; the empty array is new on each read.
            get { return new IEmbeddedEngine[] { }; }
        }

        /// <summary>
        /// Reports INVALID, which GetBACapabilities maps to Standalone.
        /// </summary>
        public override BackupEngineType BackupEngineType
        {
            get { return WelmeVio.BA.BackupEngines.BackupEngineType.INVALID; }
        }

        public override string UI_GetName()
        {
            return "Dummy engine";
        }

        public override System.Drawing.Image UI_GetSmallImage()
        {
            // Reuses the FileCopy image for the small icon, while the medium image is null.
            return WelmeVio.BA.Images.EngineImages.GetImage(WelmeVio.BA.Images.EngineImagesType.FileCopy);
        }

        public override System.Drawing.Image UI_GetMediumImage()
        {
            return null;
        }

        public override string UI_GetShortDescription()
        {
            return "Dummy engine";
        }

        /// <summary>
        /// Always licensed, whatever the trial flag or destination.
        /// </summary>
        public override bool IsLicensed(bool allowTrial, WelmeVio.BA.BackupDestinations.BackupDestination dest)
        {
            return true;
        }
    }
}
