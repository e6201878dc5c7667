/*
 * Exposes firewall queries and changes (installed and enabled state, application authorization,
 * port opening, closing and rule toggling) through one process-wide object. Every public member
 * forwards to an IFirewallHelper implementation that is picked on first use from the WindowsInfo
 * PreVista flag and then kept. Callers go through Instance and never choose the implementation
 * themselves.
 */
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Management;
using WelmeVio.Functional;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelmeVio.Net
{
    public class FirewallHelper
    {
        /// <summary>
        /// Sole instance, created on first read of Instance.
        /// </summary>
        private static FirewallHelper instance;

        /// <summary>
        /// Stays null until Helper is first read and then holds the chosen implementation.
        /// </summary>
        private IFirewallHelper helper;
        private IFirewallHelper Helper
        {
            get
            {
                // The OS check runs only while the field is null, so the first access decides the
                // implementation for the life of this object.
                if (helper == null)
                {
                    // Pre-Vista systems get FirewallHelperPreVista; all other systems get
                    // FirewallHelperVista.
                    if (WelmeVio.SupportedApplications.WindowsInfo.Instance.PreVista)
                        helper = FirewallHelperPreVista.Instance;
                    else
                        helper = FirewallHelperVista.Instance;
                }

                return helper;
            }
        }

        public static FirewallHelper Instance
        {
            get
            {
                // Locking on the type object makes concurrent first callers share one created
                // instance.
                lock (typeof(FirewallHelper))
                {
                    if (instance == null)
                    {
                        instance = new FirewallHelper();
                    }

                    return instance;
                }
            }
        }

        public bool IsFirewallInstalled
        {
            get
            {
                return Helper.IsFirewallInstalled;
            }
        }

        public bool IsFirewallEnabled
        {
            get
            {
                return Helper.IsFirewallEnabled;
            }
        }

        public bool IsFirewallEnabledForAnyNetworkProfile
        {
            get
            {
                return Helper.IsFirewallEnabledForAnyNetworkProfile;
            }
        }

        public bool HasAuthorization(string fullPath)
        {
            return Helper.HasAuthorization(fullPath);
        }

        public void GrantAuthorization(string applicationFullPath, string appName)
        {
            Helper.GrantAuthorization(applicationFullPath, appName);
        }

        public void RemoveAuthorization(string applicationFullPath)
        {
            Helper.RemoveAuthorization(applicationFullPath);
        }

        public bool IsPortOpen(int portNo)
        {
            return Helper.IsPortOpen(portNo);
        }

        public bool IsPortOpen(string portNo)
        {
            return Helper.IsPortOpen(portNo);
        }

        public void OpenPort(string title, int portNo)
        {
            Helper.OpenPort(title, portNo);
        }

        public void OpenPort(string title, string portNo, string appName)
        {
            Helper.OpenPort(title, portNo, appName);
        }

        public void ClosePort(int portNo)
        {
            Helper.ClosePort(portNo);
        }

        public void ClosePort(string portNo)
        {
            Helper.ClosePort(portNo);
        }

        /// <summary>
        /// The list comes from the implementation unchanged, and this class adds no meaning to its
        /// strings.
        /// </summary>
        public List<string> EnableAllRulesForPort(int portNo, bool enabled)
        {
            return Helper.EnableAllRulesForPort(portNo, enabled);
        }

        public List<string> EnableAllRulesForPort(string portNo, bool enabled)
        {
            return Helper.EnableAllRulesForPort(portNo, enabled);
        }
    }
}
