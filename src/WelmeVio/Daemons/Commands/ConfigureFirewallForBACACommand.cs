/*
 * Adds or removes Windows firewall exceptions for one service executable and one port, depending
 * on EnableFirewallExceptions. Execute stops early when the firewall helper is absent, not
 * installed, or disabled on every network profile. The executable and the port each get their own
 * try block. A failure on one is written to the event log and appended to ErrorMessage, and the
 * other is still handled. ErrorMessage starts empty and only grows during a run, so callers read
 * it after execution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Globalization;
using WelmeVio.Net;
using WelmeVio.Preferences;
using WelmeVio.Logging;

namespace WelmeVio.Daemons.Commands
{
  [Serializable]
  public class ConfigureFirewallForBACACommand : WelmeVio.Commands.Remoting.RemotableCommand
  {
    /// <summary>
    /// Format arguments: {0} is the executable name or the text "port: N", and {1} is the exception
    /// message.
    /// </summary>
    [LocalizedSetting]
    private static string lsAddError = "Failed to authorize {0}: {1}";

    [LocalizedSetting]
    private static string lsRemoveError = "Failed to remove {0}: {1}";

    /// <summary>
    /// Only one of these two lists is used per run, chosen through Apps by ForMultiSiteManager.
    /// </summary>
    private IList<string> apps = new List<string>{ "PrineRexService.exe" };
    private IList<string> appsBAMM = new List<string>{ "PrineRexMultiSiteManagerService.exe" };

    public ConfigureFirewallForBACACommand()
    {
      // Starting empty means a run with no failures leaves ErrorMessage as an empty string.
      ErrorMessage = string.Empty;
    }

    private IEnumerable<string> Apps
    {
      get
      {
        // ForMultiSiteManager false yields apps, and true yields appsBAMM.
        return (ForMultiSiteManager == false) ? apps : appsBAMM;
      }
    }

    public int BACAPort { get; set; }

    public string ErrorMessage { get; set; }

    public bool EnableFirewallExceptions { get; set; }

    public bool ForMultiSiteManager { get; set; }

    /// <summary>
    /// Public entry that calls the protected Execute directly in the current process.
    /// </summary>
    public void ExecuteLocally()
    {
      Execute();
    }

    protected override void Execute()
    {
      FirewallHelper fw = FirewallHelper.Instance;
      if (fw == null)
      {
        EventLog.LogEvent(EventLevel.Info, "ConfigureFirewall", "Windows firewall is not installed");
        return;
      }

      if (!fw.IsFirewallInstalled)
      {
        EventLog.LogEvent(EventLevel.Info, "ConfigureFirewall", "Windows firewall is not installed");
        return;
      }
      if (!fw.IsFirewallEnabledForAnyNetworkProfile)
      {
        EventLog.LogEvent(EventLevel.Info, "ConfigureFirewall", "Windows firewall is installed but not running.");
        return;
      }

      string path = BasicPreferences.GetInstance().InstallationPath;
      if (EnableFirewallExceptions)
      {
        foreach (string app in Apps)
        {
          try
          {
            string filePath = Path.Combine(path, app);
            // A missing executable is skipped without an event log entry or an ErrorMessage line.
            if (false == File.Exists(filePath))
            {
              continue;
            }
            // The exception is named after the file without its extension, so "A.exe" becomes "A".
            fw.GrantAuthorization(filePath, Path.GetFileNameWithoutExtension(app));
          }
          catch (Exception ex)
          {
            EventLog.LogError(ErrorLevel.Error, "FirewallHelper", "", "GrantAuthorization", ex);
            LogAddError(app, ex);
          }
        }
        try
        {
          // The port is opened even when every executable was skipped or failed.
          fw.OpenPort("PrineRex Remote Management Service", BACAPort);
        }
        catch (Exception ex)
        {
          string name = "port: " + BACAPort.ToString();
          EventLog.LogError(ErrorLevel.Error, "FirewallHelper.OpenPort", "", name, ex);
          LogAddError(name, ex);
        }
      }
      else
      {
        foreach (string app in Apps)
        {
          try
          {
            string filePath = Path.Combine(path, app);
            // Unlike the grant branch, there is no File.Exists check before removal.
            fw.RemoveAuthorization(filePath);
          }
          catch (Exception ex)
          {
            EventLog.LogError(ErrorLevel.Error, "FirewallHelper", "", "RemoveAuthorization", ex);
            LogRemoveError(app, ex);
          }
        }
        try
        {
          fw.ClosePort(BACAPort);
        }
        catch (Exception ex)
        {
          string name = "port: " + BACAPort.ToString();
          EventLog.LogError(ErrorLevel.Error, "FirewallHelper.ClosePort", "", name, ex);
          LogRemoveError(name, ex);
        }
      }
    }

    private void LogAddError(string nameOrPort, Exception e)
    {
      // Each failure text is appended directly after the previous one with no separator.
      ErrorMessage += string.Format(lsAddError, nameOrPort, e.Message);
    }

    private void LogRemoveError(string nameOrPort, Exception e)
    {
      ErrorMessage += string.Format(lsRemoveError, nameOrPort, e.Message);
    }
  }
}
