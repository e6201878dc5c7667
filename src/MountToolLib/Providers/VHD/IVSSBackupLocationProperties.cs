using System;
using WelmeVio.IO;

namespace MountToolLib.Providers.VHD
{
    /// <summary>
    /// Where a backup kept as a VSS snapshot lies: the snapshot, its device path, the drive it was
    /// taken of and when.
    /// </summary>
    public interface IVSSBackupLocationProperties
    {
        Guid VssSnapshotGuid { get; }
        string DeviceSnapshotPath { get; }
        DriveLetter CurrentSourceDrive { get; }
        DateTime RestorePoint { get; }
    }
}
