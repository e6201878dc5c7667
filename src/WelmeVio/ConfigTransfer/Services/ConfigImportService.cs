/*
 * Imports a template file into the application's imported-settings singletons. After checking the
 * path, it loads and decrypts the template. It then resets every importable config type to its
 * defaults, applies each section present in the file, and records which cloud destination, if any,
 * was imported. Loading comes before clearing, so a file that fails to open or decrypt leaves
 * existing settings unchanged.
 */
using WelmeVio.Cloud.Imported;
using WelmeVio.ConfigTransfer.Configuration;
using WelmeVio.ConfigTransfer.ErrorHandling;
using WelmeVio.ConfigTransfer.Management;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace WelmeVio.ConfigTransfer.Services
{
    public class ConfigImportService : IConfigImportService
    {
        private readonly ITemplateLoader templateLoader;

        public ConfigImportService(ITemplateLoader templateLoader)
        {
            this.templateLoader = templateLoader;
        }

        public async Task ImportConfigTemplate(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            try
            {
                if (!File.Exists(filePath))
                {
                    // Thrown inside the try, so callers receive it as the inner exception of the
                    // wrapping ConfigTransferException.
                    throw new ConfigTransferException($"No configuration template exists at path '{filePath}'");
                }

                var config = await this.templateLoader.LoadTemplate(filePath);

                this.ClearImportedConfig();
                this.ImportConfig(config);
            }
            catch (Exception e)
            {
                throw new ConfigTransferException($"Unexpected error importing config template from '{filePath}'", e);
            }
        }

        private void ClearImportedConfig()
        {
            var importableConfigType = typeof(IImportableConfig);
            Type[] types;
            try { types = Assembly.GetExecutingAssembly().GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; } // types naming an assembly this machine lacks come back null
            // The interface itself passes IsAssignableFrom but has no constructor, so it is
            // filtered out along with types lacking a public parameterless constructor.
            var importableConfigTypes = types
                .Where(type => type != null && importableConfigType.IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
            foreach (var configType in importableConfigTypes)
            {
                // We need to call Import here because it resets singleton values to their defaults
                var config = (IImportableConfig)Activator.CreateInstance(configType);
                config.Import();
            }

            // These are not loaded as properties of ConfigForTransfer
            this.SetImportedCloudDestinationType(ImportedCloudDestinationType.None);
        }

        private void ImportConfig(ConfigForTransfer config)
        {
            // A null section is skipped and stays at the defaults just written by
            // ClearImportedConfig.
            config.CryptoSafeGuardConfig?.Import();
            config.EmailConfig?.Import();
            config.CmcConfig?.Import();
            if (config.CloudConfig != null)
            {
                config.CloudConfig.Import();
                // The type is recorded only when a cloud section is present; otherwise the None
                // set during clearing remains.
                this.SetImportedCloudDestinationType(config.CloudConfig.CloudDestinationType);
            }
        }

        /// <summary>
        /// Saves immediately, so each call persists the type on its own.
        /// </summary>
        private void SetImportedCloudDestinationType(ImportedCloudDestinationType destinationType)
        {
            var importedCloudDestinationSettings = ImportedCloudDestinationSettings.Instance;
            importedCloudDestinationSettings.ImportedCloudDestinationType = destinationType;
            importedCloudDestinationSettings.Save();
        }
    }
}
