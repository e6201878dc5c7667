using WelmeVio.BA.BackupDestinations;
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.BA.BackupEngines
{
    /// <summary>
    /// Indicates the destination supports shadow protection mode handling.
    /// </summary>
    public class ShadowProtectionModeHandlingDestinationCapability : CapabilityBase<BackupDestination>
    {
    }

    /// <summary>
    /// Indicates the destination supports changes to ShadowStorage size.
    /// </summary>
    public class ShadowStorageSizeManagementDestinationCapability : CapabilityBase<BackupDestination>
    {
    }
}
