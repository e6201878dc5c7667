using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.SupportedApplications
{
	/// <summary>
	/// An Exchange server as found in the directory: its name, the directory server and the AD path
	/// it was read from, the display name, the version string ("Version 14.1 (Build ...)"), the
	/// install folder and whether it holds the 2010 client access role. Kept as settings with the
	/// selections that name the server.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ServerInfo : SettingsBase
	{
		[Setting]
		private string name;
		[Setting]
		private string displayName;
		[Setting]
		private string directoryServer;
		[Setting]
		private string adsPath;
		[Setting]
		private string version;
		[Setting]
		private string installPath;
		[Setting]
		private bool has2010CASRole;

		public ServerInfo()
		{
		}

		public ServerInfo(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>The display name, or the name where the directory gave none.</summary>
		public string DisplayName
		{
			get { return String.IsNullOrEmpty(displayName) ? name : displayName; }
			set { displayName = value; }
		}

		public string DirectoryServer
		{
			get { return directoryServer; }
			set { directoryServer = value; }
		}

		public string ADsPath
		{
			get { return adsPath; }
			set { adsPath = value; }
		}

		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		public string InstallPath
		{
			get { return installPath; }
			set { installPath = value; }
		}

		public bool Has2010CASRole
		{
			get { return has2010CASRole; }
			set { has2010CASRole = value; }
		}

		/// <summary>Exchange 2010 reports "Version 14.".</summary>
		public bool IsExchange2010
		{
			get { return MajorVersion == 14; }
		}

		/// <summary>Exchange 2013 and 2016 report "Version 15."; later ones a higher major.</summary>
		public bool IsExchange2013OrHigher
		{
			get { return MajorVersion >= 15; }
		}

		/// <summary>The major number after "Version " in the version string, 0 where there is none.</summary>
		private int MajorVersion
		{
			get
			{
				const string prefix = "Version ";
				if (version == null || !version.StartsWith(prefix))
					return 0;
				string rest = version.Substring(prefix.Length);
				int dot = rest.IndexOf('.');
				int major;
				return Int32.TryParse(dot < 0 ? rest : rest.Substring(0, dot), out major) ? major : 0;
			}
		}
	}
}
