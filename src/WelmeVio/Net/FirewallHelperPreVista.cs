/*
 * Two singleton implementations of IFirewallHelper wrap the Windows Firewall COM API.
 * FirewallHelperPreVista works through the INetFwMgr current profile's authorized-application list
 * and globally open ports, while FirewallHelperVista works through the INetFwPolicy2 rule
 * collection. Both offer the same operations: checking whether a firewall is present and enabled,
 * granting or removing an application authorization, and opening, closing or testing a port. The
 * grant, open and close methods first query the current state through HasAuthorization or
 * IsPortOpen, and return without changes when nothing would differ. String and int overloads feed
 * into each other: the pre-Vista class parses strings to int, and the Vista class formats ints as
 * strings.
 */
using WelmeVio.Logging;
using NetFwTypeLib;
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeVio.Net
{

    /// <summary>
    /// Lazily created singleton. The COM firewall manager is bound once in the private constructor,
    /// and every member afterwards reads live state through fwMgr.LocalPolicy.CurrentProfile.
    /// </summary>
    [Serializable]
    public class FirewallHelperPreVista
        : IFirewallHelper
    {

        private static FirewallHelperPreVista instance = null;

        /// <summary>
        /// Null when the HNetCfg.FwMgr ProgID is not registered or creating it threw.
        /// IsFirewallInstalled tests for that, and the properties built on it rely on this check.
        /// </summary>
        private INetFwMgr fwMgr;

        public static FirewallHelperPreVista Instance
        {
            get
            {
                // Locking on the type object makes the null check and the creation one step, so
                // concurrent first callers share a single instance.
                lock (typeof(FirewallHelperPreVista))
                {
                    if (instance == null)
                    {
                        instance = new FirewallHelperPreVista();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// These defaults are used by OpenPort(string, int) and ClosePort(int). A port opened here
        /// is TCP, reachable from any scope and any IP version, and closing removes the TCP entry
        /// for the port number.
        /// </summary>
        private NET_FW_IP_PROTOCOL_ DefaultIpProtocol
        {
            get { return NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP; }
        }
        private NET_FW_SCOPE_ DefaultScope
        {
            get { return NET_FW_SCOPE_.NET_FW_SCOPE_ALL; }
        }
        private NET_FW_IP_VERSION_ DefaultIpVersion
        {
            get { return NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY; }
        }

        private FirewallHelperPreVista()
        {
            // Passing false makes a missing ProgID return null instead of throwing. fwMgr then
            // stays null, the instance is still built, and IsFirewallInstalled reports false.
            Type fwMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            fwMgr = null;
            if (fwMgrType != null)
            {
                try
                {
                    fwMgr = (INetFwMgr)Activator.CreateInstance(fwMgrType);
                }
                catch (Exception ex)
                {
                    // A creation failure is logged and swallowed, leaving fwMgr null.
                    EventLog.LogError(ErrorLevel.Error, "FirewallHelper", "", "CreateInstance", ex);
                }
            }
        }


        /// <summary>
        /// Determines whether a software firewall is installed on the computer.
        /// </summary>
        public bool IsFirewallInstalled
        {
            get
            {
                // The order of the short-circuit terms matters: each later term dereferences the
                // one before it. A null manager, policy or profile therefore yields false rather
                // than an exception.
                return (fwMgr != null && fwMgr.LocalPolicy != null && fwMgr.LocalPolicy.CurrentProfile != null);
            }
        }
        /// <summary>
        /// Determines whether the software firewall is turned on in the current network profile.
        /// </summary>
        public bool IsFirewallEnabled
        {
            get
            {
                // IsFirewallInstalled guards the CurrentProfile dereference that follows it.
                return IsFirewallInstalled && fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
            }
        }
        /// <summary>
        /// Determines whether the software firewall is turned on in any network profiles.
        /// </summary>
        public bool IsFirewallEnabledForAnyNetworkProfile
        {
            // This API only sees the current profile, so the answer equals IsFirewallEnabled.
            get { return IsFirewallEnabled; }
        }
        /// <summary>
        /// Determines whether the local firewall allows applications to have specific authorizations.
        /// </summary>
        public bool AppAuthorizationsAllowed
        {
            // True only when a firewall is present and its current profile does not set
            // ExceptionsNotAllowed.
            get { return IsFirewallInstalled && !fwMgr.LocalPolicy.CurrentProfile.ExceptionsNotAllowed; }
        }
        /// <summary>
        /// Adds one entry, named appName, to the current profile's authorized applications, unless
        /// HasAuthorization already finds the path. Calling it twice with the same path therefore
        /// adds one entry.
        /// </summary>
        public void GrantAuthorization(string applicationFullPath, string appName)
        {
            if (!HasAuthorization(applicationFullPath))
            {
                Type type = Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication", false);
                INetFwAuthorizedApplication app = null;
                if (type != null)
                {
                    app = (INetFwAuthorizedApplication)Activator.CreateInstance(type);
                }
                app.Name = appName;
                app.ProcessImageFileName = applicationFullPath;
                fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(app);
            }
        }
        public void RemoveAuthorization(string applicationFullPath)
        {
            if (HasAuthorization(applicationFullPath))
            {
                // The authorized-application collection is removed from by image path, which is
                // why the path is passed rather than the display name.
                fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Remove(applicationFullPath);
            }
        }
        /// <summary>
        /// Linear scan with a culture-aware, case-insensitive comparison, so C:\App\X.exe matches
        /// c:\app\x.exe. It returns at the first match.
        /// </summary>
        public bool HasAuthorization(string applicationFullPath)
        {
            foreach (string appPath in GetAuthorizedAppPaths())
            {
                if (appPath.Equals(applicationFullPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Iterator: the COM collection is read lazily on each enumeration, so HasAuthorization
        /// stops reading at its first hit.
        /// </summary>
        public IEnumerable<string> GetAuthorizedAppPaths()
        {
            foreach (INetFwAuthorizedApplication app in fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications)
            {
                yield return app.ProcessImageFileName;
            }
        }

        /// <summary>
        /// A string that does not parse as an int, such as "80a" or null, makes TryParse fail, and
        /// nothing is opened.
        /// </summary>
        public void OpenPort(string title, string portNo, string appName)
        {
            int port = 0;
            if (int.TryParse(portNo, out port))
            {
                OpenPort(title, port);
            }
        }
        /// <summary>
        /// Skips a port number already present in GloballyOpenPorts, whatever protocol that entry
        /// uses, because IsPortOpen compares only the number.
        /// </summary>
        public void OpenPort(string title, int portNo)
        {
            if (!IsPortOpen(portNo))
            {
                OpenPort(title, portNo, DefaultScope, DefaultIpProtocol, DefaultIpVersion);
            }
        }

        /// <summary>
        /// Unparseable strings are ignored in the same way as in OpenPort.
        /// </summary>
        public void ClosePort(string portNo)
        {
            int port = 0;
            if (int.TryParse(portNo, out port))
            {
                ClosePort(port);
            }
        }
        /// <summary>
        /// The check matches the number on any protocol, while the removal below targets the
        /// default TCP protocol.
        /// </summary>
        public void ClosePort(int portNo)
        {
            if (IsPortOpen(portNo))
            {
                ClosePort(portNo, DefaultIpProtocol);
            }
        }

        public bool IsPortOpen(string portNo)
        {
            int port = 0;
            // An unparseable string reports false without reading the firewall.
            return (int.TryParse(portNo, out port) && IsPortOpen(port));
        }
        /// <summary>
        /// Compares only the port number against every globally open port of the current profile.
        /// </summary>
        public bool IsPortOpen(int portNo)
        {
            foreach (INetFwOpenPort port in GetAllOpenPorts())
            {
                if (port.Port == portNo)
                {
                    return true;
                }
            }
            return false;
        }

        public List<string> EnableAllRulesForPort(int portNo, bool enabled)
        {
            // Formats the number and defers to the string overload.
            return EnableAllRulesForPort(portNo.ToString(), enabled);
        }

        public List<string> EnableAllRulesForPort(string portNo, bool enabled)
        {
            return new List<string>();
        }

        /// <summary>
        /// Wraps the non-generic COM enumerator so callers can foreach over typed INetFwOpenPort
        /// items. The enumeration is lazy.
        /// </summary>
        private IEnumerable<INetFwOpenPort> GetAllOpenPorts()
        {
            IEnumerator enumerate = fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.GetEnumerator();
            while (enumerate.MoveNext())
            {
                yield return (INetFwOpenPort)enumerate.Current;
            }
        }

        private void ClosePort(int portNo, NET_FW_IP_PROTOCOL_ protocol)
        {
            // Entries in GloballyOpenPorts are removed by the pair of port number and protocol.
            fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Remove(portNo, protocol);
        }

        /// <summary>
        /// Builds a new open-port object, sets its name, number, scope, protocol and IP version,
        /// and adds it to the current profile's global list.
        /// </summary>
        private void OpenPort(string title, int portNo, NET_FW_SCOPE_ scope, NET_FW_IP_PROTOCOL_ protocol, NET_FW_IP_VERSION_ ipVersion)
        {
            Type type = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");
            INetFwOpenPort app = (Activator.CreateInstance(type) as INetFwOpenPort);
            app.Name = title;
            app.Port = portNo;
            app.Scope = scope;
            app.Protocol = protocol;
            app.IpVersion = ipVersion;
            fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(app);
        }

    }   // end FirewallHelperPreVista


    /// <summary>
    /// Singleton over INetFwPolicy2. The policy object is created on first use through
    /// FirewallPolicy and then cached.
    /// </summary>
    [Serializable]
    public class FirewallHelperVista
        : IFirewallHelper
    {

        private static FirewallHelperVista instance = null;

        /// <summary>
        /// Null until FirewallPolicy first succeeds, so members read it through that property
        /// rather than directly.
        /// </summary>
        private INetFwPolicy2 firewallPolicy;

        public static FirewallHelperVista Instance
        {
            get
            {
                lock (typeof(FirewallHelperVista))
                {
                    if (instance == null)
                    {
                        instance = new FirewallHelperVista();
                    }
                    return instance;
                }
            }
        }
        /// <summary>
        /// If the ProgID is missing or creation throws, the field stays null and null is returned.
        /// Only a non-null result is cached, so the next access tries to create the policy again.
        /// </summary>
        private INetFwPolicy2 FirewallPolicy
        {
            get
            {
                if (firewallPolicy == null)
                {
                    try
                    {
                        Type type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
                        if (type == null)
                        {
                            return firewallPolicy;
                        }
                        firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(type);
                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError(ErrorLevel.Error, "FirewallHelperVista", "", "CreateInstance", ex);
                    }
                }
                return firewallPolicy;
            }
        }

        /// <summary>
        /// Empty, because all COM work waits until FirewallPolicy is first read.
        /// </summary>
        private FirewallHelperVista()
        { }


        public bool IsFirewallInstalled
        {
            get
            {
                return (FirewallPolicy != null);
            }
        }
        /// <summary>
        /// AND over the enabled flag of each profile type that is active in CurrentProfileTypes.
        /// For example, DOMAIN|PRIVATE with Domain on and Private off gives true &amp; true &amp;
        /// false = false. Any COM exception turns the result into false.
        /// </summary>
        public bool IsFirewallEnabled
        {
            get
            {
                if (!IsFirewallInstalled)
                {
                    return false;
                }
                bool allEnabled = true;
                try
                {
                    // CurrentProfileTypes is a bitmask because several profiles can be active at
                    // once, so each bit is tested separately.
                    int types = (int)FirewallPolicy.CurrentProfileTypes;
                    if ((types & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN) > 0)
                    {
                        allEnabled &= FirewallPolicy.FirewallEnabled[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN];
                    }
                    if ((types & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE) > 0)
                    {
                        allEnabled &= FirewallPolicy.FirewallEnabled[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE];
                    }
                    if ((types & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC) > 0)
                    {
                        allEnabled &= FirewallPolicy.FirewallEnabled[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC];
                    }
                }
                catch
                {
                    allEnabled = false;
                }
                return allEnabled;
            }
        }
        /// <summary>
        /// Determines whether the software firewall is turned on in any network profiles.
        /// </summary>
        public bool IsFirewallEnabledForAnyNetworkProfile
        {
            // OR over the same active profiles, starting from false. For example, PRIVATE|PUBLIC
            // with only Public on gives true. With no active bit set, or after an exception, the
            // result is false.
            get
            {
                if (!IsFirewallInstalled)
                {
                    return false;
                }
                bool anyEnabled = false;
                try
                {
                    int types = (int)FirewallPolicy.CurrentProfileTypes;
                    if ((types & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN) > 0)
                    {
                        anyEnabled |= FirewallPolicy.FirewallEnabled[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN];
                    }
                    if ((types & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE) > 0)
                    {
                        anyEnabled |= FirewallPolicy.FirewallEnabled[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE];
                    }
                    if ((types & (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC) > 0)
                    {
                        anyEnabled |= FirewallPolicy.FirewallEnabled[NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC];
                    }
                }
                catch
                {
                    anyEnabled = false;

                }
                return anyEnabled;
            }
        }

        /// <summary>
        /// Matches any rule whose ApplicationName equals the path ignoring case, whatever its
        /// action, ports or enabled state.
        /// </summary>
        public bool HasAuthorization(string applicationFullPath)
        {
            foreach (INetFwRule rule in FirewallPolicy.Rules)
            {
                if (String.Compare(rule.ApplicationName, applicationFullPath, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds one enabled allow rule for TCP on all interface types, named and described by
        /// appName and tagged with a fixed group name. Nothing is added when any rule already names
        /// the path.
        /// </summary>
        public void GrantAuthorization(string applicationFullPath, string appName)
        {
            if (HasAuthorization(applicationFullPath))
            {
                return;
            }
            Type type = Type.GetTypeFromProgID("HNetCfg.FWRule");
            INetFwRule newRule = (INetFwRule)Activator.CreateInstance(type);
            newRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            newRule.Description = appName;
            newRule.Enabled = true;
            newRule.InterfaceTypes = "All";
            newRule.Name = appName;
            newRule.ApplicationName = applicationFullPath;
            newRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            newRule.Grouping = "PrineRex";
            FirewallPolicy.Rules.Add(newRule);
        }
        public void RemoveAuthorization(string applicationFullPath)
        {
            if (HasAuthorization(applicationFullPath))
            {
                // Matching rules are collected first and removed after the loop, so the rule
                // collection is not changed while it is being enumerated. Each rule is removed by
                // its Name.
                List<INetFwRule> rules = new List<INetFwRule>();
                foreach (INetFwRule rule in FirewallPolicy.Rules)
                {
                    if (String.Compare(rule.ApplicationName, applicationFullPath, true) == 0)
                    {
                        rules.Add(rule);
                    }
                }
                foreach (INetFwRule rule in rules)
                {
                    FirewallPolicy.Rules.Remove(rule.Name);
                }
            }
        }

        /// <summary>
        /// Formats the number so that it can be compared with the LocalPorts string.
        /// </summary>
        public bool IsPortOpen(int portNo)
        {
            return IsPortOpen(portNo.ToString());
        }
        /// <summary>
        /// Exact, case-sensitive comparison with LocalPorts. A rule whose LocalPorts is "80,443"
        /// therefore does not count as opening "80".
        /// </summary>
        public bool IsPortOpen(string portNo)
        {
            foreach (INetFwRule rule in FirewallPolicy.Rules)
            {
                if (rule.LocalPorts == portNo)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Passes a null appName, so the new rule is not tied to any program.
        /// </summary>
        public void OpenPort(string title, int portNo)
        {
            OpenPort(title, portNo.ToString(), null);
        }
        /// <summary>
        /// A non-empty appName becomes the rule's ApplicationName, which ties the rule to that
        /// program. The title serves as both name and description, and the rule is TCP on all
        /// interfaces in the fixed group.
        /// </summary>
        public void OpenPort(string title, string portNo, string appName)
        {
            if (!IsPortOpen(portNo))
            {
                Type type = Type.GetTypeFromProgID("HNetCfg.FWRule");
                INetFwRule newRule = (INetFwRule)Activator.CreateInstance(type);
                if (!string.IsNullOrEmpty(appName))
                {
                    newRule.ApplicationName = appName;
                }
                newRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                newRule.Description = title;
                newRule.Enabled = true;
                newRule.InterfaceTypes = "All";
                newRule.Name = title;
                newRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                newRule.LocalPorts = portNo;
                newRule.Grouping = "PrineRex";
                FirewallPolicy.Rules.Add(newRule);
            }
        }

        public void ClosePort(int portNo)
        {
            ClosePort(portNo.ToString());
        }
        /// <summary>
        /// Gathers every rule whose LocalPorts equals portNo, using a culture-sensitive,
        /// case-sensitive compare. Each one is removed by name after enumeration finishes.
        /// </summary>
        public void ClosePort(string portNo)
        {
            if (IsPortOpen(portNo))
            {
                List<INetFwRule> rules = new List<INetFwRule>();
                foreach (INetFwRule rule in FirewallPolicy.Rules)
                {
                    if (String.Compare(rule.LocalPorts, portNo) == 0)
                    {
                        rules.Add(rule);
                    }
                }
                foreach (INetFwRule rule in rules)
                {
                    FirewallPolicy.Rules.Remove(rule.Name);
                }
            }
        }

        public List<string> EnableAllRulesForPort(int portNo, bool enabled)
        {
            // Formats the number and defers to the string overload.
            return EnableAllRulesForPort(portNo.ToString(), enabled);
        }

        /// <summary>
        /// Sets every rule on the exact port string whose state differs from enabled, and returns
        /// the names it changed. For example, two disabled rules on "8080" with enabled=true return
        /// both names. Rules already in the wanted state are neither changed nor listed, so an
        /// empty list means nothing changed.
        /// </summary>
        public List<string> EnableAllRulesForPort(string portNo, bool enabled)
        {
            List<string> enabledRules = new List<string>();
            foreach (INetFwRule rule in FirewallPolicy.Rules)
            {
                if (rule.LocalPorts == portNo && rule.Enabled != enabled)
                {
                    enabledRules.Add(rule.Name);
                    rule.Enabled = enabled;
                }
            }
            return enabledRules;
        }

    }  // end FirewallHelperVista
}
