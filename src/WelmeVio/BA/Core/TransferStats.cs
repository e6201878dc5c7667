/*
 * Keeps running transfer counters (chunks, sizes, files) and a progress status, and merges other
 * instances into them as deltas. AddDelta and SubtractDelta raise DeltaAddedOrSubtracted, while
 * Plus and Minus raise Changed; all four run through AddStats or SubtractStats. Those methods
 * update the counters under a SpinLock, release it, and then raise the chosen event through
 * RaiseNotificationEvent. A Cumulative target adds or subtracts each counter, while a Transient
 * one only merges status bits. An optional IProgressInfo2 owner is held but not used by the
 * arithmetic.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using WelmeVio.Traverser;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.BA.Core
{
  /// <summary>
  /// Fields marked NonSerialized are not carried through serialization: the path, the owner, both
  /// handler lists and the lock. A deserialized instance therefore has no owner, and ProgressInfo
  /// falls back to ProgressInfo2.Empty.
  /// </summary>
  [SuppressMessage("Microsoft.Contracts", "CC1071", Justification = "Do not rewrite on non-0 dev machines.")]
  [Serializable]
  public class TransferStats2
  {
    /// <summary>
    /// Assigned once in the static constructor. IsEmpty compares against this exact instance.
    /// </summary>
    public static readonly TransferStats2 Empty;

    private TransferStatsAggregationType _aggregationType;
    private TransferStatsKind _kind;
    /// <summary>
    /// Held as an int rather than a ProgressStatus so that SetStatus can replace it with
    /// Interlocked.Exchange.
    /// </summary>
    private int _status;

    [NonSerialized]
    [NonSetting]
    private Path _path;

    private string _volumeRoot;
    private FileInfo _fileInfo;

    [NonSerialized]
    [NonSetting]
    private IProgressInfo2 _progressInfo;

    /// <summary>
    /// Each counter below is merged with the same-named field of a delta in AddStats and
    /// SubtractStats, and reset to zero by Clear.
    /// </summary>
    private uint _transferredChunks;
    private uint _totalChunks;
    private ulong _processedSize;
    private ulong _newOrChangedSize;
    private ulong _transferredSize;
    private ulong _actualTransferredSize;
    private ulong _totalSize;
    private uint _transferredFiles;
    private uint _newOrChangedFiles;
    private uint _totalFiles;

    [NonSerialized]
    private EventHandler<EventArgs> _changed;

    [NonSerialized]
    private EventHandler<TransferStatsEventArgs> _deltaAddedOrSubtracted;

    /// <summary>
    /// Owner tracking is off, so re-entering on the same thread spins forever instead of throwing.
    /// </summary>
    [NonSerialized]
    [NonSetting]
    private SpinLock _lock = new SpinLock(false);

    static TransferStats2()
    {
      // This is a shared Transient sentinel with no owner. Adding or subtracting it as a delta is
      // always ignored.
      Empty = new TransferStats2(null) { AggregationType = TransferStatsAggregationType.Transient };
    }

    /// <summary>
    /// Defaults to a Cumulative, Ok, Other-kind instance with an empty volume root rather than a
    /// null one.
    /// </summary>
    public TransferStats2()
    {
      _kind = TransferStatsKind.Other;
      _aggregationType = TransferStatsAggregationType.Cumulative;
      _status = (int)ProgressStatus.Ok;
      _volumeRoot = string.Empty;
    }

    /// <summary>
    /// A null owner is allowed, as the Empty sentinel shows, and makes ProgressInfo report
    /// ProgressInfo2.Empty.
    /// </summary>
    public TransferStats2(IProgressInfo2 progressInfo)
      : this()
    {
      _progressInfo = progressInfo;
    }

    /// <summary>
    /// Handlers go into the backing delegate. Each update passes the delegate's value at the moment
    /// of the call, so a handler added during an update first runs on the next one.
    /// </summary>
    public event EventHandler<EventArgs> Changed
    {
      add { _changed += value; }
      remove { _changed -= value; }
    }

    public event EventHandler<TransferStatsEventArgs> DeltaAddedOrSubtracted
    {
      add { _deltaAddedOrSubtracted += value; }
      remove { _deltaAddedOrSubtracted -= value; }
    }

    public TransferStatsKind Kind
    {
      get { return _kind; }
      set { _kind = value; }
    }

    public TransferStatsAggregationType AggregationType
    {
      get { return _aggregationType; }
      set { _aggregationType = value; }
    }

    /// <summary>
    /// Emptiness is reference equality with the shared sentinel, not a check of zero counts.
    /// </summary>
    public bool IsEmpty { get { return this == Empty; } }

    public ProgressStatus Status
    {
      get { return (ProgressStatus)_status; }
      set { SetStatus(value); }
    }

    public Path Path
    {
      get { return _path; }
      set { _path = value; }
    }

    public string VolumeRoot
    {
      get { return _volumeRoot; }
      set { _volumeRoot = value; }
    }

    public FileInfo FileInfo
    {
      get { return _fileInfo; }
      set { _fileInfo = value; }
    }

    public IProgressInfo2 ProgressInfo
    {
      // Stats built without an owner report ProgressInfo2.Empty, whose NewTransferStats returns
      // TransferStats2.Empty.
      get { return _progressInfo ?? ProgressInfo2.Empty; }
    }

    public uint TransferredChunks
    {
      get { return _transferredChunks; }
      set { _transferredChunks = value; }
    }

    public uint TotalChunks
    {
      get { return _totalChunks; }
      set { _totalChunks = value; }
    }

    public ulong ProcessedSize
    {
      get { return _processedSize; }
      set { _processedSize = value; }
    }

    public uint NewOrChangedFiles
    {
      get { return _newOrChangedFiles; }
      set { _newOrChangedFiles = value; }
    }

    public ulong NewOrChangedSize
    {
      get { return _newOrChangedSize; }
      set { _newOrChangedSize = value; }
    }

    public ulong TransferredSize
    {
      get { return _transferredSize; }
      set { _transferredSize = value; }
    }

    public ulong ActualTransferredSize
    {
      get { return _actualTransferredSize; }
      set { _actualTransferredSize = value; }
    }

    public ulong TotalSize
    {
      get { return _totalSize; }
      set { _totalSize = value; }
    }

    public uint TransferredFiles
    {
      get { return _transferredFiles; }
      set { _transferredFiles = value; }
    }

    public uint TotalFiles
    {
      get { return _totalFiles; }
      set { _totalFiles = value; }
    }

    /// <summary>
    /// Only the status and the counters are reset. Kind, aggregation type, path, volume root and
    /// file info are kept, and no event is raised. Returns this for chaining.
    /// </summary>
    public TransferStats2 Clear()
    {
      _status = (int)ProgressStatus.Ok;
      _transferredChunks = 0;
      _totalChunks = 0;
      _processedSize = 0;
      _newOrChangedFiles = 0;
      _newOrChangedSize = 0;
      _transferredSize = 0;
      _actualTransferredSize = 0;
      _totalSize = 0;
      _transferredFiles = 0;
      _totalFiles = 0;

      return this;
    }

    /// <summary>
    /// Any operation other than Addition is treated as subtraction.
    /// </summary>
    public TransferStats2 InvokeDeltaOperation(TransferStats2 stats, TransferStatsDeltaOperation deltaOperation)
    {
      if (deltaOperation == TransferStatsDeltaOperation.Addition)
      {
        return AddDelta(stats);
      }
      else
      {
        return SubtractDelta(stats);
      }
    }

    /// <summary>
    /// The delta is merged into this instance, which is returned for chaining.
    /// </summary>
    public TransferStats2 AddDelta(TransferStats2 stats)
    {
      TransferStatsEventArgs args = null;

      // Event args are only allocated when someone is subscribed. Otherwise null args are passed,
      // and RaiseNotificationEvent ignores them.
      if (_deltaAddedOrSubtracted != null)
      {
        args = new TransferStatsEventArgs(stats, TransferStatsDeltaOperation.Addition);
      }

      AddStats(stats, _deltaAddedOrSubtracted, args);

      return this;
    }

    /// <summary>
    /// Mirrors AddDelta, but counters are reduced with clamping, and the event args record
    /// Subtraction.
    /// </summary>
    public TransferStats2 SubtractDelta(TransferStats2 stats)
    {
      TransferStatsEventArgs args = null;

      if (_deltaAddedOrSubtracted != null)
      {
        args = new TransferStatsEventArgs(stats, TransferStatsDeltaOperation.Subtraction);
      }

      SubtractStats(stats, _deltaAddedOrSubtracted, args);

      return this;
    }

    /// <summary>
    /// Plus/Minus raise Changed, whereas InvokeDeltaOperation raises DeltaAddedOrSubtracted. The
    /// choice decides which owner handlers run.
    /// </summary>
    public TransferStats2 InvokeDeltaOperator(TransferStats2 stats, TransferStatsDeltaOperation deltaOperation)
    {
      if (deltaOperation == TransferStatsDeltaOperation.Addition)
      {
        return Plus(stats);
      }
      else
      {
        return Minus(stats);
      }
    }

    /// <summary>
    /// Handlers of Changed get EventArgs.Empty and no reference to the delta.
    /// </summary>
    public TransferStats2 Plus(TransferStats2 stats)
    {
      AddStats(stats, _changed, EventArgs.Empty);
      return this;
    }

    public TransferStats2 Minus(TransferStats2 stats)
    {
      SubtractStats(stats, _changed, EventArgs.Empty);
      return this;
    }

    /// <summary>
    /// T lets one body serve both event kinds: EventArgs for Changed and TransferStatsEventArgs for
    /// DeltaAddedOrSubtracted. For example, a Cumulative target with TotalFiles 3, plus a delta
    /// with TotalFiles 2, ends with 5.
    /// </summary>
    private void AddStats<T>(TransferStats2 stats, EventHandler<T> notificationEvent, T args) where T : EventArgs
    {
      // A null or Empty delta is ignored without taking the lock or raising an event.
      if (stats == null || stats.IsEmpty)
      {
        return;
      }

      bool locked = false;

      // Enter either sets locked to true or throws. The flag is still checked before the counters
      // are touched.
      _lock.Enter(ref locked);

      if (locked)
      {
        try
        {
          // A Transient target ignores all counts and only merges status flags.
          if (AggregationType == TransferStatsAggregationType.Cumulative)
          {
            _transferredChunks += stats._transferredChunks;
            _totalChunks += stats._totalChunks;
            _processedSize += stats._processedSize;
            _newOrChangedFiles += stats._newOrChangedFiles;
            _newOrChangedSize += stats._newOrChangedSize;
            _transferredSize += stats._transferredSize;
            _actualTransferredSize += stats._actualTransferredSize;
            _totalSize += stats._totalSize;
            _transferredFiles += stats._transferredFiles;
            _totalFiles += stats._totalFiles;
          }

          // Status is always ORed, even on subtraction, so a flag once set survives removal of the
          // delta that carried it.
          _status |= stats._status;
        }
        finally
        {
          // The lock is released before the event is raised, so handlers can call back into this
          // object without spinning on the non-reentrant SpinLock.
          _lock.Exit(true);

          // Runs inside finally, so the event is raised even if the merge throws, and only after
          // the lock has been released.
          RaiseNotificationEvent(notificationEvent, args);
        }
      }
      else
      {
        // Without the lock, nothing is merged and no event is raised; only a verbose log entry is
        // written.
        EventLog.LogError(ErrorLevel.DebugVerbose, "TransferStats", "", "Lock acqusition failed in AddStats()");
      }
    }

    /// <summary>
    /// Same flow as AddStats, except that each counter is reduced through SubtractValue.
    /// </summary>
    private void SubtractStats<T>(TransferStats2 stats, EventHandler<T> notificationEvent, T args) where T : EventArgs
    {
      if (stats == null || stats.IsEmpty)
      {
        return;
      }

      bool locked = false;

      _lock.Enter(ref locked);

      if (locked)
      {
        try
        {
          if (AggregationType == TransferStatsAggregationType.Cumulative)
          {
            SubtractValue(ref _transferredChunks, stats._transferredChunks);
            SubtractValue(ref _totalChunks, stats._totalChunks);
            SubtractValue(ref _processedSize, stats._processedSize);
            SubtractValue(ref _newOrChangedFiles, stats._newOrChangedFiles);
            SubtractValue(ref _newOrChangedSize, stats._newOrChangedSize);
            SubtractValue(ref _transferredSize, stats._transferredSize);
            SubtractValue(ref _actualTransferredSize, stats._actualTransferredSize);
            SubtractValue(ref _totalSize, stats._totalSize);
            SubtractValue(ref _transferredFiles, stats._transferredFiles);
            SubtractValue(ref _totalFiles, stats._totalFiles);
          }

          _status |= stats._status;
        }
        finally
        {
          _lock.Exit(true);

          RaiseNotificationEvent(notificationEvent, args);
        }
      }
      else
      {
        EventLog.LogError(ErrorLevel.DebugVerbose, "TransferStats", "", "Lock acqusition faile in AddStats()");
      }
    }

    /// <summary>
    /// Shared by all updates and by SetStatus. The handler list and args arrive from the caller, so
    /// which event fires is decided there.
    /// </summary>
    private void RaiseNotificationEvent<T>(EventHandler<T> notificationEvent, T args) where T : EventArgs
    {
      // Invokes a local reference, so the null check and the call see the same delegate.
      EventHandler<T> eventRef = notificationEvent;

      if (eventRef != null)
      {
        try
        {
          eventRef(this, args);
        }
        catch (Exception e)
        {
          EventLog.LogError(ErrorLevel.DebugVerbose, "ProgressReporting", "", "", e);
        }
      }
    }

    private void SetStatus(ProgressStatus value)
    {
      // The status is replaced, not ORed. Only this path can clear flags, and it raises Changed,
      // not DeltaAddedOrSubtracted.
      Interlocked.Exchange(ref _status, (int)value);
      RaiseNotificationEvent(_changed, EventArgs.Empty);
    }

    private void SubtractValue(ref uint v1, uint v2)
    {
      // Subtraction clamps at zero instead of wrapping. For example, 5 minus 8 leaves 0, not
      // 4294967293.
      v1 = v1 > v2 ? v1 - v2 : 0;
    }

    /// <summary>
    /// Same clamping for 64-bit sizes. When the values are equal, for example 8 minus 8, the else
    /// branch gives 0.
    /// </summary>
    private void SubtractValue(ref ulong v1, ulong v2)
    {
      v1 = v1 > v2 ? v1 - v2 : 0;
    }
  }

  /// <summary>
  /// Sent with DeltaAddedOrSubtracted. StatsDelta is the caller's delta object itself, and
  /// DeltaOperation tells handlers whether it was added or subtracted.
  /// </summary>
  public class TransferStatsEventArgs : EventArgs
  {
    public TransferStatsEventArgs(TransferStats2 statsDelta, TransferStatsDeltaOperation deltaOperation)
    {
      StatsDelta = statsDelta;
      DeltaOperation = deltaOperation;
    }

    public TransferStats2 StatsDelta { get; private set; }
    public TransferStatsDeltaOperation DeltaOperation { get; private set; }
  }
}
