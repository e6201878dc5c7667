/*
 * Asynchronously reads the template at a file path and returns it as a ConfigForTransfer.
 */
using System.Threading.Tasks;
using WelmeVio.ConfigTransfer.Configuration;

namespace WelmeVio.ConfigTransfer.Management
{
    public interface ITemplateLoader
    {
        Task<ConfigForTransfer> LoadTemplate(string filePath);
    }
}
