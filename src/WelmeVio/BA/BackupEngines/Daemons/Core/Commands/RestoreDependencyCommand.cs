/*
 * A daemon command that carries a restore key and a running flag. On execution it reports that
 * restore's start or end to the shared RestoreDependency instance. A command without a usable key
 * is logged at debug level and ignored.
 */
using System;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.BackupJobs.Dependencies;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Daemons.Core.Commands
{
    /// <summary>
    /// Command class used to communicate the state of a running restore.
    /// </summary>
    [Serializable]
    public class RestoreDependencyCommand : BADaemonCommand
    {

        static RestoreDependencyCommand()
        {
            // Initialize Static Settings for use in daemon processes.
            StaticSettings.Load(typeof(RestoreDependencyCommand));
        }

        public RestoreDependencyCommand()
        {
        }

        /// <summary>
        /// Set by the sender before execution; the default false makes an unset flag report an end.
        /// </summary>
        public bool IsRestoreRunning { get; set; }
        public string RestoreKey { get; set; }

        protected override void Execute()
        {
            // Null, empty and whitespace-only keys all stop here, so neither signal is sent for
            // them.
            if (string.IsNullOrWhiteSpace(this.RestoreKey))
            {
                WelmeVio.Logging.EventLog.LogDebug("RestoreDepedencyCommand", "Job execution key is null or empty");
                return;
            }

            // true maps to SignalRestoreStarted and false to SignalRestoreEnded, each keyed by the
            // same RestoreKey.
            if (this.IsRestoreRunning)
            {
                RestoreDependency.GetInstance().SignalRestoreStarted(this.RestoreKey);
            }
            else
            {
                RestoreDependency.GetInstance().SignalRestoreEnded(this.RestoreKey);
            }
        }
    }
}
