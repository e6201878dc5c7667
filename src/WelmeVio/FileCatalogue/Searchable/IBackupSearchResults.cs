/*
 * Read-only view of a backup search: its exception or cancellation, the backup and optional
 * Hyper-V guest searched, the objects found with file and directory counts, the volume label map,
 * step progress and whether a result limit was exceeded.
 */
using WelmeVio.Functional;
using WelmeVio.HyperV;
using System;
using System.Collections.Generic;

namespace WelmeVio.FileCatalogue.Searchable {
    public interface IBackupSearchResults {
        Exception Exception { get; }
        bool Canceled { get; }

        Maybe<IKnowHyperVGuest> Guest { get; }
        Backup CurrentBackup { get; }

        IList<IFileSystemObject> FoundObjects { get; }

        int FilesCount { get; }
        int DirsCount { get; }
        bool IsEmpty { get; }
        IDictionary<string, string> VolumeLabelToRootMap { get; }

        int MaxSteps { get; }
        int CurrentStep { get; }
        bool IsSearchStared { get; }
        bool IsSearchCompleted { get; }
        bool MoreResultsBeyoundSetLimit { get; }
    }
}
