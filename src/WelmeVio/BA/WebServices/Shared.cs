/*
 * Defines a progress state enum for asynchronous operations and an interface listing the settings
 * that central administration can read or change.
 */
using WelmeVio.Functional;
using WelmeVio.WebServices.Api;
using WelmeVio.BA.WebServices.Api;

namespace WelmeVio.BA.WebServices
{
    /// <summary>
    /// Download status entries end as Finished on success and as Failed on cancellation or error.
    /// </summary>
    public enum AsyncProgressState
    {
        None = 0,
        NotStarted = 1,
        Started = 2,
        Running = 3,
        Finished = 4,
        Failed = 5,
    }

    #region Product Configuration

    public interface ICentralAdminConfigurableSettings
    {
        #region RemoteConsoleConfigurable
        bool EnableRemoteConsole { get; set; }
        #endregion

        string MachineName { get; }

        bool EnableCentralAdmin { get; set; }

        bool EnableAutomaticMachineDiscoveryInLAN { get; set; }

        int Port { get; set; }

        bool UseHttps { get; set; }

        string HostnameInCertificate { get; set; }

        string SslCertThumbprint { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        bool OpenPortsInWindowsFirewall { get; set; }

        bool IsSiteController { get; set; }
        string SiteControllerName { get; set; }
        string Comment { get; set; }
    }

    #endregion
}
