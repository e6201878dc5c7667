using System;
using System.Net;

namespace WelmeVio.Web
{
    /// <summary>
    /// The saved proxy choice for web requests: no proxy, the system's, or a specific one.
    /// </summary>
    public interface IWebProxySettings
    {
        WebProxyMode WebProxyMode { get; set; }
        string Url { get; set; }
        int Port { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        IWebProxy GetProxy(Uri requestUri);
        void SaveSettings();
    }
}
