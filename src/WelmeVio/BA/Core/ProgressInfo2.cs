/*
 * Tracks transfer progress as a registry of per-file, per-folder and per-volume stats objects plus
 * one cumulative total. Adding a file finds its volume entry, creating it on first use, and stores
 * that entry as the file's dictionary value. Later deltas from the file then reach both that
 * volume total and the overall total, while folders and volumes add only status flags to the
 * total. Add and remove calls subscribe or unsubscribe the handlers, raise Changed and then the
 * matching added or removed event. Exceptions thrown by subscribers are logged and swallowed.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

using SCG = System.Collections.Generic;

using WelmeVio.Traverser;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Statistics;

namespace WelmeVio.BA.Core
{
  [Serializable]
  public class ProgressInfo2 : IProgressInfo2
  {
    /// <summary>
    /// Shared sentinel built by the static constructor; methods compare against it by identity and
    /// skip file and folder registration when called on it.
    /// </summary>
    private static readonly ProgressInfo2 _empty;

    /// <summary>
    /// Used as a concurrent set of file stats; each value is the volume total that the file's
    /// deltas are also applied to.
    /// </summary>
    private ConcurrentDictionary<TransferStats2, TransferStats2> _fileStats;
    /// <summary>
    /// Values here are always TransferStats2.Empty, because AddFolderStats passes it as the
    /// associated stats.
    /// </summary>
    private ConcurrentDictionary<TransferStats2, TransferStats2> _folderStats;
    /// <summary>
    /// Keyed by the lower-cased logical path of the mount point, so roots that differ only in case
    /// share one entry.
    /// </summary>
    private ConcurrentDictionary<string, TransferStats2> _volumeStats;
    private TransferStats2 _stats;
    private readonly Func<ICloudLimiterRequestsStats> _requestsStatsFunc;
    private bool _isEmpty;
    /// <summary>
    /// Cached by CheckNonRootVolume; picks the lookup strategy in GetVolumeMountPoint.
    /// </summary>
    private bool _hasNonRootVolume;

    /// <summary>
    /// NonSerialized keeps subscriber delegates out of the serialized state, so a deserialized
    /// instance starts with no subscribers.
    /// </summary>
    [NonSerialized]
    private EventHandler<EventArgs> _changed;

    [NonSerialized]
    private EventHandler<ProgressInfoEventArgs> _fileStatsAdded;

    [NonSerialized]
    private EventHandler<ProgressInfoEventArgs> _fileStatsRemoved;

    [NonSerialized]
    private EventHandler<ProgressInfoEventArgs> _folderStatsAdded;

    [NonSerialized]
    private EventHandler<ProgressInfoEventArgs> _folderStatsRemoved;

    [NonSerialized]
    private EventHandler<ProgressInfoEventArgs> _volumeStatsAdded;

    [NonSerialized]
    private EventHandler<ProgressInfoEventArgs> _volumeStatsRemoved;

    /// <summary>
    /// The private constructor leaves _stats as TransferStats2.Empty and hooks no handlers, so the
    /// sentinel never raises Changed from its total.
    /// </summary>
    static ProgressInfo2()
    {
      _empty = new ProgressInfo2();
      _empty._isEmpty = true;
    }

    public ProgressInfo2(
      int maxFileStatsCount,
      int maxFolderStatsCount,
      Func<ICloudLimiterRequestsStats> requestsStatsFunc = null)
    {
      // The max count is passed as both concurrency level and initial capacity; a value below 1
      // makes ConcurrentDictionary throw ArgumentOutOfRangeException.
      _fileStats = new ConcurrentDictionary<TransferStats2, TransferStats2>(maxFileStatsCount, maxFileStatsCount);
      _folderStats = new ConcurrentDictionary<TransferStats2, TransferStats2>(maxFolderStatsCount, maxFolderStatsCount);
      _volumeStats = new ConcurrentDictionary<string, TransferStats2>();
      _stats = new TransferStats2(this)
      {
        AggregationType = TransferStatsAggregationType.Cumulative,
        Kind = TransferStatsKind.Total
      };

      // Both events on the total are forwarded as this object's Changed, so subscribers see every
      // update to the aggregate.
      _stats.Changed += InternalStatsChangeHandler;
      _stats.DeltaAddedOrSubtracted += InternalStatsDeltaAddedOrSubtractedHandler;

      _requestsStatsFunc = requestsStatsFunc;
    }

    public IEnumerable<TransferStats2> FileStats { get { return _fileStats.Keys; } }

    public IEnumerable<TransferStats2> FolderStats { get { return _folderStats.Keys; } }

    public IEnumerable<TransferStats2> VolumeStats { get { return _volumeStats.Values; } }

    public TransferStats2 Stats { get { return _stats; } }

    public Func<ICloudLimiterRequestsStats> RequestsStatsFunc { get { return _requestsStatsFunc; } }

    public bool IsEmpty { get { return _isEmpty; } }

    public void AddFileStats(TransferStats2 stats)
    {
      EventLog.LogDebugVerbose("PI2.AFS", string.Format("File: {0}", stats.Path));


      // Forcing Kind to File routes this object's deltas into the File branch of
      // StatsDeltaAddedOrSubtractedHandler.
      stats.AggregationType = TransferStatsAggregationType.Cumulative;
      stats.Kind = TransferStatsKind.File;

      TransferStats2 volumeTotal = TransferStats2.Empty;
      Path volumeMountPoint = GetVolumeMountPoint(stats.Path);
      string volumeRoot = volumeMountPoint.LogicalPath.ToLowerInvariant();

      // On a miss, TryGetValue sets volumeTotal to null, overwriting the Empty assigned above, and
      // the branch below replaces it.
      bool statsFound = _volumeStats.TryGetValue(volumeRoot, out volumeTotal);

      if (!statsFound)
      {
        // The new volume total is created through the file's own ProgressInfo, which need not be
        // this instance.
        volumeTotal = stats.ProgressInfo.NewTransferStats();
        volumeTotal.Path = volumeMountPoint;
        volumeTotal.VolumeRoot = volumeRoot;
        // Passed by ref because, if another thread stored the same root first, AddVolumeStats
        // swaps in the stored entry, so the file links to the one actually in _volumeStats.
        AddVolumeStats(ref volumeTotal);
      }

      // AddStats returns false for a stats object that is already registered, so the event fires
      // once per object; the volume entry created above stays either way.
      if (AddStats(_fileStats, stats, volumeTotal))
      {
        RaiseStatsEvent(_fileStatsAdded, stats);
      }
    }

    public void RemoveFileStats(TransferStats2 stats)
    {
      // The volume entry is left in place even when its last file is removed.
      if (RemoveStats(_fileStats, stats))
      {
        RaiseStatsEvent(_fileStatsRemoved, stats);
      }
    }

    public void AddFolderStats(TransferStats2 stats)
    {
      stats.AggregationType = TransferStatsAggregationType.Cumulative;
      stats.Kind = TransferStatsKind.Folder;

      if (AddStats(_folderStats, stats, TransferStats2.Empty))
      {
        RaiseStatsEvent(_folderStatsAdded, stats);
      }
    }

    public void RemoveFolderStats(TransferStats2 stats)
    {
      if (RemoveStats(_folderStats, stats))
      {
        RaiseStatsEvent(_folderStatsRemoved, stats);
      }
    }

    /// <summary>
    /// Derives VolumeRoot from the path so that RemoveVolumeStats can later remove the entry by the
    /// same key.
    /// </summary>
    public void AddVolumeStats(ref TransferStats2 stats)
    {
      stats.AggregationType = TransferStatsAggregationType.Cumulative;
      stats.Kind = TransferStatsKind.Volume;

      string volumeRoot = stats.Path.LogicalPath.ToLowerInvariant();
      stats.VolumeRoot = volumeRoot;
      // GetOrAdd returns the stored entry; it equals the argument only when this call inserted it.
      TransferStats2 conflictingStats = _volumeStats.GetOrAdd(volumeRoot, stats);

      if (conflictingStats == stats)
      {
        // Only the delta event is hooked for volumes, so their deltas add only status to the
        // total.
        stats.DeltaAddedOrSubtracted += StatsDeltaAddedOrSubtractedHandler;
        RaiseChanged();
        RaiseStatsEvent(_volumeStatsAdded, stats);
      }
      else
      {
        stats = conflictingStats;
      }

      // Recomputed even when the entry already existed, keeping _hasNonRootVolume in line with the
      // current values.
      CheckNonRootVolume();
    }

    public void RemoveVolumeStats(TransferStats2 stats)
    {
      TransferStats2 conflictingStats;

      if (stats != null && this != Empty && _volumeStats.TryRemove(stats.VolumeRoot, out conflictingStats))
      {
        stats.DeltaAddedOrSubtracted -= StatsDeltaAddedOrSubtractedHandler;
        RaiseChanged();
        RaiseStatsEvent(_volumeStatsRemoved, stats);
        CheckNonRootVolume();
      }
    }

    /// <summary>
    /// Returns Transient-aggregation stats bound to this instance; the sentinel hands out
    /// TransferStats2.Empty instead.
    /// </summary>
    public TransferStats2 NewTransferStats()
    {
      if (this == Empty)
      {
        return TransferStats2.Empty;
      }
      else
      {
        return new TransferStats2(this) { AggregationType = TransferStatsAggregationType.Transient };
      }
    }

    public event EventHandler<EventArgs> Changed
    {
      add { _changed += value; }
      remove { _changed -= value; }
    }

    public event EventHandler<ProgressInfoEventArgs> FileStatsAdded
    {
      add { _fileStatsAdded += value; }
      remove { _fileStatsAdded -= value; }
    }

    public event EventHandler<ProgressInfoEventArgs> FileStatsRemoved
    {
      add { _fileStatsRemoved += value; }
      remove { _fileStatsRemoved -= value; }
    }

    public event EventHandler<ProgressInfoEventArgs> FolderStatsAdded
    {
      add { _folderStatsAdded += value; }
      remove { _folderStatsAdded -= value; }
    }

    public event EventHandler<ProgressInfoEventArgs> FolderStatsRemoved
    {
      add { _folderStatsRemoved += value; }
      remove { _folderStatsRemoved -= value; }
    }

    public event EventHandler<ProgressInfoEventArgs> VolumeStatsAdded
    {
      add { _volumeStatsAdded += value; }
      remove { _volumeStatsAdded -= value; }
    }

    public event EventHandler<ProgressInfoEventArgs> VolumeStatsRemoved
    {
      add { _volumeStatsRemoved += value; }
      remove { _volumeStatsRemoved -= value; }
    }

    public static ProgressInfo2 Empty
    {
      get { return _empty; }
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      TransferStats2 aggregatedTransferStats = NewTransferStats();

      // Copies the total into a fresh transient object with Plus and formats that copy rather than
      // reading _stats directly.
      aggregatedTransferStats.Plus(this.Stats);

      builder.AppendFormat("Files: {0} / {1}", aggregatedTransferStats.TransferredFiles, aggregatedTransferStats.TotalFiles);
      builder.AppendFormat("Bytes: {0} / {1}", aggregatedTransferStats.TransferredSize, aggregatedTransferStats.TotalSize);
      builder.AppendFormat("Chunks: {0} / {1}", aggregatedTransferStats.TransferredChunks, aggregatedTransferStats.TotalChunks);

      return builder.ToString();
    }

    private ProgressInfo2()
    {
      _fileStats = new ConcurrentDictionary<TransferStats2, TransferStats2>();
      _folderStats = new ConcurrentDictionary<TransferStats2, TransferStats2>();
      _volumeStats = new ConcurrentDictionary<string, TransferStats2>();
      _stats = TransferStats2.Empty;
    }

    /// <summary>
    /// With only volume-root entries, the path's own VolumeRoot is used. Otherwise the path and
    /// every registered volume path go to Path.LeastUpperBound, so a registered mount point below a
    /// drive root can be chosen.
    /// </summary>
    private Path GetVolumeMountPoint(Path fullPath)
    {
      if (_hasNonRootVolume)
      {
        SCG.List<Path> volumePaths = _volumeStats.Values.Select(v => v.Path).ToList();

        volumePaths.Add(fullPath);

        return Path.LeastUpperBound(volumePaths);
      }
      else
      {
        return fullPath.VolumeRoot;
      }
    }

    private void CheckNonRootVolume()
    {
      _hasNonRootVolume = _volumeStats.Values.Select(v => v.Path).Any(p => !p.IsVolumeRoot);
    }

    private bool AddStats(ConcurrentDictionary<TransferStats2, TransferStats2> statsList, TransferStats2 stats, TransferStats2 associatedStats)
    {
      bool added = false;

      // TryAdd fails for a duplicate key, so handlers are never subscribed twice to one stats
      // object.
      if (stats != null && statsList != null && this != Empty && statsList.TryAdd(stats, associatedStats))
      {
        stats.DeltaAddedOrSubtracted += StatsDeltaAddedOrSubtractedHandler;
        stats.Changed += StatsChangedHandler;
        added = true;
        RaiseChanged();
      }

      return added;
    }

    private bool RemoveStats(ConcurrentDictionary<TransferStats2, TransferStats2> statsList, TransferStats2 stats)
    {
      bool removed = false;
      TransferStats2 conflictingStats;

      if (stats != null && statsList != null && this != Empty && statsList.TryRemove(stats, out conflictingStats))
      {
        // Unsubscribing mirrors AddStats, so a removed object no longer feeds the totals.
        stats.Changed -= StatsChangedHandler;
        stats.DeltaAddedOrSubtracted -= StatsDeltaAddedOrSubtractedHandler;
        removed = true;
        RaiseChanged();
      }

      return removed;
    }

    /// <summary>
    /// Empty deltas are ignored outright, so they never reach the total or the volume entries.
    /// </summary>
    private void StatsDeltaAddedOrSubtractedHandler(object sender, TransferStatsEventArgs args)
    {
      if (!args.StatsDelta.IsEmpty)
      {
        TransferStats2 stats = (TransferStats2) sender;

        switch (stats.Kind)
        {
          case TransferStatsKind.File:
            TransferStats2 totalStats = null;

            if (_fileStats.TryGetValue(stats, out totalStats))
            {
              // TotalSize is zeroed while the delta goes to the volume total and restored in
              // finally, even if that call throws. For example, a delta with TotalSize 100 reaches
              // the volume with TotalSize 0 but reaches _stats below with 100.
              ulong cachedTotalSize = args.StatsDelta.TotalSize;

              try
              {
                args.StatsDelta.TotalSize = 0;

                totalStats.InvokeDeltaOperator(args.StatsDelta, args.DeltaOperation);
              }
              finally
              {
                args.StatsDelta.TotalSize = cachedTotalSize;
              }
            }

            // Applied to the overall total even when the sender is not registered in _fileStats.
            _stats.InvokeDeltaOperation(args.StatsDelta, args.DeltaOperation);
            break;

          case TransferStatsKind.Folder:
            {
              // Folder and volume deltas carry only their status into the total; their sizes and
              // counts are not summed.
              _stats.Status |= args.StatsDelta.Status;
              break;
            }

          case TransferStatsKind.Volume:
            {
              _stats.Status |= args.StatsDelta.Status;
              break;
            }
        }
      }
    }

    private void StatsChangedHandler(object sender, EventArgs args)
    {
      TransferStats2 stats = (TransferStats2) sender;

      switch (stats.Kind)
      {
        case TransferStatsKind.File:
          {
            TransferStats2 totalStats = null;

            if (_fileStats.TryGetValue(stats, out totalStats))
            {
              // Status flags are ORed, so a flag set on any file of a volume sticks on that volume
              // total.
              totalStats.Status |= stats.Status;
            }

            break;
          }

        case TransferStatsKind.Folder:
        case TransferStatsKind.Volume:
          {
            _stats.Status |= stats.Status;
            break;
          }
      }
    }

    private void InternalStatsChangeHandler(object sender, EventArgs args)
    {
      RaiseChanged();
    }

    private void InternalStatsDeltaAddedOrSubtractedHandler(object sender, EventArgs args)
    {
      RaiseChanged();
    }

    private void RaiseStatsEvent(EventHandler<ProgressInfoEventArgs> _event, TransferStats2 transferStats)
    {
      // Copying to a local keeps the delegate from becoming null between the check and the call if
      // the last subscriber leaves.
      EventHandler<ProgressInfoEventArgs> eventRef = _event;

      if (eventRef != null)
      {
        try
        {
          eventRef(this, new ProgressInfoEventArgs(transferStats));
        }
        catch (Exception e)
        {
          // Logged at DebugVerbose and swallowed, so add and remove callers never see a
          // subscriber's exception.
          EventLog.LogError(ErrorLevel.DebugVerbose, "ProgressReporting", "", "", e);
        }
      }
    }

    private void RaiseChanged()
    {
      EventHandler<EventArgs> eventRef = _changed;

      if (eventRef != null)
      {
        try
        {
          eventRef(this, EventArgs.Empty);
        }
        catch (Exception e)
        {
          EventLog.LogError(ErrorLevel.DebugVerbose, "ProgressReporting", "", "", e);
        }
      }
    }
  }
}
