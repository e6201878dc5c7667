using System;
using System.Collections;
using System.Collections.Generic;
using WelmeVio.Settings;
using WelmeVio.Win32;
using WelmeVio.UserId;
using IDesign.Helpers;
using Microsoft.Win32;
using System.Data.SqlClient;

namespace WelmeVio.DB.MSSql
{
	/// <summary>
	/// Database implementation for MSSql 2000.
	/// </summary>
	[Serializable]
	public class MSSqlDb : ISqlDb
	{
		/// <summary>
		/// {0} is empty for the native registry view or \Wow6432node for the 32-bit view.
		/// </summary>
		[StaticSetting]
		private static string RegistrySQLBaseKeyFormat = @"Software{0}\Microsoft\Microsoft SQL Server";
		[StaticSetting]
		private static string RegistrySQLInstalledInstancesValueName = "InstalledInstances";
		/// <summary>
		/// These numbers correspond to the SqlException.Number values which indicate that the
		/// SQL Server is running but the user is not authorized.
		/// </summary>
		[StaticSetting]
		private static ArrayList InstanceRunningErrorNumbers = new ArrayList(new int[]{18452,18456,18450,18457,18458,18459,18460,509,916,923,924,2734,4062,4063,4604,5001,5828,8197,8198,15008,15198,15410,17809});

		private IMSSql sqlImpl;

		public event SqlMessageEventHandler SqlMessage;
		protected virtual void OnSqlMessage(SqlMessage message)
		{
			SqlMessageEventArgs e = new SqlMessageEventArgs(message);
			EventsHelper.UnsafeFire(SqlMessage, this, e);
		}

		public event EventHandler<MSSqlFileRestoreEventArgs> FileRestoreStarted;
		public event EventHandler<MSSqlFileRestoreCompletedEventArgs> FileRestoreCompleted;

		static MSSqlDb()
		{
			// set the static settings
			StaticSettings.Load(typeof(WelmeVio.DB.MSSql.MSSqlDb));
		}

		/// <summary>
		/// Accepts a test implementation of IMSSql for test harnesses.
		/// </summary>
		public MSSqlDb(IMSSql sqlImpl)
		{
			this.sqlImpl = sqlImpl;
		}
		/// <summary>
		/// Default constructor: creates a default MSSql_TSQL object which implements IMSSql.
		/// </summary>
		public MSSqlDb()
		{
			MSSql_TSQL sqlImpl = new MSSql_TSQL();
			// Handlers are wired only for this default implementation; an IMSSql injected through
			// the other constructor raises no events through this class.
			sqlImpl.FileRestoreStarted += new EventHandler<MSSqlFileRestoreEventArgs>(sqlImpl_FileRestoreStarted);
			sqlImpl.FileRestoreCompleted += new EventHandler<MSSqlFileRestoreCompletedEventArgs>(sqlImpl_FileRestoreCompleted);
			this.sqlImpl = sqlImpl;
			this.sqlImpl.SqlMessage += new MSSqlMessageEventHandler(sqlImpl_SqlMessage);
		}

		#region ISqlDb Members
		public ISqlAuth GetAuth(LogonUPD logon)
		{
			// UseBackupUserIdentity chooses Windows integrated auth; otherwise the stored SQL
			// login is used.
			if (!logon.UseBackupUserIdentity)
			{
				return new MSSqlBasicAuth(logon.Username, logon.Password);
			}
			else
				return new MSSqlIntegratedAuth();
		}
		public ISqlServer GetServer(string server, ISqlAuth auth)
		{
			if (!(auth is MSSqlAuth))
				throw new ArgumentException("auth passed to MSSqlDb should be MSSqlAuth");
			
			return new MSSqlServer(this.sqlImpl, server, (MSSqlAuth)auth);
		}
		public ISqlServerName GetName(string server)
		{
			return new MSSqlServerName(server);
		}

		public bool TestConnection(string server, ISqlAuth auth, int timeout, out Exception e)
		{
			if (!(auth is MSSqlAuth))
				throw new ArgumentException("auth passed to MSSqlDb should be MSSqlAuth");

			return sqlImpl.TestConnection(server, (MSSqlAuth)auth, timeout, out e);
		}
		/// <summary>
		/// For MSSql 2000, the method sets made-up user info and checks for specific error numbers
		/// returned in the exceptions. Most error codes imply that the instance is running.
		/// </summary>
		public bool IsServerRunning(string instance, int timeout)
		{
			Exception e = null;
			// Up to five tries; only error 233 triggers a retry, and any other SqlException stops
			// the loop.
			for (int attempts = 5; attempts > 0; attempts--)
			{
				// user info is for creating the JSqlConnection -- whether the user has access or not
				//  is not important since we're just trying to determine whether the server is there and running
				bool worked = this.TestConnection(instance, new MSSqlBasicAuth(DateTimeEx.Now.Ticks.ToString(), DateTimeEx.Now.TimeOfDay.TotalMilliseconds.ToString()), timeout, out e);
				if (worked)
					return true;
				else
				{
					// Non-SQL failures are rethrown, not treated as server down.
					if (!(e is SqlException))
						throw e;
					else
					{
						SqlException sqe = e as SqlException;
						// we gotta retry on this one
						if (sqe.Number == 233)
							continue;
						else
							break;
					}
				}
			}
			// if that worked, then want to just exit -- we cannot bail to SqlHelper.IsServerRunning because it sets the user
			// info that we're pretending might exist here
			if (e == null)
				return true;
			else
				return InstanceRunningErrorNumbers.Contains(((SqlException)e).Number);
		}
		public bool StartServer(string server, ISqlAuth auth, int timeout, out bool wasAlreadyStarted)
		{
			return this.GetServer(server, auth).StartServer(timeout, out wasAlreadyStarted);
		}
		public bool IsLocalServer(string server)
		{
			return MSSqlServerName.IsLocalServer(server);
		}
		public string[] GetServers()
		{
			return GetServers(ServerLocation.All);
		}
		public string[] GetServers(ServerLocation location)
		{
			if (location == ServerLocation.None)
				return new string[0];

			// InstalledLocal reads only the registry and never searches the network.
			if (location == ServerLocation.InstalledLocal)
				return GetInstalledInstances();

			// Location is a flag set; Local and Remote can be combined.
			bool local = (location & ServerLocation.Local) > 0;
			bool remote = (location & ServerLocation.Remote) > 0;

			List<string> servers = new List<string>();
			foreach (string server in this.sqlImpl.GetInstances())
			{
				// add the server block
				if ((local && IsLocalServer(server)) ||
					(remote && !IsLocalServer(server)))
					servers.Add(server);
			}
			// When Local is asked and nothing local answered, the remote results found so far are
			// discarded and installed instances are returned.
			if (local && servers.Count == 0)
			{
				// theres no local server running, check registry to see if it is installed
				return GetInstalledInstances();
			}

			return servers.ToArray();
		}
		/// <summary>
		/// Returns null when the registry value is missing, empty or not a valid version string.
		/// </summary>
		public static Version GetClientToolsVersion()
		{
			Version version = null;
			string versionText = "";
			try
			{
				versionText = RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Microsoft SQL Server\90\Tools\ClientSetup\CurrentVersion", "CurrentVersion");
			}
			catch
			{
			}
			if (versionText != "")
			{
				try
				{
					version = new Version(versionText);
				}
				catch {}
			}

			return version;
		}
		#endregion

		#region IBackupRestore Members
		public bool IsSMOAvailable()
		{
			return false;
		}
		#endregion

		protected virtual void OnFileRestoreStarted(BackupFileSpecification details)
		{
			EventsHelper.UnsafeFire(this.FileRestoreStarted, this, new MSSqlFileRestoreEventArgs(details));
		}
		protected virtual void OnFileRestoreCompleted(BackupFileSpecification details, bool restored, bool skipped)
		{
			EventsHelper.UnsafeFire(this.FileRestoreCompleted, this, new MSSqlFileRestoreCompletedEventArgs(details, restored, skipped));
		}

		private void sqlImpl_FileRestoreStarted(object sender, MSSqlFileRestoreEventArgs e)
		{
			this.OnFileRestoreStarted(e.Details);
		}
		private void sqlImpl_FileRestoreCompleted(object sender, MSSqlFileRestoreCompletedEventArgs e)
		{
			this.OnFileRestoreCompleted(e.Details, e.Restored, e.Skipped);
		}
		private void sqlImpl_SqlMessage(object sender, MSSqlMessageEventArgs e)
		{
			SqlError sqle = e.Message;
			SqlMessageSeverity severity;
			// Class ranges: below 11 informational, 11-16 warning, 17-19 error, 20 and above
			// critical.
			if (sqle.Class < 11)
				severity = SqlMessageSeverity.Informational;
			else if (sqle.Class < 17)
				severity = SqlMessageSeverity.Warning;
			else if (sqle.Class < 20)
				severity = SqlMessageSeverity.Error;
			else
				severity = SqlMessageSeverity.Critical;

			this.OnSqlMessage(new SqlMessage(String.Format("{0} ({1}/{2}/{3})", sqle.Message, sqle.Class, sqle.State, sqle.Number ), severity));
		}
		/// <summary>
		/// Reads both registry views; failures are ignored, so an empty array means nothing was
		/// found.
		/// </summary>
		private string[] GetInstalledInstances()
		{
			List<string> rv = new List<string>();
			// universal, then wow6432node
			try
			{
				string[] ret = RegistryKeyEx.GetMultiStringValue(RegistryHive.LocalMachine, String.Format(RegistrySQLBaseKeyFormat, ""), RegistrySQLInstalledInstancesValueName);
				if (ret != null)
					rv.AddRange(ret);
			}
			catch{}
			try
			{
				string[] ret = RegistryKeyEx.GetMultiStringValue(RegistryHive.LocalMachine, String.Format(RegistrySQLBaseKeyFormat, @"\Wow6432node"), RegistrySQLInstalledInstancesValueName);
				if (ret != null)
					rv.AddRange(ret);
			}
			catch{}

			return MSSqlDb.ReplaceImproperLocalPseudonymsWithLocalServerName(rv.ToArray());
		}
		private static string[] ReplaceImproperLocalPseudonymsWithLocalServerName(string[] instanceNames)
		{
			ArrayList l = new ArrayList();
			for (int i = 0; i < instanceNames.Length; i++)
			{
				string name = MSSqlServerName.GetLocalServerNameForInstance(instanceNames[i]);
				// don't allow "duplicates" in the list
				if (!l.Contains(name))
					l.Add(name);
			}
			return (string[])l.ToArray(typeof(string));
		}
	}
}
