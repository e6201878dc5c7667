/*
 * Pairs a protector-access source with a machine-name job key.
 */
namespace WelmeVio.BA.BackupEngines
{
    public interface IConnectionTesterInfo
    {
        ICanRequestProtectorAccess ProtectorAccess { get; }
        IMachineNameJobKey MachineNameJobKey { get; }
    }
}
