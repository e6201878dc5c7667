/*
 * Describes read-only access to configured folder paths and a statistics installation identifier.
 */
namespace WelmeVio.Ransomware.Facades.Configuration
{
    public interface IPreferencesFacade
    {
        string CataloguesPath { get; }

        string ConfigurationPath { get; }

        string ResultsPath { get; }

        string StatisticsInstallationId { get; }
    }
}
