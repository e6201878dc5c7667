/*
 * Combines reboot-time restore handling and always-copy filtering with a per-file restore action
 * lookup.
 */
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    public interface IVssRestoreActionManager : IRestoreAtRebootManager, IVssFileAlwaysCopyManager
    {
        RestoreAction GetRestoreAction(Path filePath);
    }
}
