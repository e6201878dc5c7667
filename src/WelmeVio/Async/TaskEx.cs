using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Logging;
using WelmeVio.Functional;
using WelmeVio.Core;
using WelmeVio.Config;
using WelmeVio.ErrorHandling;
using System.Runtime.CompilerServices;

namespace WelmeVio.Async
{
	public static class TaskEx
	{
		public static readonly Task Empty = Task.FromResult(Unit.Instance);

		/// <summary>
		/// Task that is never complete
		/// </summary>
		/// <value>Never</value>
		public static readonly Task Never = new TaskCompletionSource<Unit>().Task;

		public static async Task<U> Select<T, U>(this Task<T> t, Func<T, U> f)
		{
			return f(await t);
		}

		public static async Task<U> SelectMany<T, U>(this Task<T> t, Func<T, Task<U>> f)
		{
			return await f(await t);
		}

		public static async Task<V> SelectMany<T, U, V>(this Task<T> t, Func<T, Task<U>> f, Func<T, U, V> g)
		{
			var x = (await t);

			// The result of t is awaited once and passed to both f and g.
			return g(x, await f(x));
		}

		public static async Task<T> Then<T>(this Task t, Func<T> f)
		{
			await t;
			return f();
		}

		public static async Task Then(this Task t, Action a)
		{
			await t;
			a();
		}

		public static async Task<T> ThenAsync<T>(this Task t, Func<Task<T>> f)
		{
			await t;
			return await f();
		}

		public static async Task ThenAsync(this Task t, Func<Task> f)
		{
			await t;
			await f();
		}

		public static async Task Catch<E>(this Task t, Action<E> a) where E : Exception
		{
			try
			{
				await t;
			}
			catch (E e)
			{
				a(e);
			}
		}

		public static async Task<T> Catch<T, E>(this Task<T> t, Func<E, T> f) where E : Exception
		{
			try
			{
				return await t;
			}
			catch (E e)
			{
				return f(e);
			}
		}

		public static async Task CatchAsync<E>(this Task t, Func<E, Task> f) where E : Exception
		{
			try
			{
				await t;
			}
			catch (E e)
			{
				await f(e);
			}
		}

		public static async Task<T> CatchAsync<T, E>(this Task<T> t, Func<E, Task<T>> f) where E : Exception
		{
			try
			{
				return await t;
			}
			catch (E e)
			{
				return await f(e);
			}
		}

		public static async Task<T> OnError<T>(this Task<T> t, Action errorAction)
		{
			try
			{
				return await t;
			}
			catch
			{
				errorAction();
				// Rethrows the original exception after the action runs, so this observes errors
				// without handling them.
				throw;
			}
		}

		public static async Task Finally(this Task t, Action a)
		{
			try
			{
				await t;
			}
			finally
			{
				a();
			}
		}

		public static async Task FinallyAsync(this Task t, Func<Task> f)
		{
			try
			{
				await t;
			}
			finally
			{
				await f();
			}
		}

		public static Task Using(this Task t, IDisposable disposable)
		{
			// Disposes on success, fault and cancellation alike.
			return t.Finally(() => disposable.Dispose());
		}

		public static Task IgnoreExceptions<E>(this Task t) where E : Exception
		{
			return t.Catch<E>(_ => { });
		}

		public static Task<TResult> IgnoreExceptions<TResult, E>(this Task<TResult> t, Func<E, TResult> f) where E : Exception
		{
			return t.Catch(f);
		}

		public static async Task<T> Do<T>(this Task<T> task, Action<T> action)
		{
			var result = await task;
			action(result);
			return result;
		}

		public static async Task<T> DoAsync<T>(this Task<T> task, Func<T, Task> asyncAction)
		{
			var result = await task;
			await asyncAction(result);
			return result;
		}

		/// <summary>
		/// Execute a function each time a particular exception is thrown until success, up to a maximum number of retries, with an interval between retries
		/// </summary>
		/// <typeparam name="T">The type of the awaitable task returned by f</typeparam>
		/// <typeparam name="E">The type of the exception to retry on</typeparam>
		/// <param name="f">The operation to retry on failure</param>
		/// <param name="numTries">The maximum number of times to execute the operation f</param>
		/// <param name="initialRetryInterval">The interval between retries (may be zero to immediately re-attempt the operation if it fails).  Note that this is the delay to apply
		/// before the first re-attempt of the opearation; multiplied internally by a random factor for actual delay</param>
		/// <param name="backoffMultiplier">The backoff multiplier applied per attempt: uses value^(attempt# - 1).  This value must be at least 1.0.</param>
		/// <returns>The first task completion after an execution of the operation f that completes without throwing an exception</returns>
		public static async Task<T> WithRetry<T, E>(this Func<CancellationToken, Task<T>> f, int numTries, TimeSpan initialRetryInterval, double backoffMultiplier, TimeSpan timeout, CancellationToken cancellationToken, EventHandler<RetryEventArgs> retryNotificationCallback, bool reportAllExceptions) where E : Exception
		{
			// Process-wide counter that tags every log line of one WithRetry call.
			var retrierId = Interlocked.Increment(ref _retrierId);

			var triesRemaining = numTries;
			var retryInterval = initialRetryInterval;

			var randomGenerator = new Random(Environment.TickCount);
			var randomizer = withRetryRandomizerPercent.Value;

			// A zero or negative timeout runs each attempt with the caller's token only and no
			// per-attempt limit.
			var retryWithTimeout = (timeout.Ticks > 0);

			// Maps each failure reason id to the number of times that reason has failed. It is
			// seeded with Guid.Empty at zero, so the first failure with that id is counted as 1.
			var failureReasonsTracker = new Dictionary<Guid, int>{ { Guid.Empty, 0 }};
			var totalFailureCount = 0;
			var exceptions = new List<Exception>();

			EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) Retrying with timeout: {retryWithTimeout} ({timeout}, {numTries} times)");

			while(true)
			{
				cancellationToken.ThrowIfCancellationRequested();

				try
				{
					if(retryWithTimeout)
					{
						// The sources are disposed when the attempt ends, on every path.
						var cts = new CancellationTokenSource();
						var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);
						try
						{
						var task = f(linkedCts.Token);

						// AwaitFor with a positive timeout returns a value only if f finished in
						// time. On timeout the attempt is cancelled through cts and awaited, so a
						// cancellation caused by our own timeout becomes a RetryTimeoutException
						// and is retried.
						var completed = await task.AwaitFor(timeout);

						if(completed.HasValue)
						{
							return completed.OrDefault();
						}

						try
						{
							EventLog.LogDebug("TaskEx.WithRetry", $"({retrierId}) The operation attempt timed out after {timeout}. task.Id: {task.Id}");
							cts.Cancel();
							await task;
						}
						catch (Exception ex)
						{
							if(ex is OperationCanceledException)
							{
								EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) Exception during timed-out task cancellation. {ex}");
							}
							else
							{
								EventLog.LogDebug("TaskEx.WithRetry", $"({retrierId}) Exception during timed-out task cancellation. {ex}");
							}

							switch(ex)
							{
							case TaskCanceledException ioce:
								if (ioce.CancellationToken == cts.Token)
								{
									EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) Initiated task cancellation due to timeout. {ioce}");
									break;
								}
								else
								{
									EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) Task cancelled while processing timeout. {ioce}");
									break;
								}

							case OperationCanceledException oce:
								{
									var diagnosticString =
										$"cancellationToken.IsCancellationRequested: {cancellationToken.IsCancellationRequested}\n" +
										$"cts.Token.IsCancellationRequested {cts.Token.IsCancellationRequested}\n" +
										$"linkedCts.Token.IsCancellationRequested {linkedCts.Token.IsCancellationRequested}\n" +
										$"oce.CancellationToken == cts.Token: {oce.CancellationToken == cts.Token}\n" +
										$"oce.CancellationToken == linkedCts.Token: {oce.CancellationToken == linkedCts.Token}\n" +
										$"oce.CancellationToken == cancellationToken: {oce.CancellationToken == cancellationToken}\n";
									EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) OCE {diagnosticString}: {oce}");
									// An OperationCanceledException from cts, or from the linked
									// token while the caller has not cancelled, comes from our
									// timeout and is retried. Any other cancellation propagates to
									// the caller.
									if (oce.CancellationToken == cts.Token || (oce.CancellationToken == linkedCts.Token && !cancellationToken.IsCancellationRequested))
									{
										EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) Initiated task cancellation due to timeout. {oce}");
										break;
									}
									else
									{
										EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) Task cancelled while processing timeout. {oce}");
										throw;
									}
								}

							default:
								EventLog.LogError(ErrorLevel.DebugVerbose, "TaskEx.WithRetry", "", $"({retrierId}) Exception during timed-out task cancellation", ex);

								throw;
							}
						}

						throw new RetryTimeoutException(timeout);
						}
						finally
						{
							linkedCts.Dispose();
							cts.Dispose();
						}
					}

					{
						var result = await f(cancellationToken);

						// Logs only when at least one earlier attempt failed.
						if(triesRemaining < numTries)
						{
							EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) Retried task successful on attempt {(numTries - triesRemaining+1)}.");
						}

						return result;
					}
				}
				catch (OperationCanceledException oce)
				{
					// Cancellation always ends the loop and is never retried. It is logged only
					// when the token is not the caller's own.
					if (oce.CancellationToken != cancellationToken)
					{
						EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) triesRemaining: {triesRemaining}, retryInterval: {retryInterval}, totalFailureCount: {totalFailureCount} Error: {oce.ToString()}");
					}
					throw;
				}
				catch(Exception ex) when (ex is E || ex is RetryTimeoutException)
				{
					var retryAfterInterval = ex.GetRetryAfterInterval();
					var tooManyRequests = ex.GetTooManyRequests();
					++totalFailureCount;
					var failureCount = 0;
					var failureReasonId = ex.GetReasonId();
					if (failureReasonsTracker.TryGetValue(failureReasonId, out failureCount))
					{
						++failureCount;
					}
					else
					{
						failureCount = 1;
					}

					failureReasonsTracker[failureReasonId] = failureCount;
					// Tries are counted per failure reason, not in total, so different reasons
					// each get numTries attempts and the loop can run longer than numTries in all.
					// triesRemaining reflects only the current reason.
					triesRemaining = numTries - failureCount;

					// A failure seen after the caller has cancelled turns into cancellation
					// instead of a retry or a MaximumRetriesException.
					if (cancellationToken.IsCancellationRequested)
					{
						EventLog.LogDebugVerbose("TaskEx.WithRetry", $"Exception ignored due to cancelation ({retrierId}) triesRemaining: {triesRemaining}, retryInterval: {retryInterval}, retryAfterInterval: {retryAfterInterval}, tooManyRequests: {tooManyRequests}, totalFailureCount: {totalFailureCount}, failureReasonId: {failureReasonId:N} Error: {ex}");
						cancellationToken.ThrowIfCancellationRequested();
					}

					EventLog.LogError(ErrorLevel.DebugVerbose, "TaskEx.WithRetry", "", $"({retrierId}) triesRemaining: {triesRemaining}, retryInterval: {retryInterval}, retryAfterInterval: {retryAfterInterval}, tooManyRequests: {tooManyRequests}, totalFailureCount: {totalFailureCount}, failureReasonId: {failureReasonId:N}", ex);
					EventLog.LogDebugVerbose("TaskEx.WithRetry", $"({retrierId}) triesRemaining: {triesRemaining}, retryInterval: {retryInterval}, retryAfterInterval: {retryAfterInterval}, tooManyRequests: {tooManyRequests}, totalFailureCount: {totalFailureCount}, failureReasonId: {failureReasonId:N} Error: {ex}");
					// Exceptions are inserted at the front, so aggregates list the newest first.
					exceptions.Insert(0, ex);

					if (triesRemaining <= 0)
					{
						if (reportAllExceptions)
						{
							throw new MaximumRetriesException(exceptions);
						}
						else
						{
							throw new MaximumRetriesException(ex);
						}
					}

					if (retryNotificationCallback != null)
					{
						var retryEventArgs = new RetryEventArgs(triesRemaining, ex, retryInterval);
						retryNotificationCallback(f, retryEventArgs);

						// The callback may veto further retries by clearing CanRetry. The current
						// exception is then rethrown, or all exceptions are aggregated if there is
						// more than one and all were requested.
						if (!retryEventArgs.CanRetry)
						{
							if (reportAllExceptions && exceptions.Count > 1)
							{
								throw new AggregateException(exceptions);
							}
							else
							{
								throw;
							}
						}
					}

					// The retry-after value is in seconds and overrides the backoff schedule
					// whenever it is positive. In that case retryInterval is left unchanged, so
					// logs and callbacks show the previous backoff value.
					var milliseconds = retryAfterInterval * 1000;
					if (milliseconds > 0)
					{
						await Task.Delay(milliseconds, cancellationToken);
					}
					else if(initialRetryInterval > TimeSpan.Zero)
					{
						// Delay grows as initialRetryInterval * backoffMultiplier^(failureCount-1)
						// * (1 + r/10000), where r is drawn from [0, randomizer*100). With the
						// default 20 percent the factor falls in [1.0, 1.2). For example, 2s with
						// a multiplier of 2 on a reason's third failure gives 8s to just under
						// 9.6s.
						retryInterval = initialRetryInterval.MultiplyBy(Math.Pow(backoffMultiplier, failureCount-1) * (1 + (randomGenerator.Next(randomizer * 100) / 10000.0)));
						await Task.Delay(retryInterval, cancellationToken);
					}
				}
				catch (Exception ex)
				{
					LoggingHelper.LogError(ex, $"({retrierId}) Breaking retry loop. triesRemaining: {triesRemaining}, totalFailureCount: {totalFailureCount}");

					// Aggregation happens only when earlier retried failures exist. A lone
					// unexpected exception is rethrown unchanged.
					if (reportAllExceptions && exceptions.Count > 1)
					{
						exceptions.Insert(0, ex);
						throw new AggregateException(exceptions);
					}
					else
					{
						throw;
					}
				}
			}
		}

		public static Task WithRetry<E>(this Func<CancellationToken, Task> f, int numTries, TimeSpan initialRetryInterval, double backoffMultiplier, TimeSpan timeout, CancellationToken cancellationToken, EventHandler<RetryEventArgs> retryNotificationCallback, bool reportAllExceptions) where E : Exception
		{
			// Adapts a non-generic operation by returning Unit, so both overloads share one retry
			// loop.
			return WithRetry<Unit, E>(async ct => { await f(ct); return Unit.Instance; }, numTries, initialRetryInterval, backoffMultiplier, timeout, cancellationToken, retryNotificationCallback, reportAllExceptions);
		}

		/// <summary>
		/// Attempt to set the result of a TaskCompletionSource by awaiting a Task
		/// </summary>
		/// <returns>True if this was the first attempted completion of the TaskCompletionSource</returns>
		/// <param name="tcs">The TaskCompletionSource</param>
		/// <param name="task">The Task to await</param>
		public static async Task<bool> TrySetFromTask<T>(this TaskCompletionSource<T> tcs, Task<T> task)
		{
			try
			{
				// A cancelled task surfaces here as TaskCanceledException. Other
				// OperationCanceledExceptions are stored as faults.
				return tcs.TrySetResult(await task);
			}
			catch(TaskCanceledException)
			{
				return tcs.TrySetCanceled();
			}
			catch(Exception ex)
			{
				return tcs.TrySetException(ex);
			}
		}

		/// <summary>
		/// Wait for a Task to complete, or timeout after a specified time period.
		/// </summary>
		/// <returns><c>true</c>, if the Task completed before the timeout period expired, <c>false</c> otherwise</returns>
		/// <param name="task">The Task to wait on for completion.</param>
		/// <param name="timeout">The timeout period; the maximum amount of time to wait for the Task to complete</param>
		/// <param name="cancellationToken">An optional cancellation token to cancel the await</param>
		/// <remarks>A timeout of zero means that the Task will be interrogated for completion and never blocks.</remarks>
		/// <remarks>A timeout less than zero means that the Task completion will be awaited until it either completes
		/// or is canceled via the optionsl cancellation token.</remarks>
		public static async Task<bool> AwaitFor(this Task task, TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken))
		{
			// check for an immediate condition or no timeout
			if(task.IsCompleted || (timeout < TimeSpan.Zero))
			{
				// wait on the task, rethrow and cancellation or exceptions
				await task;

				// reaching here means task completed
				return true;
			}

			// start with task not completed
			var isTaskCompleted = false;

			using(var csTime = new CancellationTokenSource())
			{
				using(var csLinked = CancellationTokenSource.CreateLinkedTokenSource(csTime.Token, cancellationToken))
				{
					// create timeout task
					var timeoutTask = Task.Delay(timeout, csLinked.Token);

					// wait for any task to complete 
					if(task == await Task.WhenAny(task, timeoutTask))
					{
						// reaching here means the task was completed first
						isTaskCompleted = true;

						// cancel the timeout
						csTime.Cancel();
					}
				}
			}

			// False also when the caller's token cancels the delay. In that case WhenAny returns
			// the cancelled timeout task rather than throwing.
			return isTaskCompleted;
		}

		/// <summary>
		/// Wait for a Task to complete, or timeout after a specified time period.
		/// </summary>
		/// <returns>A Maybe&lt;T> containing the task value if the task completed before the timeout period, Maybe&lt;T>.Nothing otherwise.</returns>
		/// <param name="task">The Task to wait on for completion.</param>
		/// <param name="timeout">The timeout period; the maximum amount of time to wait for the Task to complete.</param>
		/// <remarks>A timeout of zero means that the Task will be interrogated for completion and never blocks.</remarks>
		/// <remarks>A timeout less than zero means that the Task completion will be awaited until it completes.</remarks>
		public static async Task<Maybe<T>> AwaitFor<T>(this Task<T> task, TimeSpan timeout)
		{
			// Waits with no cancellation token. A negative timeout waits until the task ends.
			if(await task.AwaitFor(timeout, default(CancellationToken)))
			{
				// task completed, get it's value
				return Maybe.Create(await task);
			}
			else
			{
				return Maybe<T>.Nothing;
			}
		}

		static int _periodicGCCheckId = 0;
		static long _lastGcCheckTime = DateTimeEx.UtcNow.ToBinary();
		static int _retrierId = 0;

		public static async Task AwaitWithPeriodicGC(this Task task, TimeSpan period)
		{
			var periodicGCCheckId = Interlocked.Increment(ref _periodicGCCheckId);
			int collectionCount = GC.CollectionCount(0);
			string logPrefix = EventLog.VerboseLoggingEnabled ? $"task:<{task.GetHashCode():X8}> " : string.Empty;

			// Each period without completion gives a chance to collect. Exceptions from the task
			// surface from AwaitFor once it completes.
			while(!await task.AwaitFor(period))
			{
				collectionCount = checkForCollection(collectionCount, period, periodicGCCheckId, logPrefix);
			}
		}

		public static async Task<T> AwaitWithPeriodicGC<T>(this Task<T> task, TimeSpan period, [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int lineNumber = 0)
		{
			if(EventLog.VerboseLoggingEnabled)
			{
				EventLog.LogDebugVerbose(nameof(AwaitWithPeriodicGC), $"task:<{task.GetHashCode():X8}> {callerFilePath} {lineNumber}");
			}

			// The cast selects the non-generic overload and avoids recursion into this method.
			await ((Task)task).AwaitWithPeriodicGC(period);
			return await task;
		}

		/// <summary>
		/// Wait for a Task to complete, or throw a TimeoutException if a specified time period elapses
		/// </summary>
		/// <returns>The (awaited) result of the task's future completion</returns>
		/// <param name="task">The Task to wait on for completion</param>
		/// <param name="timeout">The maximum amount of time to wait</param>
		/// <param name="timeoutMessage">The timeout exception message if a timeout occurs</param>
		/// <param name="cancellationToken">An optional cancellation token to cancel the delay</param>
		/// <exception cref="TimeoutException">When the specified timeout period has elapsed without the task completing</exception>
		public static async Task<TResult> AwaitForOrThrow<TResult>(this Task<TResult> task, TimeSpan timeout, string timeoutMessage, CancellationToken cancellationToken = default(CancellationToken))
		{
			using(var csTime = new CancellationTokenSource())
			{
				using(var csLinked = CancellationTokenSource.CreateLinkedTokenSource(csTime.Token, cancellationToken))
				{
					var timeoutTask = Task.Delay(timeout, csLinked.Token);

					if(task == await Task.WhenAny(task, timeoutTask))
					{
						csTime.Cancel();
						return await task;
					}
				}
			}

			// This is also thrown when cancellationToken fires first, not only when the time runs
			// out.
			throw new TimeoutException(timeoutMessage);
		}

		public static IEnumerable<TTask> IncompleteTasks<TTask>(this IEnumerable<TTask> tasks) where TTask : Task
		{
			return tasks.Where(t => {
				// remove tasks that could never complete
				return !t.IsCanceled && (!t.IsCompleted  && !t.IsFaulted);
			});
		}

		/// <summary>
		/// Wait for all inputs tasks to complete or error, returning the tasks that ran to completion
		/// </summary>
		/// <typeparam name="TTask">The type of the input tasks.</typeparam>
		/// <param name="tasks">Input tasks.</param>
		/// <returns>Tasks that ran to completion.</returns>
		public static async Task<IEnumerable<TTask>> WhenAllComplete<TTask>(this IEnumerable<TTask> tasks) where TTask : Task
		{
			var inputTasks = tasks.ToList();
			var taskList = inputTasks.IncompleteTasks().ToList();
			var exceptions = new List<Exception>();

			while(taskList.Count > 0)
			{
				try
				{
					// With await, only the first inner exception is thrown, and it is not an
					// AggregateException. The faults are therefore gathered from the tasks
					// themselves.
					await Task.WhenAll(taskList);
				}
				catch(Exception)
				{
					exceptions.AddRange(taskList.Where(t => t.IsFaulted).SelectMany(t => t.Exception.Flatten().InnerExceptions));
				}

				// Recomputed after each wait. WhenAll ends only when every task has finished, so
				// one pass normally empties the list.
				taskList = inputTasks.IncompleteTasks().ToList();
			}

			// if any exceptions were collected, throw them as an aggregate
			if(exceptions.Count > 0)
			{
				throw new AggregateException(exceptions);
			}

			// return the tasks that completed as expected
			return inputTasks.Where(t => t.Status == TaskStatus.RanToCompletion);
		}

		public static bool CompletedExecution(this Task task)
		{
			if (task == null)
			{
				throw new ArgumentNullException(nameof(task));
			}

			// IsCompleted already covers the cancelled and faulted states.
			return (task.IsCompleted || task.IsCanceled || task.IsFaulted);
		}

		/// <summary>
		/// Read once from configuration on first use and cached for the process lifetime. It
		/// defaults to 20.
		/// </summary>
		readonly static Lazy<int> withRetryRandomizerPercent = new Lazy<int>(() => ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "TaskExWithRetryIntervalRandomizerPercent", 20));

		private static int checkForCollection(int collectionCount, TimeSpan period, int periodicGCCheckId = 0, string logPrefix = "")
		{
			var count = GC.CollectionCount(0);
			// A forced collection is considered only if no gen-0 collection happened since the
			// last check, that is, when memory is idle.
			if(count == collectionCount)
			{
				var dtNow = DateTimeEx.UtcNow;
				var dueTime = _lastGcCheckTime;
				// _lastGcCheckTime is shared by all waiters, so at most about one forced
				// collection happens per period across the process.
				if( dtNow - DateTime.FromBinary(dueTime) > period)
				{
					// Only the waiter that wins the compare-exchange collects. The others see a
					// changed value and skip.
					if(Interlocked.CompareExchange(ref _lastGcCheckTime, dtNow.ToBinary(), dueTime) == dueTime)
					{
						// try bring down memory
						var beforeKB = GC.GetTotalMemory(false);
						// The second collection reclaims objects freed by the finalizers that ran
						// in between.
						GC.Collect();
						GC.WaitForPendingFinalizers();
						GC.Collect();

						EventLog.LogDebug("TaskEx.checkForCollection", $"{logPrefix}({periodicGCCheckId}) Total memory before/after GC.Collect() : {beforeKB} / {GC.GetTotalMemory(false)}");
						// Returns the count after our own collection so that it does not count as
						// idle activity next time.
						return GC.CollectionCount(0);
					}
				}
			}

			return count;
		}
	}
}
