/*
 * Plain holder implementing IBareMetalUpgradeDetails. Each property reads and writes its own
 * backing field with no checks, so values may be null, and the Volumes setter keeps the array
 * reference it is given.
 */
namespace WelmeVio.BA.WinImage
{
    public class BareMetalUpgradeDetails : IBareMetalUpgradeDetails
    {
        private string jobName;
        public string JobName { get { return jobName; } set { jobName = value; } }

        private string backupDestination;
        public string BackupDestination { get { return backupDestination; } set { backupDestination = value; } }

        private string[] volumes;
        public string[] Volumes { get { return volumes; } set { volumes = value; } }

        private long estimatedBackupSizeIncreaseInMegaBytes;
        public long EstimatedBackupSizeIncreaseInMegaBytes { get { return estimatedBackupSizeIncreaseInMegaBytes; } set { estimatedBackupSizeIncreaseInMegaBytes = value; } }
    }
}
