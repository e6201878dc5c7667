/*
 * Stores the persisted settings for one site: the site's own machine, the other machines seen at
 * the site, provisional machines, gateway, notification settings and tunnel key. The machine lists
 * are saved as arrays, but while in use they are held as Map fields. Each Map is built from its
 * array the first time it is read, and Save copies the Maps back into the arrays. The Store
 * properties let callers read a field or get a SiteInfo with that field set, mostly through the
 * own machine's MachineInfo. Enumeration, Count and the status summaries cover the own machine
 * plus the cached machines. Provisional machines are not included in them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Functional;
using WelmeVio.Settings;
using ServiceStack.Text;
using WelmeVio.WebServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.WebServices.Api;

namespace WelmeVio.BA.WebServices
	{
	[Serializable]
	[ClassSetting(ClassSectionType.BackupAdvantage)]
	public class SiteInfo : SettingsBase, IEnumerable<MachineInfo>, IHasLastModified, ICloneable<SiteInfo>
		{
		#region Fields

		#region Settings

		[Setting]
		string siteName = String.Empty;

		[Setting]
		MachineInfo machineInfo;

		[Setting]
		MachineInfo[] cachedMachineInfos = new MachineInfo[0];

		[Setting]
		MachineInfo[] cachedProvisionalMachineInfos = new MachineInfo[0];

		[Setting]
		DateTime lastModified = DateTimeEx.UtcNow;

		[Setting]
		string gateway = String.Empty;

		[Setting]
		EmailNotificationSettings emailNotificationSettings;

		/// <summary>
		/// Holds the tunnel's RSA public key as XML text, marked as an encrypted setting.
		/// </summary>
		[EncryptedSetting]
		string tunnelPublicKey;

		#endregion

		#region NonSettings

		[NonSerialized]
		[NonSetting]
		RSA tunnelRsaPublicKey;

		/// <summary>
		/// Not serialized, so it is null after deserialization until CachedMachineInfos rebuilds it
		/// from the array.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		Map<MachineId, MachineInfo> _CachedMachineInfos;

		[NonSerialized]
		[NonSetting]
		Map<MachineId, MachineInfo> _CachedProvisionalMachineInfos;

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// The setter assigns machineInfo on the SiteInfo it receives; the properties below compose
		/// onto this Store to reach single fields of the own machine.
		/// </summary>
		public Store<SiteInfo, MachineInfo> MachineInfo
			{
			get
				{
				return machineInfo.With(
					this,
					(s, v) => s.machineInfo = v
					);
				}
			}

		public Store<SiteInfo, MachineId> MachineId
			{
			get
				{
				return MachineInfo.Compose(
					m => m.MachineId
					);
				}
			}

		public Store<SiteInfo, DateTime?> LastContacted
			{
			get
				{
				return MachineInfo.Compose(
					m => m.LastContacted															
					);
				}
			}


		public Store<SiteInfo, string> Hostname
			{
			get
				{
				return MachineInfo.Compose(
					m => m.Hostname
					);
				}
			}


		public Store<SiteInfo, MachineStatus> MachineStatus
			{
			get
				{
				return MachineInfo.Compose(
					m => m.MachineStatus
					);
				}
			}

		public Store<SiteInfo, string> Comment
			{
			get
				{
				return MachineInfo.Compose(
					m => m.Comment
					);
				}
			}

		public Store<SiteInfo, DateTime> MachineLastModified
			{
			get
				{
				return MachineInfo.Compose(
					m => m.LastModified
					);
				}
			}

		public Store<SiteInfo, EmailNotificationSettings> EmailNotificationSettings
			{
			get
				{
				return emailNotificationSettings.With(
					this,
					(e, v) => e.emailNotificationSettings = v
					);
				}
			}

		/// <summary>The tunnel's RSA public key as the XML the site sent.</summary>
		public string TunnelPublicKey
			{
			get { return tunnelPublicKey; }
			}

		/// <summary>
		/// Parses the XML once and keeps the RSA object in a field that is not serialized; with no
		/// key text the field stays null.
		/// </summary>
		public Maybe<RSA> TunnelRsaPublicKey
			{
			get
				{
				if (tunnelRsaPublicKey == null && !String.IsNullOrEmpty(tunnelPublicKey))
					{
					var rsa = new RSACryptoServiceProvider();
					rsa.FromXmlString(tunnelPublicKey);
					tunnelRsaPublicKey = rsa;
					}
				return Maybe.Create(tunnelRsaPublicKey);
				}
			}

		public Store<SiteInfo, string> SiteName
			{
			get
				{
				return siteName.With(
					this,
					(s, v) => s.siteName = v);
				}
			}

		/// <summary>
		/// Derived from the own machine's id, so changing MachineId also changes SiteId.
		/// </summary>
		public SiteId SiteId
			{
			get
				{
				return WelmeVio.BA.WebServices.SiteId.FromMachineId(MachineId);
				}
			}

		/// <summary>
		/// Builds the Map lazily from the saved array, keyed by each MachineInfo's MachineId; the
		/// setter replaces only the Map, so the array stays stale until Save runs.
		/// </summary>
		Store<SiteInfo, Map<MachineId, MachineInfo>> CachedMachineInfos
			{
			get
				{
				return Store.Create<SiteInfo, Map<MachineId, MachineInfo>>(
					this,
					() =>
						{
						if (_CachedMachineInfos == null)
							_CachedMachineInfos = new Map<MachineId, MachineInfo>(cachedMachineInfos, info => info.MachineId);
						return _CachedMachineInfos;
						},
					(s, v) => s._CachedMachineInfos = v
					);
				}
			}

		Store<SiteInfo, Map<MachineId, MachineInfo>> CachedProvisionalMachineInfos
			{
			get
				{
				return Store.Create<SiteInfo, Map<MachineId, MachineInfo>>(
					this,
					() =>
					{
						if (_CachedProvisionalMachineInfos == null)
							_CachedProvisionalMachineInfos = new Map<MachineId, MachineInfo>(cachedProvisionalMachineInfos, info => info.MachineId);
						return _CachedProvisionalMachineInfos;
					},
					(s, v) => s._CachedProvisionalMachineInfos = v
					);
				}
			}

		public IEnumerable<MachineInfo> ProvisionalMachines
			{
			get
				{
				return CachedProvisionalMachineInfos.Get.Values;
				}
			}


		public DateTime LastModified
			{
			get
				{
				return lastModified;
				}
			}

		public Store<SiteInfo, string> Gateway
			{
			get
				{
				return gateway.With(
					this,
					(s, v) => s.gateway = v);
				}
			}

		internal Store<SiteInfo, Maybe<TcpTunnelSenderReceiver>> Tunnel
			{
			get
				{
				return MachineInfo.Compose(
					o => o.Tunnel
					);
				}
			}

		/// <summary>
		/// True when the own machine's Tunnel Maybe holds a value.
		/// </summary>
		public bool HasTunnel
			{
			get
				{
				return !Tunnel.Get.IsEmpty;
				}
			}
		#endregion

		#region Methods

		public Maybe<MachineInfo> LookupMachineInfo(MachineId mid)
			{
			return MachineAt(mid);
			}

		/// <summary>
		/// The own machine lives outside the cached Map, so its id gets its own Store. Setting Just
		/// replaces machineInfo, while setting Nothing returns this SiteInfo unchanged, so the own
		/// machine cannot be removed this way. Any other id goes to the cached Map, where Nothing
		/// removes the entry.
		/// </summary>
		public Store<SiteInfo, Maybe<MachineInfo>> MachineAt(MachineId mid)
			{
			if (mid == MachineId)
				return Store.Create<SiteInfo, Maybe<MachineInfo>>(
						        Maybe<MachineInfo>.Just(MachineInfo),
						        mu => mu.Select(mi => MachineInfo.Set(mi))
						                .FromMaybe(this)
						    );
			else
				return CachedMachineInfos.Compose(
					m => m.At(mid)
					);
			}

		/// <summary>
		/// Yields the own machine first and then the cached machines, so there is always at least
		/// one element.
		/// </summary>
		public IEnumerator<MachineInfo> GetEnumerator()
			{
			yield return MachineInfo;
			foreach (var m in CachedMachineInfos.Get.Values)
				{	
				yield return m; 
				}
			}

		public int NonContactableCount
			{
			get
				{
				// Counts over the own machine plus the cached machines, whose status is anything
				// but Ok.
				return this.Count(m => m.MachineStatus != Api.MachineStatus.Ok);
				}
			}

		public int ExpiredCount
			{
			get
				{
				return this.Count(m => !m.IsBackupCareTrialOrBeta);
				}
			}

		public int Count
			{
			get
				{
				// The 1 stands for the own machine, which is not stored in the cached Map.
				return 1 + CachedMachineInfos.Get.Count;
				}
			}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
			return GetEnumerator();
			}

		/// <summary>
		/// Rebuilds the cached Map from the given machines and leaves out the own machine's id. If
		/// the own machine appears in the list, its Comment is copied onto machineInfo; with
		/// several matches the last one wins.
		/// </summary>
		public SiteInfo UpdateCachedMachineInfos(IEnumerable<Machine> machines)
			{
			return this.With(
				si =>
					{
					si._CachedMachineInfos = new Map<MachineId, MachineInfo>(
						from machine in machines
						let machineId = machine.GetMachineId()
						where machineId != si.machineInfo.MachineId
						select KeyValuePair.Create(machineId, new MachineInfo(machine, true))
						);
					foreach (var c in from m in machines
									  where m.GetMachineId() == MachineId
									  select m.Comment)
						si.machineInfo = machineInfo.Comment.Set(c);
					});
			}

		/// <summary>
		/// Replaces the provisional Map in the same way, again skipping the own machine's id.
		/// </summary>
		public SiteInfo UpdateCachedProvisionalMachineInfos(IEnumerable<Machine> machines)
			{
			return this.With(
				si => si._CachedProvisionalMachineInfos = new Map<MachineId, MachineInfo>(
					from machine in machines
					let machineId = machine.GetMachineId()
					where machineId != si.machineInfo.MachineId
					select KeyValuePair.Create(machineId, new MachineInfo(machine, true))
					)
				);
			}

		/// <summary>
		/// Groups the own machine and the cached machines by OverallJobsStatus; e.g. statuses [A,
		/// A, B] give {A: 2, B: 1}.
		/// </summary>
		public IDictionary<BackupReportStatus, int> MachinesStatusSummary
			{
			get 
				{
				return 	(
						from mi in this
						group mi by mi.OverallJobsStatus
						into g
						select KeyValuePair.Create(g.Key, g.Count())
						).ToDictionary();
				}
			}

		public AsyncRestClient GetRestClient()
			{
			return MachineInfo.Get.GetRestClient();
			}

		#region ICloneable Members

		/// <summary>
		/// MemberwiseClone is shallow, so the clone shares the Maps and the parsed RSA object; only
		/// lastModified gets a new value.
		/// </summary>
		SiteInfo ICloneable<SiteInfo>.Clone()
			{
			var clone = (SiteInfo)this.MemberwiseClone();
			clone.lastModified = DateTimeEx.UtcNow;
			return clone;
			}

		#endregion

		#endregion

		/// <summary>
		/// Uses DateTime.MinValue as lastModified, the earliest possible time.
		/// </summary>
		public SiteInfo(
			string siteName, 
			MachineInfo machineInfo, 
			string gateway, 
			EmailNotificationSettings emailSettings, 
			string tunnelPublicKey)
			:
			this(
			siteName,
			machineInfo,
			gateway,
			emailSettings,
			tunnelPublicKey,
			DateTime.MinValue)
			{
			}

		public SiteInfo(
			string siteName, 
			MachineInfo machineInfo, 
			string gateway, 
			EmailNotificationSettings emailSettings, 
			string tunnelPublicKey,
			DateTime lastModified)
			{
			this.siteName = siteName;
			this.machineInfo = machineInfo;
			
			this.gateway = gateway;
			emailNotificationSettings = emailSettings;
			this.tunnelPublicKey = tunnelPublicKey;
			this.lastModified = lastModified;
			}

		/// <summary>
		/// Takes the machine Maps directly, so they are used without being built from the arrays;
		/// gateway and tunnel key are set to empty.
		/// </summary>
		internal SiteInfo(
			string siteName,
			MachineInfo machineInfo,
			Map<MachineId, MachineInfo> machines,
			Map<MachineId,MachineInfo> provisionalMachines,
			EmailNotificationSettings emailSettings, 
			DateTime lastModified)
			:
			this(
			siteName, 
			machineInfo, 
			String.Empty, 
			emailSettings, 
			String.Empty, 
			lastModified)
			{
			this._CachedMachineInfos = machines;
			this._CachedProvisionalMachineInfos = provisionalMachines;
			}

		/// <summary>
		/// Forces the machine's id to the one taken from siteId; lastModified keeps the time from
		/// its field initializer.
		/// </summary>
		private SiteInfo(
			string siteName,
			SiteId siteId,
			MachineInfo machineInfo, 
			string gateway,
			EmailNotificationSettings emailSettings, 
			string tunnelPublicKey)
			{
			this.siteName = siteName;
			this.machineInfo = machineInfo.MachineId.Set(siteId.MachineId);
			this.gateway = gateway;
			emailNotificationSettings = emailSettings;
			this.tunnelPublicKey = tunnelPublicKey;
			}

		public SiteInfo(Site site)
			:
			this(
			site.SiteName, 
			site.GetSiteId(), 
			new MachineInfo(site),
			site.Gateway,
			new EmailNotificationSettings(NotificationScope.site, 0, site.GetSiteId()),
			site.TunnelPublicKey
			)
			{
			}

		/// <summary>
		/// Must run before the settings are persisted, because only the arrays are serialized and
		/// changes made through the Maps exist only in memory.
		/// </summary>
		public void Save()
			{
			cachedMachineInfos = CachedMachineInfos.Get.Values.ToArray();
			cachedProvisionalMachineInfos = CachedProvisionalMachineInfos.Get.Values.ToArray();
			}

		/// <summary>
		/// The machine info is merged rather than replaced, and a blank incoming name keeps the
		/// current one. Gateway and email settings are always taken from other, even when they are
		/// empty.
		/// </summary>
		public SiteInfo MergeUpdate(
			SiteInfo other)
			{
			return this.With(
				si =>
					{
					si.machineInfo = si.machineInfo.MergeUpdate(other.MachineInfo);

					if (!String.IsNullOrWhiteSpace(other.SiteName))
						si.siteName = other.SiteName;
					
					si.gateway = other.Gateway;
					si.emailNotificationSettings = other.emailNotificationSettings;
					}
				);
			}


		#region Serialization

		/// <summary>
		/// The Maps are left null here and are rebuilt from the restored arrays on first access.
		/// </summary>
		public SiteInfo(SerializationInfo info, StreamingContext context)
			:
			base(info, context)
			{
			}

		#endregion
		}
	}
