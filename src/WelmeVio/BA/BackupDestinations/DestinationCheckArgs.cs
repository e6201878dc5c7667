using System.Threading;

using WelmeVio.BA.BackupSchemes;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// What a destination check is run on: the medium, the backup mode the job runs in, what is to
    /// be checked, and the job it runs for.
    /// </summary>
    public class DestinationCheckArgs
    {
        public DestinationCheckArgs(GenericMedium mediums, BackupMode backupMode,
            DestinationCheckMode destinationCheckMode = DestinationCheckMode.Backup,
            IMachineNameJobKey machineNameJobKey = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            Medium = mediums;
            BackupMode = backupMode;
            CheckMode = destinationCheckMode;
            MachineNameJobKey = machineNameJobKey;
            CancellationToken = cancellationToken;
        }

        public GenericMedium Medium { get; private set; }

        public BackupMode BackupMode { get; private set; }

        public DestinationCheckMode CheckMode { get; private set; }

        /// <summary>
        /// The job the check runs for, or null when the destination is checked on its own.
        /// </summary>
        public IMachineNameJobKey MachineNameJobKey { get; private set; }

        public CancellationToken CancellationToken { get; private set; }
    }
}
