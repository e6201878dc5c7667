using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.BA.SupportedApplications.CentralMonitoring;
using WelmeVio.Cloud.Imported;
using WelmeVio.Config;
using WelmeVio.ConfigTransfer.Configuration;
using WelmeVio.ConfigTransfer.ErrorHandling;
using WelmeVio.ConfigTransfer.Services;
using WelmeVio.ConfigTransfer.Web;
using WelmeVio.Licensing;
using WelmeVio.Preferences;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Web.Mail;
using Xunit;

namespace WelmeVio.Tests.ConfigTransfer
{
	/// <summary>
	/// The online key service a template's keys come from, on 127.0.0.1: create-package issues a
	/// key pair for a product key and template id and answers its public key, open-package answers
	/// the private key of a pair it issued; it answers its error codes otherwise.
	/// </summary>
	internal sealed class KeyService : IDisposable
	{
		private readonly HttpListener m_listener = new HttpListener();
		private readonly Dictionary<string, Tuple<string, RSA>> m_pairs = new Dictionary<string, Tuple<string, RSA>>();
		private readonly Thread m_thread;

		public readonly string Url;

		/// <summary>A pair issued again: the key of a template's earlier pair is lost.</summary>
		public string LastTemplateId { get; private set; }

		public KeyService()
		{
			int port = LocalServerProcess.FreePort();
			Url = "http://127.0.0.1:" + port + "/wfh";
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			m_listener.Start();
			m_thread = new Thread(Serve) { IsBackground = true };
			m_thread.Start();
		}

		public void IssueAgain(string templateId)
		{
			lock (m_pairs)
				m_pairs[templateId] = Tuple.Create(m_pairs[templateId].Item1, (RSA)new RSACryptoServiceProvider(1024));
		}

		private void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				JObject request;
				using (var reader = new StreamReader(context.Request.InputStream))
					request = JObject.Parse(reader.ReadToEnd());
				string productKey = (string)request["product_key"];
				string templateId = (string)request["template_id"];
				object answer;
				int status = 200;
				lock (m_pairs)
				{
					Tuple<string, RSA> pair;
					if (string.IsNullOrEmpty(productKey) || productKey.StartsWith("BAD"))
					{
						status = 400;
						answer = new { error_code = productKey == "BAD-UNMAPPED" ? "BA_SOMETHING_NEW" : "BA_INVALID_PRODUCT_KEY" };
					}
					else if (context.Request.Url.AbsolutePath.EndsWith("/create-package"))
					{
						RSA rsa = new RSACryptoServiceProvider(1024);
						m_pairs[templateId] = Tuple.Create(productKey, rsa);
						LastTemplateId = templateId;
						answer = new { encryption_key = Pem(DotNetUtilities.GetRsaPublicKey(rsa)) };
					}
					else if (!m_pairs.TryGetValue(templateId, out pair) || pair.Item1 != productKey)
					{
						status = 404;
						answer = new { error_code = "BA_PAIR_NEVER_ISSUED" };
					}
					else
					{
						answer = new { decryption_key = Pem(new Pkcs8Generator(DotNetUtilities.GetRsaKeyPair(pair.Item2).Private)) };
					}
				}
				byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		private static string Pem(object key)
		{
			using (var writer = new StringWriter())
			{
				var pemWriter = new PemWriter(writer);
				if (key is Pkcs8Generator generator)
					pemWriter.WriteObject(generator);
				else
					pemWriter.WriteObject(key);
				return writer.ToString();
			}
		}

		public void Dispose()
		{
			m_listener.Close();
		}
	}

	/// <summary>
	/// Another machine: an application domain with a settings folder of its own, where a template
	/// is imported through 063's import service as the program gets it, and what it set is read
	/// back.
	/// </summary>
	public class OtherMachine : MarshalByRefObject
	{
		public void Prepare(string dataPath, string productKey, string azureContainer)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			if (productKey != null)
				ProductManager.GetInstance().PrimaryProductKey = productKey;
			ImportedAzureBlobStorageDestination.Instance.ContainerName = azureContainer;
			ImportedAzureBlobStorageDestination.Instance.Save();
		}

		/// <summary>Null when the import went through, else the errors, outermost first.</summary>
		public string Import(string templatePath)
		{
			try
			{
				ConfigServiceContainer.ConfigImportService.ImportConfigTemplate(templatePath).Wait();
				return null;
			}
			catch (AggregateException e)
			{
				var lines = new List<string>();
				for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
					lines.Add(inner.GetType().Name + ": " + ((inner as ConfigTransferException)?.MessageWithDetails ?? inner.Message));
				return string.Join("\n", lines);
			}
		}

		/// <summary>The settings the import writes, read back as this machine loads them.</summary>
		public string[] Settings()
		{
			IConfigQueryService query = ConfigServiceContainer.ConfigQueryService;
			MailServer mail = MailServer.CreateInstanceUsingSavedSettings();
			BasicPreferences preferences = BasicPreferences.GetInstance();
			return new[]
			{
				query.ImportedCloudDestinationType.ToString(),
				query.AmazonConfig.BucketName, query.AmazonConfig.Region, query.AmazonConfig.SecretAccessKey,
				query.AzureConfig.ContainerName,
				mail.ServerName, mail.ServerPort.ToString(), mail.FromAddress.EmailAddress,
				string.Join(";", GlobalEmailList.Instance.Addresses.Select(a => a.Name + " <" + a.EmailAddress + ">")),
				preferences.SmsNumber, preferences.IsCryptoSafeGuardScannerEnabled.ToString(),
				CMServices.Instance.AccountID, CMServices.Instance.IsRegistered.ToString(),
			};
		}
	}

	/// <summary>
	/// A configuration moved between machines: exported to a template whose keys the key service
	/// issues (its address is the ConfigTransfer.Url setting), imported on another machine.
	/// </summary>
	[Collection("Settings directory")]
	public class ConfigTransferTests : IDisposable
	{
		private readonly KeyService m_service = new KeyService();
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-transfer-" + Guid.NewGuid().ToString("N"));
		private readonly AppDomain m_otherDomain;
		private readonly OtherMachine m_other;

		public ConfigTransferTests(SettingsDirectory directory)
		{
			Directory.CreateDirectory(m_root);
			ConfigHelper.RegistryOnly.SetProperty("", "ConfigTransfer.Url", m_service.Url);
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(BasicPreferences.BaseKey))
				key.Flush();
			m_otherDomain = AppDomain.CreateDomain("OtherMachine", null, AppDomain.CurrentDomain.SetupInformation);
			m_other = (OtherMachine)m_otherDomain.CreateInstanceAndUnwrap(typeof(OtherMachine).Assembly.FullName, typeof(OtherMachine).FullName);
		}

		public void Dispose()
		{
			AppDomain.Unload(m_otherDomain);
			ConfigHelper.RegistryOnly.DeleteProperty("", "ConfigTransfer.Url");
			m_service.Dispose();
			Directory.Delete(m_root, true);
		}

		private static ConfigForTransfer Configuration()
		{
			return new ConfigForTransfer
			{
				CryptoSafeGuardConfig = new CryptoSafeGuardConfig { Enabled = true, SmsNumber = "+441234567890" },
				EmailConfig = new EmailConfig
				{
					Enabled = true, FromName = "Backup", FromEmailAddress = "backup@example.com",
					SmtpServerName = "mail.example.com", SmtpServerPort = 587, SmtpConnectionType = ConnectionType.SMTP,
					Recipients = { new EmailRecipient { Name = "Admin", EmailAddress = "admin@example.com", ContentType = MailContentType.HTML } },
				},
				CmcConfig = new CmcConfig { IsActive = true, AccountId = "account-7", AuthorizationKey = "auth" },
				CloudConfig = new AmazonConfig { BucketName = "backups", Region = "eu-west-1", AccessKeyId = "AKIATEST", SecretAccessKey = "s3cret" },
			};
		}

		private string Export(ConfigForTransfer config, string productKey)
		{
			string path = Path.Combine(m_root, Guid.NewGuid().ToString("N") + ".template");
			ConfigServiceContainer.ConfigExportService.ExportConfigTemplate(config, path, productKey).Wait();
			return path;
		}

		/// <summary>
		/// The whole configuration arrives on the other machine, its cloud credentials kept
		/// encrypted there; a cloud section the template doesn't carry is cleared.
		/// </summary>
		[Fact]
		public void AnExportedConfigurationImportsOnAnotherMachine()
		{
			string template = Export(Configuration(), "PK-1");
			m_other.Prepare(Path.Combine(m_root, "other"), "PK-1", "old-container");

			string failure = m_other.Import(template);
			Assert.True(failure == null, failure);

			Assert.Equal(new[]
			{
				"Amazon", "backups", "eu-west-1", "s3cret", "",
				"mail.example.com", "587", "backup@example.com", "Admin <admin@example.com>",
				"+441234567890", "True", "account-7", "True",
			}, m_other.Settings());
			string stored = File.ReadAllText(Path.Combine(m_root, "other", "configuration", typeof(ImportedAmazonS3Destination).FullName + ".config"));
			Assert.DoesNotContain("s3cret", stored);
			Assert.DoesNotContain("backups", File.ReadAllText(template));
		}

		/// <summary>
		/// A template opens only with the private key of the pair issued for it: a template whose id
		/// was altered, or whose pair the service issued again, is refused and the other machine's
		/// settings stay.
		/// </summary>
		[Fact]
		public void ATamperedTemplateOrAWrongKeyIsRefused()
		{
			m_other.Prepare(Path.Combine(m_root, "other"), "PK-1", "old-container");
			string tampered = Export(Configuration(), "PK-1");
			byte[] bytes = File.ReadAllBytes(tampered);
			bytes[8] ^= 0xFF;
			File.WriteAllBytes(tampered, bytes);

			string refused = m_other.Import(tampered);

			Assert.StartsWith("ConfigTransferException: Unexpected error importing config template from '" + tampered + "'", refused);
			Assert.Contains("HTTP error in GetDecryptionKey\r\nError code: PairNeverIssued\r\nStatus code: NotFound".Replace("\r\n", Environment.NewLine), refused);

			string reissued = Export(Configuration(), "PK-1");
			m_service.IssueAgain(m_service.LastTemplateId);
			refused = m_other.Import(reissued);

			// The key was served; it doesn't open the template (the RSA unwrapping, or the AES
			// decryption behind it, fails).
			Assert.StartsWith("ConfigTransferException: Unexpected error importing config template from '" + reissued + "'", refused);
			Assert.DoesNotContain("HTTP error", refused);
			string[] settings = m_other.Settings();
			Assert.Equal("None", settings[0]);
			Assert.Equal("old-container", settings[4]);
		}

		/// <summary>
		/// What is refused before any key is asked for: a missing template, a machine without a
		/// product key; and an export the key service refuses, with its error code, an unknown one
		/// left out of the message.
		/// </summary>
		[Fact]
		public void ImportsAndExportsTheKeyServiceCannotServeAreRefused()
		{
			string missing = Path.Combine(m_root, "none.template");
			Assert.Contains("No configuration template exists at path '" + missing + "'", m_other.Import(missing));

			string template = Export(Configuration(), "PK-1");
			m_other.Prepare(Path.Combine(m_root, "other"), null, "old-container");
			Assert.Contains("Unable to load template as product key is null", m_other.Import(template));

			var refused = Assert.IsType<ConfigTransferException>(Assert.Throws<AggregateException>(() => Export(Configuration(), "BAD-KEY")).InnerException);
			var cause = Assert.IsType<ConfigTransferException>(refused.InnerException);
			Assert.Equal(WebServiceErrorCode.InvalidProductKey, cause.ErrorCode);
			Assert.Equal(HttpStatusCode.BadRequest, cause.StatusCode);

			cause = (ConfigTransferException)Assert.Throws<AggregateException>(() => Export(Configuration(), "BAD-UNMAPPED")).InnerException.InnerException;
			Assert.Equal(WebServiceErrorCode.Unknown, cause.ErrorCode);
			Assert.Equal("HTTP error in GetEncryptionKey" + Environment.NewLine + "Status code: BadRequest", cause.MessageWithDetails);
		}
	}
}
