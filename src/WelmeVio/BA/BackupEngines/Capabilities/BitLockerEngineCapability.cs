/*
 * Empty capability marker derived from the backup-engine capability base, with no members of its
 * own.
 */
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.BA.BackupEngines.Capabilities
{
    public class BitLockerEngineCapability : CapabilityBase<BackupEngine>
    {
    }
}
