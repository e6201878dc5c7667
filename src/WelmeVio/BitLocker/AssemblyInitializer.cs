/*
 * Registers BitLocker support as a capability on seven backup destination types: hard drive pools
 * and QuikStor drives for imaging, directory and file backups, plus flash drive pools for file
 * backups. Initialize does all the registering and is reached through the IDynamicInitializer
 * interface.
 */
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.Core;
using WelmeVio.Core;
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.BitLocker
{
    public class AssemblyInitializer : IDynamicInitializer
    {
        #region Methods

        public void Initialize()
        {
            // Each destination type gets its own new BitLockerDestinationCapability instance
            // rather than one shared object.
            CapabilityRegistry<object>.RegisterCapability<HardDrivePoolForImaging>(new BitLockerDestinationCapability());
            CapabilityRegistry<object>.RegisterCapability<HardDrivePoolForDirectory>(new BitLockerDestinationCapability());
            CapabilityRegistry<object>.RegisterCapability<HardDrivePoolForFile>(new BitLockerDestinationCapability());
            CapabilityRegistry<object>.RegisterCapability<QuikStorDriveForImaging>(new BitLockerDestinationCapability());
            CapabilityRegistry<object>.RegisterCapability<QuikStorDriveForDirectory>(new BitLockerDestinationCapability());
            CapabilityRegistry<object>.RegisterCapability<QuikStorDriveForFile>(new BitLockerDestinationCapability());
            CapabilityRegistry<object>.RegisterCapability<FlashDrivePoolForFile>(new BitLockerDestinationCapability());
        }

        #endregion Methods
    }
}
