using WelmeVio.Ransomware.Constants;
using WelmeVio.Ransomware.Facades.Configuration;
using WelmeVio.Ransomware.Notifiers;
using WelmeVio.Ransomware.Reflection;
using System.Collections.Generic;
using System.IO;

namespace WelmeVio.Ransomware.Configuration
{
    /// <summary>
    /// Resolves where rules, playlists, whitelists and results live, and which playlist the
    /// detector uses.
    /// </summary>
    public class ConfigurationProvider : IConfigurationProvider
    {
        private readonly IAssemblyWrapper assemblyWrapper;
        private readonly IPreferencesFacade preferencesFacade;
        private readonly ICryptoSafeGuardSettingsFacade cryptoSafeGuardSettingsFacade;

        public ConfigurationProvider(
            IAssemblyWrapper assemblyWrapper,
            IPreferencesFacade preferencesFacade,
            ICryptoSafeGuardSettingsFacade cryptoSafeGuardSettingsFacade)
        {
            this.assemblyWrapper = assemblyWrapper;
            this.preferencesFacade = preferencesFacade;
            this.cryptoSafeGuardSettingsFacade = cryptoSafeGuardSettingsFacade;
        }

        public string RuleDefinitionDirectory
        {
            get { return GetApplicationDataDirectory("RuleDefinitions"); }
        }

        public string PlaylistDirectory
        {
            get { return GetApplicationDataDirectory("Playlists"); }
        }

        public string UserWhitelistDirectory
        {
            // User whitelists live in the preferences configuration path, not beside the assembly.
            get { return preferencesFacade.ConfigurationPath; }
        }

        public string SystemWhitelistDirectory
        {
            get { return GetApplicationDataDirectory("Whitelists"); }
        }

        public string DetectorResultsDirectory
        {
            get { return preferencesFacade.ResultsPath; }
        }

        public string UserWhitelistXmlPath
        {
            get { return Path.Combine(UserWhitelistDirectory, "WelmeVio.CryptoSafeGuard.Whitelist.config"); }
        }

        public string SystemWhitelistXmlPath
        {
            get { return Path.Combine(SystemWhitelistDirectory, "Whitelist.System.xml"); }
        }

        public string WhitelistXsdPath
        {
            get { return Path.Combine(SystemWhitelistDirectory, "Whitelist.xsd"); }
        }

        public string RuleDefinitionRootNamespace
        {
            get { return string.Format("{0}.RuleDefinitions", RansomwareConstants.RootNamespace); }
        }

        public string RuleRootNamespace
        {
            get { return string.Format("{0}.Rules", RansomwareConstants.RootNamespace); }
        }

        public string FilterRootNamespace
        {
            get { return string.Format("{0}.Filters", RansomwareConstants.RootNamespace); }
        }

        public string StatisticsInstallationId
        {
            get { return preferencesFacade.StatisticsInstallationId; }
        }

        public string DetectorPlaylist
        {
            // Strict mode switches the detector to the "Strict" playlist; otherwise the "Default"
            // playlist is used.
            get { return cryptoSafeGuardSettingsFacade.StrictMode ? RansomwareConstants.StrictPlaylist : RansomwareConstants.DefaultPlaylist; }
        }

        public Dictionary<WebServiceMessageType, string> MessageTypeUriMapper
        {
            get
            {
                // A fresh dictionary is built on each access, so callers may change it without
                // affecting others.
                return new Dictionary<WebServiceMessageType, string>()
                {
                    {WebServiceMessageType.Detection, UrlBuilder.ConfigurationProvider.CSGDetectionUrl},
                    {WebServiceMessageType.Whitelist, UrlBuilder.ConfigurationProvider.CSGWhitelistUrl}
                };
            }
        }

        /// <summary>
        /// Returns a path relative to the trimmed base directory; ".." segments are left in the
        /// result.
        /// </summary>
        private string GetApplicationDataDirectory(string subDirectory)
        {
            // Rule definitions, playlists and whitelists live in a sub directory of the assembly directory

            string baseDirectory = this.assemblyWrapper.BaseDirectory.TrimEnd('\\');
            string directory;
            // The "Build" check comes first, so a Build folder under a UnitTests path uses the
            // development layout.
            if (Path.GetFileName(baseDirectory).Equals("Build", System.StringComparison.OrdinalIgnoreCase))
            {
                // To ensure the resources are accessible during development when using out-of-source build directory
                directory = $"\\..\\WelmeVio\\WelmeVio.Ransomware\\{subDirectory}";
            }
            else if (baseDirectory.Contains("UnitTests"))
            {
                // More leg work because unit test project is 3 levels down
                directory = $"\\..\\..\\..\\WelmeVio.Ransomware\\{subDirectory}";
            }
            else
            {
                // Installed layout: the data sits in a direct subfolder, e.g. C:\App plus
                // "Playlists" gives C:\App\Playlists.
                directory = $"\\{subDirectory}";
            }

            return baseDirectory + directory;
        }
    }
}
