/*
 * Declares the TrueCrypt capability for engines and for destinations; destinations must also
 * expose a destination path.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.FileCatalogue;
using System;

namespace WelmeVio.BA.BackupEngines
{
    public class TrueCryptEngineCapabilitiy : CapabilityBase<BackupEngine>
    { }

    public class TrueCryptDestinationCapability : CapabilityBase<BackupDestination>
    {
        /// <summary>
        /// A type passes only if the base check accepts it and it also implements
        /// IBackupDestinationWithDestinationPath.
        /// </summary>
        public override bool Supports(Type destinationType)
        {
            bool supports = base.Supports(destinationType);
            if (supports)
            {
                supports = typeof(IBackupDestinationWithDestinationPath).IsAssignableFrom(destinationType);
            }
            return supports;
        }
    }
}
