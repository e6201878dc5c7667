/*
 * Keeps time-limited RDP permissions in memory. Each permission is keyed by a freshly generated id
 * and tied to an account and a target machine. AddPermission issues an id, CheckPermission looks
 * it up and reports expiry, and RemoveAccount revokes every permission of an account. Every public
 * call also purges entries whose expiry has passed, so stale grants are dropped lazily rather than
 * by a timer.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using WelmeVio;
using WelmeVio.Logging;
using WelmeVio.Security;

namespace WelmeVio.BA.WebServices.Security
{
	/// <summary>
	/// Immutable once built; the id is generated in the constructor, so every grant has its own
	/// key.
	/// </summary>
	internal class RdpPermission
	{
		Id<RdpPermission> id;
		Id<AccountInfo> accountId;
		string targetMachine;
		DateTime expiry;

		public RdpPermission(Id<AccountInfo> accountId, string targetMachine, DateTime expiry)
		{
			this.id = Id<RdpPermission>.NewId();
			this.accountId = accountId;
			this.targetMachine = targetMachine;
			this.expiry = expiry;
		}

		public Id<AccountInfo> AccountId { get { return this.accountId; } }
		public Id<RdpPermission> PermissionId { get { return this.id; } }
		public string RdpTargetMachine { get { return this.targetMachine; } }
		public DateTime Expiry { get { return this.expiry; } }
	}

	internal class RdpPermissionManager
	{
		static RdpPermissionManager StaticInstance;

		ConcurrentDictionary<Id<RdpPermission>, RdpPermission> accountPermissions;

		RdpPermissionManager()
		{
			this.accountPermissions = new ConcurrentDictionary<Id<RdpPermission>, RdpPermission>();
		}

		/// <summary>
		/// Created lazily on first access and reused afterwards.
		/// </summary>
		public static RdpPermissionManager Instance
		{
			get
			{
				if (StaticInstance == null)
				{
					StaticInstance = new RdpPermissionManager();
				}
				
				return StaticInstance;
			}
		}

		public Id<RdpPermission> AddPermission(Id<AccountInfo> accountId, string targetMachineId, DateTime expiry)
		{
			CleanUp();
			RdpPermission newPermission = new RdpPermission(accountId, targetMachineId, expiry);
			// The id is new, so this normally adds; the update lambda would replace any existing
			// entry with the same id.
			accountPermissions.AddOrUpdate(newPermission.PermissionId, newPermission, (k, v) => newPermission);
			return newPermission.PermissionId;
		}

		/// <summary>
		/// True only for a stored, unexpired grant. Unknown or purged ids return false with
		/// permission null and isExpired false. CleanUp already removed entries with Expiry at or
		/// before its own "now", so isExpired turns true only if the clock passed Expiry between
		/// the two reads.
		/// </summary>
		public bool CheckPermission(Id<RdpPermission> permissionId, out RdpPermission permission, out bool isExpired)
		{
			CleanUp();
			permission = null;
			isExpired = false;
			if (accountPermissions.TryGetValue(permissionId, out permission))
			{
				isExpired = permission.Expiry < DateTimeEx.Now;
				return !isExpired;
			}

			return false;
		}

		public void RemoveAccount(Id<AccountInfo> accountId) {
			// The query is evaluated lazily while entries are being removed; ConcurrentDictionary
			// enumeration tolerates concurrent changes.
			var toRemove = accountPermissions.Where(x => x.Value.AccountId == accountId).Select(x => x.Key);

			foreach (Id<RdpPermission> key in toRemove)
			{
				RdpPermission dummy;
				if (!accountPermissions.TryRemove(key, out dummy))
				{
					// TryRemove fails when another thread removed the key first; this is logged as
					// a warning and not thrown.
					EventLog.LogError(ErrorLevel.Warning, "RdpPermissionManager", "RDP0", "Error removing RDP permission " + key.ToString());

				}
			}

			CleanUp();
		}

		void CleanUp()
		{
			DateTime now = DateTimeEx.Now;
			// An expiry equal to now counts as expired here, while CheckPermission treats only
			// earlier times as expired.
			var toRemove = accountPermissions.Where(x => x.Value.Expiry <= now).Select(x => x.Key);

			foreach (Id<RdpPermission> key in toRemove)
			{
				RdpPermission dummy;
				if (!accountPermissions.TryRemove(key, out dummy))
				{
					EventLog.LogError(ErrorLevel.Warning, "RdpPermissionManager", "RDP1", "Error removing RDP permission " + key.ToString());
				}
			}
		}
	}
}
