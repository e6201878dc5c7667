/*
 * Describes reading the CryptoSafeGuard job status as a string.
 */
namespace WelmeVio.Ransomware.Facades.Configuration
{
    public interface IProductConfigFacade
    {
        string GetCryptoSafeGuardJobStatus();
    }
}
