/*
 * Asynchronously writes a ConfigForTransfer template to a file path, with a product key passed
 * alongside.
 */
using System.Threading.Tasks;
using WelmeVio.ConfigTransfer.Configuration;

namespace WelmeVio.ConfigTransfer.Management
{
    public interface ITemplateSaver
    {
        Task SaveTemplate(ConfigForTransfer config, string filePath, string productKey);
    }
}
