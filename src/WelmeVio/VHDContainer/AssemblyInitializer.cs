/*
 * Registers the VHD container feature's capabilities in the shared CapabilityRegistry<object> when
 * Initialize is called through the IDynamicInitializer contract. It links the engine capability to
 * one engine type, attaches a destination capability instance to five destination types, registers
 * a restore-side loader, and pairs two shadow-storage capabilities with VHDContainerDestination.
 */
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.Core;

namespace WelmeVio.VHDContainer
{
    public class AssemblyInitializer : IDynamicInitializer
    {
        public AssemblyInitializer()
        {
        }

        public void Initialize()
        {
            // Generic-only form: no capability instance is passed, unlike the destination
            // registrations below.
            CapabilityRegistry<object>.RegisterCapability<VHDContainerEngineCapability, WelmeVio.BA.BackupEngines.WinImage.WinImageEngine>();

            // Arguments are (selectedByDefault, autoUseAllAvailableSpace, defaultContainerSize);
            // only the two portable drive types below pass true for using all available space.
            CapabilityRegistry<object>.RegisterCapability<BA.BackupDestinations.Fixed.NAS>
                (new VHDContainerDestinationCapability(false, false, 0));
            CapabilityRegistry<object>.RegisterCapability<BA.BackupDestinations.Portable.QuikStorDriveForImaging>
                (new VHDContainerDestinationCapability(false, true, 0));
            CapabilityRegistry<object>.RegisterCapability<BA.BackupDestinations.Portable.RemovableDiskDrive>
                (new VHDContainerDestinationCapability(false, true, 0));
            CapabilityRegistry<object>.RegisterCapability<BA.BackupDestinations.Fixed.LocalDirectory>
                (new VHDContainerDestinationCapability(false, false, 0));
            CapabilityRegistry<object>.RegisterCapability<BA.BackupDestinations.Portable.HardDrivePoolForImaging>
                (new VHDContainerDestinationCapability(false, false, 0));

            // The loader is registered under the IDataContainerLoader interface, not under a
            // destination or engine type.
            CapabilityRegistry<object>.RegisterCapability<WelmeVio.Restore.CapabilitiesManagement.IDataContainerLoader>(new VHDContainerLoaderCapability());

            CapabilityRegistry<object>.RegisterCapability<BA.BackupEngines.ShadowStorageSizeManagementDestinationCapability, VHDContainerDestination>();
            CapabilityRegistry<object>.RegisterCapability<BA.BackupEngines.ShadowProtectionModeHandlingDestinationCapability, VHDContainerDestination>();
        }
    }
}
