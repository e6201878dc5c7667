/*
 * Base for controllers that edit a job's system recovery type: bare metal, ASR, system state or
 * data only. SetUpForJob must run first; it binds the job, takes the job's SystemSelections and
 * caches the Hyper-V result. Bare metal answers come from the BareMetalVolumesInfo singleton. The
 * required volume set decides which drives are forced into the selection. Once the cannot-be-used
 * reason is set, a handler registered when BackupBareMetalChanged gains a subscriber turns bare
 * metal off.
 */
using System;
using System.Windows.Forms;

using WelmeVio.BA.BackupSelections;
using WelmeVio.IO;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Software;
using WelmeVio.SupportedApplications;
using WelmeVio.BA.IO.HyperVGuest;
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.Traverser;
using WelmeVio.BA.Helpers;

namespace WelmeVio.BA.IO.RecoveryType
{
    public abstract class SystemSelectionsController : ISystemSelectionsCollection
    {
        public abstract SystemSelections SystemSelections
        {
            get;
            set;
        }

        public BackupJob BackupJob
        {
            get { return backupJob; }
        }

        public bool IsHyperV
        {
            get { return isHyperV; }
        }

        public bool HighlightHyperV
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the shared reason without waiting, so it may be null until the producer has set
        /// it; BareMetalCannotBeUsed treats null and empty alike as usable.
        /// </summary>
        public string BareMetalCannotBeUsedReason
        {
            get { return BareMetalVolumesInfo.Instance.BareMetalCannotBeUsedReason.Value; }
        }

        public bool BareMetalCannotBeUsed
        {
            get { return !String.IsNullOrEmpty(BareMetalCannotBeUsedReason); }
        }

        /// <summary>
        /// Requires a job, engine support for bare metal selection and WbadminHelper reporting
        /// installed, checked in that order.
        /// </summary>
        public bool BareMetalAvailable
        {
            get
            {
                if (BackupJob == null) return false;
                if (!BackupJob.BackupEngine.EngineCapabilities.SupportsSelection(SelectionTypeEnum.System_BareMetal)) return false;
                return WbadminHelper.IsInstalled();
            }
        }

        public BareMetalRequiredVolumes BareMetalRequiredVolumes
        {
            get { return BareMetalVolumesInfo.Instance.BareMetalRequiredVolumes.Value; }
        }

        [LocalizedSetting]
        protected static string lsRequiredByBareMetal = "- Required for system recovery (BMR)";

        [LocalizedSetting]
        [LocalizedSettingVerification(2, new string[] { })]
        private static string lsMessageAboutDisablingBAAddon = "To back up {0}, the {1} must be enabled as the open file snapshot manager.\n\n" + "The {1} is enabled instead of Advanced Open Files Add-on.";

        [LocalizedSetting]
        public static string lsVSS = "Microsoft Volume Shadow Copy Service";

        [LocalizedSetting]
        public static string lsFeatureName_BareMetal = "Bare metal";

        [LocalizedSetting]
        public static string lsFeatureName_ASR = "ASR (Automated System Recovery)";

        [LocalizedSetting]
        public static string lsFeatureName_SystemState = "System state";

        static SystemSelectionsController()
        {
            LocalizedSettings.Load(typeof(SystemSelectionsController));
        }

        public bool ConfirmVssSelected(string featureName)
        {
            // Without a job or its open file options, VSS cannot be confirmed, so false is
            // returned.
            if (BackupJob == null || BackupJob.OpenFileOptions == null)
            {
                return false;
            }

            // A job already using VSS, or a system where Is2000 is set, needs no change.
            if (BackupJob.OpenFileOptions.OFM == OpenFileManagerType.VSS || WindowsInfo.Instance.Is2000)
            {
                return true;
            }

            // User must enable VSS from this page
            if (OpenFileManagerType.BSM == BackupJob.OpenFileOptions.OFM)
            {
                string msg = string.Format(lsMessageAboutDisablingBAAddon, featureName, lsVSS);
                MessageBox.Show(msg, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Any other manager type is replaced by VSS, but only BSM gets the warning; the method
            // then reports VSS as selected.
            BackupJob.OpenFileOptions.OFM = OpenFileManagerType.VSS;
            return true;
        }

        public virtual void SetUpForJob(BackupJob backupJob)
        {
            // The job is stored before the Hyper-V check. The selections must implement
            // ISystemSelectionsCollection or the cast throws. isHyperV is computed only here and
            // not refreshed later.
            this.backupJob = backupJob;
            SystemSelections = ((ISystemSelectionsCollection)backupJob.Selections).SystemSelections;
            isHyperV = HyperVUtils.CheckIfEngineSupportsVSSBackupAndHypeVRoleIsInstalled(backupJob);
        }

        public bool IsDriveBelongsToAllCritical(string drivePath, string volume)
        {
            if (String.IsNullOrEmpty(drivePath) && String.IsNullOrEmpty(volume))
            {
                return false;
            }

            BareMetalRequiredVolumes bmRequiredVolumes = BareMetalRequiredVolumes;
            // While the required volume set is empty, no drive counts as critical.
            if (bmRequiredVolumes.IsEmpty)
            {
                return false;
            }

            // A short drive path such as "D:" or "D:\" is matched by its letter against the
            // recognized mapped volumes. Otherwise, or when no letter matches, the volume name is
            // checked against the recognized ids.
            if (!String.IsNullOrEmpty(drivePath) && drivePath.Length <= 3 && drivePath[1] == ':')
            {
                DriveLetter isDriveLetter = new DriveLetter(drivePath[0]);
                foreach (DriveLetter recognized in bmRequiredVolumes.RecognizedLetters)
                {
                    if (recognized == isDriveLetter)
                    {
                        return true;
                    }
                }
            }

            // Contains returns false for a null, blank or network volume.
            return bmRequiredVolumes.Contains(volume);
        }

        public virtual bool IsDriveForcedSelected(string drivePath, string volume, out string whoRequiresSelection)
        {
            whoRequiresSelection = String.Empty;
            // Drives are forced only while bare metal is selected; otherwise whoRequiresSelection
            // stays empty.
            bool bareMetal = SystemSelections.BareMetal;

            // selection drives which are critical for system
            if (bareMetal && IsDriveBelongsToAllCritical(drivePath, volume))
            {
                whoRequiresSelection = lsRequiredByBareMetal;
                return true;
            }

            return false;
        }

        public bool BackupBareMetal
        {
            get { return SystemSelections.BareMetal; }

            // Every assignment raises BackupBareMetalChanged, even when the value does not change.
            set
            {
                SystemSelections.BareMetal = value;
                OnBackupBareMetalChanged();
            }
        }

        public bool BackupBareMetalOptionAvailable
        {
            get
            {
                if (BackupJob == null || BackupJob.BackupEngine == null)
                {
                    return false;
                }

                // HighlightHyperV is always false, so this depends only on the engine capability.
                return BackupJob.BackupEngine.EngineCapabilities.SupportsSelection(SelectionTypeEnum.System_BareMetal) && !HighlightHyperV;
            }
        }

        public event EventHandler BackupBareMetalChanged
        {
            add
            {
                _backupBareMetalChanged += value;
                // Each subscription also registers this controller's handler with the shared
                // reason, and delegate equality keeps only one queued copy per controller. If the
                // reason is already set, the handler runs during this add and may clear
                // BackupBareMetal.
                BareMetalVolumesInfo.Instance.BareMetalCannotBeUsedReason.RaiseOrAddHandlerOnce(this.OnBareMetalCannotBeUsedChanged);
            }
            remove { _backupBareMetalChanged -= value; }
        }
        private event EventHandler _backupBareMetalChanged;

        public void OnBackupBareMetalChanged()
        {
            var handler = _backupBareMetalChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Runs on the thread that set the reason, or on the subscribing thread if the reason was
        /// already set. Clearing BackupBareMetal raises BackupBareMetalChanged again.
        /// </summary>
        private void OnBareMetalCannotBeUsedChanged()
        {
            if (BackupBareMetal && BareMetalCannotBeUsed)
            {
                BackupBareMetal = false;
            }
        }

        /// <summary>
        /// Raised when a recovery type or a system node changes the system selections.
        /// </summary>
        public event EventHandler SystemSelectionsChanged;

        public void OnSystemSelectionsChanged()
        {
            var handler = SystemSelectionsChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        // The recovery types are exclusive: each one sets its own flag and clears the others.
        public void SetBareMetal()
        {
            SetRecoveryType(true, false, false);
        }

        public void SetASR()
        {
            SetRecoveryType(false, true, false);
        }

        public void SetSystemState()
        {
            SetRecoveryType(false, false, true);
        }

        public void SetDataOnly()
        {
            SetRecoveryType(false, false, false);
        }

        /// <summary>
        /// ASR and SystemState are written directly, but bare metal goes through BackupBareMetal,
        /// so BackupBareMetalChanged fires before SystemSelectionsChanged. For example, SetASR
        /// leaves ASR true, SystemState false and BareMetal false, and raises both events.
        /// </summary>
        private void SetRecoveryType(bool bareMetal, bool asr, bool systemState)
        {
            SystemSelections.ASR = asr;
            SystemSelections.SystemState = systemState;
            BackupBareMetal = bareMetal;
            OnSystemSelectionsChanged();
        }

        // objects
        private bool isHyperV;
        private BackupJob backupJob;
    }
}
