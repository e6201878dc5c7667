/*
 * Progress tracking for a transfer. A tracker holds separate file, folder and volume
 * TransferStats2 sets plus an overall Stats, and raises an added or removed event for each set as
 * well as a general Changed event. It can also create new stats and supply cloud request stats
 * through a delegate. ProgressStatus records outcomes as flags.
 */
using System;
using WelmeVio.BA.Statistics;
using WelmeVio.Statistics;

namespace WelmeVio.BA.Core
{
    public interface IProgressInfo2
    {
        event EventHandler<EventArgs> Changed;

        event EventHandler<ProgressInfoEventArgs> FileStatsAdded;
        event EventHandler<ProgressInfoEventArgs> FileStatsRemoved;

        event EventHandler<ProgressInfoEventArgs> FolderStatsAdded;
        event EventHandler<ProgressInfoEventArgs> FolderStatsRemoved;

        event EventHandler<ProgressInfoEventArgs> VolumeStatsAdded;
        event EventHandler<ProgressInfoEventArgs> VolumeStatsRemoved;

        System.Collections.Generic.IEnumerable<TransferStats2> FileStats { get; }
        System.Collections.Generic.IEnumerable<TransferStats2> FolderStats { get; }
        System.Collections.Generic.IEnumerable<TransferStats2> VolumeStats { get; }

        TransferStats2 Stats { get; }

        Func<ICloudLimiterRequestsStats> RequestsStatsFunc { get; }

        bool IsEmpty { get; }

        void AddFileStats(TransferStats2 stats);
        void RemoveFileStats(TransferStats2 stats);

        void AddFolderStats(TransferStats2 stats);
        void RemoveFolderStats(TransferStats2 stats);

        /// <summary>
        /// Takes its stats by ref, unlike the other add and remove methods, so an implementation
        /// can assign back to the caller's variable.
        /// </summary>
        void AddVolumeStats(ref TransferStats2 stats);
        void RemoveVolumeStats(TransferStats2 stats);

        TransferStats2 NewTransferStats();
    }

    [Flags]
    public enum ProgressStatus
    {
        Ok = 0,
        FileErrors = 1 << 0,
        DirectoryErrors = 1 << 1,
        VolumeErrors = 1 << 2,

        Cancelled = 1 << 3,

        /// <summary>
        /// 1 | 2 | 4 = 7, so Cancelled (8) is not part of Errors; FileErrors | Cancelled is 9.
        /// </summary>
        Errors = ProgressStatus.FileErrors | ProgressStatus.DirectoryErrors | ProgressStatus.VolumeErrors,
    }

    public enum ProgressInfoKind
    {
        Total,
        Job,
        Volume,
        Directory,
        File,
        Chunk,
        Other
    }
}
