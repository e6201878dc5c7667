using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Logging;

namespace WelmeVio.Async
{
    /// <summary>
    /// Options class used for asynchronous parallel processing.
    /// </summary>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TToken"></typeparam>
    public class AsyncParallelOptions<TSource, TToken>
    {
        /// <summary>
        /// Defaults scale with the processor count: on 8 processors up to 8 items run at once and
        /// up to 32 are taken from the source ahead of completion.
        /// </summary>
        public AsyncParallelOptions()
        {
            CancellationToken = CancellationToken.None;
            MaxDegreeOfParallelism = Environment.ProcessorCount;
            // Computed once from the default, so a later change to MaxDegreeOfParallelism leaves
            // TasksQueueSize as it was.
            TasksQueueSize = 4 * MaxDegreeOfParallelism;
        }

        /// <summary>
        /// Gets or sets cancellation token used while enumerating source enumerable.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Gets or sets maximum degree of parallelism.
        /// </summary>
        public int MaxDegreeOfParallelism { get; set; }

        /// <summary>
        /// Gets or sets capacity of a task queue.
        /// </summary>
        public int TasksQueueSize { get; set; }

        /// <summary>
        /// Gets or sets the optional action to execute if a Task completed with exception.
        /// If null - the exception is rethrown.
        /// </summary>
        public Action<TSource, Exception> ExceptionHandler { get; set; }

        /// <summary>
        /// Gets or sets predefined token to pass to a worker.
        /// </summary>
        public TToken Token { get; set; }

        /// <summary>
        /// Gets or sets an optional fn called *before* running a source item.
        /// If null - no call is made.
        /// </summary>
        public Func<TSource, object> BeforeHandler { get; set; }

        /// <summary>
        /// Gets or sets an optional fn called *after* running a source item.
        /// If null - no call is made.
        /// First parameter is a return value from BeforeHandler;
        /// second parameter is an optional exception occurred while running the item.
        /// The exception is rethrown.
        /// </summary>
        public Action<object, Exception> AfterHandler { get; set; }
    }

    /// <summary>
    /// Options class used for asynchronous parallel processing without the token.
    /// </summary>
    /// <typeparam name="TSource"></typeparam>
    public class AsyncParallelOptions<TSource> : AsyncParallelOptions<TSource, object>
    {
    }

    /// <summary>
    /// Class performing parallel ForEach for an async item action.
    /// </summary>
    /// <remarks>
    /// The difference with other existing alternative solutions is that multiple worker 
    /// tasks are treated pretty equally. The other known solutions, such as Dataflow's ActionBlock,
    /// are treating the parallel nature as some kind of pipeline with a fixed dispatcher. That would
    /// cause the uneven task allocation when some of the pipeline elements are ready and the other are not,
    /// i.e. all the queued tasks are milking the first worker until the other worker is done with its job.
    /// The better way is to create as many worker tasks as possible and execute the actions asynchronously
    /// as soon as workers are available.
    /// </remarks>
    public class AsyncParallel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncParallel"/> class.
        /// </summary>
        public AsyncParallel()
        {
            // Type name plus hash code as 8 hex digits, so log lines from concurrent instances can
            // be told apart.
            _logCategory = $"{GetType().Name}:{GetHashCode():X8}";
        }

        /// <summary>
        /// Executes an async action for each item of a source enumeration asynchronously.
        /// </summary>
        /// <typeparam name="TSource">The type of the t source.</typeparam>
        /// <param name="source">The source enumeration.</param>
        /// <param name="options">The option.</param>
        /// <param name="sourceItemAction">The source item action.</param>
        /// <returns>Task.</returns>
        /// <exception cref="System.ArgumentNullException">sourceItemAction</exception>
        public Task ForEach<TSource>(IEnumerable<TSource> source, 
            AsyncParallelOptions<TSource> options, 
            Func<TSource, CancellationToken, Task> sourceItemAction)
        {
            // Checked here because the adapter below would otherwise fail only when the first item
            // runs.
            if (sourceItemAction == null)
            {
                throw new ArgumentNullException(nameof(sourceItemAction));
            }

            // The token argument is dropped, since this overload has no caller token (TToken is
            // object).
            Func<TSource, object, CancellationToken, Task> action = (s, t, c) => sourceItemAction(s, c);
            return ForEach(source, options, action);
        }

        /// <summary>
        /// Executes an async action 
        /// for each item of a <see cref="IEnumerable{T}"/> collection asynchronously.
        /// </summary>
        /// <typeparam name="TSource">Type of the elements</typeparam>
        /// <param name="source">Source enumerable collection to iterate over.</param>
        /// <param name="options">Options.</param>
        /// <param name="sourceItemAction">Action to call for each item of a collection;
        /// The second parameter of type <typeparamref name="TToken"/> is an opaque object
        /// predefined in options passed to ForEach.
        /// The action must not be null.
        /// </param>
        /// <returns>Task.</returns>
        /// <exception cref="System.ArgumentNullException">sourceItemAction</exception>
        public async Task ForEach<TSource, TToken>(IEnumerable<TSource> source, 
            AsyncParallelOptions<TSource, TToken> options,
            Func<TSource, TToken, CancellationToken, Task> sourceItemAction, 
            Action<TSource> failedActions = null)
        {
            // The queue semaphore limits items taken from the enumerator and not yet finished; the
            // task semaphore limits items running at once.
            _queueSemaphore = new SemaphoreSlim(options.TasksQueueSize);
            _tasksSemaphore = new SemaphoreSlim(options.MaxDegreeOfParallelism);

            using (var enumerator = source.GetEnumerator())
            {
                var moveNext = true;
                while (moveNext) // MoveNext is the I/O operation (query execution)
                {
                    try
                    {
                        // A queue slot is taken before MoveNext, so the enumerator is never read
                        // more than TasksQueueSize items ahead of finished work. Cancellation
                        // while waiting throws here, and it is logged and rethrown.
                        await _queueSemaphore.WaitAsync(options.CancellationToken);

                        moveNext = enumerator.MoveNext();
                    }
                    catch (Exception iex)
                    {
                        LogForEachError<TSource, TToken>(iex);
                        throw;
                    }

                    if (!moveNext)
                    {
                        // The slot taken for a MoveNext that found no item is returned, so slots
                        // match items in flight.
                        _queueSemaphore.Release();
                        break;
                    }

                    // Counted as queued until the item gets a running slot, where it is moved to
                    // the running count.
                    Interlocked.Increment(ref _queuedTasks);

                    var sourceItem = enumerator.Current;

                    // A fresh key per item lets the item task remove itself from _tasks when it
                    // finishes.
                    var taskId = Guid.NewGuid();
                    if (!_tasks.TryAdd(taskId, null))
                    {
                        EventLog.LogError(
                            ErrorLevel.TransientError,
                            _logCategory,
                            string.Empty,
                            $"Error registering task {taskId}");
                    }

                    var task = GetItemTask(taskId,
                        sourceItem,
                        sourceItemAction,
                        options.CancellationToken,
                        options.ExceptionHandler,
                        options.Token,
                        options.BeforeHandler,
                        options.AfterHandler);
                    _tasks.TryUpdate(taskId, task, null);

                    EventLog.LogDebugVerbose(
                        _logCategory,
                        $"Running task {taskId}; queued: {_queuedTasks}, running: {_runningTasks}; total count: {_tasks.Count}");
                }
            }

            // Items that finished without a rethrown exception have already removed themselves, so
            // only tasks still registered are awaited.
            await Task.WhenAll(_tasks.Values.Where(t => t != null));
        }

        private Task GetItemTask<TSource, TToken>(
            Guid taskId,
            TSource sourceItem,
            Func<TSource, TToken, CancellationToken, Task> sourceItemAction, 
            CancellationToken cancellationToken,
            Action<TSource, Exception> exceptionHandler,
            TToken token,
            Func<TSource, object> beforeHandler,
            Action<object, Exception> afterHandler)
        {
            // With the token passed to Task.Run, an already cancelled token can stop the body from
            // starting at all.
            return Task.Run(
                    async () =>
                    {
                        // Items reached after cancellation return without running the action or
                        // either handler.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        var rethrown = false;
                        try
                        {
                            // The running slot is acquired first, and the queue slot taken in
                            // ForEach is held until this block exits, so an item counts against
                            // the queue limit until it has finished running.
                            using (await _tasksSemaphore.UseAsync(cancellationToken))
                            using (_queueSemaphore.ReleaseWhenDisposed())
                            {
                                // These counters feed the log messages only.
                                Interlocked.Decrement(ref _queuedTasks);
                                Interlocked.Increment(ref _runningTasks);

                                EventLog.LogDebugVerbose(
                                    _logCategory,
                                    $"Running task {taskId}; queued: {_queuedTasks}, running: {_runningTasks}");

                                // The value BeforeHandler returns is passed to AfterHandler as its
                                // context. If BeforeHandler throws, neither the action nor
                                // AfterHandler runs.
                                var context = beforeHandler?.Invoke(sourceItem);
                                Exception exHandler = null;
                                try
                                {
                                    await sourceItemAction(sourceItem, token, cancellationToken);
                                }
                                catch (Exception iex)
                                {
                                    // Kept so AfterHandler sees the failure, then rethrown to the
                                    // outer handler.
                                    exHandler = iex;
                                    throw;
                                }
                                finally
                                {
                                    // Runs on success with a null exception and on failure with
                                    // the exception. An exception thrown here replaces the
                                    // action's exception.
                                    afterHandler?.Invoke(context, exHandler);
                                }

                                EventLog.LogDebugVerbose(
                                    _logCategory,
                                    $"Task {taskId} completed successfully; queued: {_queuedTasks}, running: {_runningTasks}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // possibly the process / app domain is going down,
                            // so wait for it to handle the cancellation and kill the process
                            cancellationToken.ThrowIfCancellationRequested();

                            // Reached only when cancellation was not requested; on cancellation
                            // the exception becomes an OperationCanceledException and is neither
                            // logged nor passed to the handler.
                            EventLog.LogDebugVerbose(
                                    _logCategory,
                                    $"Error executing task {taskId}.\n\r" + ex.ToString());

                            EventLog.LogError(
                                ErrorLevel.TransientError,
                                _logCategory,
                                string.Empty,
                                $"Error executing task {taskId}.",
                                ex);
                            // With a handler the exception is consumed and the item task completes
                            // normally; without one the item task faults.
                            if (exceptionHandler != null)
                            {
                                exceptionHandler(sourceItem, ex);
                            }
                            else
                            {
                                rethrown = true;
                                throw;
                            }
                        }
                        finally
                        {
                            if (taskId != Guid.Empty && !rethrown)
                            {
                                Task itemTask = null;
                                // Removal keeps _tasks limited to unfinished or faulted items.
                                if (!_tasks.TryRemove(taskId, out itemTask))
                                {
                                    EventLog.LogError(
                                        ErrorLevel.TransientError,
                                        _logCategory,
                                        string.Empty,
                                        $"Error removing completed task {taskId}.");
                                }
                            }
                            Interlocked.Decrement(ref _runningTasks);

                            EventLog.LogDebugVerbose(
                                _logCategory,
                                $"Finished running task {taskId}; queued: {_queuedTasks}, running: {_runningTasks}");
                        }
                    },
                    cancellationToken);
        }

        /// <summary>
        /// Logs at verbose level only. The exception itself is rethrown by the caller.
        /// </summary>
        private void LogForEachError<TSource, TToken>(Exception iex)
        {
            EventLog.LogDebugVerbose(_logCategory, $"Error in {nameof(ForEach)}<{typeof(TSource).Name}>: {iex}");
        }

        private SemaphoreSlim _queueSemaphore;
        private SemaphoreSlim _tasksSemaphore;
        private int _queuedTasks;
        private int _runningTasks;
        private ConcurrentDictionary<Guid, Task> _tasks = new ConcurrentDictionary<Guid, Task>();
        private string _logCategory;
    }
}
