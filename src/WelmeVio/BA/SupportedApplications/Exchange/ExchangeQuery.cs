using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using Microsoft.Win32;
using WelmeVio.Logging;
using WelmeVio.UserId;

namespace WelmeVio.SupportedApplications
{
	/// <summary>
	/// What this machine's registry says about an Exchange installation, and what the directory
	/// (Active Directory's configuration partition) says about Exchange servers. A directory that
	/// cannot be reached with the given logon yields no servers.
	/// </summary>
	public static class ExchangeQuery
	{
		private static readonly string[] ExchangeKeys = { @"SOFTWARE\Microsoft\Exchange", @"SOFTWARE\Microsoft\ExchangeServer" };
		private static readonly string[] SetupKeys = { @"SOFTWARE\Microsoft\Exchange\Setup", @"SOFTWARE\Microsoft\ExchangeServer\v14\Setup", @"SOFTWARE\Microsoft\ExchangeServer\v15\Setup" };
		private const string BackupDll = "esebcli2.dll";
		private const int ClientAccessRole = 4;

		private static readonly string[] ServerProperties = { "cn", "adminDisplayName", "serialNumber", "msExchInstallPath", "msExchCurrentServerRoles" };

		public static bool CheckExchangeRegistryKey()
		{
			foreach (string key in ExchangeKeys)
			{
				using (RegistryKey exchange = Registry.LocalMachine.OpenSubKey(key))
				{
					if (exchange != null)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Whether the Exchange backup API (esebcli2.dll) is installed: in the bin folder of an
		/// Exchange installation, or in the system folder.
		/// </summary>
		public static bool CheckExchangeBackupDLL()
		{
			foreach (string key in SetupKeys)
			{
				using (RegistryKey setup = Registry.LocalMachine.OpenSubKey(key))
				{
					string installPath = setup == null ? null : setup.GetValue("MsiInstallPath") as string;
					if (!string.IsNullOrEmpty(installPath) && File.Exists(Path.Combine(Path.Combine(installPath, "bin"), BackupDll)))
						return true;
				}
			}
			return File.Exists(Path.Combine(Environment.SystemDirectory, BackupDll));
		}

		/// <summary>
		/// The Exchange server of that name as the directory has it; null where there is none or
		/// the directory cannot be read.
		/// </summary>
		public static ServerInfo FindDetailsForServer(string serverName, LogonUPD logon)
		{
			ServerInfo[] found = FindServers(null, serverName, logon);
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// The given server read again from its directory server with this logon; empty where the
		/// logon cannot read it.
		/// </summary>
		public static ServerInfo[] FindExchangeServer(ServerInfo serverInfo, LogonUPD logon)
		{
			return FindServers(serverInfo.DirectoryServer, serverInfo.Name, logon);
		}

		/// <summary>
		/// A mailbox as the directory has it: its name, the store it is in, its directory path and
		/// Exchange address, and whether it is a user's, hidden from the address lists or disabled.
		/// </summary>
		[Serializable]
		public class Mailbox
		{
			public string Name;
			public string Location;
			public string ADSPath;
			public string LegacyExchangeDN;
			public bool IsUser;
			public bool IsHidden;
			public bool IsDisabled;
		}

		/// <summary>
		/// This machine when it is an Exchange server the directory knows; else null, with the
		/// Win32 error code in errCode (0 when found).
		/// </summary>
		public static ServerInfo AutoDetectExchangeServer(out int errCode)
		{
			const int ERROR_NOT_FOUND = 1168;
			ServerInfo server = CheckExchangeRegistryKey() ? FindDetailsForServer(Environment.MachineName, new LogonUPD(true)) : null;
			errCode = server == null ? ERROR_NOT_FOUND : 0;
			return server;
		}

		/// <summary>
		/// Every Exchange server of this computer's forest.
		/// </summary>
		public static ServerInfo[] AutoDetectExchangeServers(LogonUPD logon)
		{
			return FindServers(null, "*", logon);
		}

		/// <summary>
		/// Every Exchange server the given directory server (a domain controller, or a domain)
		/// knows.
		/// </summary>
		public static ServerInfo[] AutoDetectExchangeServers(string directoryServer, LogonUPD logon)
		{
			return FindServers(directoryServer, "*", logon);
		}

		public static IEnumerable<string> EnumerateExchangeOrganisationsWithAuth(string directoryServer, string username, string password)
		{
			foreach (SearchResult result in Search(directoryServer, ExchangeContainer(directoryServer, username, password), "(objectClass=msExchOrganizationContainer)", SearchScope.OneLevel, username, password, "cn"))
				yield return Property(result, "cn");
		}

		public static IEnumerable<string> EnumerateExchangeAdministrativeGroupsWithAuth(string directoryServer, string organisation, string username, string password)
		{
			bool exchange2000OrLower;
			return EnumerateExchangeAdministrativeGroupsWithAuth(directoryServer, organisation, username, password, out exchange2000OrLower);
		}

		/// <summary>
		/// The administrative groups of the organisation; exchange2000OrLower tells whether the
		/// organisation carries no Exchange version (Exchange 2000 and earlier wrote none).
		/// </summary>
		public static IEnumerable<string> EnumerateExchangeAdministrativeGroupsWithAuth(string directoryServer, string organisation, string username, string password, out bool exchange2000OrLower)
		{
			string organisationDN = "CN=" + EscapeDNValue(organisation) + "," + ExchangeContainer(directoryServer, username, password);
			using (DirectoryEntry org = OpenEntry(directoryServer, organisationDN, username, password))
			{
				exchange2000OrLower = org.Properties["msExchVersion"].Value == null;
			}
			List<string> groups = new List<string>();
			foreach (SearchResult result in Search(directoryServer, "CN=Administrative Groups," + organisationDN, "(objectClass=msExchAdminGroup)", SearchScope.OneLevel, username, password, "cn"))
				groups.Add(Property(result, "cn"));
			return groups;
		}

		public static IEnumerable<ServerInfo> EnumerateExchangeServersWithAuth(string directoryServer, string organisation, string administrativeGroup, string username, string password)
		{
			string serversDN = "CN=Servers,CN=" + EscapeDNValue(administrativeGroup) + ",CN=Administrative Groups,CN=" + EscapeDNValue(organisation) + "," + ExchangeContainer(directoryServer, username, password);
			foreach (SearchResult result in Search(directoryServer, serversDN, "(objectClass=msExchExchangeServer)", SearchScope.OneLevel, username, password, ServerProperties))
				yield return ToServerInfo(result, directoryServer);
		}

		public static IEnumerable<ServerInfo> EnumerateExchangeServersWithAuth(string directoryServer, string username, string password)
		{
			foreach (SearchResult result in Search(directoryServer, ExchangeContainer(directoryServer, username, password), "(objectClass=msExchExchangeServer)", SearchScope.Subtree, username, password, ServerProperties))
				yield return ToServerInfo(result, directoryServer);
		}

		/// <summary>
		/// The storage groups below the server (Exchange 2007 and earlier).
		/// </summary>
		public static StorageGroupInfo[] EnumerateExchangeStorageGroupsWithAuth(string directoryServer, string serverADsPath, string username, string password)
		{
			List<StorageGroupInfo> groups = new List<StorageGroupInfo>();
			foreach (SearchResult result in Search(directoryServer, DistinguishedName(serverADsPath), "(objectClass=msExchStorageGroup)", SearchScope.Subtree, username, password, "cn", "msExchRecovery"))
				groups.Add(new StorageGroupInfo(Property(result, "cn"), string.Equals(Property(result, "msExchRecovery"), "True", StringComparison.OrdinalIgnoreCase)));
			return groups.ToArray();
		}

		/// <summary>
		/// The directory paths of the mailbox and public folder stores in the named storage group
		/// of the server.
		/// </summary>
		public static string[] EnumerateExchangeStoresWithAuth(string directoryServer, string storageGroupName, string serverADsPath, string username, string password)
		{
			string storageGroupDN = "CN=" + EscapeDNValue(storageGroupName) + ",CN=InformationStore," + DistinguishedName(serverADsPath);
			List<string> stores = new List<string>();
			foreach (SearchResult result in Search(directoryServer, storageGroupDN, "(|(objectClass=msExchPrivateMDB)(objectClass=msExchPublicMDB))", SearchScope.OneLevel, username, password, "cn"))
				stores.Add(result.Path);
			return stores.ToArray();
		}

		/// <summary>
		/// The directory paths of the databases the server owns (Exchange 2010 and later keep them
		/// under the organisation, not the server).
		/// </summary>
		public static IEnumerable<string> EnumerateExchangeDatabasePathsWithAuth2010(string directoryServer, string serverADsPath, string username, string password)
		{
			string filter = "(&(objectClass=msExchPrivateMDB)(msExchOwningServer=" + EscapeFilterValue(DistinguishedName(serverADsPath)) + "))";
			foreach (SearchResult result in Search(directoryServer, ExchangeContainer(directoryServer, username, password), filter, SearchScope.Subtree, username, password, "cn"))
				yield return result.Path;
		}

		public static Mailbox[] EnumerateMailboxesWithAuth(string directoryServer, string serverADsPath, string username, string password)
		{
			string legacyServerDN = GetStringProperty("legacyExchangeDN", directoryServer, serverADsPath, username, password);
			if (legacyServerDN == null)
				return null;
			return FindMailboxes(directoryServer, "(msExchHomeServerName=" + EscapeFilterValue(legacyServerDN) + ")", username, password);
		}

		public static Mailbox[] EnumerateMailboxesWithAuth2010(string directoryServer, string serverADsPath, string username, string password)
		{
			string databases = string.Empty;
			foreach (string database in EnumerateExchangeDatabasePathsWithAuth2010(directoryServer, serverADsPath, username, password))
				databases += "(homeMDB=" + EscapeFilterValue(DistinguishedName(database)) + ")";
			return databases.Length == 0 ? new Mailbox[0] : FindMailboxes(directoryServer, "(|" + databases + ")", username, password);
		}

		/// <summary>
		/// The object's display name (adminDisplayName), else its name.
		/// </summary>
		public static string GetDisplayName(string directoryServer, string adsPath, string username, string password)
		{
			return GetStringProperty("adminDisplayName", directoryServer, adsPath, username, password)
				?? GetStringProperty("cn", directoryServer, adsPath, username, password);
		}

		/// <summary>
		/// One text property of the object at adsPath; null where it has none.
		/// </summary>
		public static string GetStringProperty(string property, string directoryServer, string adsPath, string username, string password)
		{
			using (DirectoryEntry entry = OpenEntry(directoryServer, DistinguishedName(adsPath), username, password))
			{
				object value = entry.Properties[property].Value;
				return value == null ? null : Convert.ToString(value);
			}
		}

		private static Mailbox[] FindMailboxes(string directoryServer, string mailboxFilter, string username, string password)
		{
			const int ACCOUNTDISABLE = 0x2;
			List<Mailbox> mailboxes = new List<Mailbox>();
			string domain;
			using (DirectoryEntry rootDse = OpenEntry(directoryServer, "RootDSE", username, password))
			{
				domain = (string)rootDse.Properties["defaultNamingContext"].Value;
			}
			foreach (SearchResult result in Search(directoryServer, domain, "(&(homeMDB=*)" + mailboxFilter + ")", SearchScope.Subtree, username, password,
				"cn", "displayName", "homeMDB", "legacyExchangeDN", "objectClass", "msExchHideFromAddressLists", "userAccountControl"))
			{
				Mailbox mailbox = new Mailbox();
				mailbox.Name = Property(result, "displayName") ?? Property(result, "cn");
				string homeMDB = Property(result, "homeMDB");
				mailbox.Location = homeMDB == null ? null : homeMDB.Split(',')[0].Substring(3);
				mailbox.ADSPath = result.Path;
				mailbox.LegacyExchangeDN = Property(result, "legacyExchangeDN");
				mailbox.IsUser = result.Properties["objectClass"].Contains("user");
				mailbox.IsHidden = string.Equals(Property(result, "msExchHideFromAddressLists"), "True", StringComparison.OrdinalIgnoreCase);
				int control;
				mailbox.IsDisabled = int.TryParse(Property(result, "userAccountControl"), out control) && (control & ACCOUNTDISABLE) != 0;
				mailboxes.Add(mailbox);
			}
			return mailboxes.ToArray();
		}

		/// <summary>
		/// CN=Microsoft Exchange,CN=Services in the directory server's configuration partition.
		/// </summary>
		private static string ExchangeContainer(string directoryServer, string username, string password)
		{
			using (DirectoryEntry rootDse = OpenEntry(directoryServer, "RootDSE", username, password))
			{
				return "CN=Microsoft Exchange,CN=Services," + (string)rootDse.Properties["configurationNamingContext"].Value;
			}
		}

		private static List<SearchResult> Search(string directoryServer, string baseDN, string filter, SearchScope scope, string username, string password, params string[] properties)
		{
			List<SearchResult> found = new List<SearchResult>();
			using (DirectoryEntry root = OpenEntry(directoryServer, baseDN, username, password))
			using (DirectorySearcher searcher = new DirectorySearcher(root, filter, properties, scope))
			using (SearchResultCollection results = searcher.FindAll())
			{
				foreach (SearchResult result in results)
					found.Add(result);
			}
			return found;
		}

		/// <summary>
		/// The DN of an LDAP://[server/]DN path; a DN is returned as it is.
		/// </summary>
		private static string DistinguishedName(string adsPath)
		{
			if (!adsPath.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
				return adsPath;
			string rest = adsPath.Substring("LDAP://".Length);
			int slash = rest.IndexOf('/');
			return slash < 0 ? rest : rest.Substring(slash + 1);
		}

		private static string EscapeDNValue(string value)
		{
			return value.Replace("\\", "\\\\").Replace(",", "\\,").Replace("+", "\\+").Replace("\"", "\\\"").Replace("<", "\\<").Replace(">", "\\>").Replace(";", "\\;").Replace("=", "\\=");
		}

		private static ServerInfo[] FindServers(string directoryServer, string serverName, LogonUPD logon)
		{
			List<ServerInfo> servers = new List<ServerInfo>();
			try
			{
				string username = LogonUser(logon), password = username == null ? null : logon.Password;
				string name = serverName == "*" ? "*" : EscapeFilterValue(serverName);
				foreach (SearchResult result in Search(directoryServer, ExchangeContainer(directoryServer, username, password), "(&(objectClass=msExchExchangeServer)(cn=" + name + "))", SearchScope.Subtree, username, password, ServerProperties))
					servers.Add(ToServerInfo(result, directoryServer));
			}
			catch (Exception e)
			{
				EventLog.LogEvent(EventLevel.Debug, "ExchangeQuery", string.Format("The directory could not be searched for Exchange server {0}", serverName), e.Message);
			}
			return servers.ToArray();
		}

		private static ServerInfo ToServerInfo(SearchResult result, string directoryServer)
		{
			ServerInfo info = new ServerInfo();
			info.Name = Property(result, "cn");
			info.DisplayName = Property(result, "adminDisplayName");
			info.Version = Property(result, "serialNumber");
			info.InstallPath = Property(result, "msExchInstallPath");
			info.DirectoryServer = directoryServer;
			info.ADsPath = result.Path;
			int roles;
			info.Has2010CASRole = int.TryParse(Property(result, "msExchCurrentServerRoles"), out roles) && (roles & ClientAccessRole) != 0;
			return info;
		}

		private static string Property(SearchResult result, string name)
		{
			ResultPropertyValueCollection values = result.Properties[name];
			return values != null && values.Count > 0 ? Convert.ToString(values[0]) : null;
		}

		/// <summary>
		/// LDAP://server/DN, or LDAP://DN for the machine's own domain; bound with the logon's
		/// user, or as the running user where the logon uses the backup identity.
		/// </summary>
		private static DirectoryEntry OpenEntry(string directoryServer, string distinguishedName, string username, string password)
		{
			string path = "LDAP://" + (string.IsNullOrEmpty(directoryServer) ? string.Empty : directoryServer + "/") + distinguishedName;
			if (string.IsNullOrEmpty(username))
				return new DirectoryEntry(path);
			return new DirectoryEntry(path, username, password);
		}

		/// <summary>
		/// The logon's directory user name; null for the running user's identity.
		/// </summary>
		private static string LogonUser(LogonUPD logon)
		{
			return logon == null || logon.UseBackupUserIdentity || string.IsNullOrEmpty(logon.Username) ? null : logon.LDAPUsername;
		}

		/// <summary>
		/// Escapes the characters an LDAP filter value may not hold (RFC 4515).
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
		}
	}
}
