/*
 * Reports which enabled accounts, local or domain, belong to the local Administrators group, and
 * whether the current user is in that group. Each result is computed on first access through a
 * Lazy field and then reused. The suitable-user lists come from searching a principal context and
 * keeping users that match a membership list read from the Administrators group through the WinNT
 * provider. The principal-context queries and the domain check run under one shared lock.
 */
using System;
using System.Security.Principal;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Collections.Generic;
using System.Timers;
using System.IO;
using System.DirectoryServices;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;

namespace WelmeVio.Security.UserManagement
{
	static public class UserManagement
	{
		static public Tuple<bool, string> CurrentAdminUserInfo => currentAdminUserInfo.Value;
		static public IEnumerable<string> SuitableDomainUsers => suitableDomainUsers.Value;
		static public IEnumerable<string> SuitableLocalUsers => suitableLocalUsers.Value;

		#region Internal


		private static string UserPrincipalToString(UserPrincipal principal)
		{
			// A null principal or a null SamAccountName yields an empty string. Names are
			// lowercased with the current culture.
			string userName = principal?.SamAccountName ?? String.Empty;
			return userName.ToLower();
		}
		static IList<string> GetSuitableDomainUsers()
		{
			// On a machine outside a domain this returns an empty list without opening a domain
			// context.
			if (IsDomain.Value)
			{
				lock (_syncObject)
				{
					using (var context = GetContextDomain())
					{
						return GetSuitableUsers(context);
					}
				}
			}
			else
				return new List<string>();
		}
		private static IList<string> GetSuitableLocalUsers()
		{
			lock (_syncObject)
			{
				using (var context = GetContextMachine())
				{
					return GetSuitableUsers(context);
				}
			}
		}

		private static IList<string> GetSuitableUsers(PrincipalContext principalContext)
		{
			var result = new List<string>();

			using (UserPrincipal userPrincipal = new UserPrincipal(principalContext))
			using (PrincipalSearcher searcher = new PrincipalSearcher(userPrincipal))
			using (PrincipalSearchResult<Principal> searchResult = searcher.FindAll())
			{
				foreach (var principal in searchResult)
				{
					// Every search result is disposed, including non-user principals, which are
					// skipped.
					using (principal)
					{
						if (principal is UserPrincipal user)
						{
							if (IsSuitableUser(user))
							{
								result.Add(UserPrincipalToString(user));
							}
						}
					}
				}
			}
			return result;
		}

		private static bool IsSuitableUser(UserPrincipal potentialUser)
		{
			// A null Enabled value, meaning unknown, counts as disabled.
			if (!(potentialUser.Enabled ?? false))
				return false;
			foreach (var entry in LocalAdministratorEntries.Value)
			{
				if (EquivalentUsers(potentialUser, entry))
					return true;
			}
			return false;
		}

		private static bool EquivalentUsers(UserPrincipal user, LocalAdminEntry entry)
		{
			if (!user.SamAccountName.Equals(entry.Name, StringComparison.CurrentCultureIgnoreCase))
				return false;

			// An entry whose Domain equals the machine name is a local account. A machine-context
			// user matches only local entries, and a domain user matches only non-local entries.
			// For example, on machine PC1 an entry (admin, PC1) matches the local "admin" but not
			// a domain "admin".
			bool isLocal = entry.Domain.Equals(Environment.MachineName, StringComparison.CurrentCultureIgnoreCase);
			return user.ContextType == ContextType.Machine ? isLocal : !isLocal;
		}

		struct LocalAdminEntry
		{
			public string Name { get; set; }
			public string Domain { get; set; }
		}


		static List<LocalAdminEntry> GetLocalAdministratorEntries()
		{
			var result = new List<LocalAdminEntry>();
			try
			{
				using (DirectoryEntry machine = new DirectoryEntry("WinNT://" + Environment.MachineName))
				{
					// The group name is resolved from its SID, so the lookup does not depend on
					// the group's display language. The BUILTIN prefix is stripped because
					// Children.Find expects the bare name.
					var groupName = new SecurityIdentifier(LocalAdminGroupSID.Value).Translate(typeof(NTAccount)).ToString();
					groupName = groupName.Replace(@"BUILTIN\", "");

					using (DirectoryEntry group = machine.Children.Find(groupName, "group"))
					{
						object members = group.Invoke("members", null);
						foreach (object groupMember in (members as System.Collections.IEnumerable))
						{
							using (DirectoryEntry member = new DirectoryEntry(groupMember))
							{
								string[] memberPath = member.Path.Split(new[] { '/' });
								string domainSubstring = memberPath[Math.Max(0, memberPath.Length - 2)];

								result.Add(new LocalAdminEntry
								{
									Name = member.Name,
									Domain = domainSubstring,
								});
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure returns only the entries gathered so far, possibly none, so
				// IsSuitableUser can then reject every user.
				Logging.EventLog.LogError(Logging.ErrorLevel.Error, "UserManagement", "", "Exception while building administrator membership list", ex);
			}
			return result;
		}


		static Tuple<bool, string> GetCurrentAdminUserInfo()
		{
			Tuple<bool, string> result = null;

			lock (_syncObject)
			{
				using (var authenticatedUser = UserPrincipal.Current)
				using (var context = GetContextMachine())
				using (var localAdministratorsGroup = new GroupPrincipal(context))
				using (var searcher = new PrincipalSearcher(localAdministratorsGroup))
				using (PrincipalSearchResult<Principal> searchResult = searcher.FindAll())
				{
					foreach (var principal in searchResult)
					{
						using (principal)
						{
							// The loop skips rather than breaks, so the remaining principals are
							// still disposed.
							if (result != null)
								continue;
							var group = principal as GroupPrincipal;
							if (group == null || !group.Sid.Value.Equals(LocalAdminGroupSID.Value, StringComparison.OrdinalIgnoreCase))
								continue;
							if (authenticatedUser.IsMemberOf(group))
								result = Tuple.Create(true, UserPrincipalToString(authenticatedUser));
							else
								result = Tuple.Create(false, string.Empty);
						}
					}
				}
			}

			// If no group with the Administrators SID was found, the result is (false, empty).
			return result ?? Tuple.Create(false, string.Empty);
		}

		static bool GetIsDomain()
		{
			lock(_syncObject)
			{
				try
				{
					// This throws when the computer is not joined to a domain. Any exception is
					// treated as "not a domain".
					Domain.GetComputerDomain();
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
		#endregion
		#region Locals
		public static Lazy<bool> IsDomain = new Lazy<bool>(() => GetIsDomain());
		static readonly private object _syncObject = new object();
		/// <summary>
		/// Each Lazy runs its factory once and keeps the value, so account or group changes after
		/// first access are not seen.
		/// </summary>
		static readonly private Lazy<Tuple<bool, string>> currentAdminUserInfo = new Lazy<Tuple<bool, string>>(() => GetCurrentAdminUserInfo());
		static readonly private Lazy<IList<string>> suitableDomainUsers = new Lazy<IList<string>>(() => GetSuitableDomainUsers());
		static readonly private Lazy<IList<string>> suitableLocalUsers = new Lazy<IList<string>>(() => GetSuitableLocalUsers());
		static readonly private Lazy<string> LocalAdminGroupSID = new Lazy<string>(() => new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Value);
		static readonly private Lazy<List<LocalAdminEntry>> LocalAdministratorEntries = new Lazy<List<LocalAdminEntry>>(() => GetLocalAdministratorEntries());
		static PrincipalContext GetContextMachine()
		{
			return new PrincipalContext(ContextType.Machine);
		}

		static PrincipalContext GetContextDomain()
		{
			return new PrincipalContext(ContextType.Domain);
		}
		#endregion
	}
}
