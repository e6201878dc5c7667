/*
 * Capability on BackupEngine with no data of its own; being registered for an engine type is all
 * it conveys.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.VHDContainer
{
    public class VHDContainerEngineCapability : CapabilityBase<BackupEngine>
    {
        public VHDContainerEngineCapability()
            : base()
        {
        }
    }
}
