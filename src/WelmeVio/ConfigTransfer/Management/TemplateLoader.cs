/*
 * Opens a template file back into a ConfigForTransfer. The 16-byte template ID, as a GUID string,
 * is sent with the product key and machine ID to the web service, which returns a PEM private key.
 * That key unwraps the AES key and IV, which decrypt the config bytes; these are decoded as UTF-16
 * and read as XML. It mirrors TemplateSaver step for step, so a format change on one side must be
 * matched on the other.
 */
using WelmeVio.ConfigTransfer.Configuration;
using WelmeVio.ConfigTransfer.ErrorHandling;
using WelmeVio.ConfigTransfer.Web;
using WelmeVio.Security.Cryptography;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Rijndael = WelmeVio.Security.Cryptography.Rijndael;

namespace WelmeVio.ConfigTransfer.Management
{
    internal class TemplateLoader : ITemplateLoader
    {
        private readonly IWebServiceClient webServiceClient;
        private readonly IMachineInfoFacade machineInfoFacade;
        private readonly IRsaKeyManager rsaKeyManager;

        public TemplateLoader(IWebServiceClient webServiceClient, IMachineInfoFacade machineInfoFacade, IRsaKeyManager rsaKeyManager)
        {
            this.webServiceClient = webServiceClient;
            this.machineInfoFacade = machineInfoFacade;
            this.rsaKeyManager = rsaKeyManager;
        }

        public async Task<ConfigForTransfer> LoadTemplate(string filePath)
        {
            var template = Template.Load(filePath);

            using (var encryptedConfig = new MemoryStream(template.ConfigEncrypted))
            using (var decryptedConfig = new MemoryStream())
            {
                // new Guid needs exactly 16 bytes and throws ArgumentException otherwise. ToString
                // gives the same hyphenated form that TemplateSaver sent when the key was
                // requested.
                var templateId = new Guid(template.TemplateId).ToString();
                var cryptoServiceProvider = await this.GetCryptoServiceProvider(templateId);

                GetDecryptorFromTemplate(template, cryptoServiceProvider).DecryptData(encryptedConfig, decryptedConfig);

                var config = Encoding.Unicode.GetString(decryptedConfig.ToArray());

                return Deserialize(config);
            }
        }

        private async Task<RSACryptoServiceProvider> GetCryptoServiceProvider(string templateId)
        {
            var productKey = this.machineInfoFacade.ProductKey;
            // Only null is rejected; an empty product key or machine ID is still sent to the
            // service.
            if (productKey == null) throw new ConfigTransferException("Unable to load template as product key is null");

            var machineId = this.machineInfoFacade.MachineId;

            var decryptionKey = await this.webServiceClient.GetDecryptionKey(productKey, templateId, machineId);

            return this.rsaKeyManager.GetCryptoServiceProvider(decryptionKey, isPrivate: true);
        }

        private Rijndael GetDecryptorFromTemplate(Template template, RSACryptoServiceProvider cryptoServiceProvider)
        {
            // Passing false selects PKCS#1 v1.5 padding, as the saver does. The 48 decrypted bytes
            // split into a 32-byte key and a 16-byte IV. Shorter input gives shorter slices rather
            // than an error here.
            var keyAndIv = cryptoServiceProvider.Decrypt(template.KeyAndIvEncrypted, false);
            var key = keyAndIv.Take(32).ToArray();
            var iv = keyAndIv.Skip(32).Take(16).ToArray();
            return new Rijndael(key, iv);
        }

        private ConfigForTransfer Deserialize(string config)
        {
            var serializer = new XmlSerializer(typeof(ConfigForTransfer));
            using (var textReader = new StringReader(config))
            {
                return (ConfigForTransfer)serializer.Deserialize(textReader);
            }
        }
    }
}
