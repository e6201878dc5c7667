/*
 * Two layouts for local directory backups: subfolders or cloud-compatible.
 */
namespace WelmeVio.Cloud
{
    public enum LocalDirectoryBackupMode
    {
        UseSubfolders,

        CloudCompatible
    }
}
