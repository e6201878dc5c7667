/*
 * Backup scheme that adds no settings of its own to the base scheme.
 */
namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
    public class CryptoSafeGuardManualScheme : BackupScheme
    {
    }
}
