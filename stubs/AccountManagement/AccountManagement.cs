// Stands in for Windows sign-in: System.DirectoryServices.AccountManagement (the machine's and the
// domains' accounts and groups, which Mono doesn't have) and the Windows logon behind HttpListener's
// integrated authentication (which Mono's HttpListener doesn't do). The directory knows the machine's
// built-in Administrators group and the machine's accounts as its administrator lists them in
// Accounts.txt beside the program (the service's folder, src/PrineRexService/bin/Debug/net48), read at
// each look-up, one account a line, passwords in plain text:
//     DOMAIN\name:password:Administrators
// (no DOMAIN\ is the machine's own name; the last field, Administrators or empty, tells whether the
// account is in the local Administrators group; lines starting with # are comments). A test adds its
// own accounts with AccountDirectory.AddUser. AccountDirectory.LogOn turns a name and password the
// listener received into a Windows principal, for known accounts only.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    public enum IdentityType
    {
        SamAccountName,
        Name,
        UserPrincipalName,
        DistinguishedName,
        Sid,
        Guid
    }

    /// <summary>The accounts the stand-in knows: those of Accounts.txt and those AddUser adds.</summary>
    public static class AccountDirectory
    {
        private class Account
        {
            public string Domain;
            public string Name;
            public string Password;
            public bool Administrator;
        }

        private static readonly ConcurrentDictionary<string, Account> accounts = new ConcurrentDictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

        private static readonly string accountsFile = Path.Combine(Path.GetDirectoryName(typeof(AccountDirectory).Assembly.Location), "Accounts.txt");

        internal static readonly SecurityIdentifier AdministratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        /// <summary>Adds an account of the domain (the machine name for a local account).</summary>
        public static void AddUser(string domain, string name, string password, bool localAdministrator)
        {
            accounts[domain + "\\" + name] = new Account { Domain = domain, Name = name, Password = password, Administrator = localAdministrator };
        }

        public static void RemoveUser(string domain, string name)
        {
            accounts.TryRemove(domain + "\\" + name, out _);
        }

        /// <summary>
        /// The Windows principal of a known account whose password matches ("DOMAIN\name", or a
        /// name of the machine); null otherwise.
        /// </summary>
        public static IPrincipal LogOn(string accountName, string password)
        {
            var account = Find(accountName.Contains("\\") ? null : Environment.MachineName, accountName);
            if (account == null || account.Password != password)
            {
                return null;
            }
            return new WindowsPrincipal(new SignedInIdentity(account.Domain + "\\" + account.Name));
        }

        internal static IEnumerable<UserPrincipal> Users(PrincipalContext context)
        {
            return Known().Values.Where(a => InContext(a, context)).Select(a => new UserPrincipal(context, a.Domain, a.Name)).ToList();
        }

        internal static UserPrincipal FindUser(PrincipalContext context, string identity)
        {
            var account = Find(context.ConnectedServer, identity);
            return account != null && InContext(account, context) ? new UserPrincipal(context, account.Domain, account.Name) : null;
        }

        internal static bool IsAdministrator(string domain, string name)
        {
            return Find(domain, name)?.Administrator ?? false;
        }

        private static bool InContext(Account account, PrincipalContext context)
        {
            return string.Equals(account.Domain, context.ConnectedServer, StringComparison.OrdinalIgnoreCase);
        }

        private static Account Find(string domain, string identity)
        {
            if (identity == null)
            {
                return null;
            }
            var separator = identity.IndexOf('\\');
            if (separator >= 0)
            {
                domain = identity.Substring(0, separator);
                identity = identity.Substring(separator + 1);
            }
            Account account;
            return domain != null && Known().TryGetValue(domain + "\\" + identity, out account) ? account : null;
        }

        /// <summary>The accounts listed in Accounts.txt, with those AddUser added over them.</summary>
        private static Dictionary<string, Account> Known()
        {
            var known = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in File.Exists(accountsFile) ? File.ReadAllLines(accountsFile) : new string[0])
            {
                int first = line.IndexOf(':'), last = line.LastIndexOf(':');
                if (line.TrimStart().StartsWith("#") || first <= 0 || last == first)
                {
                    continue;
                }
                var name = line.Substring(0, first).Trim();
                var separator = name.IndexOf('\\');
                var account = new Account
                {
                    Domain = separator < 0 ? Environment.MachineName : name.Substring(0, separator),
                    Name = name.Substring(separator + 1),
                    Password = line.Substring(first + 1, last - first - 1),
                    Administrator = string.Equals(line.Substring(last + 1).Trim(), "Administrators", StringComparison.OrdinalIgnoreCase)
                };
                known[account.Domain + "\\" + account.Name] = account;
            }
            foreach (var added in accounts)
            {
                known[added.Key] = added.Value;
            }
            return known;
        }

        /// <summary>The identity of a signed-in account: a Windows identity under the account's name.</summary>
        private class SignedInIdentity : WindowsIdentity
        {
            private readonly string name;

            public SignedInIdentity(string name)
                : base(WindowsIdentity.GetCurrent().Token, "Negotiate", WindowsAccountType.Normal, true)
            {
                this.name = name;
            }

            public override string Name => name;
        }
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
            : this(contextType, contextType == ContextType.Machine ? Environment.MachineName : null)
        {
        }

        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            ConnectedServer = name;
        }

        public ContextType ContextType { get; }

        /// <summary>The machine's name, or the domain's.</summary>
        public string ConnectedServer { get; }

        public void Dispose()
        {
        }
    }

    public abstract class Principal : IDisposable
    {
        protected Principal(PrincipalContext context, string domain, string name)
        {
            Context = context;
            Domain = domain;
            Name = name;
        }

        public PrincipalContext Context { get; }

        public ContextType ContextType => Context.ContextType;

        internal string Domain { get; }

        public string Name { get; }

        public string SamAccountName => Name;

        public virtual SecurityIdentifier Sid => null;

        /// <summary>The groups holding the principal (the local Administrators group for an administrator).</summary>
        public PrincipalSearchResult<Principal> GetGroups()
        {
            var groups = new List<Principal>();
            if (!(this is GroupPrincipal) && AccountDirectory.IsAdministrator(Domain, Name))
            {
                groups.Add(GroupPrincipal.Administrators(new PrincipalContext(ContextType.Machine)));
            }
            return new PrincipalSearchResult<Principal>(groups);
        }

        public bool IsMemberOf(GroupPrincipal group)
        {
            return group != null && group.Sid == AccountDirectory.AdministratorsSid && !(this is GroupPrincipal) && AccountDirectory.IsAdministrator(Domain, Name);
        }

        public void Dispose()
        {
        }
    }

    public class UserPrincipal : Principal
    {
        /// <summary>A query filter for the users of the context.</summary>
        public UserPrincipal(PrincipalContext context)
            : base(context, context.ConnectedServer, null)
        {
        }

        internal UserPrincipal(PrincipalContext context, string domain, string name)
            : base(context, domain, name)
        {
        }

        public bool? Enabled => Name != null;

        /// <summary>The account the process runs under, in the machine's context.</summary>
        public static UserPrincipal Current
        {
            get
            {
                var context = new PrincipalContext(ContextType.Machine);
                var name = WindowsIdentity.GetCurrent().Name;
                return AccountDirectory.FindUser(context, name) ?? new UserPrincipal(context, context.ConnectedServer, name);
            }
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return AccountDirectory.FindUser(context, identityValue);
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return AccountDirectory.FindUser(context, identityValue);
        }
    }

    public class GroupPrincipal : Principal
    {
        private readonly SecurityIdentifier sid;

        /// <summary>A query filter for the groups of the context.</summary>
        public GroupPrincipal(PrincipalContext context)
            : base(context, context.ConnectedServer, null)
        {
        }

        private GroupPrincipal(PrincipalContext context, SecurityIdentifier sid, string name)
            : base(context, context.ConnectedServer, name)
        {
            this.sid = sid;
        }

        public override SecurityIdentifier Sid => sid;

        internal static GroupPrincipal Administrators(PrincipalContext context)
        {
            return new GroupPrincipal(context, AccountDirectory.AdministratorsSid, "Administrators");
        }

        /// <summary>Finds the machine's built-in Administrators group (by its SID or name); null otherwise.</summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            if (context.ContextType != ContextType.Machine)
            {
                return null;
            }
            var isAdministrators = identityType == IdentityType.Sid
                ? identityValue == AccountDirectory.AdministratorsSid.Value
                : string.Equals(identityValue, "Administrators", StringComparison.OrdinalIgnoreCase);
            return isAdministrators ? Administrators(context) : null;
        }
    }

    public class PrincipalSearcher : IDisposable
    {
        private readonly Principal queryFilter;

        public PrincipalSearcher(Principal queryFilter)
        {
            this.queryFilter = queryFilter;
        }

        /// <summary>The users, or the groups, of the filter's context.</summary>
        public PrincipalSearchResult<Principal> FindAll()
        {
            var context = queryFilter.Context;
            IEnumerable<Principal> found = queryFilter is GroupPrincipal
                ? (context.ContextType == ContextType.Machine ? new Principal[] { GroupPrincipal.Administrators(context) } : new Principal[0])
                : AccountDirectory.Users(context).Cast<Principal>();
            return new PrincipalSearchResult<Principal>(found.ToList());
        }

        public void Dispose()
        {
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> items;

        internal PrincipalSearchResult(List<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
