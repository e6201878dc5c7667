/*
 * Signs an XML file with an RSA private key, collecting text output into the given list, and
 * checks a document's signature against a key; both return success as a bool.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
namespace WelmeVio.BA.XmlSigning {
	public interface IXmlFileSigner {
		bool SignXmlFile(string xmlFile, RSACryptoServiceProvider privateKey, List<string> textOutput);
		bool CheckSignature(XmlDocument document, RSACryptoServiceProvider rsaKey);
	}
}
