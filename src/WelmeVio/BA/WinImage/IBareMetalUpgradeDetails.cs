namespace WelmeVio.BA.WinImage
{
    /// <summary>
    /// One job shown in the bare-metal upgrade prompt: the job, where it backs up, the critical
    /// volumes it misses and how much bigger its backups would get, in megabytes.
    /// </summary>
    public interface IBareMetalUpgradeDetails
    {
        string JobName { get; set; }
        string BackupDestination { get; set; }
        string[] Volumes { get; set; }
        long EstimatedBackupSizeIncreaseInMegaBytes { get; set; }
    }
}
