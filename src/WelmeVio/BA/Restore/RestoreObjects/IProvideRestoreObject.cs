/*
 * Provides a restore object together with its mode, whether a restore is allowed, and an event
 * raised when selections change.
 */
namespace WelmeVio.BA.Restore.RestoreObjects
{
    public interface IProvideRestoreObject
    {
        RestoreModeType RestoreModeType { get; }

        IRestoreObject GetRestoreObject();

        bool IsRestoreAllowed { get; }

        event System.EventHandler SelectionsChanged;
    }
}
