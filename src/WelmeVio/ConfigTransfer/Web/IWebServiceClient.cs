/*
 * Fetches encryption and decryption key strings for a product key and template; decryption also
 * requires a machine identifier.
 */
using System.Threading.Tasks;

namespace WelmeVio.ConfigTransfer.Web
{
    public interface IWebServiceClient
    {
        Task<string> GetEncryptionKey(string productKey, string templateId);

        Task<string> GetDecryptionKey(string productKey, string templateId, string machineId);
    }
}
