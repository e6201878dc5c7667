using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// The record of one uploaded volume tree and the path under the backup where it is placed.
    /// </summary>
    internal class CloudFileRecordForVolume
    {
        public CloudFileRecordForVolume(Path backupPath, CloudFileRecord cloudFileRecord)
        {
            BackupPath = backupPath;
            CloudFileRecord = cloudFileRecord;
        }

        public Path BackupPath { get; }

        public CloudFileRecord CloudFileRecord { get; }
    }
}
