using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.Core;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using CloudRestoreTask = WelmeVio.CloudDirectories.RestoreTask;

namespace WelmeVio.BA.CloudCity.Restore
{
    /// <summary>
    /// Restores items of a backup kept in a cloud container: it opens the container of the
    /// destination that wrote the catalogue, unlocks it with the backup's password and has the
    /// backup manager download the selected paths. A dry run (a test restore) downloads and
    /// decrypts everything and writes nothing.
    /// </summary>
    public class CloudCityRestorer : PathBasedRestorer, IDisposable
    {
        private ICloudBackupManager _backupManager;
        private ICloudFileContainerAsync _container;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public CloudCityRestorer(RestoreSelections selections)
            : base(selections, false)
        {
        }

        public event EventHandler ProgressAvailable;

        /// <summary>
        /// The transfer figures of the restore, once the backup manager is open.
        /// </summary>
        public IProgressInfo2 Progress => _backupManager?.Progress;

        /// <summary>
        /// Request limits for this restore only, instead of the destination's own.
        /// </summary>
        public CloudLimiterSettings ExplicitLimiterSettings { get; set; }

        private ICloudDestinationBase CloudDestination => Catalogue.BackupDestination as ICloudDestinationBase;

        /// <summary>
        /// The backup's identifier in the container, as the engine made it from the job, the run's
        /// sequence number (the part of the execution key after the dot) and its start time.
        /// </summary>
        private BackupIdentifier BackupIdentifier
        {
            get
            {
                var executionKey = Catalogue.ExecutionKey ?? string.Empty;
                var dot = executionKey.IndexOf('.');
                var thirdIdComponent = dot >= 0 ? executionKey.Substring(dot + 1) : Catalogue.Label;
                return BackupIdentifierFactory.Create(CloudProperties.ContainerVersion, Catalogue.MachineName, Catalogue.JobID,
                    Catalogue.JobRunTime, Catalogue.JobRunTime, thirdIdComponent);
            }
        }

        private async Task<ICloudBackupManager> GetBackupManagerAsync(CancellationToken cancellationToken)
        {
            if (_backupManager != null)
            {
                return _backupManager;
            }
            var destination = CloudDestination;
            if (destination == null)
            {
                throw new InvalidOperationException("The backup was not made to a cloud destination.");
            }
            _container = ExplicitLimiterSettings != null
                ? await destination.GetContainer(true, ExplicitLimiterSettings, cancellationToken)
                : await destination.GetExistingContainerAsync(true, cancellationToken);
            if (_container == null)
            {
                throw new InvalidOperationException("The cloud container of the backup was not found.");
            }
            var factory = new CloudBackupManagerFactory();
            var options = new WelmeVio.CloudDirectories.Options(OptionsContext.Restore, false, false);
            var manager = await factory.CreateBackupManager(_container, Password.FromMaybe(string.Empty), options, null, false, cancellationToken,
                new CloudSettings(), (ICanGetCloudImmutabilitySettings)destination);
            _backupManager = manager.FromMaybe(null);
            if (_backupManager == null)
            {
                throw new InvalidOperationException("The password does not open the backup.");
            }
            _backupManager.Progress.FileStatsRemoved += (sender, e) =>
            {
                if (e.TransferStats.TransferredFiles > 0)
                {
                    OnFileRestored(e.TransferStats.Path, e.TransferStats.FileInfo.Size);
                }
                ProgressAvailable?.Invoke(this, EventArgs.Empty);
            };
            return _backupManager;
        }

        private T Run<T>(Func<CancellationToken, Task<T>> f)
        {
            return Task.Run(() => f(_cancellation.Token)).GetAwaiter().GetResult();
        }

        public override Traverser.Traverser BackupLocationTraverser
        {
            get
            {
                return Run(async ct =>
                {
                    var manager = await GetBackupManagerAsync(ct);
                    var volumes = await manager.GetBackupTraverserVolumes(BackupIdentifier, ct);
                    if (!volumes.HasValue)
                    {
                        throw new InvalidOperationException($"The backup {BackupIdentifier} is not in the container.");
                    }
                    return volumes.Single();
                });
            }
        }

        protected override bool backupCataloguePathIsTemporary
        {
            get { return false; }
        }

        public override bool TestConnection(out IEnumerable<string> errorDetails)
        {
            try
            {
                var found = Run(async ct => (await (await GetBackupManagerAsync(ct)).GetBackupTraverserRoot(BackupIdentifier, ct)).HasValue);
                errorDetails = found ? Enumerable.Empty<string>() : new[] { $"The backup {BackupIdentifier} is not in the container." };
                return found;
            }
            catch (Exception e)
            {
                LoggingHelper.LogError(e);
                errorDetails = new[] { e.Message };
                return false;
            }
        }

        private Replicator.Options GetReplicatorOptions()
        {
            return new Replicator.Options
            {
                OverWrite = overwriteExistingFiles,
                UpdateOnly = restoreNewerFilesOnly,
                CopyTimeStamps = CopyTimeStamps,
                CopyAttributes = CopyAttributes,
                DryRun = DryRun,
                UseBackupStreams = RestoreNtfsStreams,
                TakeOwnership = TakeOwnership,
            };
        }

        /// <summary>
        /// Each task restores one path of the backup to where the restore destination maps it.
        /// </summary>
        protected override void DoRestore(IVssRestoreManager vssRestoreManager)
        {
            RestoreTasks(Tasks, vssRestoreManager);
        }

        private void RestoreTasks(IEnumerable<PathBasedRestoreTask> tasks, IVssRestoreManager vssRestoreManager)
        {
            var manager = Run(GetBackupManagerAsync);
            manager.Options = GetReplicatorOptions();
            foreach (var task in tasks)
            {
                if (Cancelled)
                {
                    break;
                }
                OnStartTask(task);
                try
                {
                    var restoreTask = new CloudRestoreTask(task.Path, RestorePathFromOriginalPath(task.Path), null);
                    Run(async ct =>
                    {
                        await manager.RestoreSelected(BackupIdentifier, new[] { restoreTask }, ct, null);
                        return Unit.Instance;
                    });
                    OnEndTask(task, Replicator.TreeReplicator.TaskOutcome.Succeeded);
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    LoggingHelper.LogError(e);
                    vssRestoreManager?.SetDirectoryFailed(task.Path);
                    OnError(task.Path, new CloudCityRestoreError(e));
                    OnEndTask(task, Replicator.TreeReplicator.TaskOutcome.Failed);
                }
            }
        }

        /// <summary>
        /// A test restore of the selected files: they are downloaded and decrypted, not written.
        /// </summary>
        public void Verify(VerificationSelections verificationSelections, CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(() => _cancellation.Cancel()))
            {
                DryRun = true;
                var selected = verificationSelections?.FileSelections?.Where(s => s.IsInclude).ToList();
                var tasks = selected == null || selected.Count == 0
                    ? Tasks
                    : selected.Select(s => new CloudCityRestoreTask(Path.FromString(s.Path), s.IsDirectory, this)).ToArray();
                RestoreTasks(tasks, null);
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _backupManager?.Dispose();
            _backupManager = null;
            _cancellation.Dispose();
        }
    }

    /// <summary>
    /// A restore task the cloud could not complete; the message is the cloud's.
    /// </summary>
    [Serializable]
    public class CloudCityRestoreError : RestoreError
    {
        public CloudCityRestoreError(Exception exception)
            : base(exception.Message, exception)
        {
        }

        protected CloudCityRestoreError(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
