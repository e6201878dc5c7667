/*
 * Raises a static progress event for detector steps and, while enabled, a Periodic event once a
 * second from a timer. Every event carries the same shared progress-data object.
 * UpdatePeriodicData overwrites that object, so periodic handlers report whichever file was set
 * most recently.
 */
using System;
using System.Threading;
using WelmeVio.Ransomware.Common.Enums;

namespace WelmeVio.Ransomware.Common.Events
{
    public static class RansomwareDetectorProgressNotifier
    {
        public static event EventHandler<RansomwareDetectorProgressEventArgs> RansomwareDetectorProgressed;

        private const int PeriodicUpdateTimerIntervalMs = 1000;

        private static readonly RansomwareDetectorProgressData ProgressData = new RansomwareDetectorProgressData();

        private static Timer periodicUpdateTimer;

        public static void Notify(RansomwareDetectorAction action, int stepNumber = 1, int stepTotal = 1, string actionInfo = null)
        {
            // The sender is always null. Handlers that keep PeriodicProgressData will see its
            // contents change after the event.
            RansomwareDetectorProgressed?.Invoke(null, new RansomwareDetectorProgressEventArgs
            {
                Action = action,
                StepNumber = stepNumber,
                StepTotal = stepTotal,
                ActionInfo = actionInfo,
                PeriodicProgressData = ProgressData
            });
        }

        public static void UpdatePeriodicData(string file, int? fileNumber, int? totalFiles)
        {
            ProgressData.Set(file, fileNumber, totalFiles);
        }

        public static void EnablePeriodicUpdateCallback()
        {
            // A due time of 0 makes the first Periodic event fire at once. Timer callbacks run on
            // thread-pool threads, so they can overlap with Notify calls made by the scan.
            periodicUpdateTimer = new Timer(s => Notify(RansomwareDetectorAction.Periodic), null, 0, PeriodicUpdateTimerIntervalMs);
        }

        public static void DisablePeriodicUpdateCallback()
        {
            // The null-conditional dispose lets this run even when the callback was never enabled.
            periodicUpdateTimer?.Dispose();
            periodicUpdateTimer = null;
        }
    }
}
