/*
 * Declares an empty capability type over backup destinations; CapabilityBase supplies all
 * behavior.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.BitLocker
{
    public class BitLockerDestinationCapability : CapabilityBase<BackupDestination>
    {
    }
}
