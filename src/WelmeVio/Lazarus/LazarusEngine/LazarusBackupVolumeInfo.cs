using System;
using WelmeVio.Traverser;
using MountToolLib;

namespace WelmeVio.Lazarus.LazarusEngine
{
    public class LazarusBackupVolumeInfo
    {
        public Guid Id;
        public Path OriginalVolumeRoot;
        public string VolumeBackupFilePath;
        public IMountableDrive MountableVolumeBackup;

        // this is the mounting point for MountableVolumeBackup - the path will look like <dest dir>\file.hybd\0001
        public Path MountPoint;

        public LazarusBackupVolumeInfo(Guid volumeId)
        {
            this.Id = volumeId;
            this.MountPoint = Path.Empty;
        }
    }
}
