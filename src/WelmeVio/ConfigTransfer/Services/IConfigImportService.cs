/*
 * Imports the template file at the given path, completing asynchronously.
 */
using System.Threading.Tasks;

namespace WelmeVio.ConfigTransfer.Services
{
    public interface IConfigImportService
    {
        Task ImportConfigTemplate(string filePath);
    }
}
