/*
 * Presents an intermediate-drive chooser control as a settings tab, passing it the backup job and
 * the VSS writer metadata and returning its validation answers unchanged. Setup gives the child
 * control both values, while UpdateSelections later replaces only the job. A static check decides
 * whether the tab appears at all, based on CSV support, the fixed CSV directory and the engine's
 * Hyper-V selection capability.
 */
using System.Windows.Forms;
using WelmeVio.VSSInterop;
using WelmeVio.BA.BackupJobs;


namespace WelmeVio.BA.IO.ClusterSharedVolume
{
    public partial class HyperVCSVTab : WelmeVio.Windows.Forms.Components.SettingContainer, WelmeVio.Windows.Forms.IHaveHelpLink
    {
        #region Variables
        [WelmeVio.Globalization.LocalizedSetting]
        public static string lsTabName = "Hyper-V CSV options";

        private bool initialized = false;
        private string helpLink = null;
        #endregion


        #region Constructor
        static HyperVCSVTab()
        {
            // The static constructor runs once before the type is first used, so the localized
            // values, lsTabName included, are loaded before any instance localizes its controls.
            WelmeVio.Globalization.LocalizedSettings.Load(typeof(HyperVCSVTab));
        }
        public HyperVCSVTab()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that the child control already exists and can be
            // localized along with the tab.
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(HyperVCSVTab));
        }
        #endregion

        
        #region Property
        public string HelpLink
        {
            get { return helpLink; }
            set { helpLink = value; }
        }
        public bool Initialized
        {
            get { return initialized; }
            set { initialized = value; }
        }
        #endregion


        #region Setup / UI / Utility methods
        public void Setup(BackupJob backupJob, WriterMetadataCollection writerMetadataCollection)
        {
            this.controlChooseIntermediateDriveForCSV.VSSWriterMetadataCollection = writerMetadataCollection;
            this.controlChooseIntermediateDriveForCSV.Job = backupJob;
        }
        public void UpdateUI(WelmeVio.VSSInterop.WriterMetadataCollection writerMetadataCollection)
        {
            this.controlChooseIntermediateDriveForCSV.UpdateUI(writerMetadataCollection);
        }
        public void UpdateSelections(BackupJob backupJob)
        {
            this.controlChooseIntermediateDriveForCSV.Job = backupJob;
        }
        public bool IsValidationRequired(WriterMetadataCollection writerMetadataCollection)
        {
            return controlChooseIntermediateDriveForCSV.IsValidationRequired(writerMetadataCollection);
        }

        public bool CanSkipThisTab(WriterMetadataCollection writerMetadataCollection)
        {
            // The tab can be skipped exactly when the child control reports that no validation is
            // needed for the given metadata.
            return !IsValidationRequired(writerMetadataCollection);
        }

        public bool IsCurrentIntermediateBackupDestinationValid(out string explainWhyNotValid)
        {
            return controlChooseIntermediateDriveForCSV.IsCurrentIntermediateBackupDestinationValid(out explainWhyNotValid);
        }

        public static bool DetermineIfHyperVCSVTabShouldBeDisplayed(BackupJob job)
        {
            // Either missing CSV support or a missing fixed CSV directory hides the tab, whatever
            // the job is.
            if (!WelmeVio.Replicator.ClusterSharedVolume.ClusterSharedVolume.SupportsCSV || !WelmeVio.Replicator.ClusterSharedVolume.ClusterSharedVolume.IsCSVFixedDirExist)
            {
                return false;
            }

            // Important we eventually check job selection for Hyper-V also (too).
            if (job != null && !job.BackupEngine.EngineCapabilities.SupportsSelection(WelmeVio.BA.BackupSelections.SelectionTypeEnum.VSS_HyperV))
            {
                return false;
            }

            // A null job skips the engine capability check, so when CSV is available the tab is
            // shown.
            return true;
        }
        #endregion
    }
}
