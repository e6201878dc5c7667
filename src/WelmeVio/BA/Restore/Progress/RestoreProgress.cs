/*
 * Tracks the counters and status of one restore run, and publishes itself as the Detail of an
 * Activity when the run starts, progresses, is cancelled, finishes or fails. SetTotals resets
 * every counter and the status. OnAddToTotals then grows the totals, and the On... callbacks
 * advance item and byte counts, logging each step verbosely. The status moves from Starting to
 * Restoring in Start. Finish sets Completed only while the status compares below Cancelled. The
 * totals lock and the cancel-button flag are not serialized, and the lock is recreated after
 * deserialization.
 */
using WelmeVio.Activities;
using WelmeVio.Logging;
using WelmeVio.Statistics;
using WelmeVio.Traverser;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.BA.Restore.Progress
{
    [Serializable()]
    public class RestoreProgress : ICancelProperty, ILogCategory
    {
        public RestoreProgress()
        {
            // The start time is fixed at construction, and neither Start nor Clear resets it, so
            // TimeElapsed always measures from object creation.
            this.startTime = DateTimeEx.UtcNow;
            this.finishTime = null;
            this.currentStatus = RestoreProgressStatus.Starting;
            this.currentFile = "";
        }

        public string Backup { get; set; }

        public int ItemsTotal
        {
            get;
            private set;
        }

        public int ItemsProcessed { get; set; }

        public int ErrorsCount { get; set; }
        public int WarningsCount { get; set; }
        public int ItemsRestored { get; private set; }
        public ulong BytesRestored { get; private set; }
        public ulong BytesTotal { get; private set; }
        
        [OptionalField()]
        string _logCategory = null;
        public string Category
        {
            // The category is computed lazily from the runtime type name. Because the field is
            // optional for serialization, data without it leaves null, and the getter refills it
            // on first use.
            get { return _logCategory ?? (_logCategory = this.GetType().Name); }
        }

        public int ItemsRestoring { get; private set; }

        public ulong BytesRestoring { get; private set; }

        public ulong BytesDownloaded { get; private set; }

        public RestoreProgressStatus CurrentStatus
        {
            get
            {
                return currentStatus;
            }
        }

        public string CurrentFile
        {
            get
            {
                return currentFile;
            }
            private set
            {
                currentFile = value;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
        }

        public DateTime? FinishTime
        {
            get
            {
                return finishTime;
            }
        }

        public TimeSpan TimeElapsed
        {
            get
            {
                // While running, this measures up to now. After Finish or Fail it is frozen at
                // finishTime, until Start or Clear sets finishTime back to null and elapsed time
                // counts on from the original startTime.
                return (finishTime ?? DateTimeEx.UtcNow) - startTime;
            }
        }

        public bool CancelButtonEnabled
        {
            get { return cancelButtonEnabled; }
        }

        public string To { get; set; }

        public string From { get; set; }

        public ICloudLimiterRequestsStats RequestsStats { get; set; }

        public string Key {get; set;}

        public void SetTotals(int items, ulong bytes)
        {
            // Clear is called after the totals are assigned, so totals survive while every
            // progress counter is zeroed and the status returns to Starting. Calling this after
            // Start therefore undoes the Restoring status.
            ItemsTotal = items;
            BytesTotal = bytes;
            Clear();
        }

        private RestoreProgressStatus currentStatus;
        private DateTime startTime;
        private DateTime? finishTime;
        private string currentFile;

        [NonSerialized]
        private object lockUpdateTotals = new object();

        [OnDeserialized]
        private void OnDeserializedRestoreLock(StreamingContext context)
        {
            // The lock is not serialized and is null after deserialization, so without this line
            // OnAddToTotals would fail when it locks.
            lockUpdateTotals = new object();
        }

        public void OnAddToTotals(int items, ulong bytes)
        {
            // Only the totals update takes this lock. The other counter updates in this class take
            // no lock.
            lock (lockUpdateTotals)
            {
                this.ItemsTotal += items;
                this.BytesTotal += bytes;
            }
        }

        public void OnItemRestoring(Path path)
        {
            ++ItemsRestoring;
            CurrentFile = path.LogicalPath;
            LoggingHelper.LogVerbose(this, 
                methodName => $"{methodName} >>>Restoring '{CurrentFile}' Count={ItemsRestoring}");
        }

        public void OnRestoringOngoing(ulong size) 
        {
            BytesRestoring += size;
            LoggingHelper.LogVerbose(this, 
                methodName => $"{methodName} >>>BytesRestoring:{BytesRestoring - size} + {size} = {BytesRestoring}");
        }

        public void OnDownloadOngoing(ulong size)
        {
            BytesDownloaded += size;
            LoggingHelper.LogVerbose(this,
                methodName => $"{methodName} >>>BytesDownloaded:{BytesDownloaded-size} + {size} = {BytesDownloaded}");
        }

        public void OnItemsRestored(UInt64 size)
        {
            // A successful item raises both ItemsRestored and ItemsProcessed. A failure, in
            // OnItemRestoreFailed, raises only ErrorsCount and is not counted as processed.
            ++this.ItemsRestored;
            ++ItemsProcessed;
            BytesRestored += size;
            LoggingHelper.LogVerbose(this,
                methodName => $"{methodName} >>>Restored:{BytesRestored-size} + {size} = {BytesRestored}. Processed={ItemsProcessed}. Restored={ItemsRestored}.");

        }

        public void OnMultipleItemsRestored(Int32 fileCount, UInt64 filesSize)
        {
            // This is the batch form of OnItemsRestored: fileCount items and filesSize bytes are
            // added in one step.
            ItemsRestored += fileCount;
            ItemsProcessed += fileCount;
            BytesRestored += filesSize;
            LoggingHelper.LogVerbose(this,
                methodName => $"{methodName} >>>Restored:{BytesRestored - filesSize} + {filesSize} = {BytesRestored}.  files + {fileCount}. Processed={ItemsProcessed}. Restored={ItemsRestored}");
        }

        public void OnItemRestoreFailed()
        {
            ++this.ErrorsCount;
            LoggingHelper.LogVerbose(this, 
                methodName => $"{methodName} >>>Restore Failed {ErrorsCount}");
        }

        public void Start(Activity a)
        {
            this.currentStatus = RestoreProgressStatus.Restoring;
            this.finishTime = null;
            a.Detail = this;
        }

        public void Progress(Activity a)
        {
            if (a == null)
                return;

            // Cancelled is a plain flag set from outside. It only changes the status when Progress
            // is next called with a non-null activity, and then it routes through Cancel.
            if (Cancelled)
                Cancel(a);
            else
                a.Detail = this;
        }

        public void Cancel(Activity a)
        {
            this.currentStatus = RestoreProgressStatus.Cancelled;
            // The state change happens even when the activity is null; only the publication to the
            // activity is skipped.
            this.cancelButtonEnabled = false;
            if (a == null)
                return;

            a.Detail = this;
        }

        public void Finish(Activity a)
        {
            // A status that compares at or above Cancelled is kept. Only lower statuses become
            // Completed, and the finish time is stamped either way.
            if (currentStatus < RestoreProgressStatus.Cancelled)
                this.currentStatus = RestoreProgressStatus.Completed;

            this.finishTime = DateTimeEx.UtcNow;
            if (a == null)
                return;

            a.Detail = this;
        }

        public void Fail(Activity a)
        {
            // Unlike Finish, this sets Failed unconditionally, replacing any earlier status such
            // as Cancelled.
            this.currentStatus = RestoreProgressStatus.Failed;
            this.finishTime = DateTimeEx.UtcNow;
            if (a == null)
                return;

            a.Detail = this;
        }

        [NonSerialized]
        bool cancelButtonEnabled = true; // modified to false by the Cancel() method

        private void Clear()
        {
            this.ItemsProcessed = 0;
            this.ErrorsCount = 0;
            this.WarningsCount = 0;
            this.ItemsRestored = 0;
            this.ItemsRestoring = 0;
            this.BytesRestoring = 0;
            this.BytesDownloaded = 0;
            this.BytesRestored = 0;
            this.finishTime = null;
            this.CurrentFile = "";
            currentStatus = RestoreProgressStatus.Starting;
        }

        public bool CancelEnabled
        {
            get
            {
                return cancelButtonEnabled;
            }
            set
            {
                cancelButtonEnabled = value;
            }
        }

        /// <summary>
        /// This flag is separate from CurrentStatus. Setting it alone does not change the status.
        /// </summary>
        private bool cancelled;
        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }
        private bool cancelAcknowledged;
        public bool CancelAcknowledged
        {
            get { return cancelAcknowledged; }
            set { cancelAcknowledged = value; }
        }
    }
}
