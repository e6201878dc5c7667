/*
 * Works out whether system image backup jobs can be switched to bare-metal backup, and switches
 * them. One shared instance, built by the static constructor, persists only the flag recording
 * that the upgrade was done. Callers pick eligible jobs with GetJobsToUpgrade. CheckUpgrade then
 * switches the jobs that need no user decision and returns details for the rest, and
 * SetBareMetalUpgradePerformedFlag records completion. Volume facts come from InfoProvider and are
 * computed once by GetCriticalVolumeUpgradeInfo into shared fields, which every check reads until
 * Clear resets them.
 */
using System;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.BA.WinImage;
using WelmeVio.ErrorHandling;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    [Serializable]
    [ClassSetting(ClassSectionType.Group)]
    public class BareMetalUpgrade : SettingsBase
    {
        #region IBareMetalUpgradeInfoProvider interface and its default implementation

        /// <summary>
        /// Supplies the disk and volume facts the checks rely on; the InfoProvider setter lets
        /// another implementation replace the default one.
        /// </summary>
        public interface IBareMetalUpgradeInfoProvider
        {
            UInt64 GetDiskUsedSpace(String volume);

            void GetSystemPartitionDetails(out bool isEFI, out String volume, out bool isBoot);

            WelmeVio.IO.DriveLetter GetWindowsDrive();

            Boolean IsNTFS(string volumePath);

            String GetVolumeLabel(string volumePath);

            String[] GetVolumes();
        }

        /// <summary>
        /// Passes every call straight through to the Drive and Volume helpers without caching
        /// anything.
        /// </summary>
        internal class DefaultInfoProvider : IBareMetalUpgradeInfoProvider
        {
            public UInt64 GetDiskUsedSpace(String volume)
            {
                return WelmeVio.IO.Drive.GetDiskUsedSpace(volume);
            }

            public void GetSystemPartitionDetails(out bool isEFI, out String volume, out bool isBoot)
            {
                // The partition structure the helper fills is thrown away; only the three out
                // values reach the caller.
                Volume.PARTITION_INFORMATION_EX details = new Volume.PARTITION_INFORMATION_EX();

                Volume.GetSystemPartitionDetails(out isEFI, out volume, out isBoot, ref details);
            }

            public DriveLetter GetWindowsDrive()
            {
                return Volume.GetWindowsDrive();
            }

            public Boolean IsNTFS(string volumePath)
            {
                return Volume.IsServerFileSystemOnVolume(volumePath);
            }

            public String GetVolumeLabel(string volumePath)
            {
                return Volume.GetVolumeLabel(volumePath);
            }

            public String[] GetVolumes()
            {
                return Volume.GetVolumes();
            }
        }
        #endregion

        /// <summary>
        /// Persisted setting; once true, the job-list CheckUpgrade returns an empty list without
        /// looking at any job.
        /// </summary>
        [Setting]
        private bool bareMetalUpgradePerformed = false;

        public bool BareMetalUpgradePerformed
        {
            get { return bareMetalUpgradePerformed; }
            set
            {
                bareMetalUpgradePerformed = value;
                // Every assignment writes the settings of this object to storage, even when the
                // value does not change.
                SaveSettings();
            }
        }

        /// <summary>
        /// True only while the static constructor runs, so a call to Instance made from inside
        /// LoadSettings throws instead of returning a null instance.
        /// </summary>
        private static bool isInitializing = false;
        private static readonly BareMetalUpgrade instance;

        /// <summary>
        /// Volatile so that the unlocked first check in GetCriticalVolumeUpgradeInfo sees the write
        /// made under the lock by another thread.
        /// </summary>
        private volatile Boolean _criticalVolumeUpgradeInfoFetched = false;
        private readonly Object _criticalVolumeUpgradeInfoLock = new Object();
        /// <summary>
        /// Maps each critical drive letter to its used bytes; 0 means not measured yet, and
        /// GetCriticalDriveUsedSpace fills the value on first request.
        /// </summary>
        private Dictionary<WelmeVio.IO.DriveLetter, UInt64> _criticalVolumesDict = new Dictionary<DriveLetter, ulong>();

        /// <summary>
        /// Both flags stay false when the critical volume set was null or empty at the first fetch,
        /// because the helper returns before setting them.
        /// </summary>
        private bool _bareMetalPossible = false;
        private bool _easyAutoUpgrade = false;

        private BareMetalUpgrade()
        {
            LoadSettings();
        }

        public BareMetalUpgrade(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The finally clears the reentrancy flag even when loading settings throws during type
        /// initialization.
        /// </summary>
        static BareMetalUpgrade()
        {
            isInitializing = true;
            try
            {
                instance = new BareMetalUpgrade();
            }
            finally
            {
                isInitializing = false;
            }
        }

        public static BareMetalUpgrade Instance
        {
            get
            {
                if (isInitializing == true)
                    throw new SingletonReentrancyException(typeof(BareMetalUpgrade));

                return instance;
            }
        }

        /// <summary>
        /// NOTE: This method should always be called when 'XP version' is upgraded to a newer version.
        /// </summary>
        public void SetBareMetalUpgradePerformedFlag(IList<BackupJob> jobsToUpgrade,
            bool actuallyPerformUpgrade, Action<BackupJob> saveJob)
        {
            // With actuallyPerformUpgrade false the jobs are left untouched, but the flag is still
            // set, so later CheckUpgrade calls return nothing.
            if (actuallyPerformUpgrade)
            {
                foreach (BackupJob job in jobsToUpgrade)
                {
                    // The cast relies on the jobs having come from GetJobsToUpgrade, which admits
                    // only WinImage selections.
                    WinImageEngineSelectionsCollection selections = (WinImageEngineSelectionsCollection)job.Selections;
                    if (selections.SystemSelections.BareMetal == false)
                    {
                        selections.SystemSelections.BareMetal = true;
                        saveJob(job);
                    }
                }
            }

            BareMetalUpgradePerformed = true;
        }

        /// <summary>
        /// NOTE: This method should always be called when 'XP version' is upgraded to a newer version.
        /// </summary>
        public IList<BackupJob> GetJobsToUpgrade(BackupJob[] jobs)
        {
            // A job qualifies when it uses the WinImage engine, has no bare-metal selection yet
            // and selects the Windows drive root itself, e.g. C:\ but not only C:\Users.
            return new List<BackupJob>(jobs).FindAll(job => IsImagingJobForSystemDriveWithNoBareMetal(job));
        }

        public List<IBareMetalUpgradeDetails> CheckUpgrade(BareMetalRequiredVolumes criticalVolumes,
            IList<BackupJob> jobsToUpgrade, Action<BackupJob> saveJob)
        {
            List<IBareMetalUpgradeDetails> toShow = new List<IBareMetalUpgradeDetails>();

            // When there are no critical volumes the method returns early but leaves the flag
            // false, so the check runs again next time.
            if (BareMetalUpgradePerformed || criticalVolumes == null || criticalVolumes.IsEmpty)
                return toShow;

            // With no jobs the upgrade is recorded at once; when jobs exist this method never sets
            // the flag and leaves that to SetBareMetalUpgradePerformedFlag.
            if (jobsToUpgrade == null || jobsToUpgrade.Count == 0)
            {
                BareMetalUpgradePerformed = true;
                return toShow;
            }

            foreach (BackupJob currJob in jobsToUpgrade)
            {
                WinImageEngineSelectionsCollection selections = (WinImageEngineSelectionsCollection)currJob.Selections;
                bool upgradeAutomatically;

                List<String> missingCriticalVolumes;
                UInt64 possibleSizeIncrease = 0;

                CheckSelectionsCriticality(criticalVolumes, selections.EstimatedSourceVolumes,
                        out upgradeAutomatically, out missingCriticalVolumes, out possibleSizeIncrease);

                // Jobs that need no extra volumes, or all jobs when easy upgrade holds, are
                // switched and saved here; only the others are returned for display.
                if (upgradeAutomatically)
                {
                    selections.SystemSelections.BareMetal = true;
                    saveJob(currJob);
                }
                else
                {
                    IBareMetalUpgradeDetails details = new BareMetalUpgradeDetails();
                    details.JobName = currJob.Name;
                    details.BackupDestination = currJob.Destination.UI_DescriptionShort;
                    details.Volumes = missingCriticalVolumes.ToArray();
                    // Converts bytes to whole megabytes, truncating: 5,767,168 bytes (5.5 MB)
                    // becomes 5.
                    details.EstimatedBackupSizeIncreaseInMegaBytes = (Int64)(((double)possibleSizeIncrease) / (1024 * 1024));

                    toShow.Add(details);
                }
            }

            return toShow;
        }

        private void CheckSelectionsCriticality(BareMetalRequiredVolumes criticalVolumes,
            string[] sourcePaths, out bool upgradeAutomatically, out List<string> missingCriticalVolumes, out UInt64 possibleSizeIncrease)
        {
            // Shared results are computed on first use only, so later calls reuse them even when a
            // different criticalVolumes is passed.
            GetCriticalVolumeUpgradeInfo(criticalVolumes);
            // When easy upgrade holds, no per-drive check runs and the missing list and size stay
            // empty.
            upgradeAutomatically = _easyAutoUpgrade;

            missingCriticalVolumes = new List<string>();
            possibleSizeIncrease = 0;
            if (upgradeAutomatically == false)
            {
                // The keys are copied into a list because GetCriticalDriveUsedSpace writes into
                // the dictionary while the loop runs.
                foreach (DriveLetter currCritical in new List<DriveLetter>(_criticalVolumesDict.Keys))
                {
                    // Uncovered drives add their used space, e.g. D: with 2 GB used adds
                    // 2,147,483,648 bytes to possibleSizeIncrease.
                    if (IsDriveFullySelected(sourcePaths, currCritical) == false)
                    {
                        missingCriticalVolumes.Add(currCritical.Drive);
                        possibleSizeIncrease += GetCriticalDriveUsedSpace(criticalVolumes, currCritical);
                    }
                }

                // A job that already covers every critical drive is upgraded without asking.
                if (missingCriticalVolumes.Count == 0)
                    upgradeAutomatically = true;
            }
        }

        public void CheckUpgrade(BareMetalRequiredVolumes criticalVolumes,
            string[] sourcePaths, out bool upgradeRequired, out bool automaticallyUpgrade)
        {
            upgradeRequired = false;
            automaticallyUpgrade = false;

            // Upgrade matters only when the Windows drive root is selected; otherwise both outputs
            // stay false and no critical-volume info is computed.
            if (IsSystemDriveFullySelected(sourcePaths))
            {
                upgradeRequired = true;

                List<string> missingCriticalVolumes;
                UInt64 possibleSizeIncrease = 0;

                // The missing volumes and size are discarded; this overload tells the caller only
                // whether the switch can be automatic.
                CheckSelectionsCriticality(criticalVolumes, sourcePaths,
                    out automaticallyUpgrade, out missingCriticalVolumes, out possibleSizeIncrease);
            }
        }

        public bool IsBareMetalPossible(BareMetalRequiredVolumes criticalVolumes)
        {
            GetCriticalVolumeUpgradeInfo(criticalVolumes);
            // Reflects the first fetch; Clear must run before volumes that changed are evaluated
            // again.
            return _bareMetalPossible;
        }

        public void Clear()
        {
            // Resetting the provider too means the next fetch uses DefaultInfoProvider unless a
            // provider is assigned again first.
            _criticalVolumeUpgradeInfoFetched = false;
            InfoProvider = null;
        }

        private int GetNumberOfNotNTFSVolumes(BareMetalRequiredVolumes criticalVolumesRequiredForBareMetal, Path efiVolume)
        {
            int number = 0;

            // Any nonzero count from this loop makes bare metal impossible in the helper.
            foreach (Path path in criticalVolumesRequiredForBareMetal.RecognizedIds)
            {
                // The EFI volume is not counted as a non-NTFS volume.
                if (Path.AreVolumeRootsEqual(path, efiVolume) == false)
                {
                    if (InfoProvider.IsNTFS(path.NormalPath) == false)
                        number++;
                }
            }

            return number;
        }

        private void GetCriticalVolumeUpgradeInfo(BareMetalRequiredVolumes criticalVolumes)
        {
            // double-check locking (optimized)
            if (_criticalVolumeUpgradeInfoFetched) return;
            lock (_criticalVolumeUpgradeInfoLock)
            {
                // Checked again under the lock so that two threads arriving together compute the
                // results only once.
                if (_criticalVolumeUpgradeInfoFetched) return;

                GetCriticalVolumeUpgradeInfoHelper(criticalVolumes);

                // Set even when the helper returned early for empty volumes; if the helper throws,
                // the flag stays false and the next call retries.
                _criticalVolumeUpgradeInfoFetched = true;
            }
        }

        private void GetCriticalVolumeUpgradeInfoHelper(BareMetalRequiredVolumes criticalVolumes)
        {
            if (criticalVolumes == null || criticalVolumes.IsEmpty)
                return;

            bool isEFI;
            string efiVolume;
            bool isBoot;

            // isOsNTFS and osUsedSize below are both read from the system partition volume
            // returned here.
            InfoProvider.GetSystemPartitionDetails(out isEFI, out efiVolume, out isBoot);
            bool isOsNTFS = false;

            UInt64 osUsedSize = 0;

            // When no system partition volume is reported, isOsNTFS stays false, so bare metal is
            // then possible only when isEFI is true.
            if (String.IsNullOrEmpty(efiVolume) == false)
            {
                isOsNTFS = InfoProvider.IsNTFS(efiVolume);
                osUsedSize = InfoProvider.GetDiskUsedSpace(efiVolume);
            }

            bool noEfiVolume = !isBoot;
            var systemVolumesCount = noEfiVolume ? 2 : 1; // os and efi is one hardware drive? good. if not, one more drive is expected

            // Example: isBoot false gives systemVolumesCount 2, so 3 critical volumes count as an
            // additional one and block easy upgrade; with isBoot true, 2 already do.
            bool hasAnAdditionalSystemVolume = criticalVolumes.Count > systemVolumesCount;  // there are more than 1 or 2 drives critical

            // On EFI systems the EFI partition is passed so that it is left out of the non-NTFS
            // count; otherwise Path.Empty is passed.
            int notNTFSVolumes = GetNumberOfNotNTFSVolumes(criticalVolumes, (isEFI ? Path.GetVolumeGuidOrDefault(efiVolume) : Path.Empty));

            _bareMetalPossible = (isEFI || isOsNTFS) && notNTFSVolumes == 0;

            _easyAutoUpgrade = _bareMetalPossible && hasAnAdditionalSystemVolume == false;
            UInt64 maxLimit = 0xC800000; // 200*1048576 ~= 200 MB
            // for Vista and later 'noEfi and 200mb OS + private + recovery volume'
            bool isOsRatherBig = noEfiVolume && osUsedSize > maxLimit;
            // Example: with no EFI volume and 300 MB used on the system partition, usage exceeds
            // 209,715,200 bytes, so the jobs are returned to the user instead of being switched
            // silently.
            if (_easyAutoUpgrade && isOsRatherBig)
                _easyAutoUpgrade = false;

            // A new dictionary replaces the old one, so earlier used-space values are dropped; a
            // duplicate letter is added only once, with 0 meaning not measured.
            _criticalVolumesDict = new Dictionary<DriveLetter, UInt64>();

            foreach (DriveLetter letter in criticalVolumes.RecognizedLetters)
            {
                if (_criticalVolumesDict.ContainsKey(letter) == false)
                    _criticalVolumesDict.Add(letter, 0);
            }
        }

        private UInt64 GetCriticalDriveUsedSpace(BareMetalRequiredVolumes criticalVolumes, WelmeVio.IO.DriveLetter drive)
        {
            GetCriticalVolumeUpgradeInfo(criticalVolumes);

            // A drive that really reports 0 bytes used is queried again on every call; a letter
            // outside the critical set makes the indexer throw.
            if (_criticalVolumesDict[drive] == 0)
            {
                _criticalVolumesDict[drive] = InfoProvider.GetDiskUsedSpace(drive.Path);
            }

            return _criticalVolumesDict[drive];
        }

        public IBareMetalUpgradeInfoProvider InfoProvider
        {
            internal get
            {
                // Without an assigned provider, each access creates a new DefaultInfoProvider;
                // that class holds no state, so results do not differ between instances.
                if (infoProvider == null)
                    return new DefaultInfoProvider();
                else
                    return infoProvider;
            }
            set
            {
                infoProvider = value;
            }
        }

        private IBareMetalUpgradeInfoProvider infoProvider;

        private bool IsImagingJobForSystemDriveWithNoBareMetal(BackupJob job)
        {
            // Jobs of other engines and jobs without WinImage selections are never upgrade
            // candidates.
            if (job == null || job.BackupEngine == null || job.BackupEngine.BackupEngineType != BackupEngineType.WinImageEngine)
                return false;

            if (job.Selections == null || (job.Selections is WinImageEngineSelectionsCollection) == false)
                return false;

            WinImageEngineSelectionsCollection selections = (WinImageEngineSelectionsCollection)job.Selections;

            if (selections.SystemSelections.BareMetal)
                return false;

            return IsSystemDriveFullySelected(selections.EstimatedSourceVolumes);
        }

        private bool IsSystemDriveFullySelected(string[] sourcePaths)
        {
            DriveLetter windowsDrive = InfoProvider.GetWindowsDrive();

            return IsDriveFullySelected(sourcePaths, windowsDrive);
        }

        private bool IsDriveFullySelected(string[] sourcePaths, DriveLetter driveLetter)
        {
            // Only a source path equal to the drive root counts; e.g. sources {"C:\Windows"} do
            // not select C:.
            Path driveRoot = Path.FromDriveLetter(driveLetter, true);

            foreach (var path in sourcePaths)
            {
                if (driveRoot == Path.FromString(path))
                    return true;
            }

            return false;
        }
    }
}
