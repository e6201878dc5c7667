/*
 * Holds one machine's connection settings, status snapshot and licensing flags as persisted
 * fields, each exposed through a Store that pairs the current value with a lambda writing that
 * field on a MachineInfo instance. Instances are built from server Machine or MachineBase messages
 * through the long field-by-field constructor, or from a SiteBase, and MergeUpdate and
 * UpdateMachineOffset make their changes inside With. Several fields use sentinels
 * (DateTime.MinValue, TimeSpan.MinValue, -1) for "unknown", which the getters turn into null or
 * zero. Derived properties compute an overall job status and BackupCare licensing state, and REST
 * clients are addressed either through an attached tunnel or through the configured host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.WebServices;

namespace WelmeVio.BA.WebServices
{
    /// <summary>
    /// An immutable clonable <see cref="SettingsBase"/> that holds information about a machine.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.User)]
    public class MachineInfo : SettingsBase, IHasLastModified, ICloneable<MachineInfo>
    {

        #region general info

        [Setting]
        private string machineId = string.Empty;
        public Store<MachineInfo, MachineId> MachineId
        {
            // The id is kept as a plain string for persistence; this Store overload takes a
            // function, so the string is converted with UnsafeFromString when read, and the setter
            // casts the MachineId back to a string.
            get { return Store.Create(this, () => WebServices.MachineId.UnsafeFromString(machineId), (m, i) => m.machineId = (string)i); }
        }

        [Setting]
        private string machineName = string.Empty;
        public Store<MachineInfo, string> MachineName
        {
            get { return Store.Create(this, machineName, (m, n) => m.machineName = n); }
        }

        [Setting]
        private bool useHttps;
        public Store<MachineInfo, bool> UseHttps
        {
            get { return Store.Create(this, useHttps, (m, u) => m.useHttps = u); }
        }

        /// <summary>
        /// A <see cref="Certificate"/> that failed to be accepted by the remote server because the local system failed to accept/trust it.
        /// </summary>
        [Setting]
        private Certificate failedCertificate = new Certificate();
        public Store<MachineInfo, Certificate> FailedCertificate
        {
            get { return Store.Create(this, failedCertificate, (m, f) => m.failedCertificate = f); }
        }

        public string Protocol
        {
            get { return UseHttps ? "https://" : "http://"; }
        }

        [EncryptedSetting]
        private string hostname = string.Empty;
        public Store<MachineInfo, string> Hostname
        {
            get { return Store.Create(this, hostname, (m, h) => m.hostname = h); }
        }

        [Setting]
        private int port;
        public Store<MachineInfo, int> Port
        {
            get { return Store.Create(this, port, (m, p) => m.port = p); }
        }

        [EncryptedSetting]
        private string userName = string.Empty;
        public Store<MachineInfo, string> UserName
        {
            get { return Store.Create(this, userName, (m, u) => m.userName = u); }
        }

        [EncryptedHiddenSetting]
        private string password = string.Empty;
        public Store<MachineInfo, string> Password
        {
            get { return Store.Create(this, password, (m, p) => m.password = p); }
        }

        [Setting]
        private string comment;
        public Store<MachineInfo, string> Comment
        {
            get { return Store.Create(this, comment, (m, c) => m.comment = c); }
        }

        /// <summary>
        /// 9120 applies when no value was persisted and no constructor overwrote it, as in the
        /// SiteBase constructor.
        /// </summary>
        [Setting]
        private int remotingPort = 9120;
        public Store<MachineInfo, int> RemotingPort
        {
            get { return Store.Create(this, remotingPort, (m, r) => m.remotingPort = r); }
        }

        #endregion

        #region status information

        [Setting]
        private MachineStatus machineStatus;

        public Store<MachineInfo, MachineStatus> MachineStatus
        {
            get
            {
                return Store.Create(this, machineStatus, (m, s) =>
                    {
                        // Only a transition to Ok stamps lastContacted with the current UTC time;
                        // any other status leaves it alone, so LastContacted keeps the last time
                        // the machine was reachable.
                        if (s == WebServices.Api.MachineStatus.Ok) m.lastContacted = DateTime.UtcNow;
                        m.machineStatus = s;
                    });
            }
        }

        [Setting]
        private string prineRexVersion = string.Empty;

        public Store<MachineInfo, string> PrineRexVersion
        {
            get { return Store.Create(this, prineRexVersion, (m, v) => m.prineRexVersion = v); }
        }

        [Setting]
        private string prineRexInternalVersion = string.Empty;
        public Store<MachineInfo, string> PrineRexInternalVersion
        {
            get { return Store.Create(this, prineRexInternalVersion, (m, v) => m.prineRexInternalVersion = v); }
        }

        [Setting]
        private string csgEnabled = string.Empty;
        public Store<MachineInfo, string> CSGEnabled
        {
            get { return Store.Create(this, csgEnabled, (m, v) => m.csgEnabled = v); }
        }

        [Setting]
        private bool isBlocked;
        public Store<MachineInfo, bool> IsBlocked
        {
            get { return Store.Create(this, isBlocked, (m, r) => m.isBlocked = r); }
        }

        [Setting]
        private bool isBetaVersion;
        public Store<MachineInfo, bool> IsBetaVersion
        {
            get { return Store.Create(this, isBetaVersion, (m, v) => m.isBetaVersion = v); }
        }

        [Setting]
        private string softwareEdition = string.Empty;
        public Store<MachineInfo, string> SoftwareEdition
        {
            get { return Store.Create(this, softwareEdition, (m, v) => m.softwareEdition = v); }
        }

        /// <summary>
        /// -1 is the initial value; the licensing properties treat it differently for beta (&gt;=
        /// -1 passes) and non-beta (&gt;= 0 required) machines.
        /// </summary>
        [Setting]
        private int backupCareRemaining = -1;
        public Store<MachineInfo, int> BackupCareRemaining
        {
            get { return Store.Create(this, backupCareRemaining, (m, r) => m.backupCareRemaining = r); }
        }


        [Setting]
        private BackupCareLicenseType backupCareLicenseType;
        public Store<MachineInfo, BackupCareLicenseType> BackupCareLicenseType
        {
            get { return Store.Create(this, backupCareLicenseType, (m, l) => m.backupCareLicenseType = l); }
        }

        [Setting]
        private bool isMSP;
        public Store<MachineInfo, bool> IsMSP
        {
            get { return Store.Create(this, isMSP, (m, r) => m.isMSP = r); }
        }

        /// <summary>
        /// Unlike lastContacted, this MinValue default is exposed as is and never turned into null.
        /// </summary>
        [Setting]
        private DateTime lastCheckDateMSP = DateTime.MinValue;
        public Store<MachineInfo, DateTime> LastCheckDateMSP
        {
            get { return Store.Create(this, lastCheckDateMSP, (m, r) => m.lastCheckDateMSP = r); }
        }

        [Setting]
        private bool lastCheckSuccessfulMSP;
        public Store<MachineInfo, bool> LastCheckSuccessfulMSP
        {
            get { return Store.Create(this, lastCheckSuccessfulMSP, (m, r) => m.lastCheckSuccessfulMSP = r); }
        }

        private void setLastContacted(DateTime? lc)
        {
            // null is stored as the DateTime.MinValue sentinel, which the LastContacted getter
            // maps back to null, so a real MinValue cannot be told apart from "never contacted".
            lastContacted = lc.HasValue ? lc.Value : DateTime.MinValue;
        }

        /// <summary>
        /// Last time we contacted the machine and it was reachable, Utc time.
        /// </summary>
        [Setting]
        private DateTime lastContacted = DateTime.MinValue;
        public Store<MachineInfo, DateTime?> LastContacted
        {
            get
            {
                return Store.Create(this, () =>
                    lastContacted == DateTime.MinValue ? null : (DateTime?)lastContacted, (m, v) => m.setLastContacted(v)
                );
            }
        }

        /// <summary>
        /// Marked NonSetting, so it is not persisted with the other settings and changes only
        /// through the LastModified store.
        /// </summary>
        [NonSetting]
        private DateTime lastModified = DateTime.MinValue;

        public Store<MachineInfo, DateTime> LastModified
        {
            get { return Store.Create(this, lastModified, (m, v) => m.lastModified = v); }
        }

        DateTime IHasLastModified.LastModified
        {
            // Returns the Store, relying on its implicit conversion to DateTime for the
            // interface's return type.
            get { return LastModified; }
        }

        /// <summary>
        /// Keeps offset between local time and machine time
        /// </summary>
        [Setting]
        private TimeSpan machineOffset = TimeSpan.MinValue;

        /// <summary>
        /// TimeSpan.MinValue means no offset has been measured yet; it is reported as zero rather
        /// than as the sentinel.
        /// </summary>
        public TimeSpan MachineOffset
        {
            get { return machineOffset == TimeSpan.MinValue? TimeSpan.Zero:machineOffset; }
        }

        public MachineInfo UpdateMachineOffset(TimeSpan newOffset)
        {
            return this.With(m =>
            {
                // The first sample after the sentinel is taken whole, because smoothing from
                // MinValue would overflow the arithmetic.
                if (m.machineOffset == TimeSpan.MinValue)
                {
                    m.machineOffset = newOffset;
                }
                else
                {
                    // Moves a tenth of the way toward the new sample, with tick division
                    // truncating toward zero. Example: current 10 s, new 20 s, difference
                    // 100,000,000 ticks / 10 = 10,000,000 ticks = 1 s, giving 11 s.
                    m.machineOffset += new TimeSpan((newOffset - m.machineOffset).Ticks/10);//10% smoothing of offset
                }
            });
        }

        [Setting]
        private bool remoteConsoleEnabled;
        public Store<MachineInfo, bool> RemoteConsoleEnabled
        {
            get { return Store.Create(this, remoteConsoleEnabled, (m, v) => m.remoteConsoleEnabled = v); }
        }

        [Setting]
        private int numEnabledJobs = -1;
        private void setNumEnabledJobs(int? n)
        {
            // null is stored as -1; the NumEnabledJobs getter reads any negative value as null, so
            // a negative count passed in also reads back as unknown.
            numEnabledJobs = n ?? -1;
        }

        /// <summary>
        /// Number of job/collections/profiles enabled on the machine (those are the stuff we can trigger)
        /// </summary>
        public Store<MachineInfo, int?> NumEnabledJobs
        {
            get { return Store.Create(this, () => numEnabledJobs < 0 ? null : (int?)numEnabledJobs, (m, v) => m.setNumEnabledJobs(v)); }
        }

        /// <summary>
        /// The result of every profile, indexed by the reporting status there
        /// </summary>
        [Setting]
        private int[] jobsStatusSummary = 
            new int[EnumerableEx.GetEnumValues<BackupReportStatus>().Max(v => (int)v) + 1];

        private void setJobsStatusSummary(IDictionary<BackupReportStatus, int> jss)
        {
            // The array has one slot per int value up to the largest BackupReportStatus value,
            // indexed by (int)status; a fresh array replaces the old one instead of being written
            // into.
            var summary = new int[EnumerableEx.GetEnumValues<BackupReportStatus>().Max(v => (int)v) + 1];
            if (jss.Count == 0)
            {
                // An empty summary records a count of 1 in slot 0, so OverallJobsStatus does not
                // see all zeros for it; statuses absent from a non-empty dictionary stay 0.
                summary[0] = 1;
            }
            else
            {
                foreach (var pair in jss)
                    summary[(int)pair.Key] = pair.Value;
            }
            jobsStatusSummary = summary;
        }

        public Store<MachineInfo, IDictionary<BackupReportStatus, int>> JobsStatusSummary
        {
            get
            {
                // Each array slot is turned back into an entry keyed by the status whose int value
                // is its index, so every status up to the largest value appears, including zero
                // counts.
                return Store.Create(this, () => jobsStatusSummary.ToDictionary((i, v) => (BackupReportStatus)i), (m, v) => m.setJobsStatusSummary(v));
            }
        }


        public static IDictionary<BackupReportStatus, int> ParseJobsStatusSummary(IDictionary<string, int> dict)
        {
            // null yields an empty dictionary, which setJobsStatusSummary then treats as the empty
            // case.
            if (dict == null) return new Dictionary<BackupReportStatus, int>();

            // SelectMany over the Maybe drops any entry whose key does not parse as a
            // BackupReportStatus, so unknown status names are silently skipped.
            return dict.SelectMany(pair => LocalizedEnums.TryParse<BackupReportStatus>(pair.Key, true).ToMaybe()
                                , (pair, key) => KeyValuePair.Create(key, pair.Value)).ToDictionary();
        }

        #endregion

        #region remote console

        /// <summary>
        /// Deserialization constructor; it leaves tunnelRsaPublicKey and tunnel unset because both
        /// are NonSerialized.
        /// </summary>
        public MachineInfo(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [EncryptedSetting]
        private string tunnelPublicKey;

        [NonSerialized]
        [NonSetting]
        private RSA tunnelRsaPublicKey;
        public Maybe<RSA> TunnelRsaPublicKey
        {
            get
            {
                // Built lazily from the stored XML key on first access and cached in a
                // non-serialized field, so a deserialized copy rebuilds it; FromXmlString throws
                // CryptographicException on malformed XML.
                if (tunnelRsaPublicKey == null && !string.IsNullOrEmpty(tunnelPublicKey))
                {
                    var rsaVar = new RSACryptoServiceProvider();
                    rsaVar.FromXmlString(tunnelPublicKey);
                    tunnelRsaPublicKey = rsaVar;
                }
                return Maybe.Create(tunnelRsaPublicKey);
            }
        }

        #endregion

        #region constructor from server messages

        /// <summary>
        /// Creates an instance with data from a machine object, optionally taking over its machine status (e.g. when doing forced query)
        /// </summary>
        public MachineInfo(Machine m, bool updateMachineStatus):this((MachineBase)m)
        {
            // Writing the field directly bypasses the MachineStatus Store setter, so lastContacted
            // comes from the message rather than the current time; when false, both keep the
            // defaults left by the MachineBase constructor.
            if (updateMachineStatus)
            {
                machineStatus = m.MachineStatus;
                setLastContacted(m.LastContacted);
            }
        }

        public BackupReportStatus OverallJobsStatus
        {
            get
            {
                // A blocked machine is reported as Missing whatever its job counts.
                if (IsBlocked) return BackupReportStatus.Missing;

                var statuses = JobsStatusSummary.Get;

                bool all0 = statuses.Values.All(n => n == 0);

                if (all0)
                {
                    // With no counts at all, an empty version or one starting with "7." gives
                    // Unknown; any other version gives Success.
                    if (string.IsNullOrEmpty(prineRexVersion) || prineRexVersion.StartsWith("7."))
                        return BackupReportStatus.Unknown;
                    return BackupReportStatus.Success;
                }

                // The checks run from most to least severe, so {Errors: 2, Success: 5} returns
                // Errors; None is returned only if counts sit only in slots not checked here.
                if (statuses[BackupReportStatus.Missing] > 0) return BackupReportStatus.Missing;
                if (statuses[BackupReportStatus.Errors] > 0) return BackupReportStatus.Errors;
                if (statuses[BackupReportStatus.MajorWarnings] > 0) return BackupReportStatus.MajorWarnings;
                if (statuses[BackupReportStatus.MinorWarnings] > 0) return BackupReportStatus.MinorWarnings;
                if (statuses[BackupReportStatus.Success] > 0) return BackupReportStatus.Success;
                return BackupReportStatus.None;
            }
        }

        #endregion

        #region backupcare and future licensing

        public bool IsBackupCareTrialOrBeta
        {
            get
            {
                // Example: a non-MSP beta machine with BackupCareRemaining -1 is true; a non-beta
                // one with license type None is false whatever remains; a non-beta trial with 0
                // remaining is true, with -1 false.
                if (IsMSP) return true;
                if (IsBetaVersion) return BackupCareRemaining >= -1;
                return BackupCareLicenseType != WelmeVio.BA.Licensing.BackupCareLicenseType.None && BackupCareRemaining >= 0;
            }
        }

        public bool IsBackupCareLicensedTrialOrBeta
        {
            get
            {
                if (IsMSP) return true;
                if (IsBetaVersion) return BackupCareRemaining >= -1;
                // Same rules as IsBackupCareTrialOrBeta, except that license type BackupCare
                // passes regardless of the remaining count.
                return BackupCareLicenseType == WelmeVio.BA.Licensing.BackupCareLicenseType.BackupCare || (BackupCareLicenseType != WelmeVio.BA.Licensing.BackupCareLicenseType.None && BackupCareRemaining >= 0);
            }
        }
       
        #endregion

        /// <summary>
        /// Status strings are parsed through ParseJobsStatusSummary, and RemoteConsolePort feeds
        /// remotingPort; machine status and last contact are not taken here but only by the Machine
        /// overload.
        /// </summary>
        public MachineInfo(MachineBase m) : this(WebServices.MachineId.FromMachine(m), m.MachineName, m.UseHttps, m.Hostname, m.Port,
            m.UserName, m.Password, m.Comment, m.RemoteConsolePort, m.RemoteConsoleEnabled, m.NumEnabledJobs, m.PrineRexVersion, m.PrineRexInternalVersion,
            m.IsBetaVersion, m.SoftwareEdition, ParseJobsStatusSummary(m.JobsStatusSummary), m.BackupCareRemaining, m.BackupCareRemainingType, m.FailedCertificate,
            m.TunnelPublicKey, m.IsMSP, m.LastCheckDateMSP, m.LastCheckSuccessfulMSP, m.IsBlocked, m.CSGEnabled)
        {
        }

        /// <summary>
        /// this is used for BAC performing actions against local machine
        /// </summary>
        internal MachineInfo(SiteBase s)
        {
            // The machine id is set only when the site has a SiteId; otherwise it stays empty, and
            // the status fields keep their initializer defaults, e.g. remotingPort 9120 and
            // numEnabledJobs -1.
            if (s.SiteId != null) machineId = (string)SiteId.FromSite(s).MachineId;
            machineName = s.MachineName;
            useHttps = s.UseHttps;
            hostname = s.Hostname;
            port = s.Port;
            userName = s.UserName;
            password = s.Password;
            comment = s.Comment;
        }

        public MachineInfo(
            MachineId machineId,
            string machineName,
            bool useHttps,
            string hostname,
            int port,
            string username,
            string password,
            string comment,
            int remoteConsolePort,
            bool remoteConsoleEnabled,
            int? numEnabledJobs,
            string prineRexVersion,
            string prineRexInternalVersion,
            bool isBetaVersion,
            string softwareEdition,
            IDictionary<BackupReportStatus, int> jobsStatusSummary,
            int backupCareRemaining,
            BackupCareLicenseType backupCareLicenseType,
            Certificate failedCertificate,
            string tunnelPublicKey,
            bool isMSP,
            DateTime lastCheckDateMSP,
            bool lastCheckSuccessfulMSP,
            bool isBlocked,
            string csgEnabled)
        {
            this.machineId = (string)machineId;
            this.machineName = machineName;
            this.useHttps = useHttps;
            this.hostname = hostname;
            this.port = port;
            this.userName = username;
            this.password = password;
            this.comment = comment;
            remotingPort = remoteConsolePort;
            this.remoteConsoleEnabled = remoteConsoleEnabled;
            // Goes through the helper so a null count becomes the -1 sentinel.
            setNumEnabledJobs(numEnabledJobs);
            this.prineRexVersion = prineRexVersion;
            this.prineRexInternalVersion = prineRexInternalVersion;
            this.isBetaVersion = isBetaVersion;
            this.isBlocked = isBlocked;
            this.csgEnabled = csgEnabled;
            this.softwareEdition = softwareEdition;
            // Goes through the helper so an empty dictionary gets the slot-0 count; machineStatus
            // and lastContacted are left at their defaults by this constructor.
            setJobsStatusSummary(jobsStatusSummary);
            this.backupCareRemaining = backupCareRemaining;
            this.backupCareLicenseType = backupCareLicenseType;
            this.failedCertificate = failedCertificate;
            this.tunnelPublicKey = tunnelPublicKey;
            this.isMSP = isMSP;
            this.lastCheckDateMSP = lastCheckDateMSP;
            this.lastCheckSuccessfulMSP = lastCheckSuccessfulMSP;
        }

        public MachineInfo MergeUpdate(MachineInfo other)
        {
            return this.With(mi =>
            {
                // Name, user name and password are copied only when the other instance has one, so
                // blank values never wipe them; useHttps, port and comment are always overwritten,
                // the comment even with null.
                if (!string.IsNullOrWhiteSpace(other.MachineName)) mi.machineName = other.MachineName;
                mi.useHttps = other.UseHttps;
                mi.port = other.Port;
                if (!string.IsNullOrEmpty(other.UserName)) mi.userName = other.UserName;
                if (!string.IsNullOrEmpty(other.Password)) mi.password = other.Password;
                mi.comment = other.Comment;
                // Only a known count is copied; hostname, machine id, status and licensing fields
                // are never taken from the other instance.
                if (other.NumEnabledJobs.Get != null) mi.setNumEnabledJobs(other.NumEnabledJobs);//even if it's been pinged and reset to "unknown" - that means the forced checking didn't work
            }
            );
        }

        /// <summary>
        /// Neither serialized nor persisted, so every deserialized instance starts without a
        /// tunnel.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private Maybe<TcpTunnelSenderReceiver> tunnel;

        internal Store<MachineInfo, Maybe<TcpTunnelSenderReceiver>> Tunnel
        {
            get { return Store.Create(this, tunnel, (s, v) => s.tunnel = v); }
        }

        public bool HasTunnel
        {
            get { return !tunnel.IsEmpty; }
        }

        private string formatBaseUri(string protocol, string host, int port)
        {
            return protocol + host + ":" + port;
        }

        private string BaseUri(Maybe<TcpTunnelSenderReceiver> tunnel)
        {
            // foreach over the Maybe runs at most once: with a tunnel the address is the tunnel's
            // own protocol and local endpoint; without one it falls back to Protocol, Hostname and
            // Port.
            foreach (var t in tunnel)
                return formatBaseUri(t.Protocol, t.LocalEndPoint.Address.ToString(), t.LocalEndPoint.Port);
            return formatBaseUri(Protocol, Hostname, Port);
        }

        internal AsyncRestClient GetRestClient()
        {
            // Without a tunnel this returns an unreachable client rather than falling back to the
            // hostname; direct access goes through GetDirectAccessRestClient.
            return HasTunnel ? new AsyncRestClient(BaseUri(Tunnel), MachineId, UserName, Password) : AsyncRestClient.Unreachable();
        }

        /// <summary>
        /// For actions that must be performed directly on machines - like bandwidth measuring, or adding new machines.
        /// </summary>
        public AsyncRestClient GetDirectAccessRestClient()
        {
            // Passes no tunnel, so the address is always built from the configured protocol,
            // hostname and port even when a tunnel is attached.
            return new AsyncRestClient(BaseUri(null), MachineId, UserName, Password);
        }

        MachineInfo ICloneable<MachineInfo>.Clone()
        {
            // Explicit interface implementation, so it is reachable only through ICloneable; the
            // copy comes from the MemberwiseClone(false) overload cast back to MachineInfo.
            return (MachineInfo) MemberwiseClone(false);
        }
    }
}
