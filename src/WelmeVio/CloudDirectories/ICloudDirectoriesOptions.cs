/*
 * Option interfaces grouped under a context value. General settings cover temporary files, reparse
 * points, NTFS attributes and verification scope. Internal limits cover open files, directory
 * width, concurrent tasks, uploads, downloads, buffer size and errors.
 */
using WelmeVio.BA.BackupVerification;
using WelmeVio.Traverser;
using System.Collections.Generic;

namespace WelmeVio.CloudDirectories
{
    public interface ICloudDirectoriesOptions
    {
        OptionsContext Context { get; }
        IGeneralOptions GeneralOptions { get; }
        IInternalOptions InternalOptions { get; }
    }

    /// <summary>
    /// Values are explicit, 0 to 3. Default is zero, so an uninitialised OptionsContext field reads
    /// as Default.
    /// </summary>
    public enum OptionsContext : int
    {
        Default = 0,
        Backup = 1,
        Restore = 2,
        Destination = 3
    }

    public interface IGeneralOptions
    {
        bool CleanupTemporaryFiles { get; }
        Path TemporaryDirectoryPath { get; }
        bool BackupReparsePoints { get; }
        bool CopyNTFSAttributes { get; }
        IEnumerable<IBackupVerificationScope> VerificationScope { get; }
    }

    /// <summary>
    /// Unlike the other two interfaces, every member here has a setter, so implementations must let
    /// these limits change after the object is created.
    /// </summary>
    public interface IInternalOptions
    {

        int MaxOpenFiles { get; set; }
        int MaxDirectoryWidth { get; set; }

        int MaxFileConcurrentTasks { get; set; }
        int MaxFileNonCompactChunkUploadTasks { get; set; }
        int MaxFileNonCompactChunkSyncTasks { get; set; }

        int MaxParallelUploads { get; set; }
        int MaxDownloadQueue { get; set; }
        int MaxParallelDownloads { get; set; }

        int CopyToBufferSize { get; set; }
        int MaxErrors { get; set; }
    }
}
