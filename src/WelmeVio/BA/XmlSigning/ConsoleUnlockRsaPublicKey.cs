/*
 * Supplies a fixed RSA public key by deserializing an embedded XML document with XmlSerializer
 * each time Instance is read.
 */
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace WelmeVio.BA.XmlSigning
{
	public static class ConsoleUnlockRsaPublicKey
	{
		public static RSAParameters Instance
		{
			get
			{
				var rsaKeyAsXml = "<?xml version=\"1.0\" encoding=\"utf-16\"?><RSAParameters xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Exponent>AQAB</Exponent><Modulus>w3oYx/p1QYJqjS/Og28FUk8mHJESkpMlDm+WroSoyXrD51WQuEYMKrIJufe+TorIAlZCr8fgNAklZGwfKoXJ4BxBmzwp+sYmdbciXDhYZhBTX62cwTfPqP77XaUQCXyghGqvY9UtfmN0jOmOU1+dI0cTJcARr2Orr5gOj8TBIGE=</Modulus></RSAParameters>";

				using (var stringReader = new StringReader(rsaKeyAsXml))
				{
					var serializer = new XmlSerializer(typeof(RSAParameters));
					// Only Exponent and Modulus are present, so the returned parameters hold a
					// public key alone and cannot be used to sign. Each read builds a new value.
					return (RSAParameters)serializer.Deserialize(stringReader);
				}
			}
		}
	}
}
