/*
 * Watches a long-running operation for stalls. The operation calls Heartbeat periodically, while a
 * background monitor thread waits on three named events: start, stop and heartbeat. After Start,
 * each heartbeat timeout without a heartbeat counts as a miss. Once misses exceed the configured
 * maximum, a final memory dump may be requested, and the hang handler runs with a time limit,
 * falling back to the terminator. Stop pauses monitoring without ending the thread, and Start
 * resumes it; Dispose stops monitoring, waits for the thread and releases the handles.
 */
using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Text;
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Threading;
using System.Threading.Tasks;

namespace WelmeVio.Diagnostics
{
   public class OperationWatchdog : IDisposable, ILogCategory
   {
      private string _uniqueOperationId;
      private string _heartbeatEventName;
      private string _startEventName;
      private string _stopEventName;
      /// <summary>
      /// Manual-reset events stay signaled until the monitor thread resets them, so a signal set
      /// between two waits is not lost.
      /// </summary>
      private EventWaitHandle _monitorHeartbeatEvent;
      private EventWaitHandle _monitorStartEvent;
      private EventWaitHandle _monitorStopEvent;
      private bool _disposing;
      private bool _disposed;
      private Thread _monitorThread;
      private Action<string> _hangHandler;
      /// <summary>
      /// Holds 0 or 1 and is switched with Interlocked, so only one HandleHang call runs the
      /// handler at a time.
      /// </summary>
      private int _handlingHang;
      private Action<string> _operationTerminator;
      /// <summary>
      /// Updated on every Heartbeat, not only when one is logged; the hang handler and terminator
      /// receive it as the most recent heartbeat caller.
      /// </summary>
      private string _lastLoggedHeartbeatCaller = "";
      /// <summary>
      /// Starting at zero makes the first heartbeat always log, because any current tick count
      /// exceeds the interval.
      /// </summary>
      private long _lastHeartbeatLogTimeTicks = 0;
      private int _heartbeatLoggingIntervalSeconds = 600;
      TimeSpan _heartbeatTimeout;
      /// <summary>
      /// A hang is declared only when misses exceed this value. With the defaults, that takes 13
      /// consecutive one-hour timeouts, about 13 hours without a heartbeat, before HandleHang runs.
      /// </summary>
      int _maxMissedHeartbeats = 12;
      TimeSpan _hangHandlerTimeout = TimeSpan.FromMinutes(5); // Call hang handler for 5 minutes, then kill the operation.

      /// <summary>
      /// Read once at construction; SimulateHang does nothing unless this is set.
      /// </summary>
      readonly bool _simulateHangEnabled;
      private string _logCategory;

      /// <summary>
      /// heartbeatTimeoutSecondsDefault is only a fallback, because Monitor replaces the timeout
      /// with OW_HeartbeatTimeoutSeconds when that is configured. The thread is created here but
      /// not started until Start.
      /// </summary>
      public OperationWatchdog(string uniqueOperationId, Action<string> hangHandler, Action<string> operationTerminator, int heartbeatTimeoutSecondsDefault = 3600)
      {
         _heartbeatTimeout = TimeSpan.FromSeconds(heartbeatTimeoutSecondsDefault);
         _uniqueOperationId = uniqueOperationId;
         _hangHandler = hangHandler;
         _operationTerminator = operationTerminator;
         // The event names are built from uniqueOperationId, and named events are shared kernel
         // objects, so any code opening the same name in the same namespace signals the same
         // events as this watchdog.
         _heartbeatEventName = $"Heartbeat_{_uniqueOperationId}";
         _startEventName = $"OperationWatchdog_{_uniqueOperationId}_Start";
         _stopEventName = $"OperationWatchdog_{_uniqueOperationId}_Stop";

         _monitorThread = new Thread(Monitor);
         _monitorThread.Name = $"{nameof(OperationWatchdog)}_for_{_uniqueOperationId}";
         // As a background thread, a still-running monitor does not keep the process alive.
         _monitorThread.IsBackground = true;

         // Create the event handles - the monitoring thread has not been started yet, so don't use mutexes.
         _monitorHeartbeatEvent = new EventWaitHandle(false, EventResetMode.ManualReset, _heartbeatEventName);
         _monitorStartEvent = new EventWaitHandle(false, EventResetMode.ManualReset, _startEventName);
         _monitorStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, _stopEventName);

         _simulateHangEnabled = ConfigHelper.RegistryOnly.GetPropertyAsBool(string.Empty, "OW_SimulateHangEnabled", false);
      }

      /// <summary>
      /// Stores the longest observed delay between heartbeats in minutes (setting 0 resets it).
      /// </summary>
      public static int LongestObservedOperationDelayMinutes
      {
         get
         {
            return ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "LongestObservedOperationDelayMinutes");
         }
         // Keeps a running maximum. A negative value becomes 0; 0 is always written and so resets
         // the maximum; a positive value is written only if it is larger than the stored one.
         // Example: with 30 stored, setting 20 leaves 30, while setting 45 stores 45.
         set
         {
            if (value < 0)
            {
               value = 0;
            }
            var previousValue = 0;

            if (value > 0)
            {
               previousValue = ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "LongestObservedOperationDelayMinutes");
            }

            if (value == 0 || value > previousValue)
            {
               ConfigHelper.RegistryOnly.SetProperty(string.Empty, "LongestObservedOperationDelayMinutes", value);
            }
         }
      }

      /// <summary>
      /// The finalizer passes false, which skips joining the thread and disposing the handles.
      /// </summary>
      ~OperationWatchdog()
      {
         Dispose(false);
      }

      public void Start()
      {
         CheckDisposed();
         LoggingHelper.LogDebug(this, $"Start(); monitorThread.ThreadState: {_monitorThread.ThreadState}");
         // A Thread can be started only once, so the thread starts on the first call only. Later
         // calls just signal the start event again to resume monitoring after Stop.
         if ((_monitorThread.ThreadState & System.Threading.ThreadState.Unstarted) == System.Threading.ThreadState.Unstarted)
         {
            _monitorThread?.Start();
         }
         _monitorStartEvent?.Set();
      }

      public void Stop()
      {
         CheckDisposed();
         LoggingHelper.LogDebug(this, $"Stop()");
         // Start is reset before stop is signaled. After the monitor consumes the stop, it
         // therefore does not see start still set and re-enter the heartbeat loop.
         _monitorStartEvent?.Reset();
         _monitorStopEvent?.Set();
      }

      /// <summary>
      /// The compiler fills in the caller name and line number. They are used only for throttled
      /// logging and as the caller passed to the hang callbacks.
      /// </summary>
      public void Heartbeat([System.Runtime.CompilerServices.CallerMemberName] string caller = "",
                            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
      {
         LogHeartbeat(caller, lineNumber);
         CheckDisposed();
         SimulateHang(caller);
         // The monitor resets this event after consuming it, so several heartbeats between two
         // waits count as one.
         _monitorHeartbeatEvent?.Set();
      }

      /// <summary>
      /// Runs for the watchdog's lifetime. An outer loop waits for start or stop; after start, an
      /// inner loop waits for heartbeat or stop, bounded by the heartbeat timeout. The thread exits
      /// only after a wait returns and the disposal flags are seen.
      /// </summary>
      private void Monitor()
      {
         LoggingHelper.LogDebug(this, $"[{Thread.CurrentThread.ManagedThreadId}] Monitoring thread started");

         // Started once per monitor thread, before any final dump request below can be made.
         MemoryDumpRequestor.Instance.Start();
         LoggingHelper.LogDebug(this, $"MemoryDumpRequestor is running in {Process.GetCurrentProcess().ProcessName}. To create a memory dump use SysInternals' procdump tool:");
         LoggingHelper.LogDebug(this, $"procdump.exe -ma -n 1 -e 1 -f CreateDump -w {Process.GetCurrentProcess().ProcessName} C:\\Temp\\");

         // Do a wait for the start event before entering the loop
         int defaultIntervalSeconds = 5;
         // This timeout only sets how often the outer loop wakes to re-check the disposal flags;
         // timeouts there are ignored.
         int intervalSeconds = ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "OW_StartEventPollingIntervalSeconds", defaultIntervalSeconds);
         TimeSpan checkInterval = TimeSpan.FromSeconds(intervalSeconds);
         LoggingHelper.LogDebug(this, $"OW_StartEventPollingIntervalSeconds: {intervalSeconds}");

         _heartbeatLoggingIntervalSeconds = ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "OW_HeartbeatLoggingIntervalSeconds", _heartbeatLoggingIntervalSeconds);
         var heartbeatTimeoutSeconds = ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "OW_HeartbeatTimeoutSeconds", Convert.ToInt32(_heartbeatTimeout.TotalSeconds));
         _heartbeatTimeout = TimeSpan.FromSeconds(heartbeatTimeoutSeconds);
         LoggingHelper.LogDebug(this, $"OW_HeartbeatTimeoutSeconds: {heartbeatTimeoutSeconds}");

         // WaitAny returns the lowest index among signaled handles. Heartbeat therefore wins over
         // stop in the same wake-up, and start wins over stop.
         var handlesAtStart = new WaitHandle[] { _monitorStartEvent, _monitorStopEvent };
         var handlesDuringOperation = new WaitHandle[] { _monitorHeartbeatEvent, _monitorStopEvent };

         // Declared outside both loops and reset only by a heartbeat, not by Stop or a new Start,
         // so misses carry over across pauses.
         int missedHeartbeatCount = 0;

         _maxMissedHeartbeats = ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "OW_MaxMissedHeartbeats", _maxMissedHeartbeats);
         LoggingHelper.LogDebug(this, $"OW_MaxMissedHeartbeats: {_maxMissedHeartbeats}");

         var hangHandlerTimeoutSeconds = ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "OW_HangHandlerTimeoutSeconds", Convert.ToInt32(_hangHandlerTimeout.TotalSeconds));
         _hangHandlerTimeout = TimeSpan.FromSeconds(hangHandlerTimeoutSeconds);

         LoggingHelper.LogDebug(this, $"OW_HangHandlerTimeoutSeconds: {hangHandlerTimeoutSeconds}");

         bool hangDetected = false;
         while (!_disposed && !_disposing)
         {
            int waited = WaitHandle.WaitAny(handlesAtStart, checkInterval);
            switch (waited)
            {
               case 0: // The wait was for the start event
                  LoggingHelper.LogDebug(this, "Initial wait - received Start signal");
                  hangDetected = false;
                  // Baseline for minutesSinceLastHeartbeat, reset at each Start signal.
                  var lastHeartbeatDateTimeNow = DateTimeEx.Now;
                  while (!_disposed && !_disposing && !hangDetected)
                  {
                     waited = WaitHandle.WaitAny(handlesDuringOperation, _heartbeatTimeout);

                     switch (waited)
                     {
                        case 0: // The wait was for the heartbeat event
                           missedHeartbeatCount = 0;
                           lastHeartbeatDateTimeNow = DateTimeEx.Now;

                           // This manual-reset event must be cleared here; otherwise the next
                           // WaitAny would return at once and count as another heartbeat.
                           _monitorHeartbeatEvent?.Reset();
                           break;

                        case 1: // The wait was for the stop event
                           // Cleared so the stop is consumed once; the outer loop then waits for a
                           // new Start.
                           _monitorStopEvent?.Reset();
                           LoggingHelper.LogDebug(this, $"Received Stop signal");
                           break;

                        default: // WaitTimeout
                           missedHeartbeatCount++;
                           // Rounded up, so 61.2 minutes since the last heartbeat gives 62. The
                           // setter stores that only if it beats the recorded maximum.
                           var minutesSinceLastHeartbeat = Convert.ToInt32(Math.Ceiling((DateTimeEx.Now - lastHeartbeatDateTimeNow).TotalMinutes));
                           LoggingHelper.LogDebug(this, $"Heartbeat wait timed out. missedHeartbeatCount: {missedHeartbeatCount}, minutesSinceLastHeartbeat: {minutesSinceLastHeartbeat}");
                           LongestObservedOperationDelayMinutes = minutesSinceLastHeartbeat;
                           break;
                     }

                     // On stop, leaves the inner loop before hangDetected is evaluated, so it
                     // stays false and no hang is handled.
                     if (waited == 1) break;

                     // Check for missedHeartbeatCount being greater than maxMissedHeartbeats instead of equal to maxMissedHeartbeats
                     // ensures that the check functions even if the Monitoring thread spent a long time in the HandleHang method.
                     hangDetected = missedHeartbeatCount > _maxMissedHeartbeats;
                  }

                  // After HandleHang returns, the outer loop waits again. If Stop has not been
                  // called, the start event is still set, so monitoring resumes at once with
                  // missedHeartbeatCount still above the limit, and the next timeout handles the
                  // hang again.
                  if (hangDetected)
                  {
                     LoggingHelper.LogDebug(this, $"Operation hang detected.");
                     if (MemoryDumpRequestor.Instance.PeriodicMemoryDumpRequestEnabled)
                     {
                        MemoryDumpRequestor.Instance.RequestMemoryDump("CreateDump-Final, please.");
                     }
                     HandleHang();
                  }
                  break;

               case 1: // The wait was for the stop event
                  // A Stop received while not monitoring is simply consumed.
                  _monitorStopEvent?.Reset();
                  LoggingHelper.LogDebug(this, "Initial wait - received Stop signal");
                  break;

               default: // WaitTimeout (ignore timeout while waiting for start event)
                  LoggingHelper.LogVerbose(this, () => "Initial wait timed out");
                  break;
            }
         }

         LoggingHelper.LogDebug(this, $"Monitoring thread completed in process {Process.GetCurrentProcess().Id}");
      }

      /// <summary>
      /// Gives the hang handler up to _hangHandlerTimeout, which is 5 minutes unless
      /// OW_HangHandlerTimeoutSeconds is set. If the handler throws or does not finish in that
      /// time, the terminator is called. The monitor thread is blocked for the whole time.
      /// </summary>
      private void HandleHang()
      {
         if (_hangHandler == null)
            return;

         // Usually only attempt to handle one hang at a time - ignore subsequent hangs during the same operation
         if (Interlocked.CompareExchange(ref _handlingHang, 1, 0) != 0)
            return;

         try
         {
            LoggingHelper.LogDebug(this, $"Attempting graceful hang handling...");

            // Attempting to run the hang handler in a Task so Wait can timeout
            bool handlerCompleted;
            try
            {
               // Wait returns false on timeout while the task keeps running. An exception thrown
               // by the handler surfaces from Wait as an AggregateException.
               handlerCompleted = Task.Run(() => _hangHandler(_lastLoggedHeartbeatCaller)).Wait(_hangHandlerTimeout);
            }
            catch (AggregateException ex)
            {
               LoggingHelper.LogDebug(this, $"Hang handler failed: {ex.InnerException?.Message}");
               handlerCompleted = false;
            }

            if (handlerCompleted)
            {
               LoggingHelper.LogDebug(this, $"Hang handling completed.");
               return;
            }

            LoggingHelper.LogDebug(this, $"Hang handling timed out. Attempting to terminate the operation.");
            TerminateOperation();

         }
         finally
         {
            // The finally block clears the guard on every exit path, including the early return
            // after success, so the next detected hang is handled.
            Interlocked.CompareExchange(ref _handlingHang, 0, 1);
         }
      }

      private void TerminateOperation()
      {
         // With no terminator set, a timed-out handler leaves the operation running.
         if (_operationTerminator == null)
            return;

         // Doesn't need a Task with a timeout - termination is immediate.
         _operationTerminator(_lastLoggedHeartbeatCaller);
      }

      /// <summary>
      /// Both flags are checked, so repeated or re-entrant calls do nothing. _disposing is set
      /// before Stop, so the monitor loops, woken by the stop event, see it and exit.
      /// </summary>
      private void Dispose(bool disposing)
      {
         if (_disposed || _disposing) return;
         _disposing = true; // Flag that disposing is in-progress.
         try { Stop(); }
         finally
         {
            if (disposing)
            {
               // Let the monitor thread leave its waits before the handles are released.
               if (_monitorThread != null && _monitorThread.IsAlive && Thread.CurrentThread != _monitorThread)
               {
                  // Joining from the monitor thread itself would deadlock, so that case is
                  // skipped; it arises, for example, when the terminator, which runs on the
                  // monitor thread, disposes the watchdog.
                  _monitorThread.Join();
               }
               _monitorHeartbeatEvent?.Dispose();
               // Nulling the fields turns later ?. calls on them into no-ops rather than calls on
               // disposed handles.
               _monitorHeartbeatEvent = null;
               _monitorStartEvent?.Dispose();
               _monitorStartEvent = null;
               _monitorStopEvent?.Dispose();
               _monitorStopEvent = null;
               GC.SuppressFinalize(this);
            }

            _disposed = true; // Flag that disposing is complete.
            _disposing = false;
         }
      }

      /// <summary>
      /// Only _disposed is checked, so calls made while disposal is in progress, such as Stop
      /// inside Dispose, still run.
      /// </summary>
      private void CheckDisposed()
      {
         if (_disposed)
            throw new ObjectDisposedException($"{nameof(OperationWatchdog)}('{_uniqueOperationId}')");
      }

      /// <summary>
      /// Throttles heartbeat logging. A heartbeat is logged when its caller differs from the
      /// previous heartbeat's caller, or when more than _heartbeatLoggingIntervalSeconds have
      /// passed since the last log. With the default 600 seconds, that threshold is 6,000,000,000
      /// ticks.
      /// </summary>
      private void LogHeartbeat(string caller, int lineNumber)
      {
         var nowTimeTicks = DateTime.Now.Ticks;
         var timeSinceHeartbeatLogTicks = nowTimeTicks - _lastHeartbeatLogTimeTicks;
         var previousCaller = Interlocked.Exchange(ref _lastLoggedHeartbeatCaller, caller);
         if (previousCaller != caller ||
            timeSinceHeartbeatLogTicks > _heartbeatLoggingIntervalSeconds * TimeSpan.TicksPerSecond)
         {
            LoggingHelper.LogDebug(this, $"[{Thread.CurrentThread.ManagedThreadId}] by {caller}/{lineNumber}", "Heartbeat", -1);
            Interlocked.Exchange(ref _lastHeartbeatLogTimeTicks, nowTimeTicks);
         }
      }

      /// <summary>
      /// Sleeping inside Heartbeat delays the event Set, so the monitor sees missed heartbeats.
      /// With default settings the delay is 3600 × 12 × 2 = 86,400 seconds.
      /// </summary>
      private void SimulateHang(string heartbeatCaller)
      {
         // OW_SimulateHang names the heartbeat caller to delay.
         // OW_SimulateHangTimeSeconds sets the delay in seconds, by default twice the heartbeat timeout times the maximum number of missed heartbeats.
         if (!_simulateHangEnabled) return;

         string simulateHangMethodName = ConfigHelper.RegistryOnly.GetProperty(string.Empty, "OW_SimulateHang", "");
         if (StringHelper.IsNullOrWhiteSpace(simulateHangMethodName)) return;

         // Compares the compiler-supplied caller member name with the configured name, ignoring
         // case.
         if (string.Compare(heartbeatCaller, simulateHangMethodName, StringComparison.InvariantCultureIgnoreCase) == 0)
         {
            var defaultSleepTimeInSeconds = Convert.ToInt32(_heartbeatTimeout.TotalSeconds * _maxMissedHeartbeats * 2);
            int sleepTimeInSeconds = ConfigHelper.RegistryOnly.GetPropertyAsInt(string.Empty, "OW_SimulateHangTimeSeconds", defaultSleepTimeInSeconds);
            LoggingHelper.LogDebug(this, $"Simulating hang for '{simulateHangMethodName}'. Delaying by {sleepTimeInSeconds} seconds - start");
            Thread.Sleep(TimeSpan.FromSeconds(sleepTimeInSeconds));
            LoggingHelper.LogDebug(this, $"Simulating hang for '{simulateHangMethodName}' - end");
         }
      }

      public void Dispose()
      {
         Dispose(true);
      }

      public string Category
      {
         get
         {
            // Built on first use and cached afterwards.
            return _logCategory ?? (_logCategory = $"{this.GetType().Name}_{_uniqueOperationId}");
         }
      }
   }
}
