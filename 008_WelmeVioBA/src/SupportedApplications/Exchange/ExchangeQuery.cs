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

		private static ServerInfo[] FindServers(string directoryServer, string serverName, LogonUPD logon)
		{
			List<ServerInfo> servers = new List<ServerInfo>();
			try
			{
				using (DirectoryEntry rootDse = OpenEntry(directoryServer, "RootDSE", logon))
				{
					string configuration = (string)rootDse.Properties["configurationNamingContext"].Value;
					using (DirectoryEntry root = OpenEntry(directoryServer, configuration, logon))
					using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectClass=msExchExchangeServer)(cn=" + EscapeFilterValue(serverName) + "))", ServerProperties))
					using (SearchResultCollection results = searcher.FindAll())
					{
						foreach (SearchResult result in results)
							servers.Add(ToServerInfo(result, directoryServer));
					}
				}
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
		private static DirectoryEntry OpenEntry(string directoryServer, string distinguishedName, LogonUPD logon)
		{
			string path = "LDAP://" + (string.IsNullOrEmpty(directoryServer) ? string.Empty : directoryServer + "/") + distinguishedName;
			if (logon == null || logon.UseBackupUserIdentity || string.IsNullOrEmpty(logon.Username))
				return new DirectoryEntry(path);
			return new DirectoryEntry(path, logon.LDAPUsername, logon.Password);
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
