/*
 * Exposes a read-only storage name string.
 */
namespace WelmeVio.BA.BackupEngines
{
    public interface IKnowStorageName
    {
        string StorageName { get; }
    }
}
