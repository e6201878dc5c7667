using WelmeVio.BA.Core;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Replicator;
using WelmeVio.Chunking;

using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Represents a backup manager capable of writing one or more <see cref="Traverser.Traverser"/>s to a cloud container.
    /// </summary>
    public interface ICloudBackupManager : IDisposable
    {
        /// <summary>
        /// Lists the previous backups for this backup container
        /// </summary>
        /// <param name="ignoreParent">If true, ignores parent locator for backup</param>
        /// <returns>IEnumerable<BackupIdentifier> with backups listed according preference</returns>
        /// <remarks>When this is used, InitUsedBackupsRelatedInfo should be called soon afterwards.</remarks>
        Task<IEnumerable<BackupIdentifier>> ListPrevBackupsNewerFirstAndInitRelatedInfo(bool ignoreParent, CancellationToken cancellationToken);

        /// <summary>
        /// Initializes related backup information for selected backups (for prev backups see 'ListPrevBackupsNewerFirstAndInitRelatedInfo' above).
        /// </summary>
        Task InitUsedBackupsRelatedInfo(IList<BackupIdentifier> usedBackups, CancellationToken cancellationToken);

        /// <summary>
        /// Validate that top level object integrity and its related properties.
        /// </summary>
        Task ValidateTopLevelObject(BackupIdentifier backupId, CancellationToken cancellationToken);

        /// <summary>
        /// Validate that all Top Level chunks are expected to be removed.
        /// </summary>
        /// <param name="backups">List of all current backups' identifiers</param>
        /// <returns>TopLevelChunksValidationResult</returns>
        Task<TopLevelChunksValidationResult> ValidateTopLevelChunks(IEnumerable<BackupIdentifier> backups, CancellationToken cancellationToken);

        /// <summary>
        /// Syncs the top-level with cloud to get UnknownValueRangeIds for the root node (using locking mechanism).
        /// </summary>
        Task SyncRootIdWithCloud(CancellationToken cancellationToken, bool extendLock = false, bool topLevelSync = false);

        /// <summary>
        /// Loads the encrypted cloud object (lock file) into a memory stream.
        /// </summary>
        Task LoadCryptObjectStream(CancellationToken cancellationToken, MemoryStream ms);

        /// <summary>
        /// Extend the lock file (crypt object)
        /// </summary>
        Task ExtendLockForCryptObject(CancellationToken cancellationToken);

        /// <summary>
        /// Initializes the cloud backup container (maintains configured record count and initial sequence).
        /// </summary>
        Task InitializeContainer(CancellationToken cancellationToken);

        /// <summary>
        /// Creates a new <see cref="BackupIdentifier">backup</see> in the cloud.
        /// </summary>
        /// <param name="traversers">The <see cref="Traverser.Traverser"/>s which enumerate and read files.</param>
        /// <param name="fileUpdateIdProviders">The collection of IFileUpdateIdProviders indexed by provider ID.</param>
        /// <param name="pathTranslator">The <see cref="Func{T,TResult}"/>, used to translate logical path names.</param>
        /// <param name="pathReverseTranslator">The <see cref="Func{T,TResult}"/>, used to reverse translate logical path names.</param>
        Task CreateBackup(BackupIdentifier backupId, IEnumerable<Traverser.Traverser> traversers, IReadOnlyDictionary<string, IFileUpdateIdProvider> fileUpdateIdProviders,
            Func<Path, Path> pathTranslator, Func<Path, Path> pathReverseTranslator, IDictionary<string, string> backupProperties, CancellationToken cancellationToken);

        /// <summary>
        /// Restores an entire backup.
        /// </summary>
        /// <param name="targetDirectory">The <see cref="Path">target directory</see>, in which to place restored files.</param>
        Task RestoreFullBackup(BackupIdentifier backupId, Path targetDirectory, CancellationToken cancellationToken);

        /// <summary>
        /// Restores the specified items from a backup.
        /// </summary>
        Task RestoreSelected(BackupIdentifier backupId, IEnumerable<RestoreTask> restoreTasks, CancellationToken cancellationToken, Path tempFolderPath);

        /// <summary>
        /// Restore artefacts data for selected backup selected items
        /// </summary>
        Task RestoreArtefactsForSelected(BackupIdentifier backupId, CancellationToken cancellationToken, Path restorePath);

        /// <summary>
        /// Restore VMDs for selected backup selected items
        /// </summary>
        Task RestoreVmdsForSelected(BackupIdentifier backupId, CancellationToken cancellationToken, Path restorePath);

        /// <summary>
        /// Gets all VMDs which are restored via RestoreVmdsForSelected.
        /// </summary>
        List<Path> RestoredVMDs { get; }

        /// <summary>
        /// Local location of backup artefacts that RestoreArtefactsForSelected writes to.
        /// </summary>
        Path BackupArtefactsPath { get; }

        /// <summary>
        /// Local location of the file catalogue used by this manager.
        /// </summary>
        Path BackupCataloguePath { get; }

        /// <summary>
        /// Deletes the specified <see cref="BackupIdentifier"/>.
        /// </summary>
        Task DeleteBackup(BackupIdentifier backupId, CancellationToken cancellationToken);

        /// <summary>
        /// Garbage collects unused chunks from the cloud.
        /// </summary>
        Task GarbageCollect(CancellationToken cancellationToken, TimeSpan timeout, Action<int, int, double, int> fReportStats = null);

        /// <summary>
        /// Lists the specified backups in this cloud backup container.
        /// </summary>
        Task<IEnumerable<BackupIdentifier>> ListBackups(CancellationToken cancellationToken, bool disableLog = false);

        /// <summary>
        /// Deletes vmd folder in cloud container
        /// </summary>
        Task DeleteVmdFolderInContainer(BackupIdentifier backupId, CancellationToken cancellationToken);

        /// <summary>
        /// Upload file to vmd folder into cloud container
        /// </summary>
        Task UploadVmdFile(BackupIdentifier backupId, Path filePath, CancellationToken cancellationToken);

        /// <summary>
        /// Upload file to vmd folder into cloud container with different backup file name
        /// </summary>
        Task UploadVmdFile(BackupIdentifier backupId, Path filePath, string newFileName, CancellationToken cancellationToken);

        /// <summary>
        /// Upload file to extra metadata folder into cloud container
        /// </summary>
        Task UploadFile(Path filePath, CancellationToken cancellationToken, Path virtualPath);

        /// <summary>
        /// Records the start time for backupId; pair it with FinalizeBackupEndTimeAsync once the
        /// backup finishes.
        /// </summary>
        Task InitializeBackupStartTimeAsync(BackupIdentifier backupId, CancellationToken cancellationToken);
        /// <summary>
        /// Records the end time given by the caller for a backup whose start was set through
        /// InitializeBackupStartTimeAsync.
        /// </summary>
        Task FinalizeBackupEndTimeAsync(BackupIdentifier backupId, DateTime endTime, CancellationToken cancellationToken);

        /// <summary>
        /// relativeFilePath is resolved inside the backup's stored files, and downloadLocation is
        /// the local target.
        /// </summary>
        Task DownloadFile(BackupIdentifier backupId, Path relativeFilePath, Path downloadLocation, CancellationToken cancellationToken);


        /// <summary>
        /// Fetches the file catalogue of one backup to cataloguePath; see
        /// CatalogueExistsInContainer to check for it first.
        /// </summary>
        Task DownloadFileCatalogue(BackupIdentifier backupId, Path cataloguePath, CancellationToken cancellationToken);

        /// <summary>
        /// Downloads file catalogues for multiple backups.
        /// </summary>
        Task DownloadFileCatalogues(IEnumerable<BackupIdentifier> backups, string catalogueRootPath);

        /// <summary>
        /// Latest retention date among the backup's objects; data should not be deleted before this
        /// date.
        /// </summary>
        Task<DateTime> GetMaxRetainUntilDateForBackup(BackupIdentifier backupId, CancellationToken cancellationToken);

        /// <summary>
        /// Non-fatal problems are pushed here as they happen instead of being thrown; fatal errors
        /// still fault the returned tasks.
        /// </summary>
        IObservable<WarningException> Warnings { get; }

        /// <summary>
        /// Live transfer statistics for the current operation.
        /// </summary>
        IProgressInfo2 Progress { get; }

        /// <summary>
        /// Names of the chunk objects stored in the container.
        /// </summary>
        Task<IEnumerable<string>> ListChunkObjectNames(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the top-level traverser for a backup
        /// </summary>
        Task<Maybe<Traverser.Traverser>> GetBackupTraverserVolumes(BackupIdentifier backupId,
            CancellationToken cancellationToken);

        /// <summary>
        /// Gets the backup as root traverser including traverser.Metadata
        /// </summary>
        Task<Maybe<Traverser.Traverser>>
            GetBackupTraverserRoot(BackupIdentifier backupId, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the top-level as root traverser.
        /// </summary>
        Task<Traverser.Traverser> TopLevel(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the list of all top-level chunk hashes in the container.
        /// </summary>
        Task<IEnumerable<ChunkHash>> ListTopLevelHashes(CancellationToken cancellationToken);

        /// <summary>
        /// Set all top-level chunks with InSync = true.
        /// IMPORTANT: it should be used only under CloudRedirect, CloudNormalization, and CloudMove scenarios.
        /// </summary>
        Task<bool> SetTopLevelChunksInSync(CancellationToken cancellationToken);

        /// <summary>
        /// Adds all top-level chunks to the top-level chunk bloom filter.
        /// IMPORTANT: it should be used only under CloudRedirect, CloudNormalization, and CloudMove scenarios.
        /// </summary>
        Task AddTopLevelChunksToBloomFilter(CancellationToken cancellationToken);

        /// <summary>
        /// Determines if the specified file is the top-level file with a matching name, and if so return the file's hash.
        /// </summary>
        Task<ChunkHash> GetTopLevelFileHash(BackupIdentifier backupId, Path.Component name, CancellationToken cancellationToken);

        /// <summary>
        /// Takes no cancellation token, so it cannot be cancelled once it has started.
        /// </summary>
        Task SanityTest(BackupIdentifier backupId);

        Task IntegrityTest(CancellationToken cancellationToken);

        /// <summary>
        /// Settable, so changes take effect for operations started after the assignment.
        /// </summary>
        Replicator.Options Options { get; set; }

        Task<bool> CatalogueExistsInContainer(BackupIdentifier id, CancellationToken cancellationToken);

        Task<PropertiesObj> GetBackupProperties(BackupIdentifier backupId, CancellationToken cancellationToken);

        Task<string> GetBackupLabelAsync(BackupIdentifier backupId, CancellationToken cancellationToken);
    }

}
