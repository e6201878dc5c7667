/*
 * Signs XML files with an enveloped XML-DSig signature and checks such signatures. SignXmlFile
 * loads the file without preserving whitespace and detaches the first existing Signature element.
 * It then computes a fresh RSA-SHA1 signature over the whole document and writes the file back
 * only if that signature's inner XML differs from the old one. CheckSignature requires exactly one
 * Signature element and verifies it with the given key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace WelmeVio.BA.XmlSigning
{
	public class XmlFileSigner : IXmlFileSigner
	{
		/// <summary>
		/// Sign an XML-formatted file.
		/// </summary>
		/// <returns>True if the (re-)signed file has changed from the original file</returns>
		public bool SignXmlFile(string xmlFile, RSACryptoServiceProvider privateKey, List<string> textOutput = null)
		{
			// Load and prepare the document
			var xmlDocument = GetXmlDocument(xmlFile);

			// Remove old signature, if it exists
			var oldSignement = RemoveOldSignature(xmlDocument);

			// Create a new signement
			var newSignature = CreateNewSignature(xmlDocument, privateKey);

			// Only update the signature if the signing has changed
			var signingHasChanged = (oldSignement == null || oldSignement.InnerXml != newSignature.InnerXml);
			// With the same content and key, PKCS#1 v1.5 RSA signing gives the same bytes, so
			// re-signing an unchanged file yields identical XML. The method then returns without
			// saving, and the in-memory removal never reaches disk.
			if (signingHasChanged == false)
			{
				if (textOutput != null)
				{
					textOutput.Add(string.Format("[UNCHANGED] {0}", xmlFile));
				}
				
				return false;
			}

			// Write to file
			if (textOutput != null)
			{
				textOutput.Add(oldSignement == null ? string.Format("[NEW] {0}", xmlFile) : string.Format("[UPDATED] {0}", xmlFile));
			}
			
			// The new signature is always appended as the last child of the root element, wherever
			// the old one stood.
			xmlDocument.DocumentElement.AppendChild(newSignature);
			xmlDocument.Save(xmlFile);
			return true;
		}

		public bool CheckSignature(XmlDocument document, RSACryptoServiceProvider rsaKey)
		{
			var signedXml = new SignedXml(document);

			var nodeList = document.GetElementsByTagName("Signature");
			// Zero or several Signature elements raise an exception instead of returning false.
			if (nodeList.Count != 1)
			{
				throw new CryptographicException(string.Format("Expected a single 'Signature' element when validating XML signature (has {0} instead)", nodeList.Count));
			}

			signedXml.LoadXml((XmlElement)nodeList[0]);
			var checkSignature = signedXml.CheckSignature(rsaKey);
			return checkSignature;
		}

		private static XmlDocument GetXmlDocument(string xmlFile)
		{
			var xmlDocument = new XmlDocument()
			                  {
				                  PreserveWhitespace = false
			                  };

			xmlDocument.Load(xmlFile);
			return xmlDocument;
		}

		private static XmlNode RemoveOldSignature(XmlDocument xmlDocument)
		{
			// Only the first Signature element in document order is removed. It is returned
			// detached so its inner XML can be compared with the new signature.
			var oldSignement = xmlDocument.GetElementsByTagName("Signature").Cast<XmlNode>().FirstOrDefault();
			if (oldSignement != null)
			{
				oldSignement.ParentNode.RemoveChild(oldSignement);
			}
			return oldSignement;
		}

		private static XmlNode CreateNewSignature(XmlDocument xmlDocument, RSACryptoServiceProvider privateKey)
		{
			var keyInfo = new KeyInfo();
			// RSAKeyValue embeds the key's public part in KeyInfo, so the signed file carries the
			// public key it was signed with.
			keyInfo.AddClause(new RSAKeyValue(privateKey));

			var signedXml = new SignedXml(xmlDocument)
							{
								SigningKey = privateKey,
								KeyInfo = keyInfo
							};
			signedXml.SignedInfo.SignatureMethod = @"http://www.w3.org/2000/09/xmldsig#rsa-sha1";
			signedXml.AddReference(Reference);
			signedXml.ComputeSignature();
			// GetXml builds the element outside xmlDocument, so ImportNode copies it in before it
			// can be appended there.
			return xmlDocument.ImportNode(signedXml.GetXml(), deep: true);
		}

		private static Reference Reference
		{
			get
			{
				var reference = new Reference
				                {
					                Uri = string.Empty,
					                DigestMethod = @"http://www.w3.org/2000/09/xmldsig#sha1"
				                };
				// An empty Uri makes the reference cover the whole document. The enveloped
				// transform leaves the signature element out of the digest, and C14N canonicalizes
				// the rest.
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(includeComments: true));
				reference.AddTransform(new XmlDsigC14NTransform());
				return reference;
			}
		}
	}
}
