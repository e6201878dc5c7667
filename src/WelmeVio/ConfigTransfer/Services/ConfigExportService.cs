/*
 * Validates the export arguments and turns any failure from the template saver into a
 * ConfigTransferException that names the target file.
 */
using WelmeVio.ConfigTransfer.Configuration;
using WelmeVio.ConfigTransfer.ErrorHandling;
using WelmeVio.ConfigTransfer.Management;
using WelmeVio.Logging;
using System;
using System.Threading.Tasks;

namespace WelmeVio.ConfigTransfer.Services
{
    public class ConfigExportService : IConfigExportService
    {
        private readonly ITemplateSaver templateSaver;

        public ConfigExportService(ITemplateSaver templateSaver)
        {
            this.templateSaver = templateSaver;
        }

        public async Task ExportConfigTemplate(ConfigForTransfer config, string filePath, string productKey)
        {
            // Inside an async method these ArgumentNullExceptions fault the returned Task rather
            // than throwing at the call, and they are not wrapped.
            if (config == null) throw new ArgumentNullException(nameof(config));
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));
            if (productKey == null) throw new ArgumentNullException(nameof(productKey));

            try
            {
                await this.templateSaver.SaveTemplate(config, filePath, productKey);
            }
            catch (Exception e)
            {
                // Web service errors keep their ErrorCode and StatusCode on the inner exception.
                throw new ConfigTransferException($"Unexpected error exporting config template to '{filePath}'", e);
            }
        }
    }
}
