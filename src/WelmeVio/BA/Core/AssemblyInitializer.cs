/*
 * Declares which backup destination types support three backup-engine capabilities by registering
 * each capability and destination pair in CapabilityRegistry<object>. Initialize is the
 * IDynamicInitializer entry point and does all of the work. TrueCryptDestinationCapability is
 * registered for nine destination types. The two shadow capabilities are each registered only for
 * ISCSI, LocalDirectory and HardDrivePoolForImaging.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Core;
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.BA.Core
{
    public class AssemblyInitializer : IDynamicInitializer
    {
        #region Constructors

        public AssemblyInitializer() { }

        #endregion

        #region IDynamicInitializer Members

        /// <summary>
        /// Each call pairs the first type argument, the capability, with the second, the
        /// destination type; adding a destination to a capability takes one more call here.
        /// </summary>
        public void Initialize()
        {
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, ISCSI>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, LocalDirectory>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, NAS>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, HardDrivePool>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, HardDrivePoolForDirectory>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, HardDrivePoolForFile>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, HardDrivePoolForImaging>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, RemovableDiskDrive>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.TrueCryptDestinationCapability, TrueCryptContainer>();

            // Shadow storage size management is limited to three destination types; NAS, removable
            // drives and the other pool types are not registered for it.
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.ShadowStorageSizeManagementDestinationCapability, ISCSI>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.ShadowStorageSizeManagementDestinationCapability, LocalDirectory>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.ShadowStorageSizeManagementDestinationCapability, HardDrivePoolForImaging>();

            CapabilityRegistry<object>.RegisterCapability<BackupEngines.ShadowProtectionModeHandlingDestinationCapability, ISCSI>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.ShadowProtectionModeHandlingDestinationCapability, LocalDirectory>();
            CapabilityRegistry<object>.RegisterCapability<BackupEngines.ShadowProtectionModeHandlingDestinationCapability, HardDrivePoolForImaging>();
        }

        #endregion
    }
}
