/*
 * Holds install settings that are kept in an XML file, plus a lazily created activation object.
 * Save round-trips the settings through XmlSerializer to make a copy, replaces the five credential
 * fields on that copy with the output of Rijndael.K1's EncryptAndBase64Encode, and writes the copy
 * out. Load reads the file and passes the same five fields through Base64DecodeAndDecrypt.
 * BAMMActivation hands out one shared instance, whose ActivationProcess is built from
 * BALicenseManager.CurrentBAProductSuite the first time it is read.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using WelmeVio.BA.Licensing;
using WelmeVio.Licensing;
using WelmeVio.Security.Cryptography;

namespace WelmeVio.BA.WebServices
{
	[Serializable]
	public class BAInstallSettings
	{
		[Serializable]
		public class BAInstallBACASettings : ICentralAdminConfigurableSettings
		{
			public bool EnableCentralAdmin { get; set; }
			public bool EnableAutomaticMachineDiscoveryInLAN { get; set; }
			public bool EnableRemoteConsole { get; set; }
			public string MachineName { get; set; }
			public int Port { get; set; }
			public bool UseHttps { get; set; }
			public string HostnameInCertificate { get; set; }
			public string SslCertThumbprint { get; set; }
			public string Username { get; set; }
			public string Password { get; set; }
			public bool OpenPortsInWindowsFirewall { get; set; }
			public bool IsSiteController { get; set; }
			/// <summary>MachineName of the central admin host to connect to. Leave empty if this is the central admin host.</summary>
			public string SiteControllerName { get; set; }
			/// <summary>Can be used for comments, for instance if something is a test or trial installation on a production system.</summary>
			public string Comment { get; set; }
		}

		/// <summary>
		/// Save and Load both read and replace this object's Username and Password, so it has to be
		/// non-null for either of them to complete.
		/// </summary>
		public BAInstallBACASettings BACASettings { get; set; }

		#region BUI parameters
		public string BUIUsername { get; set; }
		public string BUIDomain { get; set; }
		public string BUIPassword { get; set; }
		#endregion

		public static void Save(string filename, BAInstallSettings obj)
		{
			// Serializing and then deserializing gives an independent copy, so encoding the
			// credentials below leaves the caller's object holding its plain values.
			var copySerializer = new XmlSerializer(typeof(BAInstallSettings));
			var copyWriter = new StringWriter();
			copySerializer.Serialize(copyWriter, obj);
			var objCopy = (BAInstallSettings)copySerializer.Deserialize(new StringReader(copyWriter.ToString()));
			var crypt = Rijndael.K1;
			objCopy.BACASettings.Password = crypt.EncryptAndBase64Encode(objCopy.BACASettings.Password);
			objCopy.BACASettings.Username = crypt.EncryptAndBase64Encode(objCopy.BACASettings.Username);
			objCopy.BUIUsername = crypt.EncryptAndBase64Encode(objCopy.BUIUsername);
			objCopy.BUIDomain = crypt.EncryptAndBase64Encode(objCopy.BUIDomain);
			objCopy.BUIPassword = crypt.EncryptAndBase64Encode(objCopy.BUIPassword);

			var xmlSerializer = new XmlSerializer(typeof(BAInstallSettings));
			// Creates the file at filename, or overwrites it if it already exists.
			TextWriter tw = new StreamWriter(filename);
			xmlSerializer.Serialize(tw, objCopy);
			tw.Close();
		}

		public static BAInstallSettings Load(string filename)
		{
			var xmlSerializer = new XmlSerializer(typeof(BAInstallSettings));
			FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
			var ret = (BAInstallSettings)xmlSerializer.Deserialize(fs);
			fs.Close();
			// These five fields must be exactly the five that Save encodes; a field handled by
			// only one side would come back altered.
			var crypt = Rijndael.K1;
			ret.BACASettings.Password = crypt.Base64DecodeAndDecrypt(ret.BACASettings.Password);
			ret.BACASettings.Username = crypt.Base64DecodeAndDecrypt(ret.BACASettings.Username);
			ret.BUIUsername = crypt.Base64DecodeAndDecrypt(ret.BUIUsername);
			ret.BUIDomain = crypt.Base64DecodeAndDecrypt(ret.BUIDomain);
			ret.BUIPassword = crypt.Base64DecodeAndDecrypt(ret.BUIPassword);
			return ret;
		}
	}

	public class BAMMActivation
	{
		/// <summary>
		/// Created by the Instance getter on its first read and returned unchanged on every later
		/// read.
		/// </summary>
		private static BAMMActivation instance = null;

		protected ActivationProcess activator;

		public static BAMMActivation Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BAMMActivation();
				}
				return instance;
			}
		}
		public ActivationProcess Activator
		{
			get
			{
				if (activator == null)
				{
					// Built once, from the product suite that is current at the moment Activator
					// is first read; later reads return this same object.
					activator = new ActivationProcess(BALicenseManager.CurrentBAProductSuite);
				}
				return activator;
			}
		}
	}

}
