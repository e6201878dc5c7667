using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using WelmeVio.OAuth2;
using WelmeVio.Settings;
using WelmeVio.Web.Mail.Wrappers;

namespace WelmeVio.Web.Mail
{
	/// <summary>
	/// The SMTP server mails are sent through, with its saved settings (server, port, connection
	/// type, logon, sender address); Connect, SendMail and Disconnect go through the mail component.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Computer)]
	public class MailServer : SettingsBase
	{
		private const int PopTimeoutInSeconds = 30;
		private const int SmtpTimeoutInSeconds = 30;

		[Setting]
		private bool enabled;
		[Setting]
		private string serverName = string.Empty;
		[Setting]
		private int serverPort = 25;
		[Setting]
		private ConnectionType connectionType = ConnectionType.SMTP;
		[Setting]
		private string username = string.Empty;
		[EncryptedSetting]
		private string password = string.Empty;
		[Setting]
		private string fromName = string.Empty;
		[Setting]
		private string fromEmailAddress = string.Empty;
		[Setting]
		private OAuth2Credentials oauth2Credentials;
		[Setting]
		private DateTime lastModified;

		private MailAddress fromAddress;
		[NonSerialized]
		private IMailComponent mailComponent;
		[NonSerialized]
		private string communicationLog = string.Empty;
		/// <summary>
		/// Made for manual setup (settings being tried, as a test mail does): saving it keeps the
		/// saved settings as they are.
		/// </summary>
		[NonSerialized]
		private bool forManualSetup;

		protected MailServer()
		{
		}

		public MailServer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The mail server as last saved.
		/// </summary>
		public static MailServer CreateInstanceUsingSavedSettings()
		{
			MailServer mailServer = new MailServer();
			mailServer.LoadSettings();
			return mailServer;
		}

		/// <summary>
		/// A mail server with no saved settings, to be filled in (and tested) by hand; it is never
		/// saved over the saved settings.
		/// </summary>
		public static MailServer CreateInstanceForManualSetup()
		{
			return new MailServer { forManualSetup = true };
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public string ServerName
		{
			get { return serverName; }
			set { serverName = value; }
		}

		public int ServerPort
		{
			get { return serverPort; }
			set { serverPort = value; }
		}

		public ConnectionType ConnectionType
		{
			get { return connectionType; }
			set { connectionType = value; }
		}

		public string Username
		{
			get { return username; }
			set { username = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// The sender; changes made to the address object returned are kept and saved.
		/// </summary>
		public MailAddress FromAddress
		{
			get { return fromAddress ?? (fromAddress = new MailAddress(fromName ?? string.Empty, fromEmailAddress ?? string.Empty)); }
			set { fromAddress = value; }
		}

		/// <summary>
		/// The tokens of an OAuth2 connection type (Office 365, Google, custom); refreshed on
		/// Connect.
		/// </summary>
		public OAuth2Credentials OAuth2Credentials
		{
			get { return oauth2Credentials; }
			set { oauth2Credentials = value; }
		}

		/// <summary>
		/// When the settings were last saved.
		/// </summary>
		public DateTime LastModified
		{
			get { return lastModified; }
		}

		public override void SaveSettings()
		{
			if (forManualSetup)
			{
				return;
			}
			fromName = FromAddress.Name;
			fromEmailAddress = FromAddress.EmailAddress;
			lastModified = DateTimeEx.Now;
			base.SaveSettings();
		}

		/// <summary>
		/// Logs on to the server as the connection type says.
		/// </summary>
		public void Connect()
		{
			mailComponent = new MabryMailComponent();
			mailComponent.Init();

			BaseAuth auth = GetOAuth2Auth();
			if (auth != null)
			{
				mailComponent.Connect(serverName, oauth2Credentials, serverPort, SmtpTimeoutInSeconds, auth);
			}
			else
			{
				mailComponent.Connect(connectionType, serverName, !string.IsNullOrEmpty(username), username, password,
					PopTimeoutInSeconds, serverPort, SmtpTimeoutInSeconds);
			}
		}

		/// <summary>
		/// Sends the mail to every recipient, each in the format they asked for; false when a
		/// send failed.
		/// </summary>
		public bool SendMail(MailContent message, MailRecipients recipients)
		{
			if (mailComponent == null)
			{
				throw new InvalidOperationException("Connect to the mail server before sending");
			}

			bool sent = true;
			foreach (MailContentType contentType in new[] { MailContentType.HTML, MailContentType.PlainText, MailContentType.Summary })
			{
				MailRecipients recipientsOfType = recipients.GetRecipientsByContentType(contentType);
				if (!recipientsOfType.IsEmpty())
				{
					sent &= mailComponent.SendEmail(contentType, FromAddress, message, recipientsOfType);
				}
			}
			return sent;
		}

		public void Disconnect()
		{
			if (mailComponent != null)
			{
				mailComponent.Disconnect();
				communicationLog = mailComponent.CommunicationLog;
				mailComponent = null;
			}
		}

		/// <summary>
		/// What was said with the mail server on the connection open now, else on the last one.
		/// </summary>
		public string CommunicationLog
		{
			get { return mailComponent != null ? mailComponent.CommunicationLog : communicationLog ?? string.Empty; }
		}

		/// <summary>
		/// POP is logged on to first for the POP-before connection types, where there is a logon.
		/// </summary>
		public static bool IsPopConnect(ConnectionType connectionType, bool hasAuthentication)
		{
			return hasAuthentication && (connectionType == ConnectionType.PopBeforeSMTP || connectionType == ConnectionType.PopBeforeESMTP);
		}

		/// <summary>
		/// Plain SMTP (also after a POP logon) sends with no SMTP logon; so does Auto without a logon.
		/// </summary>
		public static bool IsAnonymousSMTPConnect(ConnectionType connectionType, bool hasAuthentication)
		{
			return connectionType == ConnectionType.SMTP || connectionType == ConnectionType.PopBeforeSMTP || connectionType == ConnectionType.None || (connectionType == ConnectionType.Auto && !hasAuthentication);
		}

		/// <summary>
		/// ESMTP (also after a POP logon), TLS and Auto log on to the SMTP server with the user name.
		/// </summary>
		public static bool IsAuthenticatedSMTPConnect(ConnectionType connectionType, bool hasAuthentication)
		{
			return hasAuthentication && (connectionType == ConnectionType.ESMTP || connectionType == ConnectionType.PopBeforeESMTP || connectionType == ConnectionType.TLS || connectionType == ConnectionType.Auto);
		}

		/// <summary>
		/// Throws unless a server answers on the port with the SMTP greeting (a 220 line) within
		/// the time given.
		/// </summary>
		public static void CheckSMTPServerResponds(string serverName, int serverPort, int timeoutInSeconds)
		{
			using (TcpClient client = new TcpClient())
			{
				IAsyncResult connecting = client.BeginConnect(serverName, serverPort, null, null);
				if (!connecting.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeoutInSeconds)))
				{
					throw new TimeoutException(string.Format("No answer from {0}:{1} within {2} seconds", serverName, serverPort, timeoutInSeconds));
				}
				client.EndConnect(connecting);

				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = timeoutInSeconds * 1000;
				string greeting = new StreamReader(stream).ReadLine();
				if (greeting == null || !greeting.StartsWith("220"))
				{
					throw new IOException(string.Format("{0}:{1} did not answer as an SMTP server: {2}", serverName, serverPort, greeting));
				}
			}
		}

		/// <summary>
		/// The OAuth2 provider of the connection type; null for the types that log on with a
		/// password.
		/// </summary>
		private BaseAuth GetOAuth2Auth()
		{
			switch (connectionType)
			{
				case ConnectionType.Office365:
					return new Office365Auth();
				case ConnectionType.Google:
					return new GoogleAuth();
				case ConnectionType.CustomOAuth2:
					return new CustomOAuth2(oauth2Credentials.ClientID, oauth2Credentials.ClientSecret, oauth2Credentials.AuthorizationUrl,
						oauth2Credentials.TokenUrl, oauth2Credentials.Scope, oauth2Credentials.ExtraQueryString);
				default:
					return null;
			}
		}
	}
}
