/*
 * Extension methods on SemaphoreSlim that acquire and release it, writing verbose log lines tagged
 * with the semaphore's hash and the caller's file and line. UseAsync and EnterAsync share one wait
 * loop and one global call counter. UseAsync returns a disposable that releases the semaphore,
 * while EnterAsync leaves the release to the caller through ReleaseAndLog or ReleaseWhenDisposed.
 * WaitAndReleaseWhenDisposed waits synchronously, then hands off to ReleaseWhenDisposed, which
 * calls ReleaseAndLog. Release failures are logged and rethrown.
 */
namespace WelmeVio.Async
{
   using WelmeVio.Config;
   using WelmeVio.Logging;
   using System;
   using System.IO;
   using System.Runtime.CompilerServices;
   using System.Threading;
   using System.Threading.Tasks;

   public static class SemaphoreEx
   {
      /// <summary>
      /// Shared counter: each UseAsync or EnterAsync call takes the next value, so that call's
      /// await, entered and releasing log lines can be matched.
      /// </summary>
      private static int _id;
      private static readonly TimeSpan _waitTime;

      /// <summary>
      /// Read once for the type; if the setting is absent, the default of 10 gives a ten-second
      /// interval.
      /// </summary>
      static SemaphoreEx() => _waitTime = TimeSpan.FromSeconds(ConfigHelper.GetPropertyAsInt("", "SemaphoreExWaitTimeSec", 10));

      /// <summary>
      /// Asynchronously acquire the semaphore, and return a disposable that will release the semaphore when disposed
      /// </summary>
      public static async Task<IDisposable> UseAsync(
          this SemaphoreSlim semaphore,
          CancellationToken cancellationToken = default,
          [CallerFilePath] string callerFilePath = "",
          [CallerLineNumber] int lineNumber = 0)
      {
         // Only the file name is kept, so a path like src/X/Foo.cs is logged as Foo.cs.
         callerFilePath = Path.GetFileName(callerFilePath);

         var id = Interlocked.Increment(ref _id);
         // Formats the hash as eight hex digits, so a hash of 255 becomes <000000FF>.
         var semaphoreHC = $"<{semaphore?.GetHashCode():X8}>";
         EventLog.LogDebugVerbose("SemaphoreEx.UseAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <await> {callerFilePath} {lineNumber}");
         // WaitAsync with -1 has no timeout, so a false result comes from the AwaitWithPeriodicGC
         // wrapper, which is given _waitTime. The loop retries until it gets true and checks
         // cancellation on each pass.
         while (!await semaphore.WaitAsync(-1, cancellationToken).AwaitWithPeriodicGC(_waitTime))
         {
            cancellationToken.ThrowIfCancellationRequested();
            EventLog.LogDebugVerbose("SemaphoreEx.UseAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <await-failed> {callerFilePath} {lineNumber}");
         }

         EventLog.LogDebugVerbose("SemaphoreEx.UseAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <entered> {callerFilePath} {lineNumber}");

         // The callback's flag says whether the release came from Dispose or, when false, is
         // labelled Finalizer. The closure keeps this call's id and caller, so the release log
         // lines match this acquisition.
         return FinalizableDisposable.Create(disposing =>
         {
            var cause = disposing ? "Dispose" : "Finalizer";
            EventLog.LogDebugVerbose("SemaphoreEx.UseAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <releasing> {cause} {callerFilePath} {lineNumber}");
            try
            {
               semaphore.Release();
               EventLog.LogDebugVerbose("SemaphoreEx.UseAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <released> in {cause} {callerFilePath} {lineNumber}");
            }
            catch (Exception ex)
            {
               EventLog.LogError(ErrorLevel.Error, "SemaphoreEx.UseAsync", string.Empty, $"[{Thread.CurrentThread.ManagedThreadId}] {semaphoreHC} {id} {semaphore.CurrentCount} <releasingFailed>", ex);
               EventLog.LogDebugVerbose("SemaphoreEx.UseAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <releasingFailed>. {ex.Message}", ex.StackTrace);
               // Rethrows after logging, so a failed release still reaches whoever disposed. An
               // example is SemaphoreSlim throwing when its maximum count would be exceeded.
               throw;
            }
         });
      }

      /// <summary>
      /// Acquires like UseAsync but returns nothing, so the caller owns one count and must release
      /// it.
      /// </summary>
      public static async Task EnterAsync(
          this SemaphoreSlim semaphore,
          CancellationToken cancellationToken = default,
          [CallerFilePath] string callerFilePath = "",
          [CallerLineNumber] int lineNumber = 0)
      {
         callerFilePath = Path.GetFileName(callerFilePath);

         var id = Interlocked.Increment(ref _id);
         var semaphoreHC = $"<{semaphore?.GetHashCode():X8}>";
         EventLog.LogDebugVerbose("SemaphoreEx.EnterAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <await> {callerFilePath} {lineNumber}");
         while (!await semaphore.WaitAsync(-1, cancellationToken).AwaitWithPeriodicGC(_waitTime))
         {
            cancellationToken.ThrowIfCancellationRequested();
            EventLog.LogDebugVerbose("SemaphoreEx.EnterAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <await-failed> {callerFilePath} {lineNumber}");
         }

         EventLog.LogDebugVerbose("SemaphoreEx.EnterAsync", $"{semaphoreHC} {id} {semaphore.CurrentCount} <entered> {callerFilePath} {lineNumber}");
      }

      /// <summary>
      /// Asynchronously release the semaphore when the returned disposable is disposed.
      /// </summary>
      public static IDisposable ReleaseWhenDisposed(
          this SemaphoreSlim semaphore,
          [CallerFilePath] string callerFilePath = "",
          [CallerLineNumber] int lineNumber = 0)
      {
         callerFilePath = Path.GetFileName(callerFilePath);
         // The path is already trimmed here; ReleaseAndLog trims it again, which leaves a bare
         // name unchanged.
         return FinalizableDisposable.Create(disposing => { semaphore.ReleaseAndLog(disposing, callerFilePath, lineNumber); });
      }

      public static void ReleaseAndLog(
          this SemaphoreSlim semaphore,
          bool disposing = true,
          [CallerFilePath] string callerFilePath = "",
          [CallerLineNumber] int lineNumber = 0)
      {
         callerFilePath = Path.GetFileName(callerFilePath);
         var semaphoreHC = $"<{semaphore?.GetHashCode():X8}>";
         var cause = disposing ? "Dispose" : "Finalizer";
         // Unlike the UseAsync lines, these carry no call id, so they can only be matched by hash
         // and caller.
         EventLog.LogDebugVerbose("SemaphoreEx.ReleaseWhenDisposed", $"{semaphoreHC} {semaphore.CurrentCount} <releasing> {cause} {callerFilePath} {lineNumber}");

         try
         {
            semaphore.Release();
            EventLog.LogDebugVerbose("SemaphoreEx.ReleaseWhenDisposed", $"{semaphoreHC} {semaphore.CurrentCount} <released> in {cause} {callerFilePath} {lineNumber}");
         }
         catch (Exception ex)
         {
            EventLog.LogError(ErrorLevel.Error, "SemaphoreEx.ReleaseWhenDisposed", string.Empty, $"[{Thread.CurrentThread.ManagedThreadId}] {semaphoreHC} {semaphore.CurrentCount} <releasingFailed>", ex);
            EventLog.LogDebugVerbose("SemaphoreEx.ReleaseWhenDisposed", $"{semaphoreHC} {semaphore.CurrentCount} <releasingFailed>. {ex.Message}", ex.StackTrace);
            throw;
         }
      }

      /// <summary>
      /// Synchronously acquire the semaphore, and return a disposable that will release the semaphore when disposed
      /// </summary>
      public static IDisposable WaitAndReleaseWhenDisposed(
          this SemaphoreSlim semaphore,
          CancellationToken cancellationToken = default,
          [CallerFilePath] string callerFilePath = "",
          [CallerLineNumber] int lineNumber = 0)
      {
         // A plain blocking wait, with no retry loop and no entry logging. If cancellation throws
         // here, it does so before any disposable exists, so nothing gets released.
         semaphore.Wait(cancellationToken);
         // Passing the caller info on explicitly makes the release log show the original call site
         // rather than this file.
         return semaphore.ReleaseWhenDisposed(callerFilePath, lineNumber);
      }
   }
}
