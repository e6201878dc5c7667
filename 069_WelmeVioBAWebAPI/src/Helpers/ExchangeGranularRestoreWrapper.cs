using System;
using System.Diagnostics;
using WelmeVio.Config;
using WelmeVio.Logging;

using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.Restore.Exchange
{
    /// <summary>
    /// Launches the Exchange granular restore tool (the program the ExchangeGranularRestorePath
    /// setting names) over a database file of a mounted backup, one at a time.
    /// </summary>
    public partial class ExchangeGranularRestoreWrapper
    {
        private static readonly object launchLock = new object();
        private static Process egrProcess;

        /// <summary>True while the tool launched last is still running.</summary>
        public static bool IsEGRrunning
        {
            get
            {
                lock (launchLock)
                {
                    return egrProcess != null && !egrProcess.HasExited;
                }
            }
        }

        /// <summary>
        /// Starts the tool on the database for the interactive user; null when it can't be started.
        /// </summary>
        public static Process LaunchExchangeGranularRestore(string edbPath, string userName)
        {
            var toolPath = ConfigHelper.GetProperty("", "ExchangeGranularRestorePath", string.Empty);
            if (string.IsNullOrWhiteSpace(toolPath) || !System.IO.File.Exists(toolPath))
            {
                EventLog.LogError(ErrorLevel.Warning, "ExchangeGranularRestoreWrapper", "", $"The Exchange granular restore tool '{toolPath}' is not installed.");
                return null;
            }

            lock (launchLock)
            {
                try
                {
                    EventLog.LogDebug("ExchangeGranularRestoreWrapper", $"Launching '{toolPath}' on '{edbPath}' for {userName}");
                    egrProcess = Process.Start(new ProcessStartInfo(toolPath, "\"" + edbPath + "\"") { UseShellExecute = false });
                    return egrProcess;
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Error, "ExchangeGranularRestoreWrapper", "", $"Launching '{toolPath}' failed", ex);
                    return null;
                }
            }
        }
    }
}
