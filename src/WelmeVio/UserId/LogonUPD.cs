using System;
using System.Runtime.Serialization;
using WelmeVio.Preferences;
using WelmeVio.Settings;

namespace WelmeVio.UserId
{
	/// <summary>
	/// A logon: user name, password and domain, kept as settings (the password encrypted). When
	/// it uses the backup user identity, the user, password and domain are those of the basic
	/// preferences (the identity the backups run under) instead of its own.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class LogonUPD : SettingsBase
	{
		[Setting]
		private string username;
		[EncryptedSetting]
		private string password;
		[Setting]
		private string domain;
		[Setting]
		private bool useBackupUserIdentity;

		public LogonUPD(bool useBackupUserIdentity)
			: this(null, null, null, useBackupUserIdentity)
		{
		}

		public LogonUPD(string username, string password, string domain)
			: this(username, password, domain, false)
		{
		}

		public LogonUPD(string username, string password, string domain, bool useBackupUserIdentity)
		{
			this.username = username;
			this.password = password;
			this.domain = domain;
			this.useBackupUserIdentity = useBackupUserIdentity;
		}

		public LogonUPD(LogonUPD original)
			: this(original.username, original.password, original.domain, original.useBackupUserIdentity)
		{
		}

		public LogonUPD(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public bool UseBackupUserIdentity
		{
			get { return useBackupUserIdentity; }
			set { useBackupUserIdentity = value; }
		}

		/// <summary>Whether the logon is the one the program already runs under.</summary>
		public bool UseCurrentLogon
		{
			get { return useBackupUserIdentity; }
		}

		/// <summary>The stored values, whichever identity is used.</summary>
		public string UsernameSetting
		{
			get { return username; }
		}

		public string PasswordSetting
		{
			get { return password; }
		}

		public string DomainSetting
		{
			get { return domain; }
		}

		public string Username
		{
			get { return useBackupUserIdentity ? BasicPreferences.GetInstance().UserName : username; }
		}

		public string Password
		{
			get { return useBackupUserIdentity ? BasicPreferences.GetInstance().UserPassword : password; }
		}

		public string Domain
		{
			get { return useBackupUserIdentity ? BasicPreferences.GetInstance().UserDomain : domain; }
		}

		/// <summary>"DOMAIN\user", or the user alone without a domain.</summary>
		public string DomainSpecificUserName
		{
			get { return string.IsNullOrEmpty(Domain) ? Username : Domain + "\\" + Username; }
		}

		/// <summary>"user@domain", as directory (LDAP) binds take it, or the user alone.</summary>
		public string LDAPUsername
		{
			get { return string.IsNullOrEmpty(Domain) ? Username : Username + "@" + Domain; }
		}

		/// <summary>Whether the other logon logs on as the same user with the same password.</summary>
		public bool IsEqual(LogonUPD other)
		{
			return other != null
				&& useBackupUserIdentity == other.useBackupUserIdentity
				&& string.Equals(Username, other.Username, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
				&& Password == other.Password;
		}

		public override string ToString()
		{
			return DomainSpecificUserName;
		}
	}
}
