/*
 * Keeps the machine awake around scheduled backup jobs. SetNextTaskTime arms a waitable timer a
 * lead time before the task and starts a background worker. Until cancellation, the worker waits
 * on that timer and runs a power check each PowerStatusCheckIntervalSeconds. When the timer fires,
 * OnWakeUp marks a job as pending, blocks sleep if the battery allows it, and raises
 * WokeUpFromSleep. BackupJobStarted and BackupJobEnded track running job keys, and the periodic
 * check allows sleep again once nothing is pending or running, or the battery reaches the low
 * threshold. SystemSleepController does the actual sleep blocking.
 */
using WelmeVio.Config;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Win32;
using IDesign.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;

namespace WelmeVio.PowerManagement
{
    public class InsomniaManager : IDisposable
    {
        /// <summary>
        /// Single instance created by the static constructor; the constructor is private.
        /// </summary>
        private static readonly InsomniaManager _instance;

        static InsomniaManager()
        {
            _instance = new InsomniaManager();
        }

        public static InsomniaManager Instance
        {
            get { return _instance; }
        } 

        private InsomniaManager()
        {
            _timer = new WaitableTimer();
            _timer.Resume = true;
            // The worker is only created here; it starts on the first SetNextTaskTime whose wake
            // time is in the future.
            _worker = new Thread(Work);
            _worker.IsBackground = true;
            _cancellationTokenSource = new CancellationTokenSource();
            _runningBackupJobs = new SynchronizedCollection<string>();

            // Field initializers run before this body, so 3 min, 5 s, 25 % and 25 % are the
            // fallbacks passed to the config reads.
            UpdateParameters();
        }

        /// <summary>
        /// Dispose(bool) has an empty body, so neither finalization nor Dispose releases the timer,
        /// thread or token source.
        /// </summary>
        ~InsomniaManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Handlers are raised from the worker thread in OnWakeUp through EventsHelper.FireAsync.
        /// </summary>
        public event EventHandler WokeUpFromSleep
        {
            add { _wokeUpFromSleep += value; }
            remove { _wokeUpFromSleep -= value; }
        }

        public void SetNextTaskTime(DateTime nextTaskTime)
        {
            EventLog.LogDebug("InsomniaManager", string.Format("Setting NextTaskTime to {0:u}", nextTaskTime));
            EventLog.LogDebug("InsomniaManager", string.Format("Current timer's DueTime is {0:u}", _timer.DueTime));

            // Example: a task at 02:00 with the default 3-minute lead gives a wake time of 01:57.
            DateTime nextWakeupTime = nextTaskTime - TimeSpan.FromMinutes(_taskLeadTimeMinutes);
            EventLog.LogDebug("InsomniaManager", string.Format("Setting nextWakeupTime to {0:u}", nextWakeupTime));
            // The timer is armed only when the comparer returns 1 for wake time against now; a
            // wake time that has already passed arms nothing and leaves the sleep state unchanged.
            if (AbsoluteDateTimeComparer.Instance.Compare(nextWakeupTime, DateTime.Now) == 1)
            {
                _timer.DueTime = nextWakeupTime;
                _timer.Start();
                // A thread can be started once; the IsAlive check starts the worker on the first
                // arming only.
                if (!_worker.IsAlive)
                    _worker.Start();
                // Sleep is allowed so the machine may sleep until the timer fires.
                SystemSleepController.Instance.AllowSystemSleep = true;
            }
        }

        public void CancelNextTaskTime()
        {
            EventLog.LogDebug("InsomniaManager", string.Format("CancelNextTaskTime : stopping the timer"));
            _timer.Cancel();
            // Clearing the pending flag lets the next power check allow sleep if no job is
            // running.
            _waitingForJobToStart = false;
        }

        public void BackupJobStarted(string jobKey)
        {
            EventLog.LogDebug("InsomniaManager", string.Format("BackupJobStarted for job {0}", jobKey));

            // Duplicate keys are ignored, so each key appears at most once.
            if (!_runningBackupJobs.Contains(jobKey))
            {
                _runningBackupJobs.Add(jobKey);
            }

            _waitingForJobToStart = false;
            // Sleep is blocked as soon as a job starts, whatever the battery level; OnPowerCheck
            // can allow it again when power is low.
            SystemSleepController.Instance.AllowSystemSleep = false;
        }

        public void BackupJobEnded(string jobKey)
        {
            EventLog.LogDebug("InsomniaManager", string.Format("BackupJobEnded for job {0}", jobKey));

            // An unknown key is ignored; ending the last job does not allow sleep here, the next
            // OnPowerCheck does.
            if (_runningBackupJobs.Contains(jobKey))
            {
                _runningBackupJobs.Remove(jobKey);
            }
        }

        /// <summary>
        /// Returns false only when on battery with BatteryLifePercent at or below threshold; AC
        /// power, other line states or a failed API call give true. Example: threshold 25 on
        /// battery at 25 % gives false, at 26 % gives true.
        /// </summary>
        public bool CheckPowerThreshold(int threshold)
        {
            bool result = true;
            SystemPowerStatus powerStatus;
            if (Kernel32API.GetSystemPowerStatus(out powerStatus))
            {
                switch (powerStatus.LineStatus)
                {
                    case ACLineStatus.Offline:
                        if (powerStatus.BatteryLifePercent <= threshold)
                        {
                            result = false;
                        }
                        break;
                }
            }

            return result;
        }

        private int PowerStatusCheckIntervalSeconds
        {
            get { return _powerStatusCheckIntervalSeconds; }
        }

        private void Dispose(bool disposing)
        {
        }

        private void Work()
        {
            // possible async result values
            // 0: cancel event
            // 1: timer event
            // 258: WaitTimeout
            var token = _cancellationTokenSource.Token;
            // WaitAny index 0 is cancellation and 1 is the timer; the secondary set is used when
            // the timer is not armed, so only cancellation or a timeout ends the wait.
            WaitHandle[] primaryWaiter = new WaitHandle[] { token.WaitHandle, _timer.WaitHandle };
            WaitHandle[] secondaryWaiter = new WaitHandle[] { token.WaitHandle };
            while (!token.IsCancellationRequested)
            {
                try
                {
                    WaitHandle[] waiter;

                    // The handle set is chosen on each pass, so a timer armed meanwhile is waited
                    // on after the current interval at the latest.
                    if (_timer.IsTimerSet)
                        waiter = primaryWaiter;
                    else
                        waiter = secondaryWaiter;

                    // With the default 5 seconds, this is a 5000 ms timeout.
                    int ndx = WaitHandle.WaitAny(waiter, PowerStatusCheckIntervalSeconds * 1000);
                    // WaitTimeout means the interval passed; any other index means cancellation or
                    // the timer fired.
                    if (ndx == WaitHandle.WaitTimeout)
                    {
                        OnPowerCheck();
                        continue;
                    }

                    if (!token.IsCancellationRequested)
                    {
                        // Reached for the timer index; a cancellation index ends the loop at the
                        // while check.
                        OnWakeUp();
                    }
                }
                catch (Exception)
                {
                }
            }

            // After a cancelled exit, any armed timer is cancelled too.
            if (token.IsCancellationRequested)
            {
                _timer.Cancel();
            }
        }

        private void UpdateParameters()
        {
            _taskLeadTimeMinutes = ConfigHelper.Default.GetPropertyAsInt("", "TaskLeadTimeMinutes", _taskLeadTimeMinutes);
            _powerStatusCheckIntervalSeconds = ConfigHelper.Default.GetPropertyAsInt("", "PowerStatusCheckIntervalSeconds", _powerStatusCheckIntervalSeconds);
            _lowPowerThresholdPercent = ConfigHelper.Default.GetPropertyAsInt("", "LowPowerThresholdPercent", _lowPowerThresholdPercent);
            _highPowerThresholdPercent = ConfigHelper.Default.GetPropertyAsInt("", "HighPowerThresholdPercent", _highPowerThresholdPercent);

            EventLog.LogDebug("InsomniaManager", string.Format("TaskLeadTimeMinutes: {0}", _taskLeadTimeMinutes));
            EventLog.LogDebug("InsomniaManager", string.Format("PowerStatusCheckIntervalSeconds: {0}", _powerStatusCheckIntervalSeconds));
            EventLog.LogDebug("InsomniaManager", string.Format("LowPowerThresholdPercent: {0}", _lowPowerThresholdPercent));
            EventLog.LogDebug("InsomniaManager", string.Format("HighPowerThresholdPercent: {0}", _highPowerThresholdPercent));
        }

        private void OnPowerCheck()
        {
            if (_waitingForJobToStart || _runningBackupJobs.Count > 0)
            {
                EventLog.LogDebugVerbose("InsomniaManager", string.Format("OnPowerCheck() - _waitingForJobToStart={0} _runningBackupJobs.Count={1}", _waitingForJobToStart, _runningBackupJobs.Count));
            }

            bool powerOk = CheckPowerThreshold(_lowPowerThresholdPercent);
            // Sleep is allowed again when the battery is low, even mid-job, or when nothing is
            // pending or running.
            if (!powerOk || (!_waitingForJobToStart && _runningBackupJobs.Count == 0))
            {
                if (!SystemSleepController.Instance.AllowSystemSleep)
                {
                    EventLog.LogDebug("InsomniaManager", "OnPowerCheck : system sleep is now allowed");
                }
                SystemSleepController.Instance.AllowSystemSleep = true;
            }
        }

        private void OnWakeUp()
        {
            EventLog.LogDebug("InsomniaManager", "OnWakeUp");
            CancelNextTaskTime();
            // Set after CancelNextTaskTime, which clears this flag.
            _waitingForJobToStart = true;

            // Uses the high threshold; both thresholds default to 25 %.
            bool powerOk = CheckPowerThreshold(_highPowerThresholdPercent);
            if (powerOk)
            {
                if (SystemSleepController.Instance.AllowSystemSleep)
                {
                    EventLog.LogDebug("InsomniaManager", "OnWakeUp : system sleep is now NOT allowed");
                }
                SystemSleepController.Instance.AllowSystemSleep = false;
            }
            else
            {
                if (!SystemSleepController.Instance.AllowSystemSleep)
                {
                    EventLog.LogDebug("InsomniaManager", "OnWakeUp : system sleep is now allowed");
                }
                SystemSleepController.Instance.AllowSystemSleep = true;
            }
            _timer.Cancel();
            if (_wokeUpFromSleep != null)
            {
                // Raised only when there is at least one subscriber.
                EventsHelper.FireAsync(_wokeUpFromSleep, this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private WaitableTimer _timer;
        private Thread _worker;
        private CancellationTokenSource _cancellationTokenSource;
        private int _taskLeadTimeMinutes = 3;
        private int _powerStatusCheckIntervalSeconds = 5;
        private int _lowPowerThresholdPercent = 25;
        private int _highPowerThresholdPercent = 25;

        /// <summary>
        /// Volatile because caller threads write it and the worker thread reads it.
        /// </summary>
        private volatile bool _waitingForJobToStart;
        /// <summary>
        /// Shared between caller threads and the worker, hence a synchronized collection.
        /// </summary>
        private IList<string> _runningBackupJobs;

        private EventHandler _wokeUpFromSleep;
    }
    
}
