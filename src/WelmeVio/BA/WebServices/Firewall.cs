/*
 * Collects two named executables from the installation folder and grants or removes firewall
 * authorization for each one through FirewallHelper. The constructor fills the app map once, so
 * files that appear later are only picked up by a new Firewall. AddExceptions and RemoveExceptions
 * share that map and report overall success as a bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Net;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.WebServices
{
    public class Firewall
    {
        private Dictionary<string, Path> apps;

        public Firewall()
        {
            Initialize();
        }

        private void Initialize()
        {
            apps = new Dictionary<string, Path>();

            // look for files to be firewalled
            List<string> audit = new List<string> { "PrineRexService.exe", "BARemoteConsole.exe" };
            Path installPath = Path.FromString(BasicPreferences.GetInstance().InstallationPath);
            foreach (var appName in audit)
            {
                var path = installPath.Construct(new Path.Component(appName));
                if (File.Exists(path.LogicalPath))
                {
                    string uiName = System.IO.Path.GetFileNameWithoutExtension(appName);
                    // Keyed by the file name without its extension, so BARemoteConsole.exe becomes
                    // BARemoteConsole. AddExceptions passes that key as the second argument to
                    // GrantAuthorization. Files that are missing are skipped.
                    apps[uiName] = path;
                }
            }
        }

        public bool AddExceptions()
        {
            var helper = FirewallHelper.Instance;
            // With no helper nothing can be changed, which is reported as failure. With no
            // firewall installed there is nothing to do, which is reported as success.
            if (helper == null)
                return false;

            if (!helper.IsFirewallInstalled)
                return true;

            bool success = true;
            foreach (var kvp in apps)
            {
                try
                {
                    helper.GrantAuthorization(kvp.Value.LogicalPath, kvp.Key);
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.DebugVerbose, "FirewallHelper", "", "GrantAuthorization", ex);
                    // Later apps are still tried, but one failure makes the whole call return
                    // false.
                    success = false;
                }
            }

            return success;
        }

        public bool RemoveExceptions()
        {
            var helper = FirewallHelper.Instance;
            if (helper == null)
                return false;

            if (!helper.IsFirewallInstalled)
                return true;

            bool success = true;
            foreach (var kvp in apps)
            {
                try
                {
                    helper.RemoveAuthorization(kvp.Value.LogicalPath);
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.DebugVerbose, "FirewallHelper", "", "RemoveAuthorization", ex);
                    success = false;
                }
            }

            return success;
        }
    }
}
