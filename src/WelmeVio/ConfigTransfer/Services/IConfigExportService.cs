/*
 * Asynchronously exports a configuration as a template file at a path, with a product key.
 */
using System.Threading.Tasks;
using WelmeVio.ConfigTransfer.Configuration;

namespace WelmeVio.ConfigTransfer.Services
{
    public interface IConfigExportService
    {
        Task ExportConfigTemplate(ConfigForTransfer config, string filePath, string productKey);
    }
}
