/*
 * Implements ICryptoSafeGuardShieldHelper by passing start and stop straight to ProtectorHelper's
 * backup protector methods.
 */
using System.Diagnostics.CodeAnalysis;
using WelmeVio.BA.CryptoSafeGuard;

namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
    [ExcludeFromCodeCoverage]
    public class CryptoSafeGuardShieldHelper : ICryptoSafeGuardShieldHelper
    {
        public void StartCryptoSafeGuardShield()
        {
            ProtectorHelper.StartBackupProtector();
        }

        public void StopCryptoSafeGuardShield()
        {
            ProtectorHelper.StopBackupProtector();
        }
    }
}
