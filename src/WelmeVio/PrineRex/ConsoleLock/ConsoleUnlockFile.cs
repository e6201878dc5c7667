/*
 * Writes and reads a signed XML file holding a Base64 unlock key. Save builds the UnlockKey
 * document, writes it to disk, then has an IXmlFileSigner from the Ninject kernel sign that file
 * with the given RSA provider. LoadAndValidate reads the file, verifies its signature against the
 * fixed ConsoleUnlockRsaPublicKey, checks the root tag, version and key element, and hands the
 * decoded bytes to ConsoleUnlockKey.Validate. Any exception on the load path is logged and turned
 * into a false result with its message as the error details.
 */
using WelmeVio.BA.XmlSigning;
using WelmeVio.DependencyInjection;
using WelmeVio.Logging;
using WelmeVio.Text;

using Ninject;

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;

namespace WelmeVio.PrineRex.ConsoleLock
{
    /// <summary>
    /// File format:
    ///   <UnlockKey>
    ///     <Version>1</Version>
    ///     <Key>ABASE64KEYENCODEDVALUEGOESHERE</Key>
    ///   </UnlockKey>
    /// </summary>
    public static class ConsoleUnlockFile
    {
        #region Fields

        /// <summary>
        /// Format string whose {0} is the missing tag name and {1} is the file path.
        /// </summary>
        private static string errorMissingXMLTag = "Can't find XML tag '{0}' in a file '{1}'";

        /// <summary>
        /// Save writes this value into each file, and LoadAndValidate rejects any file whose
        /// Version text is not exactly this string, so "1.0" fails.
        /// </summary>
        public static readonly string CurrentXMLFileFormatVersion = "1";
        private static readonly string tagUnlockKey = "UnlockKey";
        private static readonly string tagVersion = "Version";
        private static readonly string tagKey = "Key";

        #endregion

        #region Save

        /// <summary>
        /// The file verifies on load only if csp holds the private key that matches
        /// ConsoleUnlockRsaPublicKey.Instance, since loading never uses csp.
        /// </summary>
        public static void Save(string fullPath, byte[] unlockKey, RSACryptoServiceProvider csp)
        {
            XDocument doc;
            string key = Convert.ToBase64String(unlockKey);

            doc = new XDocument(
                new XElement(tagUnlockKey,
                    new XElement(tagVersion, CurrentXMLFileFormatVersion),
                    new XElement(tagKey, key)
                )
            );

            // The signer works on a path, so the unsigned document must be on disk before signing.
            doc.Save(fullPath);

            //Sign new Console Unlock File
            var xmlFileSigner = NinjectKernel.Instance.Get<IXmlFileSigner>();
            xmlFileSigner.SignXmlFile(fullPath, csp, (List<string>)null);
        }

        #endregion

        #region LoadAndValidate

        /// <summary>
        /// Load XML document and check signature
        /// </summary>
        private static void CheckSignature(XDocument doc)
        {
            XmlDocument xDoc = new XmlDocument();
            // The signer takes an XmlDocument, so the LINQ document is re-parsed from its string
            // form.
            xDoc.LoadXml(doc.ToString());

            var cpsForVerifying = new RSACryptoServiceProvider();
            // Verification uses only the built-in public key, never key data from the file.
            cpsForVerifying.ImportParameters(ConsoleUnlockRsaPublicKey.Instance);

            var xmlFileSigner = NinjectKernel.Instance.Get<IXmlFileSigner>();

            if (!xmlFileSigner.CheckSignature(xDoc, cpsForVerifying))
            {
                throw new Exception("XML signature invalid");
            }
        }

        public static bool LoadAndValidate(string fullPath, out string errorDetails)
        {
            // Set first because an out parameter must be assigned on every path, including the
            // success path.
            errorDetails = "";

            try
            {
                XDocument doc = XDocument.Load(fullPath);

                // The signature is checked before any tag check, so a well-formed but unsigned
                // file still fails here.
                CheckSignature(doc);

                XElement root = doc.Root;

                if (root.Name != tagUnlockKey)
                {
                    throw new Exception(errorMissingXMLTag.FormatWith(tagUnlockKey, fullPath));
                }

                // Check version
                XElement version = root.Element(tagVersion);

                if (version == null)
                {
                    throw new Exception(errorMissingXMLTag.FormatWith(tagVersion, fullPath));
                }

                string versionValue = version.Value;

                if (versionValue != CurrentXMLFileFormatVersion)
                {
                    throw new Exception(string.Format("XML format version '{0}' is not supported.", versionValue));
                }

                // Get Key
                XElement keyElement = root.Element(tagKey);

                if (keyElement == null)
                {
                    throw new Exception(errorMissingXMLTag.FormatWith(tagKey, fullPath));
                }

                string encodedKey = keyElement.Value;
                // Malformed Base64 throws FormatException, which the catch below reports.
                byte[] keyBytes = Convert.FromBase64String(encodedKey);

                // Check if key is valid
                return ConsoleUnlockKey.Validate(keyBytes, out errorDetails);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, "ConsoleUnlockFile", "", "LoadAndValidate", ex);
                // Errors from the signature, tag, version or decoding checks all reach the caller
                // as a false result with this message.
                errorDetails = ex.Message;
                return false;
            }
        }

        #endregion

    }
}
