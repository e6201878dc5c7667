namespace WelmeVio.Replicator
{
    /// <summary>
    /// FilesAndFolder covers both kinds; Files and Folders each restrict a rule to one.
    /// </summary>
    public enum Applicability
    {
        Files = 0,
        Folders = 1,
        FilesAndFolder = 2,
        /// <summary>
        /// Files and folders, in compressed-file (zip) backups only.
        /// </summary>
        CompressedFilesBackup = 3,
        /// <summary>
        /// Files and folders on the target a restore writes to (an rsync rule that the transfer
        /// applies to both sides).
        /// </summary>
        Target = 4
    }
}
