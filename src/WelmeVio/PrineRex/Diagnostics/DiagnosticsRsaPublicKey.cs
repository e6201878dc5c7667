/*
 * Supplies a fixed RSA public key as RSAParameters by deserializing embedded XML each time
 * Instance is read. Only Exponent and Modulus are set, so private-key fields stay unset.
 */
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace WelmeVio.PrineRex.Diagnostics
{
	public static class DiagnosticsRsaPublicKey
	{
		public static RSAParameters Instance
		{
			get
			{
				var keyXml = @"<?xml version=""1.0"" encoding=""utf-16""?><RSAParameters xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""><Exponent>AQAB</Exponent><Modulus>0gBd9RjqcjR/nk9UBXm3Yishl3diRqQ8vSXDZeuguzS3o42X/Gk7JwM9JSKanzKJirlp2GkT0UIyhdsf60aVTzLwhGZJjFHv+W3fL+TByrchTinn0u9jvzNpKzXvlOVLSmynvQkfSU2uWTKmxWi7V4QZrlsJKle4Gaf4bocPnMf7RCK+lQ1ErCM59WkiIuxk/7PfXJw+pOpG7L39u/R+mF6JiAmFi6I9KmWfJqkvOvC9RkSGLneyY4W/RT9bEw23Bat8gT+aORMcaxHtg2GmcEj3uc+J9Q3o2t1BbiJTX3iVugqZc5kSNE26ZPRp+cOKzhzHlZAXusZh9g9UCIDpkQ==</Modulus></RSAParameters>";

				using (var stringReader = new StringReader(keyXml))
				{
					// XmlSerializer reads the Base64 Exponent and Modulus elements into the
					// matching byte-array fields of the struct.
					var serializer = new XmlSerializer(typeof(RSAParameters));
					return (RSAParameters)serializer.Deserialize(stringReader);
				}
			}
		}
	}
}
