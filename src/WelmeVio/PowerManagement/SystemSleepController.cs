/*
 * Blocks system sleep by running a background thread that sets ES_CONTINUOUS | ES_SYSTEM_REQUIRED
 * and then waits on a cancellation token. Cancelling the token lets that same thread reset the
 * state, since execution state is per thread. AllowSystemSleep reads true when no such thread
 * exists; setting it false starts one and setting it true cancels it.
 */
using WelmeVio.Logging;
using WelmeVio.IO;
using System.Management;
using System.Threading;

namespace WelmeVio.PowerManagement
{
    public class SystemSleepController
    {
        private static readonly SystemSleepController _instance;

        static SystemSleepController()
        {
            _instance = new SystemSleepController();
        }

        public static SystemSleepController Instance
        {
            get { return _instance; }
        }

        private SystemSleepController()
        {
            
        }

        public bool AllowSystemSleep
        {
            // Reflects only whether a worker is recorded, not the OS power state.
            get { return _worker == null; }

            set
            {
                if (value)
                    AllowSleep();
                else
                    PreventSleep();
            }
        }

        private void SetupCancellationToken()
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        private void AllowSleep()
        {
            // Unlocked check then a recheck under the lock, so concurrent callers cancel or start
            // only one worker.
            if (_worker != null)
            {
                lock (_lock)
                {
                    if (_worker != null)
                    {
                        // Cancel wakes the worker, which disposes the source itself, so the fields
                        // are just cleared here.
                        _cancellationTokenSource.Cancel();
                        _cancellationTokenSource = null;
                        _worker = null;
                    }
                }
            }
        }

        private void PreventSleep()
        {
            if (_worker == null)
            {
                lock (_lock)
                {
                    if (_worker == null)
                    {
                        SetupCancellationToken();
                        // A local copy is captured so the thread keeps this source even after
                        // AllowSleep clears or replaces the field.
                        var cst = _cancellationTokenSource;
                        _worker = new Thread(() => Work(cst));
                        _worker.IsBackground = true;
                        _worker.Start();
                    }
                }
            }
        }

        private void Work(CancellationTokenSource cst)
        {
            // Passed in by the starter because AllowSleep may null the field before this thread runs.
            var token = cst.Token;
            Kernel32API.SetThreadExecutionState(ExecutionState.ES_CONTINUOUS | ExecutionState.ES_SYSTEM_REQUIRED);
            // Blocks until AllowSleep cancels the token.
            token.WaitHandle.WaitOne();
            // ES_CONTINUOUS alone clears the system-required flag this thread set.
            Kernel32API.SetThreadExecutionState(ExecutionState.ES_CONTINUOUS);
            cst.Dispose();
        }

        private Thread _worker;
        private CancellationTokenSource _cancellationTokenSource;
        private object _lock = new object();
    }
}
