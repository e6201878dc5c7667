/*
 * Exposes a backup subfolder name and a CryptoSafeGuardSection for requesting protector access.
 */
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupEngines
{
    public interface ICanRequestProtectorAccess
    {
        string BackupSubFolder { get; }
        CryptoSafeGuardSection CryptoSafeGuardSection { get; }
    }
}
