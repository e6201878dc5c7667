/*
 * Encrypts a ConfigForTransfer into a template file. A new GUID names the template, and the web
 * service returns a PEM public key for it and the product key. A fresh 256-bit key and 128-bit IV
 * encrypt the XML-serialized config. The key and IV are RSA-encrypted with the public key, and
 * TemplateLoader later unwraps them with the private key the service returns for the same template
 * ID.
 */
using WelmeVio.ConfigTransfer.Configuration;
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
    internal class TemplateSaver : ITemplateSaver
    {
        private readonly IWebServiceClient webServiceClient;
        private readonly IRsaKeyManager rsaKeyManager;

        public TemplateSaver(IWebServiceClient webServiceClient, IRsaKeyManager rsaKeyManager)
        {
            this.webServiceClient = webServiceClient;
            this.rsaKeyManager = rsaKeyManager;
        }

        public async Task SaveTemplate(ConfigForTransfer config, string filePath, string productKey)
        {
            // A new ID is made on each call. The loader sends these same 16 bytes back to the
            // service to obtain the decryption key.
            var templateId = Guid.NewGuid();
            var cryptoServiceProvider = await this.GetCryptoServiceProvider(productKey, templateId.ToString());
            // RijndaelManaged generates a random key and IV when they are first read. With these
            // sizes they are 32 and 16 bytes, and EncryptConfig reads the same values again.
            var rijndaelManaged = new RijndaelManaged()
            {
                KeySize = 256,
                BlockSize = 128,
            };
            var keyAndIvEncrypted = this.EncryptKeyAndIv(cryptoServiceProvider, rijndaelManaged);
            var configEncrypted = this.EncryptConfig(config, rijndaelManaged);
            var template = new Template(templateId.ToByteArray(), keyAndIvEncrypted, configEncrypted);
            template.Save(filePath);
        }

        private async Task<RSACryptoServiceProvider> GetCryptoServiceProvider(string productKey, string templateId)
        {
            var publicKey = await this.webServiceClient.GetEncryptionKey(productKey, templateId);
            return this.rsaKeyManager.GetCryptoServiceProvider(publicKey, isPrivate: false);
        }

        private byte[] EncryptKeyAndIv(RSACryptoServiceProvider cryptoServiceProvider, RijndaelManaged rijndaelManaged)
        {
            // Key then IV, 48 bytes in total, which TemplateLoader splits at byte 32. Passing
            // false selects PKCS#1 v1.5 padding.
            var keyAndIv = rijndaelManaged.Key.Concat(rijndaelManaged.IV).ToArray();
            return cryptoServiceProvider.Encrypt(keyAndIv, false);
        }

        private byte[] EncryptConfig(ConfigForTransfer config, RijndaelManaged rijndaelManaged)
        {
            var configText = Serialize(config);
            using (var inputStream = new MemoryStream(Encoding.Unicode.GetBytes(configText)))
            using (var outputStream = new MemoryStream())
            {
                var rijndael = new Rijndael(rijndaelManaged.Key, rijndaelManaged.IV);
                rijndael.EncryptData(inputStream, outputStream);
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16, so the XML declaration names utf-16. This matches the
        /// Encoding.Unicode bytes that are encrypted and later decoded by the loader.
        /// </summary>
        private string Serialize(ConfigForTransfer config)
        {
            var serializer = new XmlSerializer(typeof(ConfigForTransfer));
            using (var textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, config);
                return textWriter.ToString();
            }
        }
    }
}
