/*
 * Returns the product configuration's CryptoSafeGuard job status converted to a string.
 */
namespace WelmeVio.Ransomware.Facades.Configuration
{
    using Config;

    public class ProductConfigFacade : IProductConfigFacade
    {
        public string GetCryptoSafeGuardJobStatus()
        {
            return ProductConfig.CryptoSafeGuardJobStatus.ToString();
        }
    }
}
