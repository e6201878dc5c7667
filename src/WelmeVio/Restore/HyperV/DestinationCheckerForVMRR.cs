/*
 * Refuses a backup destination whose volume holds the mount source of a rapidly recovered guest.
 * The check looks at every mounted drive of every guest listed in VMRRManager.Default.Settings and
 * compares volume roots with the destination's concurrency path. On the first match it adds a
 * critical DestinationCheckFailed condition to the section and returns true. If nothing matches,
 * it returns false and adds nothing.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.Traverser;

namespace WelmeVio.Restore.HyperV
{
    public static class DestinationCheckerForVMRR
    {
        /// <summary>
        /// Placeholder {0} receives the destination's logical concurrency path and {1} receives the
        /// recovered guest's new name.
        /// </summary>
        [LocalizedSettingVerification(2)]
        [LocalizedSetting]
        static string lsErrorMessageDetails = "Backup destination {0} is currently hosting rapidly recovered guest '{1}'.";

        static DestinationCheckerForVMRR()
        {
            LocalizedSettings.Load(typeof(DestinationCheckerForVMRR));
        }

        /// <summary>
        /// Only VolumeRoot is compared, so any two paths on the same volume match even when the
        /// folders differ. The loops stop at the first match, so at most one condition is added per
        /// call.
        /// </summary>
        public static bool CheckDestinationForRapidRecoveredVM(BackupDestination backupDestination, DestinationCheckSection destinationCheckSection)
        {
            Path concurrencyPath = Path.FromString(backupDestination.ConcurrencyPath);

            foreach (RapidlyRecoveredGuestInfo rrgi in VMRRManager.Default.Settings.RecoveredGuests)
            {
                foreach (MountToolLib.IMountableDrive md in rrgi.MountService.CurrentMountList)
                {
                    Path mountSourcePath = Path.FromString(md.SourcePath);

                    if (mountSourcePath.VolumeRoot == concurrencyPath.VolumeRoot)
                    {
                        // The message names the guest by its new name, not its original one.
                        string errorDetails = StringHelper.FormatWith(lsErrorMessageDetails, concurrencyPath.LogicalPath, rrgi.NewGuestName);

                        BackupCondition backupCondition = new BackupCondition(
                            BackupConditionSeverity.Critical,
                            BackupConditionEnum.DestinationCheckFailed,
                            errorDetails,
                            typeof(DestinationCheckerForVMRR).Name);

                        destinationCheckSection.AddCondition(backupCondition);

                        return true;
                    }
                }
            }
            return false;
        }
    }
}
