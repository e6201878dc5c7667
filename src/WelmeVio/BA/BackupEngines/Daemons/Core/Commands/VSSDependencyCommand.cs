using System;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.BackupJobs.Dependencies;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Daemons.Core.Commands
{
    /// <summary>
    /// Command class used to signal that a running VSS snapshot has ended.
    /// </summary>
    [Serializable]
    public class VSSDependencyCommand : BADaemonCommand
    {

        /// <summary>
        /// The static settings are loaded once for each type before first use, so they are ready in
        /// the daemon process.
        /// </summary>
        static VSSDependencyCommand()
        {
            // Initialize Static Settings for use in daemon processes.
            StaticSettings.Load(typeof(VSSDependencyCommand));
        }

        public VSSDependencyCommand()
        {
        }

        /// <summary>
        /// Takes no parameters and only signals the end of a snapshot, never its start.
        /// </summary>
        protected override void Execute()
        {
            VSSDependency.GetInstance().SignalVSSSnapshotEnded();
        }
    }
}
