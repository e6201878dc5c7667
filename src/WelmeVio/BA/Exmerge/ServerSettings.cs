namespace WelmeVio.BA.Exmerge
{
	using System;
	using System.Runtime.Serialization;
	using WelmeVio.Settings;

	/// <summary>
	/// What the Exmerge tool needs to know of one Exchange server's language: the encodings of
	/// its settings and mailbox list files and the localised names of the Exchange service and of
	/// the personal folders. Learnt once from a probe run's log and kept in the engine settings.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ServerSettings : SettingsBase
	{
		[Setting] private string serverName;
		[Setting] private FileEncodingMethod iniFileEncoding = FileEncodingMethod.Unicode;
		[Setting] private FileEncodingMethod mailboxFileEncoding = FileEncodingMethod.Unicode;
		[Setting] private string localisedExchangeServiceName;
		[Setting] private string localisedPersonalFolders;

		public ServerSettings()
		{
		}

		public ServerSettings(string serverName, FileEncodingMethod iniFileEncoding, FileEncodingMethod mailboxFileEncoding, string localisedExchangeServiceName, string localisedPersonalFolders)
		{
			this.serverName = serverName;
			this.iniFileEncoding = iniFileEncoding;
			this.mailboxFileEncoding = mailboxFileEncoding;
			this.localisedExchangeServiceName = localisedExchangeServiceName;
			this.localisedPersonalFolders = localisedPersonalFolders;
		}

		public ServerSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public string ServerName { get { return this.serverName; } }
		public FileEncodingMethod IniFileEncoding { get { return this.iniFileEncoding; } }
		public FileEncodingMethod MailboxFileEncoding { get { return this.mailboxFileEncoding; } }
		public string LocalisedExchangeServiceName { get { return this.localisedExchangeServiceName; } }
		public string LocalisedPersonalFolders { get { return this.localisedPersonalFolders; } }
	}
}
