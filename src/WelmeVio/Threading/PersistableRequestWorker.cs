/*
 * Runs one background worker per concrete worker type that writes each persistable item to a
 * numbered file before queueing it, so pending work can be reloaded from disk after a restart.
 * Request assigns a wrapping id, saves the item and hands it to the base queue. The worker thread
 * then reads the head item through GetNext and ProcessRequest, and removes it, deleting or
 * archiving its file, only on success or when the item allows discarding. Failed items stay at the
 * head and are retried after a growing sleep. LoadBacklog rebuilds the queue and the id counter
 * from the files.
 */
namespace WelmeVio.Threading
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using WelmeVio.Config;
    using WelmeVio.IO;
    using WelmeVio.Logging;
    using WelmeVio.Preferences;

    using Microsoft.Win32;

    public abstract class PersistableRequestWorker<TWorker, TItem> : BaseWorkerThread
        where TWorker : PersistableRequestWorker<TWorker, TItem>, new()
        where TItem : class, IPersistableItem
    {
        /// <summary>
        /// Name of the backlog subfolder. It is combined with the preferences' data path for live
        /// files and with the temp path for files that could not be deleted or read.
        /// </summary>
        protected string _backlogFolder;

        /// <summary>
        /// The retry delay starts at this value and doubles with each consecutive failure until it
        /// reaches the cap below; see GetDelayOnFailure.
        /// </summary>
        protected const int _baseDelayOnFailure = 15000;

        protected const int _maxDelayOnFailure = 240000;

        private static TWorker _instance;

        /// <summary>
        /// Ids run from 1 to MaxId. After MaxId is issued, the counter wraps so the next id is 1,
        /// and LoadBacklog must allow for this when ordering files.
        /// </summary>
        private const int MaxId = 1000000;

        private static int _nextId;

        /// <summary>
        /// Doubled by GetDelayOnFailure after each failed attempt and reset to 1 once the head item
        /// is removed.
        /// </summary>
        protected int _delayMultiplier = 1;

        /// <summary>
        /// Runs once per closed generic type, on first use of any static member such as Instance.
        /// The worker is therefore created, initialized and started before Instance returns it. An
        /// exception here surfaces as TypeInitializationException and leaves the type unusable.
        /// </summary>
        static PersistableRequestWorker()
        {
            _instance = new TWorker();

            // some initialization after the constructor is called
            _instance.Initialize();

            // and fire it up.
            _instance.Start();
        }

        /// <summary>
        /// The concrete worker type's name becomes the thread name.
        /// </summary>
        protected PersistableRequestWorker() : base(typeof(TWorker).Name) { }

        public static TWorker Instance => _instance;

        public string BacklogFolder => _backlogFolder;

        /// <summary>
        /// Recomputed on every access, so a change to DataPath or to the folder name changes where
        /// files are written and read.
        /// </summary>
        public string BacklogPath => Path.Combine(BasicPreferences.GetInstance().DataPath, BacklogFolder);

        protected abstract void Initialize();

        protected abstract RequestProcessingResult ProcessItem(PersistableBacklogItem item);

        /// <summary>
        /// Null requests are ignored. Otherwise the item gets the next id and goes through the
        /// save-then-enqueue path below.
        /// </summary>
        public virtual void Request(TItem request)
        {
            if (request != null)
            {
                var id = GetNewId();
                var persistableItem = new PersistableBacklogItem(id, request, BacklogPath);
                Request(persistableItem);
            }
        }

        public void ProcessBacklog()
        {
        }

        /// <summary>
        /// Uses Peek rather than removing the item here. Removal is left to the Dequeue call in
        /// ProcessRequest, so a failed item stays at the head and is offered again.
        /// </summary>
        protected override object GetNext()
        {
            return Peek();
        }

        /// <summary>
        /// The file is written before the item enters the queue. Items that are not persistable, or
        /// that have no payload, are queued without a file.
        /// </summary>
        protected void Request(PersistableBacklogItem item)
        {
            if (item?.Item?.IsPersistable == true)
            {
                item.Save();

                LogDebug($"Request {item.GetType().Name}, Id: {item.Id} saved into backlog.");
            }

            base.Request(item);
        }

        /// <summary>
        /// The increment and the wrap are two separate atomic steps, and the counter is reset to 0
        /// only when the increment returned MaxId. Example: with _nextId at 999999 this returns
        /// 1000000 and the counter becomes 0, so the next call returns 1.
        /// </summary>
        protected int GetNewId()
        {
            var nextId = Interlocked.Increment(ref _nextId);

            Interlocked.CompareExchange(ref _nextId, 0, MaxId);

            return nextId;
        }

        /// <summary>
        /// Rebuilds the queue from the files left on disk, in issue order, and sets the id counter
        /// to continue after the last id issued.
        /// </summary>
        protected void LoadBacklog()
        {
            // Without the folder there is nothing to reload, and the id counter is left unchanged.
            if (!EnsureBacklogFolderExists())
            {
                return;
            }

            var backlogFiles = Directory.GetFiles(BacklogPath, "*.config", SearchOption.TopDirectoryOnly);
            var idList = new List<int>();
            var reQueue = new Queue<PersistableBacklogItem>();

            // Only ids are collected in this pass; files whose names are not integers are logged
            // and left in place.
            foreach (var backlogFile in backlogFiles)
            {
                try
                {
                    var backlogFileName = Path.GetFileNameWithoutExtension(backlogFile);

                    if (int.TryParse(backlogFileName, out var id))
                    {
                        idList.Add(id);
                    }
                    else
                    {
                        this.LogError(
                            $"Wrong file name '{backlogFile}' for a file in '{BacklogPath}' folder.",
                            errorLevel: ErrorLevel.Warning);
                    }
                }
                catch (Exception error)
                {
                    // A file that throws here is moved to the temp folder, or deleted if the move
                    // fails, so it is not hit again on every load.
                    this.LogError($"Failed processing backlog item '{backlogFile}'.", error);

                    var filePath = Path.Combine(BacklogPath, backlogFile);

                    if (!MoveBacklogFileToTemp(filePath))
                    {
                        DeleteBacklogFile(filePath);
                    }
                }
            }

            idList.Sort();

            // Ids wrap around at MaxId, so the ids before a large gap were issued after the wrap
            // and are moved to the end to keep the processing order.

            if (idList.Count > 1)
            {
                for (var i = 0; i < idList.Count - 1; i++)
                {
                    // Only the first gap above 10000 is used. Example: sorted ids 3, 5, 999998,
                    // 999999 have a gap after 5, so 3 and 5 are rotated to the end, giving 999998,
                    // 999999, 3, 5, and the counter resumes at 6.
                    if (idList[i + 1] - idList[i] > 10000)
                    {
                        // moves the wrapped ids to the end of the list
                        for (var j = 0; j <= i; j++)
                        {
                            idList.Add(idList[0]);
                            idList.RemoveAt(0);
                        }

                        break;
                    }
                }
            }

            // The last id issued, after any wrap; zero when the folder is empty, so ids restart at 1.
            _nextId = idList.LastOrDefault();

            foreach (var id in idList)
            {
                try
                {
                    // Each file is read back by id. An item that fails to load is logged and
                    // skipped, and its file stays on disk.
                    var persistableItem = new PersistableBacklogItem(id, BacklogPath);
                    reQueue.Enqueue(persistableItem);
                    this.LogDebug(
                        $"Item {persistableItem.GetType().Name}, Id: {persistableItem.Id} loaded from backlog.");
                }
                catch (Exception error)
                {
                    this.LogError($"Failed to load backlog item {id}.", error, errorLevel: ErrorLevel.Warning);
                }
            }

            // Re-requesting in the rotated order saves each persistable item again under its
            // existing id and appends it to the worker queue.
            while (reQueue.Count > 0)
            {
                var persistableItem = reQueue.Dequeue();
                Request(persistableItem);
            }
        }

        /// <summary>
        /// Creation errors are logged, not thrown. The result is whether the folder exists
        /// afterwards, so a folder created by someone else in the meantime still counts.
        /// </summary>
        protected bool EnsureBacklogFolderExists()
        {
            var backlogPath = BacklogPath;
            if (!Directory.Exists(backlogPath))
            {
                try
                {
                    Directory.CreateDirectory(backlogPath);
                }
                catch (Exception error)
                {
                    this.LogError($"Failed creating '{backlogPath}' directory.", error, errorLevel: ErrorLevel.Warning);
                }
            }

            return Directory.Exists(backlogPath);
        }

        protected virtual void PostProcessBacklogFile(string filePath)
        {
            // The setting name is the runtime type name plus a suffix, so each worker type is
            // configured separately; it defaults to false.
            var keepBacklogFileKey = GetType().Name + "_KeepBacklogItemsHistory";

            if (ConfigHelper.GetPropertyAsBool("", keepBacklogFileKey, false))
            {
                var persistentPath = Path.Combine(BacklogPath, "History");

                try
                {
                    if (!Directory.Exists(persistentPath))
                    {
                        Directory.CreateDirectory(persistentPath);
                    }

                    // The ticks suffix keeps archived copies of a reused id from overwriting each
                    // other, for example 42_<ticks>.config.
                    var persistentBacklogFile =
                        Path.Combine(
                            persistentPath,
                            $"{Path.GetFileNameWithoutExtension(filePath)}_{DateTimeEx.Now.Ticks}.config");

                    if (FileRoutines.Exists(filePath))
                    {
                        FileRoutines.Move(filePath, persistentBacklogFile);
                    }
                    else
                    {
                        this.LogDebug($"Backlog item file '{filePath}' not found!");
                    }
                }
                catch (Exception error)
                {
                    this.LogError($"Failed moving processed backlog file '{filePath}' to '{persistentPath}'.",
                        error, errorLevel: ErrorLevel.Warning);
                }
            }
            else
            {
                // When deletion fails the file is moved to temp, so it is not reloaded later as
                // pending work.
                if (!DeleteBacklogFile(filePath))
                {
                    MoveBacklogFileToTemp(filePath);
                }
            }
        }

        /// <summary>
        /// Returns true also when the file is already absent, and false only when the delete
        /// throws.
        /// </summary>
        protected bool DeleteBacklogFile(string filePath)
        {
            var deleted = false;
            try
            {
                if (FileRoutines.Exists(filePath))
                {
                    FileRoutines.Delete(filePath);
                }
                deleted = true;
            }
            catch (Exception error)
            {
                this.LogError($"Failed to delete backlog file '{filePath}'", error, ErrorLevel.Warning);
            }
            return deleted;
        }

        protected bool MoveBacklogFileToTemp(string filePath)
        {
            var success = false;
            // The destination is the worker's folder name under the temp path. Failures are logged
            // and reported as false.
            var tempPath = Path.Combine(BasicPreferences.GetInstance().TempPath, BacklogFolder);
            try
            {
                FileRoutines.Move(filePath, tempPath);
                success = true;
            }
            catch (Exception error)
            {
                this.LogError(
                    $"Failed to move backlog file '{filePath}' to '{tempPath}'",
                    error,
                    ErrorLevel.Warning);
            }
            return success;
        }

        protected override void ProcessRequest(object request)
        {
            // Starts as Success, so a queued item whose payload is not a TItem is logged and then
            // removed below instead of being retried.
            var processingResult = RequestProcessingResult.Success;

            var persistableItem = request as PersistableBacklogItem;
            var item = persistableItem?.Item as TItem;

            if (item != null)
            {
                try
                {
                    this.LogVerbose(() =>
                        $"Processing {persistableItem.GetType().Name}, Id: {persistableItem.Id}");

                    processingResult = ProcessItem(persistableItem);
                }
                catch (Exception error)
                {
                    this.LogError($"Error processing item {persistableItem.Id}.", error, ErrorLevel.Warning);

                    processingResult = RequestProcessingResult.Failure;
                }
            }
            else
            {
                if (persistableItem == null)
                {
                    var message =
                        $"request object must be of type '{nameof(PersistableBacklogItem)}' or derived, but it is '{request.GetType().Name}'.";

                    this.LogDebug(message);
                }
                else
                {
                    var message =
                        $"request.Item must be of type '{typeof(TItem).Name}' or derived, but it is '{persistableItem.Item?.GetType().Name}'.";

                    this.LogDebug(message);
                }
            }

            // An item is finished when it succeeded or when it asks to be discarded after a
            // failure. Either way it is removed, its file is deleted or archived, and the backoff
            // is reset.
            if (processingResult == RequestProcessingResult.Success ||
                persistableItem?.Item.DiscardOnProcessingFailure == true)
            {
                Dequeue();

                // The file name is rebuilt from the id and matches the <id>.config names that
                // LoadBacklog parses.
                var backlogFilePath = Path.Combine(BacklogPath, $"{persistableItem.Id}.config");

                PostProcessBacklogFile(backlogFilePath);

                _delayMultiplier = 1;

                if (processingResult == RequestProcessingResult.Success)
                {
                    this.LogVerbose(
                        () =>
                            $"Successfully processed {persistableItem.GetType().Name}, Id: {persistableItem.Id}");
                }
                else
                {
                    this.LogVerbose(
                        () =>
                            $"Processing {persistableItem.GetType().Name}, Id: {persistableItem.Id} failed. Item discarded.");
                }
            }
            else
            {
                // Sleeping on the worker thread holds back every later item until the head item is
                // retried.
                var delay = GetDelayOnFailure();

                this.LogVerbose(() =>
                    $"Waiting {delay} ms before re-processing item {persistableItem?.Id ?? -1}.");

                Thread.Sleep(delay);
            }
        }

        /// <summary>
        /// Trace from multiplier 1: 15000, 30000, 60000, 120000. Then 240000 reaches the cap and
        /// the multiplier stops doubling at 16, so every later failure waits 240000 ms until a
        /// finished item resets it.
        /// </summary>
        protected int GetDelayOnFailure()
        {
            var result = _baseDelayOnFailure * _delayMultiplier;

            if (result >= _maxDelayOnFailure)
            {
                result = _maxDelayOnFailure;
            }
            else
            {
                _delayMultiplier *= 2;
            }

            return result;
        }
    }
}
