/*
 * Keeps this node's web-service settings together with in-memory registries of user accounts,
 * approved and provisional machines, approved and provisional sites, remote-console processes,
 * trusted certificates and a machine-to-site routing table. Each registry is an AMRef wrapper
 * rebuilt from a persisted array in the constructor or OnDeserialization and copied back to that
 * array under a lock in Save, so the wrappers must exist before other members run. Mutators change
 * a wrapper through Modify and then call SaveAsync. Start enables four timers, the tunnel listener
 * and SSDP discovery, and Stop undoes them, while REST status replies are merged into stored
 * machine records by handleWebRequestStatus.
 */
namespace WelmeVio.BA.WebServices {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.Remoting.Contexts;
    using System.Runtime.Serialization;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using System.Timers;
    using WelmeVio.BA.BackupJobs;
    using WelmeVio.BA.BackupReporting;
    using WelmeVio.BA.Daemons.Core;
    using WelmeVio.BA.Helpers;
    using WelmeVio.BA.Licensing;
    using WelmeVio.BA.Poller;
    using WelmeVio.BA.WebServices.Api;
    using WelmeVio.BA.WebServices.SSDP;
    using WelmeVio.Config;
    using WelmeVio.Daemons.Commands;
    using WelmeVio.Functional;
    using WelmeVio.Functional.Async;
    using WelmeVio.Licensing;
    using WelmeVio.Logging;
    using WelmeVio.MSPProxy;
    using WelmeVio.Preferences;
    using static WelmeVio.Security.Cryptography.Rijndael;
    using WelmeVio.Settings;
    using WelmeVio.Software;
    using WelmeVio.SupportedApplications.RemoteInstall;
    using WelmeVio.Text;
    using WelmeVio.WebServices;
    using WelmeVio.WebServices.Api;
    using static WelmeVio.WebServices.Lang;
    using WelmeVio.Serialization.Stores;
    using WelmeVio.WMI;
    using ServiceStack.Common.Web;
    using ServiceStack.ServiceInterface;
    using Tup = System.Tuple<MachineInfo, SiteInfo>;
    using Maybe = WelmeVio.Functional.Maybe;
    using EventLog = WelmeVio.Logging.EventLog;
    using JobCache = WelmeVio.BA.Poller.JobCache;
    using BackupJob = WelmeVio.BA.BackupJobs.BackupJob;
    using BackupJobExecutionSummary = WelmeVio.BA.BackupJobs.BackupJobExecutionSummary;
    using HistoryCache = WelmeVio.BA.Poller.HistoryCache;
    using System.Runtime.CompilerServices;
    /// <summary>
    /// Fields marked [Setting] are persisted in the "webservices" section of the local-machine
    /// store. Fields marked [NonSerialized, NonSetting] exist only at run time and are rebuilt by
    /// the constructor or OnDeserialization.
    /// </summary>
    [Serializable, Synchronization, ClassSetting(ClassSectionType.Independent, StoreType.LocalMachine, "webservices")]
    public class WebService : WebServiceBase, ICentralAdminConfigurableSettings {
        /// <summary>
        /// Default listening port, used as the initial value of port; the obsolete tunnel listener
        /// setting defaults to one above it.
        /// </summary>
        public static int DefaultPort { get { return 8464; } }

        [Setting]
        string hostname = "";
        public override string Hostname { get { return hostname; } set { hostname = value; } }

        [Setting]
        int port = DefaultPort;
        public override int Port { get { return port; } set { port = value; } }

        [ObsoleteSetting]
        int tunnelListenerPort = DefaultPort + 1;

        [Setting]
        string comment = string.Empty;
        public string Comment { get { return comment; } set { comment = value; } }


        [Setting]
        string siteControllerName = string.Empty;
        public string SiteControllerName { get { return siteControllerName; } set { siteControllerName = value; } }

        [ObsoleteSetting]
        string machineName = string.Empty;
        /// <summary>
        /// Always the id of the machine running this code, never a stored value, so LookupMachine
        /// and similar calls can compare incoming ids against it.
        /// </summary>
        public MachineId MachineId { get { return MachineId.ThisMachineId; } }
        /// <summary>
        /// Computed on every read from the machine-name helper; no stored field is consulted.
        /// </summary>
        public string MachineName { get { return MachineNameHelper.GetDefaultMachineName(); } }

        [Setting]
        private string siteName = string.Empty;
        public string SiteName {
            get { return siteName; }
            set { siteName = value; }
        }

        // Is this a multisite manager or single BAMM
        public override bool IsStandalone { get { return RuntimeInfo.IsMultiSite || Software.Instance.IsMultiSite; } }
        /// <summary>
        /// Builds a fresh record of the local node on every read from live settings, license data,
        /// job counts and MSP state. It is empty on a standalone node, which makes SiteInfo empty
        /// too and keeps the local node out of ListMachines(true) and ListSites(true).
        /// </summary>
        public Maybe<MachineInfo> MachineInfo {
            get {
                if (IsStandalone)
                    return Maybe<MachineInfo>.Nothing;


                // GetBackupCareExpiry returns the remaining amount and the license type through
                // these out parameters. The initial values only satisfy definite assignment.
                BackupCareLicenseType blt = default(BackupCareLicenseType);

                int remaining = 0;
                BAProductManager.GetInstance().GetBackupCareExpiry(out remaining, out blt);

                // MSP status is read once here, so that IsMSP, LastCheckDate and
                // LastCheckSuccessful come from the same snapshot.
                var mspInfo = MSPHelper.GetInfo();

                // Host is "localhost" and the credentials are the current superuser's, taken from
                // the Username and Password getters. The last argument is the text "enabled" only
                // when a trial, beta or subscription exists and ransomware scanning is not
                // disabled, otherwise "disabled".
                var info = new MachineInfo(MachineId,
                    MachineName,
                    UseHttps,
                    "localhost",
                    Port,
                    Username,
                    Password,
                    Comment,
                    RemoteConsolePort,
                    EnableRemoteConsole,
                    GetNumEnabledJobs(),
                    BasicPreferences.GetInstance().VersionNumber,
                    BasicPreferences.GetInstance().InternalVersion,
                    BetaVersion.Instance.IsBetaVersion,
                    Software.Instance.Edition,
                    GetJobsStatusSummary(),
                    remaining,
                    blt,
                    new WelmeVio.BA.WebServices.Api.Certificate(),
                    string.Empty,
                    mspInfo.IsMSP,
                    mspInfo.LastCheckDate,
                    mspInfo.LastCheckSuccessful,
                    ProductConfig.CryptoSafeGuardJobStatus == CryptoSafeGuardJobStatus.Enabled,

                    (HasBackupCareTrialOrBetaOrSubscription() && !ProductConfig.DisableRansomwareScan ? "enabled" : "disabled")
                    );

                // The local record always carries MachineStatus.Ok because it is built in-process,
                // not from a remote ping that could fail.
                return info.MachineStatus.Set(MachineStatus.Ok);
            }
        }

        public Maybe<SiteInfo> SiteInfo {
            get {
                // Wraps the local machine record with the current approved and provisional machine
                // maps, this site's email settings and ThisSiteLastModified. Select keeps it empty
                // whenever MachineInfo is empty.
                return MachineInfo.Select<SiteInfo>(mi => new SiteInfo(SiteName, mi, Machines.Value, ProvisionalMachines.Value, emailNotificationSettings, ThisSiteLastModified));
            }
        }
        public SiteId SiteId { get { return WelmeVio.BA.WebServices.SiteId.ThisSiteId; } }

        [Setting]
        bool enableCentralAdmin = !Software.Instance.IsKamino;

        public bool EnableCentralAdmin {
            // The stored flag is ANDed with the edition check, so on the IsKamino edition this
            // reads false even if true was saved or set.
            get { return enableCentralAdmin && !Software.Instance.IsKamino; }
            set { enableCentralAdmin = value; }
        }

        [Setting]
        bool enableAutomaticMachineDiscoveryInLAN = !Software.Instance.IsKamino;

        public bool EnableAutomaticMachineDiscoveryInLAN {
            // Same edition override as EnableCentralAdmin: a stored true still reads false on the
            // IsKamino edition.
            get { return enableAutomaticMachineDiscoveryInLAN && !Software.Instance.IsKamino; }
            set { enableAutomaticMachineDiscoveryInLAN = value; }
        }

        public bool EnableRemoteConsole {
            // Reads the enableRemoteConsole field declared further down and applies the same
            // edition override as the flags above.
            get { return enableRemoteConsole && !Software.Instance.IsKamino; }
            set {
                // Only a real change moves pingInfoLastModified. That stamp feeds
                // PingInfoLastModified and ThisSiteLastModified, so setting the same value again
                // does not mark the site as changed.
                if (value != enableRemoteConsole) {
                    enableRemoteConsole = value;
                    pingInfoLastModified = DateTimeEx.UtcNow;
                }
            }
        }

        [ObsoleteSetting]
        int remoteConsolePort = 9120;

        /// <summary>
        /// Although its backing field is marked obsolete, the value is still sent in MachineInfo as
        /// the remote console port, with 9120 as the initial value.
        /// </summary>
        public int RemoteConsolePort { get { return remoteConsolePort; } set { remoteConsolePort = value; } }

        /// <summary>
        /// The three downloaded-installer fields are plain persisted strings. They are empty until
        /// assigned and are not checked against each other here.
        /// </summary>
        [Setting]
        string downloadedInstallerVersion = string.Empty;
        public string DownloadedInstallerVersion { get { return downloadedInstallerVersion; } set { downloadedInstallerVersion = value; } }

        [Setting]
        string downloadedInstallerInternalVersion = string.Empty;
        public string DownloadedInstallerInternalVersion { get { return downloadedInstallerInternalVersion; } set { downloadedInstallerInternalVersion = value; } }

        [Setting]
        string downloadedInstallerPath = string.Empty;
        public string DownloadedInstallerPath { get { return downloadedInstallerPath; } set { downloadedInstallerPath = value; } }

        [NonSerialized, NonSetting]
        Maybe<IContactSupportSender> contactSupportSender = Maybe<IContactSupportSender>.Nothing;
        /// <summary>
        /// Runtime-only hook: anyone can assign it, but only code in this assembly can read it
        /// back. It starts as Nothing.
        /// </summary>
        public Maybe<IContactSupportSender> ContactSupportSender { internal get { return contactSupportSender; } set { contactSupportSender = value; } }

        // Syncronisation
        [NonSerialized, NonSetting]
        private object wsSync = new object();

        /// <summary>
        /// Hard-wired to false, so the Prefetcher property always returns Nothing.
        /// </summary>
        public bool PrefetcherEnabled { get { return false; } }


        // Sites
        readonly int maxProvisionalSites = 100;

        /// <summary>
        /// Outcomes of AddProvisionalSite. TooMany is returned once 100 sites are pending, the
        /// limit set by maxProvisionalSites.
        /// </summary>
        public enum AddProvisionalSiteResult {
            Success,
            AlreadyApproved,
            TooMany,
        }

        public AddProvisionalSiteResult AddProvisionalSite(SiteInfo info) {
            // Only approved sites count as already known, because includeProvisional is false.
            // Resending a pending site therefore replaces its provisional entry instead of being
            // refused.
            if (!HasSite(info.SiteId, false)) {
                // The cap is checked before the replace. With 100 sites pending, even a resend of
                // a site already in the pending list returns TooMany.
                if (ProvisionalSites.Value.Count >= maxProvisionalSites) {
                    return AddProvisionalSiteResult.TooMany;
                } else {
                    // LookupAndReplace stores the new entry under its SiteId. The value returned
                    // by Modify is disposed straight away.
                    ProvisionalSites.Modify(m => m.LookupAndReplace(info.SiteId, info)).Dispose();
                    SaveAsync(true);
                    return AddProvisionalSiteResult.Success;
                }
            } else {
                return AddProvisionalSiteResult.AlreadyApproved;
            }
        }

        public bool ApproveProvisionalSite(SiteId siteId) {
            // Modify with LookupAndRemove yields the removed entry, so the loop body runs once
            // when the site was pending and not at all otherwise, falling through to false.
            foreach (var info in ProvisionalSites.Modify(m => m.LookupAndRemove(siteId))) {
                // AddSite places the site in the approved map, refreshes its routing entries and
                // saves.
                AddSite(info);
                try {
                    // The ping is started without waiting for it. The empty catch exists because
                    // PingSite throws ApplicationException synchronously when the site is the
                    // local one.
                    PingSite(info).IgnoreExceptions();
                } catch {
                }
                return true;
            }
            return false;
        }

        public bool RejectProvisionalSite(SiteId siteId) {
            foreach (var site in ProvisionalSites.Modify(m => m.LookupAndRemove(siteId))) {
                // A pending site that already opened a tunnel is asked over its own REST client to
                // delete its current tunnel link before the entry is disposed.
                if (site.HasTunnel) {
                    var del = site.GetRestClient().Delete<TunnelResponse>(WelmeVio.BA.WebServices.Api.TunnelService.DeleteCurrentTunnelLink().Uri);
                    try {
                        // Blocks until the DELETE finishes. A failure is flattened, logged at low
                        // severity and does not stop the rejection.
                        del.Wait();
                    } catch (AggregateException e) {
                        EventLog.LogError(this, ErrorLevel.Low, string.Empty, "ProcessDelete", e.Flatten().InnerException);
                    }
                }
                // The entry has already left the provisional map inside Modify; disposing it here
                // ends its use on this node before the change is saved.
                site.Dispose();
                SaveAsync(true);
                return true;
            }
            return false;
        }

        public IEnumerable<SiteInfo> ListProvisionalSites() {
            // Returns the values of the provisional-site map as it is at the moment of the call.
            return ProvisionalSites.Value.Values;
        }

        #region User Accounts management

        /// <summary>
        /// Each read copies the current account map into a new ConcurrentDictionary. Every lookup
        /// below therefore scans a snapshot that later Modify calls do not change, at the cost of
        /// one copy per call.
        /// </summary>
        private ConcurrentDictionary<Id<AccountInfo>, AccountInfo> AllAccounts { get { return new ConcurrentDictionary<Id<AccountInfo>, AccountInfo>(UserAccounts.Value); }}

        /// <summary>
        /// WAN-scope notification settings, persisted apart from the site-scope settings in
        /// emailNotificationSettings.
        /// </summary>
        [Setting]
        EmailNotificationSettings wanEmailNotificationSettings = new EmailNotificationSettings(NotificationScope.wan, 0, SiteId.ThisSiteId);

        internal AccountInfo AddAccount(AccountInfo accountInfo) {
            // Order matters: the account goes into the map first, so that
            // RefreshUsernameAccountMap can see it when rebuilding the username index.
            UserAccounts.Modify(dict => dict.Add(accountInfo.Id, accountInfo));
            RefreshUsernameAccountMap();
            // appHost is null until CreateAppHost runs, so accounts added earlier are stored but
            // not registered for authentication at this point.
            if (appHost != null)
                appHost.AddAuth(accountInfo.Username, accountInfo.Password, accountInfo.Roles.ToList());
            SaveAsync(true);
            return accountInfo;
        }

        internal AccountInfo AddAccount(AccountRequest request) {
            // Converts the request to an AccountInfo and goes through the same add path, including
            // the username index, authentication and save.
            var account = new AccountInfo(request);
            return AddAccount(account);
        }

        public bool HasSitePermission(string username, string siteId) {
            // The loop runs at most once because of the return statements; an unknown username
            // skips it and yields false.
            foreach ( var accountInfo in LookupAccount(username) ) {
                // Superusers and accounts allowed all sites pass without checking the list.
                // Everyone else needs the exact site id string in PermittedSites.
                if ( accountInfo.IsSuperuser || accountInfo.AllSitesPermitted ) {
                    return true;
                }
                return accountInfo.PermittedSites.Contains(siteId);
            }
            return false;
        }

        public bool IsMachineInPermittedSite(string username, MachineId machineId) {
            // Superusers skip the machine lookup, so they pass even for machine ids that are not
            // known on this node.
            if (IsSuperuser(username))
                return true;
            // Finds the site that owns the machine, either this node's site or one reached through
            // the routing table. The permission check uses that site's id as a string; an unknown
            // machine gives false.
            foreach (var tup in LookupMachineForAnywhere(machineId)) {
                var si = tup.Item2;
                return HasSitePermission(username, si.SiteId.ToString());
            }
            return false;
        }

        public bool IsSuperuser(string username) {
            // Unknown usernames give false; otherwise the first account with that name decides.
            foreach (var accountInfo in LookupAccount(username) ) {
                return accountInfo.IsSuperuser;
            }
            return false;
        }

        internal Maybe<AccountInfo> LookupAccount(Id<AccountInfo> accountId) {
            // Looks up by id in a fresh snapshot of the accounts.
            return AllAccounts.Lookup(accountId);
        }

        internal Maybe<AccountInfo> LookupAccount(string username) {
            // Linear scan with exact, case-sensitive comparison. If two accounts share a username,
            // the first one in enumeration order wins.
            return AllAccounts.Values.Where(x => x.Username == username).FirstOrNothing();
        }

        internal ICollection<AccountInfo> ListAllAccounts() {
            // Returns the values of a snapshot copy, so callers can iterate while accounts change.
            return AllAccounts.Values;
        }

        internal void RemoveAccount(string username) {
            // Indexing an ILookup with a missing key gives an empty sequence, so an unknown
            // username does nothing. If several ids share the name, only the first is removed.
            foreach ( var accountId in UsernameAccountMap[username].FirstOrNothing() ) {
                RemoveAccount(accountId, username);
                WelmeVio.BA.WebServices.Security.RdpPermissionManager.Instance.RemoveAccount(accountId);
            }
        }

        internal void RemoveAccount(Id<AccountInfo> accountId, string username) {
            // The name is needed to drop the authentication entry. When the caller passes blank,
            // the stored account's username is used instead; AddSuperUserAccount relies on this by
            // passing string.Empty.
            string usernameToRemove = username;
            if (StringHelper.IsNullOrWhiteSpace(username)) {
                foreach ( var accountInfo in UserAccounts.Value.Lookup(accountId) ) {
                    usernameToRemove = accountInfo.Username;
                }
            }
            // RDP permissions are dropped before the account leaves the map, then the account is
            // removed from authentication if appHost exists, then the username index is rebuilt
            // and the change saved.
            WelmeVio.BA.WebServices.Security.RdpPermissionManager.Instance.RemoveAccount(accountId);
            // The value returned by Modify, the removed entry if any, is disposed.
            UserAccounts.Modify(dict => dict.LookupAndRemove(accountId)).Dispose();
            if (!StringHelper.IsNullOrWhiteSpace(usernameToRemove) && appHost != null)
                appHost.RemoveAuth(usernameToRemove);
            RefreshUsernameAccountMap();
            SaveAsync(true);
        }

        internal Maybe<AccountInfo> ResetAccountPassword(string emailAddress) {
            // Matches the address case-insensitively using the current culture. Only the first
            // matching account gets a reset id; an unknown address returns Nothing without
            // logging.
            foreach (var accountInfo in ListAllAccounts().Where(x => StringHelper.EqualWithCurrentCultureIgnoringCase(emailAddress, x.Email)).FirstOrNothing()) {
                UserAccounts.Modify(dict => dict.ModifyValue(accountInfo.Id, ai => {
                                                                                // RequestPasswordResetId returns a new record, which
                                                                                // the lambda stores back through ModifyValue. Save
                                                                                // and logging happen inside the update.
                                                                                ai = ai.RequestPasswordResetId();
                                                                                SaveAsync(true);
                                                                                EventLog.LogEvent(EventLevel.Info, "WebService", string.Format("Password reset request acknowledged for {0}",emailAddress));
                                                                                return ai;
                                                                            }));
                // Read back after Modify so that the caller receives the record carrying the new
                // reset id, not the earlier snapshot.
                return UserAccounts.Value.Lookup(accountInfo.Id);
            }
            return Maybe<AccountInfo>.Nothing;
        }

        internal Maybe<AccountInfo> SetNewPassword(string passwordResetId, string newPassword) {
            // A blank id is refused up front, so accounts whose PasswordResetId is empty can never
            // be matched by blank input.
            if (string.IsNullOrWhiteSpace(passwordResetId)) {
                return Maybe<AccountInfo>.Nothing;
            }
            foreach ( var accountInfo in ListAllAccounts().Where(x => passwordResetId == x.PasswordResetId).FirstOrNothing() ) {
                // A reset expires one day after it was requested: a request made 25 hours ago
                // gives expired = true, while one made 23 hours ago does not.
                bool expired = accountInfo.PasswordResetDateTime.AddDays(1) < DateTimeEx.Now;
                UserAccounts.Modify(dict => dict.ModifyValue(accountInfo.Id,
                                                                ai => {
                                                                    // An expired request leaves the password unchanged,
                                                                    // but the request is still cleared below and the
                                                                    // account is still returned. Callers cannot tell an
                                                                    // expired reset from a successful one by the return
                                                                    // value alone.
                                                                    if (!expired) {
                                                                        ai = ai.UpdatePassword(new AccountRequest {
                                                                            Password = newPassword
                                                                        });
                                                                        if (appHost != null) {
                                                                            // The authentication store gets the new plain
                                                                            // password under the account's current username,
                                                                            // alongside the stored record.
                                                                            appHost.UpdateAuth(ai.Username, newPassword);
                                                                        }
                                                                        EventLog.LogEvent(EventLevel.Info, "WebService", string.Format("Password changed for {0}",ai.Email));
                                                                    }

                                                                    // Runs on both paths, so each reset id can be used
                                                                    // only once, whether or not it has expired.
                                                                    ai = ai.RemovePasswordResetRequest();
                                                                    SaveAsync(true);
                                                                    EventLog.LogEvent(EventLevel.Info, "WebService", string.Format("Password reset request removed for {0}", ai.Email));
                                                                    return ai;
                                                                }));
                return UserAccounts.Value.Lookup(accountInfo.Id);
            }
            return Maybe<AccountInfo>.Nothing;
        }

        internal Maybe<AccountInfo> UpdateAccount(AccountRequest request) {
            Id<AccountInfo> accountId = Id<AccountInfo>.FromGuid(request.AccountId);
            // If the request's id is not stored and a username is given, the first account with
            // that username is used instead. Requests can therefore target an account by name
            // alone.
            if (!UserAccounts.Value.ContainsKey(accountId) && !StringHelper.IsNullOrWhiteSpace(request.Username)) {
                foreach (var accId in UsernameAccountMap[request.Username].FirstOrNothing()) {
                    accountId = accId;
                }
            }

            // A blank email is passed on as Nothing rather than as an empty string.
            var newEmail = string.IsNullOrWhiteSpace(request.Email) ? Maybe<string>.Nothing : Maybe<string>.Just(request.Email);

            UserAccounts.Modify(dict => dict.ModifyValue(accountId, accountInfo => {
                                                                        // Compared with the stored password before any
                                                                        // update. A null request password never counts as a
                                                                        // change.
                                                                        bool passwordChanged = request.Password != null && request.Password != accountInfo.Password;
                                                                        // A non-null OldPassword marks a self-service
                                                                        // change: only password and email are passed on and
                                                                        // the username is left as Nothing. OldPassword
                                                                        // itself is not compared with the stored password
                                                                        // here.
                                                                        if (request.OldPassword != null) {
                                                                            // User changed his own password
                                                                            Maybe<string> newPassword = Maybe<string>.Nothing;
                                                                            if (passwordChanged) {
                                                                                newPassword = Maybe<string>.Just(request.Password);
                                                                            }
                                                                            accountInfo = accountInfo.UpdateAccountCredentials(Maybe<string>.Nothing, newPassword, newEmail);
                                                                        } else {
                                                                            // Admin is changing another user's account
                                                                            var oldUsername = accountInfo.Username;
                                                                            // The administrator path copies the whole request
                                                                            // into the account.
                                                                            accountInfo = accountInfo.UpdateAccountInfo(request);
                                                                            // A rename replaces the authentication entry: the
                                                                            // old name is removed and the new one added. Roles
                                                                            // fall back to a single "User" role when the account
                                                                            // has none.
                                                                            if (oldUsername != request.Username) {
                                                                                if (appHost != null) {
                                                                                    appHost.RemoveAuth(oldUsername);
                                                                                    appHost.AddAuth(accountInfo.Username, accountInfo.Password, (accountInfo.Roles ?? new[] { "User" }).ToList());
                                                                                }
                                                                            }
                                                                        }
                                                                        if (passwordChanged && appHost != null) {
                                                                            // Uses request.Username, which on the self-service
                                                                            // path can differ from the stored name if the
                                                                            // request carried a different one.
                                                                            appHost.UpdateAuth(request.Username, request.Password);
                                                                        }
                                                                        SaveAsync(true);
                                                                        return accountInfo;
                                                                    }));
            // Rebuilt after Modify because the administrator path may have changed the username.
            RefreshUsernameAccountMap();
            return UserAccounts.Value.Lookup(accountId);
        }

        private void AddSuperUserAccount(string username, string password, string email) {
            // Builds the new superuser before touching the map, then deletes every existing
            // superuser. At most one superuser is left afterwards.
            AccountInfo accountInfo = AccountInfo.CreateSuperuser(username, password, "Super user", email);

            foreach ( var accountId in AllAccounts.Where(x => x.Value.IsSuperuser).Select(x => x.Value.Id) ) {
                // Passing an empty username makes RemoveAccount read the stored name, so the old
                // superuser's authentication entry is removed too.
                RemoveAccount(accountId, string.Empty);
            }
            AddAccount(accountInfo);
        }

        private Maybe<AccountInfo> SuperuserAccount {
            get {
                // First superuser found in a snapshot; Nothing when no account has the flag.
                return AllAccounts.Where(x => x.Value.IsSuperuser).FirstOrNothing().Select(x => x.Value);
            }
        }

        private void UpdateSuperuserAccount(Maybe<string> newUsername, Maybe<string> newPassword, Maybe<string> newEmail) {
            // With no superuser yet, a blank one is created first. Setting Username, Password or
            // Email therefore always leaves exactly one superuser.
            if (!SuperuserAccount.HasValue)
                AddSuperUserAccount("","","");
            if (SuperuserAccount.HasValue) {
                foreach ( var superuserAccountId in AllAccounts.Where(x => x.Value.IsSuperuser).FirstOrNothing().Select(x => x.Value.Id) ) {
                    UserAccounts.Modify(dict => dict.LookupAndModify(superuserAccountId, accountInfo => {
                                                                        string oldPassword = accountInfo.Password;
                                                                        string oldUsername = accountInfo.Username;
                                                                        accountInfo = accountInfo.UpdateAccountCredentials(newUsername, newPassword, newEmail);
                                                                        // Maybe.Where drops Nothing and unchanged values, so
                                                                        // the loop body runs only for a real rename.
                                                                        // Renaming to the current name leaves authentication
                                                                        // alone.
                                                                        foreach (var username in newUsername.Where(x => x != oldUsername)) {
                                                                            if (appHost != null) {
                                                                                appHost.RemoveAuth(oldUsername);
                                                                                appHost.AddAuth(accountInfo.Username, accountInfo.Password, accountInfo.Roles.ToList());
                                                                            }
                                                                        }
                                                                        // Same filter for the password: authentication is
                                                                        // updated only when a new, different password was
                                                                        // given, and the update goes under the possibly
                                                                        // renamed username.
                                                                        foreach (var password in newPassword.Where(x => x != oldPassword)) {
                                                                            if (appHost != null) {
                                                                                appHost.UpdateAuth(accountInfo.Username, password);
                                                                            }
                                                                        }
                                                                        // Saves even when nothing changed, for example when
                                                                        // the same username is assigned again.
                                                                        SaveAsync(true);
                                                                        return accountInfo;
                                                                    }));
                    RefreshUsernameAccountMap();
                }
            }
        }

        public override string Username {
            get {
                // The loop returns on the first superuser, so the getter gives an empty string
                // when no superuser exists.
                foreach ( var accountInfo in SuperuserAccount) {
                    return accountInfo.Username;
                }
                return string.Empty;
            }
            // Every setter below goes through UpdateSuperuserAccount with only its own field set,
            // so assigning Password and then Username does two separate updates and two saves.
            set { UpdateSuperuserAccount(Maybe<string>.Just(value), Maybe<string>.Nothing, Maybe<string>.Nothing); }
        }

        public override string Password {
            get {
                foreach ( var accountInfo in SuperuserAccount ) {
                    return accountInfo.Password;
                }
                return string.Empty;
            }
            set { UpdateSuperuserAccount(Maybe<string>.Nothing, Maybe<string>.Just(value), Maybe<string>.Nothing); }
        }

        public override string Email {
            get {
                foreach ( var accountInfo in SuperuserAccount ) {
                    return accountInfo.Email;
                }
                return string.Empty;
            }
            set { UpdateSuperuserAccount(Maybe<string>.Nothing, Maybe<string>.Nothing, Maybe<string>.Just(value)); }
        }

        #endregion

        public AsyncRestClient GetInternalClient() {
            // Always plain http on the loopback address and the internal port, authenticating as
            // the current superuser. Registration calls use it to reach this node's own tunnel
            // API.
            return new AsyncRestClient(string.Format("http://{0}:{1}", IPAddress.Loopback, InternalHttpPort), MachineId, Username, Password);
        }

        public void AddRemoteConsole(RemoteConsoleInfo info) {
            // Entries are keyed by process id, so each process has at most one tracked console.
            remoteConsolesDict.Modify(dict => dict.Add(info.ProcessId, info));
            SaveAsync(true);
        }

        public void RemoveRemoteConsole(RemoteConsoleInfo info) {
            // Consoles that are not tracked are ignored without killing anything.
            if ( !remoteConsolesDict.Value.ContainsKey(info.ProcessId) ) {
                return;
            }
            // The entry is dropped only when Kill reports success. A console that could not be
            // killed stays tracked for RemoveOldRemoteConsoles to try later.
            if ( info.Kill() ) {
                remoteConsolesDict.Modify(dict => dict.Remove(info.ProcessId));
                SaveAsync(true);
            }
        }

        public Maybe<RemoteConsoleInfo> LookupRemoteConsole(int processId) {
            // Looks up by process id in the current map.
            return remoteConsolesDict.Value.Lookup(processId);
        }

        #region Machines
        public void AddMachine(MachineInfo info) {
            // The local node is never stored in the approved map; lookups for it are answered by
            // the MachineInfo property.
            if ( info.MachineId.Get.IsThisMachine() ) {
                return;
            }
            Machines.Modify(dict => dict.Add(info.MachineId, info));
            // Drops any pending entry with the same id, so after this call the machine sits only
            // in the approved map.
            ProvisionalMachines.Modify(dict => dict.LookupAndRemove(info.MachineId));
            LogMachines();
            SaveAsync(true);
        }

        // Add a machine outside the routing network, in which case it is added to the provisional list
        public void AddProvisionalMachine(MachineInfo info) {
            // Logs every attempt, including those refused below, so discovery traffic can be
            // traced.
            EventLog.AlternateLog("WebService", string.Format("AddProvisionalMachine {0} ({1})",info.MachineName, info.MachineId));
            if ( info.MachineId.Get.IsThisMachine() ) {
                return;
            }
            // Only approved machines block the add; HasMachine does not look at the provisional
            // map.
            if (HasMachine(info.MachineId)) {
                EventLog.AlternateLog("WebService", string.Format("Machine {0} ({1}) is already in the list - Don't add!", info.MachineName, info.MachineId));
                return;
            }
            ProvisionalMachines.Modify(dict => dict.Add(info.MachineId, info));
            LogMachines();
            SaveAsync(true);
        }

        public void LogMachines() {
            EventLog.AlternateLog("WebService", "Log ProvisionalMachines:");
            // The counter is captured by both lambdas and reset to zero between the lists, so each
            // list is numbered from 1.
            int i = 0;
            ProvisionalMachines.Value.Values.ForAll(m => {
                                                        EventLog.AlternateLog("WebService", string.Format("{0}. {1} ({2}) {3}",++i , m.MachineName, m.MachineId, m.MachineStatus));
                                                    });
            EventLog.AlternateLog("WebService", "Log Machines:");
            i = 0;
            Machines.Value.Values.ForAll(m => {
                                                 EventLog.AlternateLog("WebService", string.Format("{0}. {1} ({2}) {3}", ++i, m.MachineName, m.MachineId, m.MachineStatus));
                                             });
        }

        public bool ApproveProvisionalMachine(MachineId machineId) {
            EventLog.AlternateLog("WebService", string.Format("ApproveProvisionalMachine {0}",machineId));
            // Removes the entry from the provisional map; the body runs once when the id was
            // pending and not at all otherwise.
            foreach ( var info in ProvisionalMachines.Modify(m => m.LookupAndRemove(machineId)) ) {
                // Stamps the approval time in UTC so the first ping sends a current LastModified.
                var i = info.LastModified.Set(DateTime.UtcNow);

                // Register with the machine, so that the siteController is advertised to it also, in case it is on a network which the machine cannot 'hear' the adverts for
                if ( IsSiteController ) {
                    // The PUT is fired without waiting for it or checking its result.
                    i.GetRestClient().Put<TunnelResponse>( "/tunnels/current", new Tunnel() {ProvisionalMachine = false});
                }
                // AddMachine also saves, so the approved entry is persisted before the ping.
                AddMachine(i);
                try {
                    // Waits for the first ping so the new machine's LastModified is current before
                    // true is returned. The empty catch keeps a failed ping from undoing the
                    // approval.
                    PingMachine(i).IgnoreExceptions().Wait();
                } catch {
                }
                LogMachines();                 
                return true;
            }
            return false;
        }

        public bool RejectProvisionalMachine(MachineId machineId) {
            // Removes the pending entry and disposes its tunnel value. Rejecting an unknown id
            // returns false without saving.
            foreach ( var info in ProvisionalMachines.Modify(m => m.LookupAndRemove(machineId)) ) {
                info.Tunnel.Get.Dispose();
                SaveAsync(true);
                return true;
            }
            return false;
        }

        public bool IsTrustedCert(string cert) {
            // Exact, case-sensitive string match against the stored certificate strings.
            return TrustedCerts.Value.Contains(cert);
        }

        public void AddTrustedCert(string cert) {
            // The check first keeps the list free of duplicates. The Modify lambda changes the
            // list in place and hands back the same instance.
            if ( !IsTrustedCert(cert) ) {
                TrustedCerts.Modify(certs => {
                    certs.Add(cert);
                    return certs;
                });
                SaveAsync(true);
            }
        }

        public void RemoveTrustedCert(string cert) {
            // Removes only the first occurrence, which is the only one given the duplicate check
            // in AddTrustedCert.
            if ( IsTrustedCert(cert) ) {
                TrustedCerts.Modify(certs => {
                    certs.Remove(cert);
                    return certs;
                });
                SaveAsync(true);
            }
        }

        /// <summary>
        /// Array form written by Save and read when TrustedCerts is rebuilt on load.
        /// </summary>
        [Setting]
        string[] trustedCerts;
        [NonSerialized, NonSetting]
        AMRef<List<string>> TrustedCerts;

        // Updates the machine using the data in info. But preserves more important data like machine status, etc.
        public Maybe<MachineInfo> UpdateMachine(MachineInfo info) {
            try {
                // For the local node only the comment is applied; every other field in info is
                // ignored and a freshly built MachineInfo is returned.
                if ( info.MachineId.Get.IsThisMachine() ) {
                    Comment = info.Comment;
                    return MachineInfo;
                }
                if ( HasMachine(info.MachineId) ) {
                    // MergeUpdate combines the stored record with the incoming one. An approved id
                    // takes this branch even if the same id were also pending.
                    Machines.Modify(
                        m => m.ModifyValue(info.MachineId, oldInfo => oldInfo.MergeUpdate(info)));
                    return Machines.Value.Lookup(info.MachineId);
                }
                if ( IsProvisionalMachine(info.MachineId) ) {
                    ProvisionalMachines.Modify(
                        m => m.ModifyValue(info.MachineId, oldInfo => oldInfo.MergeUpdate(info)));
                    return ProvisionalMachines.Value.Lookup(info.MachineId);
                }
                // Unknown ids are not added; they return Nothing.
                return Maybe<MachineInfo>.Nothing;
            } finally {
                // The finally block saves on every path, including the local-node, unknown-id and
                // exception cases.
                SaveAsync(true);
            }
        }

        public void RemoveMachine(MachineId machineId) {
            // The tunnel is disposed before removal so that no open tunnel is left without an
            // owner. Only the approved map is touched; a pending entry with the same id stays.
            foreach ( var info in LookupMachine(machineId) ) {
                info.Tunnel.Get.Dispose();
            }
            Machines.Modify(m => m.Remove(machineId));
            SaveAsync(true);
        }
        // Machine management
        public Maybe<MachineInfo> LookupMachine(MachineId machineId) {
            // The local node is answered from the built MachineInfo, which is Nothing on a
            // standalone node.
            if ( machineId.IsThisMachine() ) {
                return MachineInfo;
            }
            return Machines.Value.Lookup(machineId);
        }

        public Maybe<MachineInfo> LookupProvisionalMachine(MachineId machineId) {
            // The local id also resolves here, so IsProvisionalMachine reports true for this
            // machine whenever the node is not standalone.
            if ( machineId.IsThisMachine() ) {
                return MachineInfo;
            }
            return ProvisionalMachines.Value.Lookup(machineId);
        }

        public Maybe<MachineInfo> LookupMachineOrProvisionalMachine(MachineId machineId) {
            // Approved entries take precedence; the provisional map is consulted only when the
            // approved lookup is empty.
            return LookupMachine(machineId).MPlus(LookupProvisionalMachine(machineId));
        }

        public bool HasMachine(MachineId machineId) {
            return !LookupMachine(machineId).IsEmpty;
        }

        public bool IsProvisionalMachine(MachineId machineId) {
            return !LookupProvisionalMachine(machineId).IsEmpty;
        }

        public Maybe<Tup> LookupMachineForWAN(MachineId machineId) { // This is used to find the wan info of the boss of machine on these nodes not this node
            if ( machineId.IsThisMachine() ) {
                return MachineInfo.SelectMany(mi => SiteInfo, (mi, si) => Tuple.Create(mi, si));
            }
            // Three chained lookups: machine to site id in the routing table, site id to stored
            // site, then the machine inside that site's cached list. Any missing step makes the
            // result Nothing.
            return from siteId in RoutingTable.Value.Lookup(machineId)
                   from siteInfo in Sites.Value.Lookup(siteId)
                   from machineInfo in siteInfo.LookupMachineInfo(machineId)
                   select Tuple.Create(machineInfo, siteInfo);
        }

        // searches for machine
        public Maybe<Tup> LookupMachineForAnywhere(MachineId machineId) {
            Maybe<MachineInfo> localMachine = LookupMachine(machineId);
            // A local hit is paired with this node's SiteInfo.
            Maybe<Tup> localMatch = localMachine.SelectMany(mi => SiteInfo, (mi, si) => Tuple.Create(mi, si));
            // The WAN lookup sits inside a lambda, so it is evaluated only when the local match is
            // empty.
            return (localMatch + (() => LookupMachineForWAN(machineId)));
        }
        #endregion

        #region Site management
        // Site management
        public void AddSite(SiteInfo info) {
            // A site whose machine is this node is ignored, so the node never routes to itself.
            if ( info.MachineId.Get.IsThisMachine() ) {
                return;
            }
            // Replaces any previous entry for the id and disposes the value returned by Modify.
            Sites.Modify(m => m.LookupAndReplace(info.SiteId, info)).Dispose();
            // Only this site's routing entries are refreshed here, unlike RemoveSite, which
            // rebuilds the whole table.
            RoutingTable.Modify(m => m.RefreshSite(info));
            SaveAsync(true);
        }

        public Maybe<SiteInfo> UpdateSite(SiteInfo info) {
            try {
                SiteId siteId = info.SiteId;
                // For the local site only the comment and site name are taken from info.
                if ( siteId.IsThisSite() ) {
                    Comment = info.Comment;
                    SiteName = info.SiteName;
                    return SiteInfo;
                }
  
                // Merges into the stored entry. The ping that follows is started but not awaited,
                // so the returned site may not yet reflect its results.
                Sites.Modify(m => m.ModifyValue(info.SiteId, oldInfo => oldInfo.MergeUpdate(info)));  
                // run a check on site
                Maybe<SiteInfo> site = Sites.Value.Lookup(info.SiteId);
                foreach (var s in site)
                {
                    PingSite(s);
                }
                return site;
            } finally {
                // Saves on every path, including the local-site case.
                SaveAsync(true);
            }
        }

        public void RemoveSite(SiteId siteId) {
            RemoveSite(siteId, false);
        }

        public void RemoveSite(SiteId siteId, bool includeProvisional) {
            // Disposes the removed entry, if there was one.
            Sites.Modify(m => m.LookupAndRemove(siteId)).Dispose();
            if (includeProvisional) {
                ProvisionalSites.Modify(m => m.LookupAndRemove(siteId)).Dispose();
            }
            // The whole routing table is rebuilt on a background task, since entries pointing at
            // the removed site cannot be dropped one by one here. Any exception from that task is
            // ignored.
            Task.Factory.StartNew(RebuildRoutingTable).IgnoreExceptions();
            SaveAsync(true);
        }

        public Maybe<SiteInfo> LookupSite(SiteId siteId) {
            return LookupSite(siteId, false);
        }

        public Maybe<SiteInfo> LookupSite(SiteId siteId, bool includeProvisional) {
            // The local site is answered from the built SiteInfo, so this lookup succeeds for it
            // even though HasSite reports false.
            if ( siteId.IsThisSite() ) {
                return SiteInfo;
            }
            var site = Sites.Value.Lookup(siteId);
            // Provisional sites are consulted only when asked and when no approved site matched.
            if ( includeProvisional && site.IsEmpty ) {
                return ProvisionalSites.Value.Lookup(siteId);
            }
            return site;
        }

        protected bool IsProvisionalSite(SiteId siteId) {
            return !ProvisionalSites.Value.Lookup(siteId).IsEmpty;
        }

        public bool HasSite(SiteId siteId, bool includeProvisional) {
            // Checks the stored maps only, so the local site id gives false here.
            return !Sites.Value.Lookup(siteId).IsEmpty || 
                  (includeProvisional && IsProvisionalSite(siteId));
            
        }
        #endregion

        // Tunnel management

        internal void UpdateSiteTunnel(SiteId siteId, Maybe<TcpTunnelSenderReceiver> tunnel) {
            ( HasSite(siteId, false) ? Sites : ProvisionalSites ).Modify(
                m => Store.ComposeM(m.At(siteId), new Lens<SiteInfo, Maybe<TcpTunnelSenderReceiver>>(s => s.Tunnel))
                    .Modify(oldTunnel => {
                        // Targets the Tunnel field of the site under siteId through a lens. An id
                        // not in the approved map is looked up in the provisional map. Any
                        // previous tunnel is disposed before the new one is stored, so only one
                        // tunnel per site stays open.
                        foreach (var t in oldTunnel.Flatten()) {
                            t.Dispose();
                        }
                        // The new tunnel is wrapped in one more Maybe to fit the lens's value
                        // type; passing Nothing clears the slot.
                        return (Maybe<Maybe<TcpTunnelSenderReceiver>>)tunnel;
                    }));
        }

        /// <summary>
        /// Same replace-and-dispose rule for machines. The map is chosen by getMachineMap, so ids
        /// not in the approved map go to the provisional map.
        /// </summary>
        internal void UpdateMachineTunnel(MachineId machineId, Maybe<TcpTunnelSenderReceiver> tunnel) {
            ( getMachineMap(machineId) ).Modify(
                m => Store.ComposeM(m.At(machineId), new Lens<MachineInfo, Maybe<TcpTunnelSenderReceiver>>(o => o.Tunnel))
                    .Modify(oldTunnel => {
                        foreach (var t in oldTunnel.Flatten()) {
                            t.Dispose();
                        }
                        return (Maybe<Maybe<TcpTunnelSenderReceiver>>)tunnel;
                    }));
        }

        internal void AddTunnel(TunnelInfo tunnelInfo) {
            // Tunnel bookkeeping lives in tunnelManager; these wrappers add a save after each
            // change.
            tunnelManager.AddTunnel(tunnelInfo);
            SaveAsync(true);
        }

        internal void ReplaceTunnel(TunnelInfo oldTunnelInfo, TunnelInfo newTunnelInfo) {
            // Swaps one stored tunnel description for another, then saves. The calls to this
            // method update a tunnel's provisional flag.
            tunnelManager.ReplaceTunnel(oldTunnelInfo, newTunnelInfo);
            SaveAsync(true);
        }

        internal void RemoveTunnel(TunnelInfo tunnelInfo) {
            tunnelManager.RemoveTunnel(tunnelInfo);
            SaveAsync(true);
        }

        internal IEnumerable<TunnelInfo> ListTunnels() {
            // ListTunnels and ListAllTunnels forward to the manager's two listing methods.
            return tunnelManager.ListTunnels();
        }

        internal IEnumerable<TunnelInfo> ListAllTunnels() {
            return tunnelManager.ListAllTunnels();
        }

        internal Maybe<TunnelInfo> LookupTunnelInfo(TunnelInfo tunnelInfo) {
            return tunnelManager.LookupTunnelInfo(tunnelInfo);
        }

        internal Maybe<TunnelInfo> LookupTunnelFromEndPoint(IPEndPoint endPoint) {
            // Finds the tunnel whose endpoint matches the remote address.
            return tunnelManager.LookupEndPoint(endPoint);
        }

        /// <summary>
        /// Merges a REST reply's status data into a machine record and returns the new record. Each
        /// optional field in args that is present overwrites the matching field; absent ones leave
        /// it alone.
        /// </summary>
        private MachineInfo handleWebRequestStatus(MachineInfo machineInfo, AsyncRestClient.RequestMachineStatusEventArgs args) {
            // Get the machine's busy status (install / backup)
            if ( args.Status != MachineStatus.Ok ) {
                // For the four connectivity failures, the last remote-install progress for this
                // machine decides the status. A machine that is busy installing is then not shown
                // as simply unreachable.
                if ( args.Status == MachineStatus.ConnectFailure ||
                     args.Status == MachineStatus.TunnelNotConnected ||
                     args.Status == MachineStatus.Unreachable ||
                     args.Status == MachineStatus.OtherWebException ) {
                    // Some places this is called, it's too sensitive
                    // This only happens if the BAMM couldn't ping the Machine at the machine end, which it does all the time, anyway
                    var lastStatus = AsynchronousRoutableRestServiceBase<RemoteMachineInstallation, RemoteMachineInstallationResponse, InstallProgress>.GetLastStatusForMachine((string)machineInfo.MachineId.Get);
                    var status = lastStatus.Status;
                    var timestamp = lastStatus.TimeStamp;
                    {
                        // Example: a ConnectFailure while the install is Started or Running
                        // becomes UpgradeInProgress.
                        if ( status == AsyncProgressState.Started || status == AsyncProgressState.Running ) {
                            machineInfo = machineInfo.MachineStatus.Set(MachineStatus.UpgradeInProgress);
                        } else if ( status == AsyncProgressState.Failed ) {
                            // A machine never contacted counts as contacted at DateTime.MinValue,
                            // so any failed install timestamp is recent enough.
                            var lastContacted = machineInfo.LastContacted.Get.HasValue ? machineInfo.LastContacted.Get.Value : DateTime.MinValue;
                            // A failure older than the last contact leaves the status unchanged,
                            // neither UpgradeFailed nor the connectivity error.
                            if ( timestamp >= lastContacted ) {
                                // Don't act on outdated statuses. maybe we heard back from the machine after the install failed, and since restarted, for instance
                                machineInfo = machineInfo.MachineStatus.Set(MachineStatus.UpgradeFailed);
                            }
                        } else {
                            // With no install running or failed, the connectivity error itself is
                            // stored.
                            machineInfo = machineInfo.MachineStatus.Set(args.Status);
                        }
                    }
                } else {
                    // Other non-Ok statuses are stored as reported.
                    machineInfo = machineInfo.MachineStatus.Set(args.Status);
                }
            }           

            // Get the BARC status
            foreach ( var rcStatus in args.RcStatus ) {
                machineInfo = machineInfo.RemoteConsoleEnabled.Set(rcStatus.RemoteConsoleEnabled);
            }

            // Request wants to update the machine name.
            foreach ( var name in args.MachineName ) {
                machineInfo = machineInfo.MachineName.Set(name);
            }

            // Request wants to update the machine offset by a timespan
            foreach ( var offset in args.MachineOffset ) {
                machineInfo = machineInfo.UpdateMachineOffset(offset);
            }

            // Update the number of enabled jobs, such that the mobile statuspage renders correctly
            foreach ( var numEnabledJobs in args.NumEnabledJobs ) {
                machineInfo = machineInfo.NumEnabledJobs.Set(numEnabledJobs);
            }

            // Update the Job summary
            foreach (var jobsStatusSummary in args.JobsStatusSummary)
                machineInfo = machineInfo.JobsStatusSummary.Set(jobsStatusSummary);

            // Update the PrineRex Version
            foreach (var baVersion in args.PrineRexVersion)
                machineInfo = machineInfo.PrineRexVersion.Set(baVersion);
            
            // Update the PrineRex Internal Version (used to identify major upgrades)
            foreach (var baInternalVersion in args.PrineRexInternalVersion)
                machineInfo = machineInfo.PrineRexInternalVersion.Set(baInternalVersion);
            
            // Flow the 'beta' campaign back up to thr WS
            foreach (var betaVersion in args.IsBetaVersion)
                machineInfo = machineInfo.IsBetaVersion.Set(betaVersion);

            // Flow the blocked flag back up to the WS
            foreach (var isBlocked in args.IsBlocked)
                machineInfo = machineInfo.IsBlocked.Set(isBlocked);

            // Flow the 'CSGEnabled' campaign back up to the WS
            foreach (var CSGEnabled in args.CSGEnabled)
                machineInfo = machineInfo.CSGEnabled.Set(CSGEnabled);

            // Flow the edition back up to the WS
            foreach (var softwareEdition in args.SoftwareEdition)
                machineInfo = machineInfo.SoftwareEdition.Set(softwareEdition);

            // The license remaining amount and license type are copied separately; a reply may
            // carry one without the other.
            foreach (var backupCareRemaining in args.BackupCareRemaining)
                machineInfo = machineInfo.BackupCareRemaining.Set(backupCareRemaining);

            foreach (var backupCareRemainingType in args.BackupCareRemainingType)
                machineInfo = machineInfo.BackupCareLicenseType.Set(backupCareRemainingType);

            // The failed certificate arrives in raw form and is converted through MkCertificate
            // before it is stored.
            foreach (var certificate in args.FailedCertificate)
                machineInfo = machineInfo.FailedCertificate.Set(new WelmeVio.BA.WebServices.Api.Certificate(WelmeVio.WebServices.Api.CertificatesService.MkCertificate(certificate)));

            foreach (var isMSP in args.IsMSP)
                machineInfo = machineInfo.IsMSP.Set(isMSP);

            foreach (var lastCheckDate in args.LastCheckDateMSP)
                machineInfo = machineInfo.LastCheckDateMSP.Set(lastCheckDate);

            foreach (var lastCheckSuccessful in args.LastCheckSuccessfulMSP)
                machineInfo = machineInfo.LastCheckSuccessfulMSP.Set(lastCheckSuccessful);

            // Corrected credentials from the reply replace the stored username and password, so
            // later requests use them.
            foreach (var correctedUserName in args.CorrectedUserName)
                machineInfo = machineInfo.UserName.Set(correctedUserName);

            foreach (var correctedPassword in args.CorrectedPassword)
                machineInfo = machineInfo.Password.Set(correctedPassword);
            
            // Returns the updated record; the caller writes it back into the proper map.
            return machineInfo;
        }

        private AMRef<Map<MachineId, MachineInfo>> getMachineMap(MachineId id) {
            // Unknown ids get the provisional map, as do ids that are only pending.
            return HasMachine(id) ? Machines : ProvisionalMachines;
        }

        private AsyncRestClient getRestClient(MachineInfo machineInfo) {
            var restClient = machineInfo.GetRestClient();
            // Each client carries its own status handler, which writes the reply into whichever
            // map holds the machine at that moment and then saves.
            restClient.RequestMachineStatus += args => {
                                                    // Use restClient rather than args.Target, because tunnels continue to work after a disconnect, even if an exception is thrown when disconnected
                                                    getMachineMap(machineInfo.MachineId).Modify(ms => ms.ModifyValue(machineInfo.MachineId, mi => handleWebRequestStatus(mi, args)));
                                                    // Passes false to SaveAsync, unlike the mutators
                                                    // above, which pass true.
                                                    SaveAsync(false);};
            return restClient;
        }

        private AsyncRestClient getRestClientSite(SiteInfo siteInfo) {
            var restClient = siteInfo.GetRestClient();
            restClient.RequestMachineStatus += args => {
                                                    // Use restClient rather than args.Target, because tunnels continue to work after a disconnect, even if an exception is thrown when disconnected
                                                    Sites.Modify(ss => ss.ModifyValue(siteInfo.SiteId, si => si.MachineInfo.Modify(mi => handleWebRequestStatus(mi, args))));
                                                    SaveAsync(false);};
            return restClient;
        }

        private AsyncRestClient getRestClientSiteMachine(SiteInfo siteInfo, MachineId machineId) {
            var restClient = siteInfo.GetRestClient();
            // The handler updates one machine inside a site's cached list and does not save. The
            // nested Maybe values make it a no-op when either the site or the machine is missing.
            restClient.RequestMachineStatus += args => {
                // Use restClient rather than args.Target, because tunnels continue to work after a disconnect, even if an exception is thrown when disconnected
                Sites.Modify(ss => Store.ComposeM(ss.At(siteInfo.SiteId), new Lens<SiteInfo, Maybe<MachineInfo>>(si => si.MachineAt(machineId)))
                    .Modify(mmmi => (Maybe<Maybe<MachineInfo>>)(from mmi in mmmi
                                                                from mi in mmi
                                                                select handleWebRequestStatus(mi, args))));
            };
            return restClient;
        }

        public Maybe<AsyncRestClient> LookupRestClient(MachineId machineId) {
            // A directly approved machine gets a client with the status handler. Otherwise the
            // owning site's client is returned, without a handler, through the lambda fallback.
            return ( from machineInfo in Machines.Value.Lookup(machineId)
                     select getRestClient(machineInfo) ) + (() => LookupRestClientSite(machineId));
        }

        public Maybe<AsyncRestClient> LookupRestClientSite(MachineId machineId) {
            // Routes through the site that the routing table assigns to the machine.
            return from siteId in RoutingTable.Value.Lookup(machineId)
                   from siteInfo in Sites.Value.Lookup(siteId)
                   select siteInfo.GetRestClient();
        }

        public Maybe<AsyncRestClient> GetRestClientThisMachine() {
            // Empty on a standalone node, because MachineInfo is empty there.
            return from mi in MachineInfo select mi.GetRestClient();
        }

        public IEnumerable<MachineInfo> ListMachines(bool includeLocal) {
            IEnumerable<MachineInfo> result = Machines.Value.Values;
            if ( includeLocal ) {
                // The local record is put first when requested and available.
                result = MachineInfo.Concat(result);
            }
            return result;
        }

        public IEnumerable<MachineInfo> ListProvisionalMachines() {
            return ProvisionalMachines.Value.Values;
        }

        public IEnumerable<SiteInfo> ListSites(bool includeLocal) {
            IEnumerable<SiteInfo> result = Sites.Value.Values;
            if ( includeLocal ) {
                // Same for sites: the local SiteInfo comes first when asked for and present.
                result = SiteInfo.Concat(result);
            }
            return result;
        }

        public Task PingMachinesAndSites() {
            // Runs on a background task, also fired hourly by the pinger timer. Every exception is
            // swallowed, so a failure ends the pass quietly.
            return Task.Factory.StartNew(() => {
                                             try {
                                                 Task p1 = PingAllMachines();
                                                 // Sites are pinged first, then the routing table is
                                                 // rebuilt from the refreshed site data, while
                                                 // machines are pinged in parallel.
                                                 Task p2 = PingAllSites().Then(RebuildRoutingTable);
                                                 Task.WaitAll(p1, p2);
                                                 // Remove old provisional machines
                                                 foreach ( var machineInfo in ProvisionalMachines.Value.Select(pm => pm.Value).ToArray() ) {
                                                     // Pending machines with no tunnel after the pings
                                                     // are dropped, and each removal is saved on its own.
                                                     if ( !machineInfo.HasTunnel ) {
                                                         EventLog.AlternateLog("WebService.PingMachinesAndSites", string.Format("Remove unreachable Provisional Machine {0} ({1})", machineInfo.MachineName, machineInfo.MachineId));
                                                         ProvisionalMachines.Modify(m => m.Remove(machineInfo.MachineId));
                                                         SaveAsync(true);
                                                     }
                                                 }
                                             } catch {
                                             }
                                         });
        }

        // Machines
        private Task PingMachine(MachineInfo mi) {
            // Sends the machine's known LastModified; when the reply carries a newer timestamp it
            // is written back through a lens into the map that holds the machine.
            return getRestClient(mi).Ping(mi.LastModified.Get).Then(result => {
                                                                        foreach ( var dt in result ) {
                                                                            getMachineMap(mi.MachineId).Modify(
                                                                                map => Store.ComposeM(map.At(mi.MachineId), new Lens<MachineInfo, DateTime>(m => m.LastModified)).Set(dt));
                                                                        }
                                                                    });
        }

        public Task PingMachine(MachineId machineId) {
            // Approved machines are tried first, then pending ones. An unknown id gets an already
            // completed empty task, never null.
            foreach ( var mi in LookupMachine(machineId) ) {
                return PingMachine(mi);
            }
            foreach ( var mi in LookupProvisionalMachine(machineId) ) {
                return PingMachine(mi);
            }
            return Async.EmptyTask;
        }

        public Task PingAllMachines() {
            // Pings every approved and pending machine on a background task and waits for all of
            // them. Errors are swallowed.
            return Task.Factory.StartNew(() => {
                                             try {
                                                 var tasks = ListMachines(false).Select(mi => PingMachine(mi)).Concat(ListProvisionalMachines().Select(mi => PingMachine(mi)));
                                                 Task.WaitAll(tasks.ToArray());
                                                 tasks.ForAll(t => t.IgnoreExceptions());
                                             } catch {
                                             }
                                         });
        }

        // Sites
        private Task PingSite(SiteInfo siteInfo) {
            // The local site is never pinged over the network; callers that may pass it have to
            // catch this exception.
            if ( siteInfo.SiteId.IsThisSite() ) {
                throw new ApplicationException("Can't ping local site");
            }
            AsyncRestClient client = getRestClientSite(siteInfo);
            // The ping carries the site's cached machine LastModified. The follow-up runs after
            // the ping finishes.
            return client.Ping(siteInfo.MachineLastModified.Get).Then(() => {
                                                                         // The machine-list request can include subsites, so
                                                                         // the client is switched to the long timeout before
                                                                         // making it.
                                                                         client.Timeout = AsyncRestClient.LongTimeout;
                                                                         // Asks the remote site to ping its own machines and
                                                                         // return the lists, subsites included.
                                                                         var task = client.Get<MachinesResponse>("/machines", new WelmeVio.BA.WebServices.Api.Machines() { Ping = true, IncludeSubsites = true }, Maybe<DateTime>.Nothing);
                                                                         task.Then(result => {
                                                                                                  try {
                                                                                                      // Only an OK reply updates the cache; any other
                                                                                                      // status or exception leaves the cached lists as
                                                                                                      // they were.
                                                                                                      if ( result.StatusCode == HttpStatusCode.OK ) {
                                                                                                          foreach ( var mr in result.Response ) {
                                                                                                              // The approved and pending lists are stored in two
                                                                                                              // separate Modify calls.
                                                                                                              Sites.Modify(ss => ss.ModifyValue(siteInfo.SiteId, h => h.UpdateCachedMachineInfos(mr.Machines.MachinesList)));
                                                                                                              Sites.Modify(ss => ss.ModifyValue(siteInfo.SiteId, i => i.UpdateCachedProvisionalMachineInfos(mr.Machines.ProvisionalMachinesList)));
                                                                                                              foreach ( var si in LookupSite(siteInfo.SiteId) ) {
                                                                                                                  // Routing is refreshed from the just-updated entry,
                                                                                                                  // so machines newly reported by the site become
                                                                                                                  // reachable through it.
                                                                                                                  RoutingTable.Modify(r => r.RefreshSite(si));

                                                                                                                  // For each Ok machine with an empty version field,
                                                                                                                  // system info is fetched through a per-machine
                                                                                                                  // client. That client's handler stores the reply's
                                                                                                                  // version data, and the wait is capped at the short
                                                                                                                  // timeout.
                                                                                                                  Task.WaitAll(si.Where(machineInfo => string.IsNullOrEmpty(machineInfo.PrineRexVersion) && machineInfo.MachineStatus == MachineStatus.Ok).Select(machineInfo => new {machineInfo, url = SystemInfoService.Link(machineInfo.MachineId).Uri}).Select(a => new {a, machineClient = getRestClientSiteMachine(siteInfo, a.machineInfo.MachineId)}).Select(a=> a.machineClient.Get<SystemInfoResponse>(a.a.url, Maybe<DateTime>.Nothing).IgnoreExceptions()).ToArray(), AsyncRestClient.ShortTimeout);
                                                                                                                  SaveAsync(true);
                                                                                                              }
                                                                                                          }
                                                                                                      }
                                                                                                  } catch {
                                                                                                  }
                                                                                              }).IgnoreExceptions();
                                                                     });
        }


        public Task PingSite(SiteId siteId) {
            // An unknown site id gives an already completed task. The local site id resolves and
            // reaches the private overload, which throws.
            foreach ( var siteInfo in LookupSite(siteId) ) {
                return PingSite(siteInfo);
            }
            return Async.EmptyTask;
        }

        public Task PingSiteOfMachine(MachineId machineId) {
            // Pings the site that the routing table assigns to the machine; unknown machines get a
            // completed task.
            foreach ( var siteId in RoutingTable.Value.Lookup(machineId) ) {
                return PingSite(siteId);
            }
            return Async.EmptyTask;
        }

        public Task PingAllSites() {
            // Unlike PingAllMachines, a failure here is logged at low severity rather than
            // swallowed without trace.
            return Task.Factory.StartNew(() => {
                                             try {
                                                 var tasks = ListSites(false).Select(si => PingSite(si));
                                                 Task.WaitAll(tasks.ToArray());
                                                 tasks.ForAll(t=>t.IgnoreExceptions());
                                             } catch ( Exception e ) {
                                                 EventLog.LogError(this, ErrorLevel.Low, string.Empty, "PingAllSites", e);
                                             }
                                         });
        }

        public void RebuildRoutingTable() {
            // Replaces the whole table with one built from the approved sites only; provisional
            // sites are not routed.
            RoutingTable.Modify(_ => new RoutingTable(Sites.Value.Values));
        }


        /// <summary>
        /// Intervals for the four timers created in the constructor: remote console sweep every 2
        /// hours, machine and site ping every hour, notification check every minute and version
        /// update every day.
        /// </summary>
        static readonly TimeSpan RemoteConsoleSweeperUpdateInterval = TimeSpan.FromHours(2);
        static readonly TimeSpan PingerUpdateInterval = TimeSpan.FromHours(1);
        static readonly TimeSpan NotificationCheckInterval = TimeSpan.FromMinutes(1);
        static readonly TimeSpan UpdaterInterval = TimeSpan.FromDays(1);

        /// <summary>
        /// Local change stamp for ping data; it starts at construction time and moves when
        /// EnableRemoteConsole changes.
        /// </summary>
        [NonSerialized, NonSetting]
        DateTime pingInfoLastModified = DateTimeEx.UtcNow;

        // Remote Console
        public IEnumerable<RemoteConsoleInfo> ListRemoteConsoles() {
            // Values of the current console map, keyed by process id.
            return remoteConsolesDict.Value.Values;
        }

        public int GetNumberOfRemoteConsolesOpened() {
            // Looks up running processes by a fixed name. None running means 0 without touching
            // the tracked list.
            Process[] processByName = Process.GetProcessesByName("prinerex");
            if ( processByName.Length == 0 ) {
                return 0;
            }
            // Counts running processes whose id matches a tracked console. For example, three such
            // processes running and two of them tracked gives 2.
            return processByName.Join(ListRemoteConsoles(), process => process.Id, (remoteConsoleInfo => remoteConsoleInfo.ProcessId), (process, remoteConsoleInfo) => process).Count();
        }

        /// <summary>
        /// Site-scope notification settings for this node's own site; SiteInfo passes them on.
        /// </summary>
        [Setting]
        EmailNotificationSettings emailNotificationSettings = new EmailNotificationSettings(NotificationScope.site, 0, SiteId.ThisSiteId);

        /// <summary>
        /// Array form of remoteConsolesDict, written by Save and read on load.
        /// </summary>
        [Setting]
        RemoteConsoleInfo[] remoteConsoles;
        /// <summary>
        /// Persisted with its tunnels. After a load its WebService reference is pointed back at
        /// this instance.
        /// </summary>
        [Setting]
        TunnelManager tunnelManager;
        /// <summary>
        /// Run-time map behind the remote-console methods, keyed by process id.
        /// </summary>
        [NonSerialized, NonSetting]
        AMRef<Map<int, RemoteConsoleInfo>> remoteConsolesDict;
        [NonSerialized, NonSetting]
        Timer remoteConsoleSweeper;
        [NonSerialized, NonSetting]
        Timer pinger;
        /// <summary>
        /// Discovery client, taken from the shared SSDPClientForBAMM instance when not already set.
        /// </summary>
        [NonSerialized, NonSetting]
        SSDPClientForBAMM ssdp;
        [NonSerialized, NonSetting]
        Timer notificationChecker;

        [ObsoleteSetting]
        int maximumNumberOfRemoteConsole;
        /// <summary>
        /// Backing field for EnableRemoteConsole; false until a setting or the first-run setup
        /// changes it.
        /// </summary>
        [Setting]
        bool enableRemoteConsole;

        /// <summary>
        /// Empty on purpose: all run-time state is rebuilt in OnDeserialization.
        /// </summary>
        public WebService(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public override void OnDeserialization(object sender) {
            base.OnDeserialization(sender);
            
            // The lock object may be null after deserialization; Save needs it.
            if ( wsSync == null ) {
                wsSync = new object();
            }
            
            if ( accounts != null ) {
                // Each persisted array becomes an id-keyed map inside an AMRef; a missing array
                // gives an empty map.
                UserAccounts = AMRef.Create(new Map<Id<AccountInfo>, AccountInfo>(accounts, acc => acc.Id));
            } else {
                UserAccounts = AMRef.Create(new Map<Id<AccountInfo>, AccountInfo>());
            }
            // The username index is derived data, so it is rebuilt from the freshly loaded
            // accounts.
            RefreshUsernameAccountMap();

            if ( machines != null ) {
                Machines = AMRef.Create(new Map<MachineId, MachineInfo>(machines, info => info.MachineId));
            } else {
                Machines = AMRef.Create(new Map<MachineId, MachineInfo>());
            }
            // Pending machines are never restored on this path; they start empty after every load.
            ProvisionalMachines = AMRef.Create(new Map<MachineId, MachineInfo>());

            if ( sites != null ) {
                Sites = AMRef.Create(new Map<SiteId, SiteInfo>(sites, info => info.SiteId));
            } else {
                Sites = AMRef.Create(new Map<SiteId, SiteInfo>());
            }
            if ( provisionalSites != null ) {
                ProvisionalSites = AMRef.Create(new Map<SiteId, SiteInfo>(provisionalSites, info => info.SiteId));
            } else {
                ProvisionalSites = AMRef.Create(new Map<SiteId, SiteInfo>());
            }
            if ( remoteConsoles != null ) {
                // Null entries in the stored array are skipped so that keying by ProcessId cannot
                // fail.
                remoteConsolesDict = AMRef.Create(new Map<int, RemoteConsoleInfo>(remoteConsoles.Where(info => info != null), info => info.ProcessId));
            } else {
                remoteConsolesDict = AMRef.Create(new Map<int, RemoteConsoleInfo>());
            }
            if (trustedCerts != null) {
                TrustedCerts = AMRef.Create(trustedCerts.ToList());
            } else {
                TrustedCerts = AMRef.Create(new List<string>());
            }
            // Built from the restored approved sites, since the routing table itself is never
            // persisted.
            RoutingTable = AMRef.Create(new RoutingTable(Sites.Value.Values));

            if (tunnelManager == null) {
                // A tunnel manager that came back from storage is reattached to this instance
                // rather than replaced.
                tunnelManager = new TunnelManager(this);
            } else {
                tunnelManager.WebService = this;
            }

            if ( ssdp == null ) {
                ssdp = SSDPClientForBAMM.Instance;
            }


        }
		
		/// <summary>
		/// Synchronized on a static method locks on the type, so two callers cannot both build and
		/// register an instance at once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
        public static WebService CreateInstance() {
            // A multi-site runtime gets the StandaloneWebService subclass, and the new object is
            // registered as the shared instance.
            var result = WelmeVio.RuntimeInfo.IsMultiSite ?
                            new StandaloneWebService() :
                            new WebService();
            SetStaticInstance(result);
            return result;
        }

        public static WebService Instance {
            get {
                // Creates the instance on first use. The as-cast yields null if the registered
                // instance is not a WebService.
                return StaticInstance == null ?
                    CreateInstance() :
                        // Ugly but this is faster
                        (StaticInstance as WebService);
            }
        }

        public static string BASettingsFile {
            get { return RemoteInstallPaths.BASettingsPath; }
        }

        public static bool IsRemoteInstall {
            // A remote install is detected purely by the presence of the install settings file.
            get { return File.Exists(BASettingsFile); }
        }

        public static bool IsRemoteUpgrade {
            // A remote upgrade is detected by any msi file in the temp folder that matches the
            // fixed pattern.
            get { return Directory.EnumerateFiles(Path.GetTempPath(), "PrineRex*.msi").Any(); }
        }

        public static void ClearRemoteUpgradeFiles() {
            foreach ( var file in Directory.EnumerateFiles(Path.GetTempPath(), "PrineRex*.msi") ) {
                // Each deletion failure is logged and the loop continues with the next file.
                try {
                    File.Delete(file);
                } catch ( Exception e ) {
                    EventLog.LogError(ErrorLevel.Medium, "Remote Update", string.Empty, "MSI deleting", e, string.Format("Failed to delete remote update file {0}", file));
                }
            }
        }

        public static void ClearRemoteInstall() {
            // The existence check avoids File.Delete on a path that is already gone.
            if ( File.Exists(BASettingsFile) ) {
                File.Delete(BASettingsFile);
            }
        }

        protected WebService() {
            // UserAccounts has to exist before CheckSettingsUpgrade, because HandleSettingsUpgrade
            // reads SuperuserAccount, which copies UserAccounts.
            if (UserAccounts == null) {
                UserAccounts = AMRef.Create(new Map<Id<AccountInfo>, AccountInfo>());
            }
            LoadSettings();
            CheckSettingsUpgrade();
            // The username index is rebuilt after settings load and upgrade, so it covers any
            // migrated superuser.
            RefreshUsernameAccountMap();

            if ( Machines == null ) {
                Machines = AMRef.Create(new Map<MachineId, MachineInfo>());
            }
            if ( ProvisionalMachines == null ) {
                ProvisionalMachines = AMRef.Create(new Map<MachineId, MachineInfo>());
            }
            if ( Sites == null ) {
                Sites = AMRef.Create(new Map<SiteId, SiteInfo>());
            }
            if ( ProvisionalSites == null ) {
                ProvisionalSites = AMRef.Create(new Map<SiteId, SiteInfo>());
            }
            // Routing is built from whatever sites exist after loading; pending sites are not
            // included.
            RoutingTable = AMRef.Create(new RoutingTable(Sites.Value.Values));
            // Always starts empty here, without the null check used for the other maps.
            remoteConsolesDict = AMRef.Create(new Map<int, RemoteConsoleInfo>());
            if ( TrustedCerts == null ) {
                TrustedCerts = AMRef.Create(new List<string>());
            }

            if ( tunnelManager == null ) {
                tunnelManager = new TunnelManager(this);
            } else {
                tunnelManager.WebService = this;
            }

            if ( ssdp == null ) {
                ssdp = SSDPClientForBAMM.Instance;
            }

            // Receives text from the firewall and RDP helpers through out and ref parameters; it
            // is not read afterwards.
            string dummy = null;
            try {
                EventLog.AlternateLog("WebService start up", string.Format("Checking for settings file '{0}'", BASettingsFile));
                // Loading and then deleting because wanted to maintain compatibility with BAMM 3 which does not do the
                // same Load / Delete approach.
                var settingsStore = BAInstallSettings.Load(BASettingsFile);
                EventLog.AlternateLog("Webservice start up", "Loaded settings - applying");
                // UpdateSettings applies the file's settings and saves them before the firewall
                // step runs.
                UpdateSettings(settingsStore.BACASettings);

                // open firewall if requested
                FlexibleBADaemonProxy.Instance.OpenFirewallForBACA(settingsStore.BACASettings.OpenPortsInWindowsFirewall, settingsStore.BACASettings.Port, IsStandalone, out dummy);

                EventLog.AlternateLog("WebService start up", "Applying BUI settings");
                var preferences = BasicPreferences.GetInstance();

                // Empty strings from the file become null, so preferences keep no empty values.
                preferences.UserName = string.IsNullOrEmpty(settingsStore.BUIUsername) ? null : settingsStore.BUIUsername;
                preferences.UserPassword = string.IsNullOrEmpty(settingsStore.BUIPassword) ? null : settingsStore.BUIPassword;
                preferences.UserDomain = string.IsNullOrEmpty(settingsStore.BUIDomain) ? null : settingsStore.BUIDomain;
                preferences.SaveSettings();

                // Need to join / registerwith site controller
                if ( IsRemoteInstall && !IsSiteController && !string.IsNullOrEmpty(settingsStore.BACASettings.SiteControllerName) ) {
                    // IsRemoteInstall still sees the file here because the deletion happens later,
                    // in finally.
                    RegisterWithSiteController(settingsStore.BACASettings.SiteControllerName);
                }
            }  catch (FileNotFoundException) {
                EventLog.AlternateLog("WebService start up", "No settings file found");
            } catch {
                EventLog.AlternateLog("WebService start up", "Corrupt settings found - ignoring");
            } finally {
                // Standalone nodes keep the file; others delete it whether or not loading worked,
                // and a failed delete is ignored.
                if (!IsStandalone) {
                    EventLog.AlternateLog("WebService start up", "Deleting settings file");
                    try {
                        File.Delete(BASettingsFile);
                    }
                    catch {
                    }
                }
            }

            // First start with no superuser: the password is derived from the installation GUID.
            // Setting Password first creates a blank superuser, which the Username assignment then
            // renames.
            if (!IsStandalone && string.IsNullOrEmpty(Username)) {
                Password = GeneratePasswordFromInstallationID(BasicPreferences.GetInstance().InstallationGuid);
                Username = defaultUsername; // never localized

                // On first run, the firewall ports and remote console follow EnableCentralAdmin.
                OpenPortsInWindowsFirewall = EnableCentralAdmin;
                EnableRemoteConsole = EnableCentralAdmin;
            }

            // Standalone nodes open their own firewall ports; other nodes configure RDP from
            // EnableRemoteConsole. Errors are only logged.
            if ( IsStandalone ) {
                try {
                    new ConfigureFirewallForBACACommand {
                        EnableFirewallExceptions = true,
                        BACAPort = Port,
                        ForMultiSiteManager = true
                    }.ExecuteLocally();
                } catch ( Exception exception ) {
                    EventLog.AlternateLog("BAMM WebService start up", string.Format("Error configuring firewall: {0}", exception.Message));
                }
            } else {
                try {
                    FlexibleBADaemonProxy.Instance.ConfigureRDPRegistry(EnableRemoteConsole, ref dummy);
                } catch (Exception exception) {
                    EventLog.AlternateLog("WebService start up", string.Format("Error configuring RDP registry: {0}", exception.Message));
                }
            }

            // Remove old BA msi shares
            try {
                // The legacy share is removed if present; any failure is silently ignored.
                if (Win32_Share.IsShared(RemoteInstallPaths.LegacyBAInstallerMSIStoreShareName)) {
                    Win32_Share.Delete(RemoteInstallPaths.LegacyBAInstallerMSIStoreShareName);
                }
            } catch {}

            string installerMSIStorePath;
            // Only a site controller keeps an installer share. It creates the directory and share,
            // while other nodes delete the share, and failures are only logged.
            if (IsSiteController) {
                installerMSIStorePath = RemoteInstallPaths.BAInstallerMSIStorePath;
                // ensure share exists
                try {
                    if (!Directory.Exists(installerMSIStorePath))
                        Directory.CreateDirectory(installerMSIStorePath);

                    Win32_Share.Create(installerMSIStorePath, RemoteInstallPaths.BAInstallerMSIStoreShareName, RemoteInstallPaths.BAInstallerMSIStoreShareDescription);

                } catch (Exception e) {
                    EventLog.AlternateLog("WebService - BAMM share creation", string.Format("Failed creating BAMM share {0} with exception: {1}", installerMSIStorePath, e.Message));
                }

            } else {
                // not site controller so ensure share is removed
                try {
                    Win32_Share.Delete(RemoteInstallPaths.BAInstallerMSIStoreShareName);
                } catch (Exception e) {
                    EventLog.AlternateLog("WebService - BAMM share deletion", string.Format("Failed deleting BAMM share {0} with exception: {1}", RemoteInstallPaths.BAInstallerMSIStoreShareName, e.Message));
                }
            }

            // A System.Timers.Timer starts disabled and repeats once enabled, so these timers only
            // begin firing when Start runs.
            remoteConsoleSweeper = new Timer(RemoteConsoleSweeperUpdateInterval.TotalMilliseconds);
            remoteConsoleSweeper.Elapsed += (s, e) => RemoveOldRemoteConsoles();
            pinger = new Timer(PingerUpdateInterval.TotalMilliseconds);
            // Each hourly tick starts a ping pass and ignores its exceptions.
            pinger.Elapsed += (s, e) => PingMachinesAndSites().IgnoreExceptions();
            notificationChecker = new Timer(NotificationCheckInterval.TotalMilliseconds);
            notificationChecker.Elapsed += (s, e) => checkAndSendNotifications();

            // The daily timer refreshes version information through updateVersionInfo.
            updateChecker = new Timer(UpdaterInterval.TotalMilliseconds);
            updateChecker.Elapsed += (s, e) => { updateVersionInfo(); };
        }

        private void RemoveOldRemoteConsoles() {
            try {
                // Saves only when at least one entry was removed.
                bool dirty = false;
                foreach ( var info in remoteConsolesDict.Value.Values ) {
                    // CleanUp returning true means the console entry can be dropped.
                    if ( info.CleanUp() ) {
                        remoteConsolesDict.Modify(m => m.Remove(info.ProcessId));
                        dirty = true;
                    }
                }
                if ( dirty ) {
                    SaveAsync(false);
                }
            } catch {
            }
        }

        /// <summary>
        /// Used upon handling an uninstall to ensure that all remote console windows are closed
        /// </summary>
        public void RemoveAllRemoteConsoles() {
            // Kill results are ignored and the map is cleared regardless, so nothing is tracked
            // after this call.
            foreach ( var remoteConsoleInfo in remoteConsolesDict.Value.Values ) {
                remoteConsoleInfo.Kill();
            }
            remoteConsolesDict.Modify(_ => new Map<int, RemoteConsoleInfo>());
            SaveAsync(true);
        }

        public override void Save() {
            // Copies every map into its persisted array under wsSync, so that concurrent Save
            // calls cannot interleave.
            lock ( wsSync ) {
                machines = Machines.Value.Values.ToArray();
                accounts = UserAccounts.Value.Values.ToArray();
                // Each site saves its own state before the site arrays are captured.
                foreach ( var si in Sites.Value.Values ) {
                    si.Save();
                }
                sites = Sites.Value.Values.ToArray();
                foreach ( var si in ProvisionalSites.Value.Values ) {
                    si.Save();
                }
                // Pending sites are persisted, but pending machines have no array written and are
                // lost on restart.
                provisionalSites = ProvisionalSites.Value.Values.ToArray();
                trustedCerts = TrustedCerts.Value.ToArray();
                remoteConsoles = remoteConsolesDict.Value.Values.ToArray();
                // The tunnel manager saves its own state before base.Save writes the settings.
                tunnelManager.Save();
                base.Save();
            }
        }

        AppHost appHost;
        protected override AppHostBase CreateAppHost() {
            // Keeps a typed reference so the account methods can update authentication; null until
            // this runs.
            appHost = new AppHost();
            return appHost;
        }

        public override bool IsConfigured { get { return true; } }

        /// <summary>
        /// Username given to the superuser on first start; it is not localized.
        /// </summary>
        internal static string defaultUsername = "bammuser";

        [Setting]
        bool upgradedFromBeta = false;

        private void checkForUpgradeFromBeta() {
            // Runs once: the first Start with the flag unset clears every approved machine and
            // saves straight away, so the flag sticks.
            if ( !upgradedFromBeta ) {
                upgradedFromBeta = true;
                Machines.Modify(_ => new Map<MachineId, MachineInfo>());
                Save();
            }
        }

        protected override LocalizedStringGenerator GetLangEnumGenerator() {
            // Adds LangEnum strings after those of the base generator.
            return base.GetLangEnumGenerator().Then(LocalizedStringGenerator.ForType<LangEnum>());
        }

        protected override string GetLangJsName() {
            return "lang.js";
        }

        protected override string GetLibFolder() {
            return "Weblib";
        }

        public override void SetupAdminAccount(string username, string password) {
            // Replaces every existing superuser with a single new one that has an empty email
            // address.
            AddSuperUserAccount(username, password, "");
        }


        [NonSerialized, NonSetting]
        Timer updateChecker;

        public override void Start() {
            // The beta check runs before base.Start, so any cleared machine list is saved before
            // the service runs.
            checkForUpgradeFromBeta();
            base.Start();
            // Stale consoles are swept once at start rather than waiting two hours for the first
            // timer tick.
            RemoveOldRemoteConsoles();
            remoteConsoleSweeper.Enabled = true;
            pinger.Enabled = true;
            notificationChecker.Enabled = true;
            updateChecker.Enabled = true;
            // Only site controllers and standalone nodes accept incoming tunnels; the listener
            // handles tunnel headers and RDP.
            if ( IsSiteController || IsStandalone ) {
                var listener = new TcpTunnelListener(this, new TunnelHeaderProcessor(), new RdpListenerPlugin());
                tunnelListener = listener;
                listener.Start();
            }
            tunnelManager.Start();

            // The first ping pass is started without waiting so that Start returns quickly.
            PingAllMachines();
            updateVersionInfo();

            // Discovery runs only when enabled and never on standalone nodes; site controllers
            // start it in controller mode.
            if ( EnableAutomaticMachineDiscoveryInLAN && !IsStandalone) {
                RunSSDPExchange(true, IsSiteController);
            }
        }

        public override void Stop() {
            // The base service stops first, then the timers are disabled so no tick runs after
            // shutdown.
            base.Stop();
            remoteConsoleSweeper.Enabled = false;
            pinger.Enabled = false;
            notificationChecker.Enabled = false;
            updateChecker.Enabled = false;
            
            RemoveOldRemoteConsoles();
            // Disposes the lazily created prefetcher and clears the field.
            if ( prefetcher != null ) {
                prefetcher.Dispose();
                prefetcher = null;
            }

            if ( !IsStandalone ) {
                // Non-standalone nodes always go through the stop path, which unsubscribes the
                // handlers and stops the client.
                RunSSDPExchange(false, IsSiteController);
            }
            tunnelManager.Stop();
            // Disposes the listener if one was started and resets the field to Nothing.
            foreach ( var listener in tunnelListener ) {
                listener.Dispose();
                tunnelListener = Maybe<TcpTunnelListener>.Nothing;
            }
        }

        private bool RegisterWithSiteController(string hostname) {
            EventLog.AlternateLog("WebService BAMM Registration", string.Format("RegisterWithSiteController called for '{0}'", hostname));
            // Runs in the background and returns true at once, so the return value does not report
            // whether registration worked.
            Task.Factory.StartNew(() => {
                                      // Waits for initialisation because the registration goes
                                      // through this node's own REST API.
                                      WaitForInitialisation();
                                      EventLog.AlternateLog("WebService BAMM Registration", "SC registration task started");

                                      // Describes the controller as a machine-only tunnel target
                                      // that is sent this node's port, credentials and certificate
                                      // thumbprint.
                                      var tunnelInfo = new Tunnel() { Hostname = hostname, Port = Port, UseHttps = UseHttps, Username = Username, Password = Password, SiteName = "", Comment = Comment, MachineOnly = true, ThumbprintToAllow = SslCertThumbprint};
                                      var client = GetInternalClient();
                                      // The link carries the controller's host and port.
                                      var link = string.Format("/tunnels/{0}/{1}", tunnelInfo.Hostname, tunnelInfo.Port);
                                      using ( var response = client.Put<TunnelResponse>(link, tunnelInfo) ) {
                                          var theResponse = response.Result.ToResponseDto<TunnelResponse>();
                                          // Only the outcome is logged; a failure is not retried.
                                          if ( Util.IsErrorResponse(theResponse) ) {
                                              EventLog.AlternateLog("WebService BAMM registration", string.Format("Failed to register with Site Controller on {0}, error: {1}", link, theResponse));
                                          } else {
                                              EventLog.AlternateLog("WebService BAMM registration", string.Format("Registered with Site Controller on {0}", link));
                                          }
                                   }
                                  });
            return true;
        }

        /// <summary>
        /// The explicit interface members forward to the matching inherited properties.
        /// </summary>
        bool ICentralAdminConfigurableSettings.UseHttps {
            get { return UseHttps; }
            set { UseHttps = value; }
        }
        string ICentralAdminConfigurableSettings.HostnameInCertificate {
            get { return HostnameInCertificate; }
            set { HostnameInCertificate = value; }
        }
        string ICentralAdminConfigurableSettings.SslCertThumbprint {
            get { return SslCertThumbprint; }
            set { SslCertThumbprint = value; }
        }
        bool ICentralAdminConfigurableSettings.OpenPortsInWindowsFirewall {
            get { return OpenPortsInWindowsFirewall; }
            set { OpenPortsInWindowsFirewall = value; }
        }

        public void UpdateSettings(ICentralAdminConfigurableSettings settings) {
            // Each setting is copied across. Password and Username each go through
            // UpdateSuperuserAccount, so the superuser is updated twice.
            EnableCentralAdmin = settings.EnableCentralAdmin;
            EnableAutomaticMachineDiscoveryInLAN = settings.EnableAutomaticMachineDiscoveryInLAN;
            EnableRemoteConsole = settings.EnableRemoteConsole;
            Password = settings.Password;
            Port = settings.Port;
            UseHttps = settings.UseHttps;
            HostnameInCertificate = settings.HostnameInCertificate;
            SslCertThumbprint = settings.SslCertThumbprint;
            Username = settings.Username;
            OpenPortsInWindowsFirewall = settings.OpenPortsInWindowsFirewall;
            IsSiteController = settings.IsSiteController;
            Comment = settings.Comment;
            // Saves synchronously, unlike the SaveAsync calls used elsewhere.
            Save();
        }

        public Maybe<FlexibleBADaemonProxy> Proxy {
            // Nothing on standalone nodes, so the job, history and activity services below are
            // empty there too.
            get { return Maybe.When(!IsStandalone, () => FlexibleBADaemonProxy.Instance); }
        }

        public Maybe<IJobService> JobsService {
            get {
                // Each service is a projection of the proxy and empty whenever the proxy is.
                return Proxy.Select(p => (IJobService)p.Jobs);
            }
        }

        public Maybe<BADaemonProxy_BackupHistory> HistoryService {
            get {
                return Proxy.Select(p => p.History);
            }
        }

        public Maybe<BADaemonProxy_ActivityService> ActivityService {
            get {
                return Proxy.Select(p => p.Activities);
            }
        }

        public Maybe<WelmeVio.BA.Poller.JobCache> JobsCache {
            // The three poller caches are likewise unavailable on standalone nodes.
            get { return Maybe.When(!IsStandalone, () => WelmeVio.BA.Poller.JobCache.Instance); }
        }

        public Maybe<WelmeVio.BA.Poller.HistoryCache> HistoryCache {
            get { return Maybe.When(!IsStandalone, () => WelmeVio.BA.Poller.HistoryCache.Instance); }
        }

        public Maybe<WelmeVio.BA.Poller.ActivityCache> ActivityCache {
            get { return Maybe.When(!IsStandalone, () => WelmeVio.BA.Poller.ActivityCache.Instance); }
        }

        [NonSerialized, NonSetting]
        Prefetcher prefetcher = null;
        public Maybe<Prefetcher> Prefetcher {
            get {
                if ( !PrefetcherEnabled ) {
                    return Maybe<Prefetcher>.Nothing;
                }
                if ( prefetcher == null ) {
                    prefetcher = new Prefetcher(2, 100, TimeSpan.FromSeconds(10));
                    prefetcher.Start();
                }
                return prefetcher;
            }
        }

        public bool HasBackupCareTrialOrBetaOrSubscription(bool allowExpired = false) {
            // Forwards to the product manager; allowExpired is passed through unchanged.
            return BAProductManager.GetInstance().HasBackupCareTrialOrBetaOrSubscription(allowExpired);
        }

        public bool IsLicensedOrTrial {
            // Gates notification sending in checkAndSendNotifications.
            get { return BALicenseManager.GetInstance().HasCapability(true, BACapabilities.Standalone); }
        }

        public int GetNumEnabledJobs() {
            // Counts non-suspended jobs; standalone nodes give 0 because JobsCache is empty.
            return JobsCache.Select(j => j.GetJobs()).Flatten().Where(j => !j.Suspended).Count();
        }

        public IDictionary<BackupReportStatus, int> GetJobsStatusSummary() {
            // Indexes non-suspended jobs by key. ToDictionary requires those keys to be distinct.
            var backupJobs =
                (from jc in JobsCache
                 from job in jc.GetJobs()
                 where job != null && !job.Suspended
                 select job
                 ).ToDictionary(job => job.Key);


            // Groups history by job, drops jobs not in the active index and keeps the latest run
            // by start time. Overdue jobs count as CheckingSchedule, and the result is a count per
            // status. Example: job A last succeeded and is on time, job B last failed and is
            // overdue, giving one success and one CheckingSchedule.
            return KeyValuePair.ToDictionary(
                    from hc in HistoryCache
                    from summary in hc.GetSummaries()
                    group summary by summary.JobKey into g
                    from job in backupJobs.Lookup(g.Key)
                    let latest = g.OrderByDescending(s => s.StartDateTime).First()
                    group latest by job.Overdue(latest.StartDateTime) ? BackupReportStatus.CheckingSchedule : latest.Status
                        into g2
                        select KeyValuePair.Create(g2.Key, g2.Count()));
        }

        public DateTime PingInfoLastModified {
            get {
                // The newest of the local change stamp, the history and job cache timestamps
                // converted to UTC, and the product settings validity date; absent values are
                // dropped by Flatten.
                return DateTimeEx.Max(
                new Maybe<DateTime>[] {
                    Maybe.Create(pingInfoLastModified),
                    HistoryCache.Select(hc => hc.TimeStamp.ToUniversalTime()),
                    JobsCache.Select(jc => jc.TimeStamp.ToUniversalTime()),
                    (Maybe<DateTime>)((WelmeVio.Settings.SettingsBase)WelmeVio.Licensing.ProductManager.GetInstance()).SettingsValidityDate
                }.Flatten());        
            }
        }

        public DateTime ThisSiteLastModified {
            get {
                // Adds the change times of the approved and pending machine maps to the ping
                // stamp.
                return System.Linq.Enumerable.Max(new[] { PingInfoLastModified, Machines.Value.LastModified, ProvisionalMachines.Value.LastModified });
            }
        }

        public DateTime AllSitesLastModified {
            get {
                // Extends this site's stamp with both site maps and each approved site's own
                // LastModified; pending sites count only through their map.
                return
                    System.Linq.Enumerable.Max(
                        new[] {
                            ThisSiteLastModified,
                            Sites.Value.LastModified,
                            ProvisionalSites.Value.LastModified
                        }.Concat(Sites.Value.Values.Select(s => s.LastModified)));
            }
        }

        protected override string LogName {
            get { return "baca"; }
        }

        public EmailNotificationSettings GetEmailNotificationSettings(EmailNotifications request) {
            // WAN scope returns the shared WAN settings without looking at the site id.
            if (request.Scope == NotificationScope.wan) {
                return wanEmailNotificationSettings;
            }

            // The local site id resolves to this node's settings through SiteInfo.
            foreach (var siteInfo in LookupSite(WelmeVio.BA.WebServices.SiteId.UnsafeFromString(request.SiteId))) {
                return siteInfo.EmailNotificationSettings.Get;
            }
            // An unknown site yields fresh defaults that are not stored anywhere.
            return new EmailNotificationSettings(NotificationScope.site, 0, SiteId.ThisSiteId);
        }

        public void UpdateEmailNotificationSettings(EmailNotifications notif) {
            if (notif.Scope == NotificationScope.wan) {
                // Update returns a new settings value, which replaces the stored one.
                wanEmailNotificationSettings = wanEmailNotificationSettings.Update(notif);
            } else {
                var siteId = WelmeVio.BA.WebServices.SiteId.UnsafeFromString(notif.SiteId);
                if (siteId.IsThisSite()) {
                    emailNotificationSettings = emailNotificationSettings.Update(notif);
                } else {
                    // Remote site settings are changed inside the approved sites map.
                    Sites.Modify(sm => sm.ModifyValue(siteId, si => si.EmailNotificationSettings.Modify(x => x.Update(notif))));
                }
            }
            SaveAsync(true);
        }

        void updateVersionInfo() {
            VersionInfo.UpdateCurrentAndBAMM();
        }

        /// <summary>
        /// Shared by the parallel site checks so that the method saves once at the end.
        /// </summary>
        volatile bool needToSave = false;
        private void checkAndSendNotifications() {
            // Unlicensed nodes skip every check, WAN and site alike.
            if (!IsLicensedOrTrial) {
                return;
            }

            // Check WAN level, then each site, but don't call save until the end
            needToSave = wanEmailNotificationSettings.CheckAndSendNotifications();
            // Each site, the local one included, is checked on its own task, and any task
            // reporting a change sets the flag.
            var tasks = ListSites(true).Select(si=>new {si, settings = si.EmailNotificationSettings.Get}).Select(a => Task.Factory.StartNew(() => {needToSave = needToSave | a.settings.CheckAndSendNotifications();}));
            try {
                // Failures in site checks are swallowed so one site cannot block the save of the
                // others.
                Task.WaitAll(tasks.ToArray());
            } catch {
            }
            // Save from the WebServices object, rather than each site
            if (needToSave) {
                SaveAsync(false);
            }
        }

        internal static string GeneratePasswordFromInstallationID(string installationID) {
            // Passes the installation id through K2.EncryptAndBase64Encode, so the same id always
            // yields the same password.
            string encrypt = K2.EncryptAndBase64Encode(installationID);
            // Keeps at most 15 characters: a 24-character result is cut to its first 15, while a
            // 10-character one is returned whole.
            return encrypt.Substring(0, Math.Min(15, encrypt.Length));
        }

        public bool IsSiteController { get { return isSiteController; } set { isSiteController = value; } }
        /// <summary>
        /// Persisted flag that decides tunnel listening, installer-share handling, discovery mode
        /// and which discovery events are acted on.
        /// </summary>
        [Setting]
        bool isSiteController;

        /// <summary>
        /// Persisted form of UserAccounts.
        /// </summary>
        [Setting]
        private AccountInfo[] accounts;
        
        /// <summary>
        /// In-memory account map behind AllAccounts and every account method.
        /// </summary>
        [NonSerialized,NonSetting]
        AMRef<Map<Id<AccountInfo>, AccountInfo>> UserAccounts;

        //machines

        [Setting]
        MachineInfo[] machines;

        /// <summary>
        /// Approved machines, persisted as the machines array; the local node is never stored here.
        /// </summary>
        [NonSerialized,NonSetting]
        AMRef<Map<MachineId, MachineInfo>> Machines;

        [ObsoleteSetting]
        MachineInfo[] provisionalMachines;

        /// <summary>
        /// Pending machines; nothing writes them to storage, so they start empty after each
        /// restart.
        /// </summary>
        [NonSerialized,NonSetting]
        AMRef<Map<MachineId, MachineInfo>> ProvisionalMachines;
        [Setting]
        SiteInfo[] sites;

        /// <summary>
        /// Approved sites, persisted as sites, with each site saved first in Save.
        /// </summary>
        [NonSerialized,NonSetting]
        AMRef<Map<SiteId, SiteInfo>> Sites;
        [Setting]
        SiteInfo[] provisionalSites;

        /// <summary>
        /// Pending sites, persisted as provisionalSites; at most 100 are accepted through
        /// AddProvisionalSite.
        /// </summary>
        [NonSerialized,NonSetting]
        AMRef<Map<SiteId, SiteInfo>> ProvisionalSites;

        /// <summary>
        /// Derived machine-to-site index, rebuilt from Sites and never persisted.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        AMRef<RoutingTable> RoutingTable;

        private void IneedToKnowBAmachineRegistrationStatusHandler(object sender, MachineRegisrationStatusEventArgs args) {
            // Only a site controller answers discovery queries about registration status.
            if ( !IsSiteController ) {
                return;
            }
            var machineId = args.Id;
            // A blank id leaves args.Status unchanged.
            if ( string.IsNullOrWhiteSpace(machineId) )
                return;

            // Ids match case-insensitively using the invariant culture; an approved match wins
            // over a pending one.
            var machine = Machines.Value.Any(m => StringHelper.EqualWithInvariantCultureIgnoringCase(machineId, m.Value.MachineId.Get));
            var provMachine = ProvisionalMachines.Value.Any(pm => StringHelper.EqualWithInvariantCultureIgnoringCase(machineId, pm.Value.MachineId.Get));

            if (machine) {
                args.Status = BAMMRegisrtationStatus.Registered;
                return;
            }
            if (provMachine) {
                args.Status = BAMMRegisrtationStatus.Provisional;
                return;
            }
            args.Status = BAMMRegisrtationStatus.Unknown;            
            }
            
        private void MachineSignedOffHandler(object sender, MachineSignedOffEventArgs args) {
            // Only a site controller acts when a machine signs off; it drops pending entries that
            // match the machine's host or id.
            if (!IsSiteController)
                return;
            RemoveProvisionalMachine(args.URL, args.Id);
        }

        private void SiteControllerAdvertisementHandler(object sender, SiteControllerAdvertisementEventArgs args) {
            // Only BAMM cares about this advert
            if (IsSiteController)
                return;
            // Accepts only well-formed URLs with a host and a non-zero port.
            var scUrl = new Uri(args.urlSiteController);
            if (!scUrl.IsWellFormedOriginalString())
                return;

            if (string.IsNullOrWhiteSpace(scUrl.Host) || scUrl.Port == 0)
                return;

            // Looks for an existing machine tunnel to the same host, comparing names
            // case-insensitively.
            var existingTunnelInfo = ListAllTunnels().FirstOrDefault(t => t.IsMachineTunnel && StringHelper.EqualWithInvariantCultureIgnoringCase(scUrl.Host, t.Hostname));
            if (existingTunnelInfo != null) {
                switch (args.regStat) {
                    case BAMMRegisrtationStatus.Registered:
                        // A known controller that reports the node as registered just clears the
                        // tunnel's provisional flag if set; no new registration is sent.
                        if (existingTunnelInfo.IsProvisional)
                            ReplaceTunnel(existingTunnelInfo, existingTunnelInfo.UpdateProvisionalStatus(false));
                        return;
                    case BAMMRegisrtationStatus.Provisional:
                        // A known controller that reports the node as provisional just sets the
                        // flag; other statuses fall through and register again.
                        if (!existingTunnelInfo.IsProvisional)
                            ReplaceTunnel(existingTunnelInfo, existingTunnelInfo.UpdateProvisionalStatus(true));
                        return;
                    default:
                        break;
                }
            }

            // HTTPS is chosen from the advertised URL's scheme.
            bool useHttps = scUrl.Scheme == Uri.UriSchemeHttps;
            EventLog.AlternateLog("WebService", string.Format("Attempt to register with SC {0} (id:{1})", args.urlSiteController, args.idSiteController));
            RegisterProvisionalMachineWithSiteController(scUrl.Host, scUrl.Port, useHttps);
            }

        private void RemoveProvisionalMachine(string machineURL, string machineId) {
            // Ignores malformed URLs; the DNS-safe host is what gets compared.
            var uri = new Uri(machineURL);
            if (!uri.IsWellFormedOriginalString())
                return;
            var hostname = uri.DnsSafeHost;
            // Matches pending machines by hostname or by id, case-insensitively using the
            // invariant culture.
            var provisionalMachinesToRemove = ProvisionalMachines.Value.Where(
                pm =>
                StringHelper.EqualWithInvariantCultureIgnoringCase(hostname, pm.Value.Hostname.Get) ||
                StringHelper.EqualWithInvariantCultureIgnoringCase(machineId, pm.Value.MachineId.Get))
                .Select(pm => pm.Value);
            foreach (var machine in provisionalMachinesToRemove) {
                // The tunnel is disposed before the entry is removed.
                machine.Tunnel.Get.Dispose();
                ProvisionalMachines.Modify(m => m.Remove(machine.MachineId));
                EventLog.AlternateLog("WebService", string.Format("Removed provisional machine: {0}", hostname));
            }
            // Saves and logs only when something matched.
            if (provisionalMachinesToRemove.Any()) {
                SaveAsync(true);
                LogMachines();
            }
        }

        private bool RegisterProvisionalMachineWithSiteController(string hostname, int port, bool useHttps) {
            // Runs in the background and returns true at once; failures are logged with their
            // stack trace.
            Task.Factory.StartNew(() => {
                                      try {
                                          // Register specifically with port.
                                          // If using non-default port, and don't register with port, then BAMM might register, and then try to send back Shutdown command (the first call that the SC will request back) to wrong port.
                                          // i.e. default port 8464, SC is 9000, BAMM spreads msg to site controller (telling SC port), which sends back notification (telling BAMM port is harcoded at 8464) 
                                          // BAMM receives ShutdownCommand to port 8464 and fails (no handler). 
                                          Async.TaskSleep(TimeSpan.FromSeconds(5));
                                          // Marks the tunnel as provisional so that the controller
                                          // lists this node as pending until approved.
                                          var tunnelInfo = new Tunnel() { Hostname = hostname, Port = port, UseHttps = useHttps, Username = Username, Password = Password, SiteName = "", Comment = Comment, MachineOnly = true, ProvisionalMachine = true, ThumbprintToAllow = SslCertThumbprint};
                                          var client = GetInternalClient();
                                          var link = string.Format("/tunnels/{0}/{1}", tunnelInfo.Hostname, tunnelInfo.Port);
                                          using ( var response = client.Put<TunnelResponse>(link, tunnelInfo) ) {
                                              var theResponse = response.Result.ToResponseDto<TunnelResponse>();
                                              if ( Util.IsErrorResponse(theResponse) ) {
                                                  EventLog.AlternateLog("WebService BAMM registration", string.Format("Failed to register with Site Controller on {0}, error: {1}", link, theResponse.ToString()));
                                      }
                                  }
                                      } catch (Exception e) {
                                          EventLog.AlternateLog("RegisterProvisionalMachineWithSiteController.ERROR", e.Message + " " + e.StackTrace);
                                      }
                                  });
            return true;
        }

        private void RunSSDPExchange(bool run, bool IamSiteController) {
            // Stopping is needed when asked to stop, or when asked to start while already running;
            // handlers are removed first so a restart does not subscribe them twice.
            var needToStop = !run;
                if ( run && ssdp.IsRunning )
                    needToStop = true;
                if ( needToStop ) {
                    ssdp.SiteControllerAdvertisement -= SiteControllerAdvertisementHandler;
                    ssdp.MachineSignedOff -= MachineSignedOffHandler;
                    ssdp.IneedToKnowBAmachineRegistrationStatusHandler -= IneedToKnowBAmachineRegistrationStatusHandler;
                    ssdp.Stop();
                }
                if ( run ) {
                    // The client is started with this node's URL and machine id, and the handlers
                    // are subscribed after it starts.
                    ssdp.Start(IamSiteController, URL, (string)MachineId);
                    ssdp.SiteControllerAdvertisement += SiteControllerAdvertisementHandler;
                    ssdp.MachineSignedOff += MachineSignedOffHandler;
                    ssdp.IneedToKnowBAmachineRegistrationStatusHandler += IneedToKnowBAmachineRegistrationStatusHandler;
                }
        }

        private void RefreshUsernameAccountMap() {
            // Rebuilds the name-to-ids index from a fresh snapshot. Every account change must call
            // this, since RemoveAccount and UpdateAccount resolve names through the index.
            UsernameAccountMap = AllAccounts.Values.ToLookup(ai => ai.Username, ai => ai.Id);
        }

        [NonSerialized, NonSetting]
        ILookup<string, Id<AccountInfo>> UsernameAccountMap;

        #region Settingsupgrade
        /// <summary>
        /// Upgraded settings are saved as soon as the upgrade runs.
        /// </summary>
        protected override bool SaveOnSettingsUpgrade { get { return true; } }

        public override int CurrentSettingsVersion {
            get {
                // Version 1 is the first with account records; older settings take the migration
                // below.
                return 1;
            }
        }

        protected override bool HandleSettingsUpgrade() {
            // Version 1: migrate username/password into accounts
            if (settingsVersion < 1) {
                // The legacy username and password become a superuser only when none exists yet,
                // so an existing superuser is never replaced.
                if (!SuperuserAccount.HasValue) {
                    AddSuperUserAccount(UsernameLegacy, PasswordLegacy, "");
                }
            }
            return base.HandleSettingsUpgrade();
        }
        #endregion
    }
}
