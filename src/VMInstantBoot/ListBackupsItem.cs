using System;
using System.Collections.Generic;
using WelmeVio.FileCatalogue.BackupManagement;

namespace VMInstantBoot
{
    /// <summary>
    /// One backup as listed: its catalogue id, machine and job, time, and the InstantBoot data
    /// folders already made from it (named from InstantBootDataFolderPrefix).
    /// </summary>
    public class ListBackupsItem
    {
        public string CatalogueId { get; set; }
        public string MachineJobName { get; set; }
        public string JobFolder { get; set; }
        public DateTime DateTime { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsBMR { get; set; }
        public bool ShowBMR { get; set; }
        public bool IsValid { get; set; }
        public string InstantBootDataFolderPrefix { get; set; }
        public List<InstantBootDataFolder> InstantBootDataFolders { get; set; }

        public bool IsInstantBootDataFoldersNonEmpty => InstantBootDataFolders != null && InstantBootDataFolders.Count > 0;
    }

    /// <summary>
    /// An InstantBoot data folder; an encrypted backup's folder is reached through its mount
    /// (MountedName) while that is there.
    /// </summary>
    public class InstantBootDataFolder
    {
        public string Name { get; set; }
        public string MountedName { get; set; }
        public string Usage { get; set; }
        public bool InUse { get; set; }

        public bool IsMounted => !string.IsNullOrEmpty(MountedName);
        public string FriendlyName => IsMounted ? MountedName : Name;
    }

    /// <summary>
    /// A backup's catalogue summary and its artefacts (volumes, job, revision).
    /// </summary>
    public class BackupInfo
    {
        public BackupSummary Summary { get; set; }
        public LazarusBackupConfig.BackupArtefacts Artefacts { get; set; }
    }
}
