using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Text;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace WelmeVio.BA.WebAPI.Middleware
{
    public class AuthorizationFilter : AuthorizationFilterAttribute, ILogCategory
    {
        #region Variable Declarations

        private static bool _enableAuthorization;
        private static int _authorizationRequestCounter = 0;
        private static PrincipalContext _machineContext;
        private static GroupPrincipal _localAdministratorsGroupPrincipal;
        private static SecurityIdentifier _localAdministratorsGroupSid;     // Local Administrators SID (e.g. S-1-5-32-544)

        // Cache the result of authorizing the last identity/token.  This is used for all subsequent authorization requests following a successful request.
        // Thus, the typical use case of a user logging in and doing several operations will cause the first request to take the longest, the second and subsequent requests will use the cache.
        // Only successful authentications are cached (i.e. unsuccessful authorization attempts are not cached).
        // If the first request is unsuccessful we should try again to attain authorization in case of an inconclusive result due to an error or some other issue.
        // If the identity name differs, this cache is ignored and we go through the usual authentication logic.
        private static System.Security.Principal.IPrincipal _lastAuthorizedPrincipal = null;
        private static string _lastAuthorizedIdentityName = "";
        private static long _lastSuccessfulAuthorizationTimeStamp = 0;

        // This is a timer to reauthorize a user a short time before their authentication token expires.
        private static System.Threading.Timer _reauthorizationTimer;

        // Authorization can apparently take a while (especially looking up accounts in a large domain) so perform it asynchoronously to allow in-progress API requests to complete.
        private static readonly System.Threading.SemaphoreSlim _authorizationSemaphore = new System.Threading.SemaphoreSlim(1, 1);

        // Expiration interval for tokens  (negated to simplify addition operations)
        private static readonly double _authorizationExpirationPeriodMinutes = -1 * ConfigHelper.Default.GetPropertyAsInt("", "AuthorizationExpirationPeriodMinutes", 60);

        // When to reauthorize.  A bit less than the token expiration
        private static readonly TimeSpan _reauthorizationPeriodMinutes = System.TimeSpan.FromMinutes(-_authorizationExpirationPeriodMinutes - 1.0);

        #endregion

        #region Constructors

        static AuthorizationFilter()
        {
            _enableAuthorization = true;
            LoggingHelper.LogDebug(null, string.Format("EnableAPIAuthorization: {0}", _enableAuthorization));

            LoggingHelper.LogDebug(null, string.Format("AuthorizationExpirationPeriodMinutes: {0}", _authorizationExpirationPeriodMinutes));

            LoggingHelper.LogDebug(null, string.Format("ReauthorizationPeriodMinutes: {0}", _reauthorizationPeriodMinutes));

            // Lookup well known accounts once
            _machineContext = new PrincipalContext(ContextType.Machine);
            // This is the built-in Administrators SID. Looking the group up by SID rather than by
            // name also works on systems where the group has a localized name.
            _localAdministratorsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            _localAdministratorsGroupPrincipal = GroupPrincipal.FindByIdentity(_machineContext, IdentityType.Sid, _localAdministratorsGroupSid.Value);
        }

        public AuthorizationFilter()
        {
            // The timer is created disarmed, with infinite due time and period. It fires only
            // after a successful authorization schedules it, and a later schedule replaces an
            // earlier one. Each new filter instance replaces the shared static timer.
            _reauthorizationTimer = new System.Threading.Timer(this.Reauthorize, null, System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
        }

        #endregion

        #region Action Methods

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var sw = new Stopwatch();
            sw.Start();

            // The compare-exchange resets the counter to zero once it reaches exactly
            // 2,000,000,000, so the increment below yields 1 instead of drifting toward
            // Int32.MaxValue. The two calls are not atomic together, so two requests may
            // occasionally log the same number.
            int requestNumber = Interlocked.CompareExchange(ref _authorizationRequestCounter, 0, 2000000000); // 2 billion is close to wrapping at 2,147,483,647
            requestNumber = Interlocked.Increment(ref _authorizationRequestCounter);

            LoggingHelper.LogVerbose(this, () => string.Format("Begin #{0} for {1}", requestNumber, actionContext.Request.RequestUri));

            if (!(actionContext?.RequestContext?.Principal?.Identity?.IsAuthenticated ?? false))
            {
                CreateUnauthorizedResponse(actionContext);
                sw.Stop();
                LoggingHelper.LogVerbose(this, () => string.Format("End (#{0}) for {1} : not authenticated", requestNumber, actionContext.Request.RequestUri));
                return;
            }

            bool isAuthorized = false;

            if (actionContext?.RequestContext?.Principal != null)
            {
                LoggingHelper.LogVerbose(this, () => string.Format("Authorizing (#{0}) {1}", requestNumber, actionContext.RequestContext.Principal.Identity?.Name));
                isAuthorized = !_enableAuthorization || IsAuthorized(actionContext.RequestContext.Principal);
            }

            LoggingHelper.LogVerbose(this, () => string.Format("Authorizing (#{0}) (enableAuthorization={1}) {2} -> {3}", requestNumber, _enableAuthorization, actionContext.RequestContext.Principal.Identity?.Name, isAuthorized));

            if (isAuthorized)
            {
                base.OnAuthorization(actionContext);
            }
            else
            {
                CreateForbiddenResponse(actionContext);
            }

            sw.Stop();
            LoggingHelper.LogVerbose(this, () => string.Format("End #{0} : {1} ms", requestNumber, sw.ElapsedMilliseconds));
        }

        #endregion

        #region Implmentation Methods

        bool IsAuthorized(System.Security.Principal.IPrincipal principal, bool reauthorize = false)
        {
            // Ensure the identity is a Windows type
            bool result = false; // Default deny access until this authenticates

            var identity = principal as WindowsPrincipal;

            var windowsIdentity = identity?.Identity as WindowsIdentity;

            if (windowsIdentity == null)
            {
                // Non-Windows identity - Fail
                return false;
            }

            bool semaphoreReleaseRequired = false;
            try
            {
                // A re-check skips the cache on purpose, because the cached entry is the one about
                // to expire.
                if (reauthorize)
                {
                    // Return immediately with the result if the semaphore is unavailable otherwise lock it.
                    semaphoreReleaseRequired = _authorizationSemaphore.Wait(0);
                    if (!semaphoreReleaseRequired)
                    {
                        LoggingHelper.LogDebug(this, string.Format("Reauthorization aborted for {0} due to an in-progress authorization", windowsIdentity.Name));
                        return false;
                    }
                }
                else
                {
                    // Check the cache first.
                    int retries = 0;
                    for (retries = 0; retries <= 1; ++retries)
                    {
                        result = CheckCachedAuthorization(windowsIdentity.Name);
                        // The first pass reads the cache without the semaphore. The second pass
                        // runs only after the wait below, so a request that arrives during another
                        // authorization can pick up that result instead of repeating the directory
                        // search.
                        if (result || retries > 0) break;   // If the retry came back false for some reason wait and see if there was an unusual delay in getting authorization.

                        // Wait a while and then check the cache again to see if an earlier authorization succeeded.  Time-out after a second and try again.
                        semaphoreReleaseRequired = _authorizationSemaphore.Wait(1000);
                    }
                    if (result)
                    {
                        LoggingHelper.LogVerbose(this, () => string.Format("{0} is Administrator: {1} (previously authorized)", windowsIdentity.Name, result));
                        return true;
                    }
                }
                // Otherwise (we are reauthorizing or the cache is expired or invalid)...
                result = IsAuthorized(principal, windowsIdentity);
            }
            finally
            {
                if (semaphoreReleaseRequired)
                    _authorizationSemaphore.Release();
            }

            return result;
        }

        private bool IsAuthorized(System.Security.Principal.IPrincipal principal, WindowsIdentity windowsIdentity)
        {
            bool result = false; // Default deny access until this authenticates
            string accountName = windowsIdentity.Name;

            //
            // Test whether the user is authorized:
            //
            // Check Local Accounts first
            // Search for the user in the local computer to see if they are a member of Administrators.
            // See https://stackoverflow.com/questions/40059336/checking-if-the-user-is-in-local-administrator-group

            LoggingHelper.LogVerbose(this, () => string.Format("Searching for '{0}' in machine accounts...", accountName));
            var account = UserPrincipal.FindByIdentity(_machineContext, IdentityType.Name, accountName);

            bool isLocalAccount = (account != null);

            LoggingHelper.LogVerbose(this, () => string.Format("'{0}' found in machine accounts : {1}", accountName, isLocalAccount));

            IList<DirectoryEntryInfo> localAdmins;
            try
            {
                localAdmins = GetLocalAdministratorsMembersInfo();
            }
            catch (Exception ex)
            {
                // Where the WinNT directory can't be read, no member of the list matches.
                LoggingHelper.LogError(this, string.Format("Error listing the members of the local Administrators group for '{0}'.", accountName), ex);
                localAdmins = new List<DirectoryEntryInfo>();
            }
            
            string accountObjectPath = GetAccountObjectPath(accountName);

            LoggingHelper.LogVerbose(this, () => string.Format("Checking membership of '{0}' (Path: '{1}') in local Administrators", accountName, accountObjectPath));
            foreach (var adminInfo in localAdmins)
            {
                LoggingHelper.LogVerbose(this, () => string.Format("Checking '{0}' (Path: '{1}')", adminInfo.Name, adminInfo.Path));
                // A member matches either by its translated NT account name or by its WinNT path,
                // compared case-insensitively. The |= together with the break means one match is
                // enough.
                result |= string.Compare(adminInfo.Name, accountName, true) == 0 || string.Compare(adminInfo.Path, accountObjectPath, true) == 0;
                if (result)
                {
                    LoggingHelper.LogDebug(this, string.Format("An account matching '{0}' found in local Administrators", accountName));
                    break;
                }
            }

            bool domainAccountSearched = false;
            // The matching member may be a domain account, so its UserPrincipal is loaded here
            // only so its groups can be logged below. The result is already true at this point.
            if (!isLocalAccount && result)
            {
                // The matching member of the local Administrators group is not a local account, so look it up in its domain.
                account = TryGetDomainAccount(accountName);
                domainAccountSearched = true;
                if (account == null)
                {
                    LoggingHelper.LogDebug(this, string.Format("Account '{0}' not found in the domain.", accountName));
                }
            }
            // Domain groups are tested here only when no member of the expanded local
            // Administrators list matched directly.
            if (!isLocalAccount && !result && !domainAccountSearched)
            {
                // Domain lookups may be slow or unreliable, so they are only done when no local Administrators member matched.
                // See also: https://stackoverflow.com/questions/61081672/how-to-test-if-domain-user-or-group-sid-is-defined-as-a-member-of-the-machine-ad
                try
                {
                    account = TryGetDomainAccount(accountName);

                    if (account != null)
                    {
                        // Only members flagged as groups are tested, and each one by SID against
                        // the account's own domain. The first group that holds the account stops
                        // the loop.
                        foreach (var directoryEntryInfo in localAdmins.Where(ai => ai.IsGroup))
                        {
                            try
                            {
                                result = IsAccountMemberOfDomainGroup(accountName, account, directoryEntryInfo.SID);
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.LogError(this, string.Format("Error searching for '{0}' in domain group '{1}'", accountName, directoryEntryInfo.Name), ex);
                            }

                            if (result) break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(this, string.Format("Error searching for '{0}' in respective domain.", accountName), ex);
                }
            }

            if (account != null)
            {
                LoggingHelper.LogVerbose(this, () => $"Testing '{accountName}' for membership in {_localAdministratorsGroupPrincipal.Name} ...");
                LoggingHelper.LogVerbose(this, () => $"'{accountName}' is a member of:");
                try
                {
                    foreach (var group in account.GetGroups())
                    {
                        try
                        {
                            LoggingHelper.LogVerbose(this, () => $"{group.Name}");
                        }
                        catch (Exception ex)
                        {
                            LoggingHelper.LogError(this, $"Couldn't get group.Name", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(this, $"Couldn't get user groups.", ex);
                }
            }

            // Check the Principal object for membership based on the context (most likely from LDAP for a Domain user)
            if (!isLocalAccount && !result)
            {
                try
                {
                    result = account?.IsMemberOf(_localAdministratorsGroupPrincipal) ?? false;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(this, string.Format("Error checking the membership of '{0}' in local Administrators group.", accountName), ex);
                }
            }

            if (account != null)
            {
                // Only the user principal is disposed. The cached principal and group objects stay
                // alive for the life of the process.
                account.Dispose();
            }

            if (result)
            {
                _lastAuthorizedPrincipal = principal;
                _lastAuthorizedIdentityName = accountName;
                // The ticks are written after the name. A reader in CheckCachedAuthorization that
                // takes the new name with the old time sees an older stamp, which can only make it
                // miss the cache, never extend it.
                _lastSuccessfulAuthorizationTimeStamp = DateTimeEx.UtcNow.Ticks;    // A slight performance hit but more precise than Environment.TickCount64 that will periodically overflow and cause problems in long running daemons (e.g. PrineRex web)
                LoggingHelper.LogVerbose(this, () => $"Scheduling reauthorization for {_lastAuthorizedIdentityName} in {_reauthorizationPeriodMinutes}");
                // A period of InfiniteTimeSpan makes this a one-shot timer. Each successful
                // authorization, including one made by Reauthorize itself, pushes the next
                // re-check forward again.
                _reauthorizationTimer.Change(_reauthorizationPeriodMinutes, System.Threading.Timeout.InfiniteTimeSpan);
            }

            LoggingHelper.LogDebug(this, string.Format("{0} is Administrator: {1}", windowsIdentity.Name, result));
            return result;
        }

        // Reauthorize the last authorized user/token.
        // This is used a short time before the token we verified last from the cache expires.
        void Reauthorize(object state)
        {
            LoggingHelper.LogVerbose(this, () => $"Reauthorizing {_lastAuthorizedIdentityName} after waiting {_reauthorizationPeriodMinutes}");
            try
            {
                if (IsAuthorized(_lastAuthorizedPrincipal, true))
                {
                    LoggingHelper.LogVerbose(this, () => $"Reauthorization succeeded for {_lastAuthorizedIdentityName}");
                }
                else
                {
                    // NOTE: It's normal for this to fail due to exceptions or connectivity or domain or authentication issues.
                    LoggingHelper.LogDebug(this, $"Reauthorization failed for {_lastAuthorizedIdentityName} (this may be a false negative due an in-progress authorization; check log messages above this.)");
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(this, $"Reauthorization failed for {_lastAuthorizedIdentityName}", ex);
            }
        }

        private UserPrincipal TryGetDomainAccount(string accountName)
        {
            UserPrincipal result = null;

            string domainName = "";

            try
            {
                domainName = GetDomainName(accountName);

                // A missing domain, or a domain name equal to the machine context's server, means
                // the account is local. In that case no domain context is created and the result
                // stays null.
                if (!String.IsNullOrWhiteSpace(domainName) && String.Compare(domainName, _machineContext.ConnectedServer, true) != 0)
                {
                    var domainContext = new PrincipalContext(ContextType.Domain, domainName);  // ADSISearcher/ADSISearchRoot for .NET System.DirectoryServices
                    LoggingHelper.LogVerbose(this, () => string.Format("Searching for '{0}' in domain '{1}' accounts...", accountName, domainName));
                    result = UserPrincipal.FindByIdentity(domainContext, accountName);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(this, string.Format("Couldn't get domain account {0}", accountName), ex);
            }

            LoggingHelper.LogVerbose(this, () => string.Format("'{0}' found in domain '{1}' accounts : {2}", accountName, domainName, result != null));

            return result;
        }

        private bool IsAccountMemberOfDomainGroup(string accountName, UserPrincipal account, SecurityIdentifier groupSID)
        {
            bool result = false;
            try
            {
                string domainName = GetDomainName(accountName);

                if (!String.IsNullOrWhiteSpace(domainName) && String.Compare(domainName, _machineContext.ConnectedServer, true) != 0)
                {
                    // Verify that the account is a director/member of the domain group
                    using (var context = new PrincipalContext(ContextType.Domain, domainName))  // ADSISearcher/ADSISearchRoot for .NET System.DirectoryServices
                    using (var groupPrincipal = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, groupSID.Value))
                    {
                        LoggingHelper.LogVerbose(this, () => string.Format("Group '{0}' found in domain {1}: {2}", groupSID.Value, domainName, groupPrincipal != null));
                        if (groupPrincipal != null)
                        {
                            result = account.IsMemberOf(groupPrincipal);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(this, string.Format("Error checking account's ({0}) domain membership", accountName), ex);
            }

            return result;
        }

        public IList<DirectoryEntryInfo> GetLocalAdministratorsMembersInfo()
        {
            IList<DirectoryEntryInfo> result = null;

            using (DirectoryEntry computerGroup = new DirectoryEntry("WinNT://" + System.Environment.MachineName))   // Represents the local computer
            using (DirectoryEntry localAdministratorsGroup = computerGroup.Children.Find(_localAdministratorsGroupPrincipal.SamAccountName, "group"))
            {
                result = GetGroupMembersInfo(localAdministratorsGroup);
            }
            return result;
        }

        /// <summary>
        /// This returns memberInfo instances and enumerates the members of the given group recursively (subgroup members, etc. which are part of the given group.)
        /// </summary>
        /// <param name="group"><see cref="DirectoryEntry"/> instance to enumerate members of</param>
        /// <param name="members"></param>
        /// <returns></returns>
        private IList<DirectoryEntryInfo> GetGroupMembersInfo(DirectoryEntry group, Dictionary<string, DirectoryEntryInfo> members = null)
        {
            LoggingHelper.LogVerbose(this, () => $"GetGroupMembersInfo('{group.Name}')");
            // The null check comes after the log call above, which already dereferences group.
            // Passing null with no dictionary would also throw on members.Values.
            if (group == null) return members.Values.ToList();
            if (members == null) members = new Dictionary<string, DirectoryEntryInfo>();

            object groupMembersObjList = null;
            try
            {
                groupMembersObjList = group.Invoke("members") ?? Enumerable.Empty<object>();
            }
            catch (Exception ex)
            {
                groupMembersObjList = Enumerable.Empty<object>();
                LoggingHelper.LogError(this, $"Failed getting members of {group.Name}", ex);
            }

            foreach (object member in (System.Collections.IEnumerable)groupMembersObjList)
            {
                DirectoryEntry memberEntry;
                try {
                    memberEntry = new DirectoryEntry(member);
                    LoggingHelper.LogVerbose(this, () => $"memberEntry.Name: '{memberEntry.Name}', memberEntry.Path: '{memberEntry.Path}'");
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(this, $"Error getting DirectoryEntry", ex);
                    continue;
                }
                
                try
                {
                    DirectoryEntryInfo directoryEntryInfo = null;
                    try
                    { 
                        directoryEntryInfo = new DirectoryEntryInfo(memberEntry);
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogError(this, $"Error enumerating group members :   {memberEntry.Name}", ex);
                        // Members whose SID cannot be read or translated are skipped. They cannot
                        // be matched by name or SID in any case.
                        continue;   // This can fail randomly during testing with COMException: Type libary error "NT AUTHORITY\SYSTEM"
                    }

                    // Members are keyed by SID string, so a group reached twice or by a cycle of
                    // nested groups is expanded only once. This is what ends the recursion.
                    if (!members.ContainsKey(directoryEntryInfo.SID.Value))
                    {
                        members[directoryEntryInfo.SID.Value] = directoryEntryInfo;

                        if (directoryEntryInfo.IsGroup)
                        {
                            // directoryEntry is a Group - Traverse into it
                            foreach (var subMemberEntryInfo in GetGroupMembersInfo(memberEntry, members))   // Exceptions are caught below
                            {
                                // The recursive call returns the same dictionary's values, so this
                                // re-assignment writes back the entries that are already there.
                                members[subMemberEntryInfo.SID.Value] = subMemberEntryInfo;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(this, $"", ex);
                }
                finally
                {
                    memberEntry.Dispose();
                }
            }
            return members.Values.ToList();
        }

        private bool CheckCachedAuthorization(string identityName)
        {
            bool result = false;

            string lastAuthorizedIdentityName = _lastAuthorizedIdentityName;
            long lastSuccessfulAuthorizationTimeStamp = _lastSuccessfulAuthorizationTimeStamp;
            var utc = DateTimeEx.UtcNow;
            // If the last successful authorization was recent, use it (avoids unnecessary searches on the AD server, etc.)
            if (lastAuthorizedIdentityName == identityName)
            {
                // The expiration period is stored negated, so with the default of 60 this asks
                // whether the last success is later than now minus 60 minutes. Both sides are UTC
                // ticks, and an entry exactly 60 minutes old counts as expired.
                if (utc.AddMinutes(_authorizationExpirationPeriodMinutes).Ticks < lastSuccessfulAuthorizationTimeStamp)   // Account for UTC
                {
                    result = true;
                }
            }

            return result;
        }

        private void CreateUnauthorizedResponse(HttpActionContext actionContext)
        {
            var dnsSafeHost = actionContext.Request.RequestUri.DnsSafeHost;
            // The response carries both Negotiate and NTLM challenges, so the client can retry
            // with Windows credentials.
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            actionContext.Response.Headers.Add("WWW-Authenticate", "Negotiate");
            actionContext.Response.Headers.Add("WWW-Authenticate", "NTLM");
        }

        private void CreateForbiddenResponse(HttpActionContext actionContext)
        {
            var dnsSafeHost = actionContext.Request.RequestUri.DnsSafeHost;
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden);
        }

        private string GetDomainName(string accountName)
        {
            string result = "";
            if (StringHelper.IsNullOrWhiteSpace(accountName)) return result;
            var pos = accountName.IndexOf('\\');
            // The position must be greater than zero, so a name that begins with a backslash falls
            // back to the computer's domain. Domain.GetComputerDomain throws when the machine is
            // not joined, and callers catch that.
            if (pos > 0)
            {
                result = accountName.Substring(0, pos);
            }
            else
            {
                result = Domain.GetComputerDomain()?.Name ?? "";
            }
            return result;
        }

        private string GetAccountObjectPath(string accountName)
        {
            return string.Format("WinNT://{0}", accountName.Replace("\\", "/"));
        }
        #endregion

        #region ILogCategory Members

        public string Category => "AuthorizationFilter";

        #endregion
    }

    public class DirectoryEntryInfo
    {
        public DirectoryEntryInfo(DirectoryEntry directoryEntry)
        {
            this.SID = GetSID(directoryEntry);
            this.Name = SID.Translate(typeof(System.Security.Principal.NTAccount)).Value;
            this.Path = directoryEntry.Path;
            // A member is treated as a group only when it has a groupType property. Members
            // without it are never traversed or tested as groups.
            this.IsGroup = directoryEntry.Properties.Contains("groupType");
        }

        public SecurityIdentifier SID { get; }
        public string Name { get; }
        public string Path { get; }
        public bool IsGroup { get; }

        public static SecurityIdentifier GetSID(DirectoryEntry directoryEntry)
        {
            byte[] sidArray = directoryEntry.Properties["objectSID"].Value as byte[];
            if (sidArray == null)
            {
                // A missing or non-binary objectSID throws here. GetGroupMembersInfo catches the
                // exception and skips that member.
                throw new NullReferenceException($"directoryEntry.Properties['objectSID'] is null for {directoryEntry.Name}");
            }
            return new SecurityIdentifier(sidArray, 0);
        }
    }
}
