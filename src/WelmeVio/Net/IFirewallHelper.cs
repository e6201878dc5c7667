using System.Collections.Generic;

namespace WelmeVio.Net
{
    /// <summary>
    /// What FirewallHelper asks of the firewall API in use: FirewallHelperPreVista or
    /// FirewallHelperVista.
    /// </summary>
    public interface IFirewallHelper
    {
        bool IsFirewallInstalled { get; }
        bool IsFirewallEnabled { get; }
        bool IsFirewallEnabledForAnyNetworkProfile { get; }
        bool HasAuthorization(string applicationFullPath);
        void GrantAuthorization(string applicationFullPath, string appName);
        void RemoveAuthorization(string applicationFullPath);
        bool IsPortOpen(int portNo);
        bool IsPortOpen(string portNo);
        void OpenPort(string title, int portNo);
        void OpenPort(string title, string portNo, string appName);
        void ClosePort(int portNo);
        void ClosePort(string portNo);
        List<string> EnableAllRulesForPort(int portNo, bool enabled);
        List<string> EnableAllRulesForPort(string portNo, bool enabled);
    }
}
