/*
 * Defers restores to reboot: pick a temporary path per action, register it, then finalise.
 */
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    public interface IRestoreAtRebootManager
    {
        Path GetTempRestorePath(RestoreAction restoreAction);

        void AddRestoreAtReboot(Path tempPath, RestoreAction restoreAction);

        void FinaliseRestoreAtRebootActions();
    }
}
