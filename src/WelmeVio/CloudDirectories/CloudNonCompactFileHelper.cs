/*
 * Synchronises one file's chunks with bounded concurrency. SyncNonCompactFile pulls batches of
 * chunk descriptions from the context, takes a semaphore permit for each chunk and starts a
 * thread-pool task for it through SyncFileNonCompactChunkTask. Each task hashes and syncs its
 * chunk, then runs a completion callback that removes it from a shared dictionary keyed by chunk
 * number and returns its permit. A failed chunk cancels a private token source linked to the
 * caller's token, which stops further batches. The method then awaits the tasks still in the
 * dictionary, so any failure reaches the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using WelmeVio.Functional;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Holds only the two delegates given at construction; all per-file state lives in locals of
    /// SyncNonCompactFile, so one instance can serve several files.
    /// </summary>
    internal class CloudNonCompactFileHelper
    {
        /// <summary>
        /// Receives the identifier of each chunk that synced with a non-default result, after the
        /// sync and before the completion callback.
        /// </summary>
        private readonly Func<ChunkIdentifier, Unit> _fAddToBloomFilter;
        /// <summary>
        /// Called with the chunk number before the chunk is hashed; any exception it throws becomes
        /// that chunk's failure and goes through the same error path as a failed sync.
        /// </summary>
        private readonly Func<int, Unit> _fThrowErrorOnceOnChunkDestinationWrite;

        public CloudNonCompactFileHelper(Func<ChunkIdentifier, Unit> fAddToBloomFilter, Func<int, Unit> fThrowErrorOnceOnChunkDestinationWrite)
        {
            if (fAddToBloomFilter == null)
            {
                throw new ArgumentNullException(nameof(fAddToBloomFilter));
            }

            if (fThrowErrorOnceOnChunkDestinationWrite == null)
            {
                throw new ArgumentNullException(nameof(fThrowErrorOnceOnChunkDestinationWrite));
            }
            _fAddToBloomFilter = fAddToBloomFilter;
            _fThrowErrorOnceOnChunkDestinationWrite = fThrowErrorOnceOnChunkDestinationWrite;
        }

        /// <summary>
        /// Syncs (reads and writes) the chunks of a non-compact file with bounded concurrency
        /// and waits for all chunk tasks to finish before returning.
        /// </summary>
        public async Task SyncNonCompactFile<T>(ISyncNonCompactFileContext<T> context, Path filePath,
            TransferStats2 fileStats, CancellationToken cancellationToken)
            where T : ICanGetChunkInfo
        {
            // Holds only chunk tasks that are still running or that failed with a non-cancellation
            // error. Successful and cancelled ones remove themselves, so the final WhenAll sees
            // mainly what still matters.
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            var fileChunkTasks = new ConcurrentDictionary<int, Task>();
            // This is to cancel the source, if the sync (non-compact) chunk task doesn't succeed.
            // Set cancellationTokenSource if errors occur
            using (var ctsSync = new CancellationTokenSource())
            using (var linkedSync = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, ctsSync.Token))
            {
                try
                {
                    // Send all the sync-chunk requests (actually the tasks), not waiting (for each to return) before requesting
                    //   the next.  However, wait for all the send tasks to finish before returning.
                    Tuple<Maybe<T>, bool> tupleSync;
                    // Item1 is the next batch of chunks and Item2 marks the last batch. The loop
                    // always runs at least once and stops after the batch flagged as last.
                    do
                    {
                        // Check for cancellation.
                        var tokenSync = linkedSync.Token;
                        tokenSync.ThrowIfCancellationRequested();

                        tupleSync = await context.Next(linkedSync.Token);
                        if (tupleSync == null)
                        {
                            throw new InvalidOperationException("UNEXPECTED");
                        }
                        var chunks = tupleSync.Item1;

                        foreach (var info in chunks)
                        {
                            // The permit taken here is returned by the chunk's completion
                            // callback, or by the catch below if no task was created. With a
                            // semaphore count of 2, the third chunk waits here until one of the
                            // first two finishes.
                            await context.SyncSemaphore.WaitAsync(linkedSync.Token); // Bounded concurrency, has to be there
                            var taskChunkKey = info.ChunkInfo.ChunkNumber;
                            Task syncChunkTask = null;
                            try
                            {
                                // A null placeholder is stored before the task exists because the
                                // task can finish and remove its own key before TryUpdate runs.
                                fileChunkTasks[taskChunkKey] = null;
                                LoggingHelper.LogVerbose(this, () =>
                                   string.Format("{0} Entered the semaphore (non-compact). CurrentCount = {1}", 
                                   context.NameForLog, context.SyncSemaphore.CurrentCount));
                                LoggingHelper.LogVerbose(this, () =>
                                    string.Format("{0} Creating sync chunk task for {1}:{2}. Offset: {3}. ChunkSize: {4}", 
                                        context.NameForLog, filePath, info.ChunkInfo.ChunkNumber, info.ChunkInfo.Offset, info.ChunkInfo.ChunkSize));
                                // Builds the hash and sync delegates for this chunk from the
                                // context and starts the chunk task; the lambda is that task's
                                // completion callback.
                                syncChunkTask = SyncFileNonCompactChunkTask(info.ChunkInfo, linkedSync.Token, context.GetHashFunc(info), context.GetSyncChunkFunc(info, fileStats),
                                    (chunkId, exception) =>
                                    {
                                        var leaveTaskReady = true;
                                        try
                                        {
                                            if (exception != null)
                                            {
                                                if (exception is OperationCanceledException)
                                                {
                                                    // Do nothing here
                                                }
                                                else
                                                {
                                                    // A real failure leaves the faulted task in the
                                                    // dictionary so the final WhenAll rethrows it.
                                                    // Cancelling ctsSync also stops the batch loop and
                                                    // every other chunk using the linked token.
                                                    leaveTaskReady = false;
                                                    EventLog.LogError(ErrorLevel.Medium, "SyncNonCompactFile"
                                                        , "", $"Cancelling the sync for file '{filePath}' because of Cloud error - {exception}");
                                                    ctsSync.Cancel();
                                                }
                                            }
                                            else
                                            {
                                                // On success the chunk is reported to the context
                                                // only after a non-default identifier is confirmed.
                                                if (chunkId.IsDefault())
                                                {
                                                    throw new InvalidOperationException($"{nameof(chunkId)} is invalid");
                                                }
                                                context.OnCompletedChunk(chunkId, info);
                                            }
                                        }
                                        finally
                                        {
                                            try
                                            {
                                                if (leaveTaskReady)
                                                {
                                                    // Take the task out of the list, if it's there:
                                                    RemoveFromNonCompactFileTasks(fileChunkTasks, taskChunkKey, filePath);
                                                }
                                            }
                                            finally
                                            {
                                                // For this task, it may also mean that we return its permission to do threaded work
                                                ReleaseNonCompactSemaphore(context.NameForLog, context.SyncSemaphore, cancellationToken);
                                            }
                                        }
                                    }
                                    );
                            }
                            catch
                            {
                                try
                                {
                                    // Take the task out of the list, if it's there:
                                    RemoveFromNonCompactFileTasks(fileChunkTasks, taskChunkKey, filePath);
                                }
                                finally
                                {
                                    // For this task, it may also mean that we return its permission to do threaded work
                                    if (syncChunkTask == null)
                                    {
                                        ReleaseNonCompactSemaphore(context.NameForLog, context.SyncSemaphore, cancellationToken);
                                    }
                                }
                                throw;
                            }

                            LoggingHelper.LogVerbose(this,
                                () => $"{context.NameForLog} Sync chunk task id for {filePath}:{info.ChunkInfo.ChunkNumber} : {syncChunkTask.Id} ({syncChunkTask.Status})"
                                , "SyncNonCompactFile");
                            // Only swaps the placeholder for the task. If the task already
                            // finished and removed its key, nothing is re-added; if it failed, the
                            // key still holds null and now gets the faulted task.
                            fileChunkTasks.TryUpdate(taskChunkKey, syncChunkTask, null);
                        }  // end foreach
                    } while (!tupleSync.Item2);
                }
                catch (Exception ex)
                {
                    // Check for cancellation
                    var token = ctsSync.Token;
                    // ctsSync is cancelled only by a chunk failure here or by a source error
                    // below. The cancellation exceptions this causes are swallowed so execution
                    // falls through to WhenAll, which surfaces the chunk's real exception.
                    if (token.IsCancellationRequested)
                    {
                        if (ex is OperationCanceledException)
                        {
                            // Do nothing here
                        }
                        else
                        {
                            LoggingHelper.LogError(ex);
                            throw;
                        }
                    }
                    else
                    {
                        // An exception from Next, the semaphore wait or task creation is a source
                        // error. Chunk tasks already running are cancelled through the linked
                        // token, but they are not awaited before the rethrow.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            // No logging necessary if task is cancelled from the outside
                            // We cancel the source so we don't read it fully.
                            EventLog.LogError(ErrorLevel.Medium, "SyncNonCompactFile"
                                , "", $"Cancelling the sync for file '{filePath}' because of Source error");
                            ctsSync.Cancel();
                        }

                        // We need to make sure we rethrow because we need to know that the file wasn't fully read
                        throw;
                    }
                }

                // Check for cancellation
                cancellationToken.ThrowIfCancellationRequested();

                LoggingHelper.LogVerbose(this, () =>
                    $"{context.NameForLog} Awaiting the remaining {fileChunkTasks.Count} chunk tasks...", "SyncNonCompactFile");
                // Values is a snapshot taken at this call. Tasks finishing afterwards still run
                // their callbacks against the live dictionary.
                await Task.WhenAll(fileChunkTasks.Values);
                LoggingHelper.LogVerbose(this, () =>
                    $"{context.NameForLog} All remaining {fileChunkTasks.Count} chunk tasks have completed.", "SyncNonCompactFile");

                // Check for cancellation.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Wraps one chunk's work in a thread-pool task and guarantees completedFunc runs exactly
        /// once with the identifier, which is Default if syncing never produced one, and any
        /// exception caught.
        /// </summary>
        private Task SyncFileNonCompactChunkTask(ChunkInfo chunkInfo, CancellationToken cancellationToken
            , Func<ChunkHash> fGetHash
            , Func<ChunkHash, CancellationToken, Task<ChunkIdentifier>> fSyncChunk
            , Action<ChunkIdentifier, Exception> completedFunc
            )
        {
            if (fGetHash == null || fSyncChunk == null || completedFunc == null)
            {
                throw new InvalidOperationException("UNEXPECTED");
            }

            // We use a factory here to prevent the current thread from temporarily taking the tasks
            var task = Task.Run(async () =>
            {
                Exception exception = null;
                var chunkId = ChunkIdentifier.Default;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Runs before hashing, so an error it throws skips the hash and sync for this
                    // chunk.
                    _fThrowErrorOnceOnChunkDestinationWrite(chunkInfo.ChunkNumber);

                    var hash = fGetHash();

                    LoggingHelper.LogVerbose(this,
                        () => $"Running sync task for hash: '{hash}'" + $", offset: {chunkInfo.Offset}, size: {chunkInfo.ChunkSize}");

                    chunkId = await fSyncChunk(hash, cancellationToken);
                    // A Default identifier counts as failure, so the bloom-filter delegate and
                    // OnCompletedChunk never see it.
                    if (chunkId.IsDefault())
                    {
                        throw new InvalidOperationException($"Synchronization failed for {hash}");
                    }

                    _fAddToBloomFilter(chunkId);
                }
                catch (Exception ex)
                {
                    // Cancellation is recorded for the callback but not rethrown, so a cancelled
                    // chunk task completes normally and never faults WhenAll. Other errors are
                    // rethrown after logging and fault the task.
                    exception = ex;
                    // Don't want to log cancellation here
                    if (ex is OperationCanceledException)
                    {
                        // Do nothing
                    }
                    else
                    {
                        LoggingHelper.LogError(ex);
                        throw;
                    }
                }
                finally
                {
                    // Runs after the catch, so the callback sees the exception whether or not it
                    // was rethrown.
                    completedFunc(chunkId, exception);
                }
            });

            LoggingHelper.LogVerbose(this, () => $"Returning sync file task. task Id = {task.Id}", "SyncFileNonCompactChunkTask");
            return task;
        }

        /// <summary>
        /// A missing key or an exception is only logged, so the callers' finally blocks still go on
        /// to release the semaphore.
        /// </summary>
        private void RemoveFromNonCompactFileTasks(ConcurrentDictionary<int, Task> fileChunkTasks, int taskChunkKey, Path filePath)
        {
            try
            {
                // Remember this task is running concurrently...
                if (fileChunkTasks.TryRemove(taskChunkKey, out _))
                {
                    // Do nothing
                }
                else
                {
                    EventLog.LogError(ErrorLevel.Medium, $"{"RemoveFromNonCompactFileTasks"}"
                        , "", $"Error removing completed task '{taskChunkKey}' for file '{filePath}'");
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Medium, $"{"RemoveFromNonCompactFileTasks"}"
                    , "", $"Error removing completed task '{taskChunkKey}' for file '{filePath}'", ex);
            }
        }

        /// <summary>
        /// A disposed semaphore is logged rather than thrown, so a late completion callback cannot
        /// fault its task at this point. The token is used only in that log message.
        /// </summary>
        private void ReleaseNonCompactSemaphore(string contextName, SemaphoreSlim taskSemaphore, CancellationToken cancellationToken)
        {
            try
            {
                taskSemaphore.Release();

                LoggingHelper.LogVerbose(this,
                    () => $"{contextName} Released the semaphore (non-compact). CurrentCount = {taskSemaphore.CurrentCount}", "ReleaseNonCompactSemaphore");
            }
            catch (ObjectDisposedException)
            {
                LoggingHelper.LogVerbose(this,
                    () => $"{contextName} The semaphore (non-compact) is already disposed. cancellationToken.IsCancellationRequested = {cancellationToken.IsCancellationRequested}", "ReleaseNonCompactSemaphore");

            }
        }
    }
}
