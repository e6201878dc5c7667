/*
 * Reads configured paths from one shared basic-preferences instance and the installation
 * identifier from the statistics identifier, without caching any value itself.
 */
namespace WelmeVio.Ransomware.Facades.Configuration
{
    using Preferences;
    using Statistics;

    public class PreferencesFacade : IPreferencesFacade
    {
        /// <summary>
        /// This instance is fetched once per process, and every getter reads its current property.
        /// </summary>
        private static readonly BasicPreferences BasicPreferences = BasicPreferences.GetInstance();

        public string CataloguesPath
        {
            get
            {
                return BasicPreferences.CataloguesPath;
            }
        }

        public string ConfigurationPath
        {
            get
            {
                return BasicPreferences.ConfigurationPath;
            }
        }

        public string ResultsPath
        {
            get
            {
                // This maps to the CryptoSafeGuard-specific results folder rather than a general
                // results path.
                return BasicPreferences.CryptoSafeGuardResultsPath;
            }
        }

        public string StatisticsInstallationId
        {
            get
            {
                return StatisticsInstallationIdentifier.Instance;
            }
        }
    }
}
