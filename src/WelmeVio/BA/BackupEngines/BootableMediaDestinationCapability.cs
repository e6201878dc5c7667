/*
 * Declares a capability type over backup destinations that adds no members to its generic base.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.BA.BackupEngines
{
    public class BootableMediaDestinationCapability : CapabilityBase<BackupDestination>
    {
        /// <summary>
        /// Does no setup of its own; only the base parameterless constructor runs.
        /// </summary>
        public BootableMediaDestinationCapability()
        {
        }
    }
}
