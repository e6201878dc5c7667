using System;
using System.Collections.Generic;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.Restore.RestoreObjects.Checks;
using WelmeVio.FileCatalogue;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Traverser;
using static WelmeVio.Replicator.TreeReplicator;

namespace WelmeVio.BA.Restore.RestoreObjects
{
    /// <summary>
    /// A restore the console runs and watches: one backup job's restore (RestoreObject) or several
    /// run in turn (RestoreObjects).
    /// </summary>
    public interface IRestoreObject : IProvideRestoreDestinationControls, IProvideRestoreOptionsControl
    {
        event EventHandler<RestorerChangedEventArgs> RestorerChanged;
        event WelmeVio.Activities.ProgressEventHandler progressUpdate;
        event Action<RestoreTask> startTask;
        event Action<RestoreTask, TaskOutcome> endTask;
        event Action<Path, ulong> fileRestored;
        event Action<Path, RestoreError> fileRestoreFailed;
        event Action<Path, ulong> fileRestoring;
        event Action<ulong> restoringOngoing;
        event Action<ulong> downloadOngoing;
        event EventHandler runWorkerCompleted;
        event CheckFailedEventHandler checkFailed;
        event EventHandler<ReportEventArgs> reportItem;
        event ZipRestorer.ChangeMediumHandler ChangeOfMediumRequired;
        event EventHandler<MailboxMatcherEventArgs> MailboxMatcherEvent;

        TaskOutcome Result { get; }
        bool RebootRequired { get; }
        IRestoreDestination AlternateDestination { get; set; }
        string AlternateBackupPath { get; set; }
        IBackupDestinationForFileCatalogues AlternateBackupLocation { get; set; }
        IBackupDestinationForFileCatalogues OriginalBackupLocation { get; }
        string[] DriveLetters { get; }
        string DestinationString { get; }
        string JobName { get; }
        string ComputerName { get; }

        void Abort();
        void Restore();
        void RestoreAsync();
        List<RestoreTask> GetTasks();
        ulong GetRestoreSize(out int items);
        void LaunchMailboxMatcher();
    }
}
