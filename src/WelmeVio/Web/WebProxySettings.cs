/*
 * Stored proxy configuration (mode, host URL, port and encrypted user name and password) that
 * turns into an IWebProxy for a request. GetProxy is the entry point: ForceNoProxy yields null,
 * SpecificProxy builds a proxy from Url and Port, and any other mode uses the system default
 * proxy. A proxy that still has no credentials then gets CPAU run credentials or the process
 * defaults. The Url setter keeps only scheme and host, so the port lives only in Port and is
 * joined to the host when the proxy is built.
 */
using System;
using System.Runtime.Serialization;
using System.Net;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.HelperApplications;
using WelmeVio.Web;

namespace WelmeVio.Web
{
    [ClassSetting(ClassSectionType.SingleOnly), Serializable]
    public class WebProxySettings : SettingsBase, IWebProxySettings
    {
        [Setting] private WebProxyMode webProxyMode;
        [Setting] private string        url;
        /// <summary>
        /// Url carries no port, so this value is what GetSpecificWebProxy puts on the proxy
        /// address.
        /// </summary>
        [Setting] private int           port = 80;
        [EncryptedSetting] private string username;
        [EncryptedHiddenSetting] private string password;


        public WebProxyMode WebProxyMode { get => webProxyMode; set => webProxyMode = value; }

        public string Url { get => url;
            set
            {
                var cleanedUrl = CleanUrl(value);
                // If CleanUrl could not parse the text it returns the raw string, and
                // ValidateAndReduce then throws UriFormatException. An unparsable value is
                // therefore rejected and url keeps its old value.
                url = cleanedUrl == null ? null : ValidateAndReduce(cleanedUrl);
            }
        }

        public int Port
        {
            get => port;
            set
            {
                port = value;
            }
        }

        public string UserName { get => username;
            set
            {
                if (value != null && value.Split('\\').Length > 2)
                {
                    throw new ArgumentException("WebProxy UserName should not contain more than one backslash");
                }
                username = value;
            }
        }
        public string Password { get => password; set => password = value; }


        public WebProxySettings() : base()
        {
            LoadSettings();
        }

        /// <summary>
        /// LoadSettings is not called here, so field values come from the serialized data through
        /// the base constructor.
        /// </summary>
        public WebProxySettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public string CleanUrl(string userUrl)
        {
            if (userUrl == null) {
                return null;
            }
            userUrl = userUrl.TrimStart('\\', '/'); // old incorrect entries
            if (userUrl.Contains("\\"))
            {
                userUrl = userUrl.Substring(0, userUrl.IndexOf('\\'));
            }
            if (! userUrl.Contains("://"))
            {
                userUrl = "http://" + userUrl;
            }
            try
            {
                return ValidateAndReduce(userUrl);
            }catch
            {
                // Returns the prefixed but unreduced text; the Url setter parses it again.
                return userUrl;
            }
        }

        private static string ValidateAndReduce(string userUrl)
        {
            Uri validatedUri = new Uri(userUrl);
            return new UriBuilder(validatedUri.Scheme, validatedUri.Host).Uri.AbsoluteUri;
        }

        public ICredentials GetSpecificCredentials(Uri uri)
        {
            // Both values are required. A null result makes GetProxy fill in CPAU run or default
            // credentials.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return null;
            }
            NetworkCredential credentials;
            if (username.Contains("\\"))
            {
                string[] bits = username.Split('\\');
                // "CORP\svc" gives user "svc" in domain "CORP".
                credentials = new NetworkCredential(bits[1], password, bits[0]);
            }
            else
            {
                credentials = new NetworkCredential(username, password);
            }

            return credentials;
        }

        public IWebProxy GetSpecificWebProxy(Uri requestUri)
        {
            if (this.Url == null)
            {
                return null;
            }
            WebProxy proxy;
            UriBuilder builder = new UriBuilder(Url);
            builder.Port = Port;
            Uri proxyUris = builder.Uri;
            ICredentials credentials = GetSpecificCredentials(requestUri);
            if (credentials == null)
            {
                proxy = new WebProxy(proxyUris);
                EventLog.AlternateLog("WebProxy", "No credentials for specific proxy " + proxyUris.ToString());
            }
            else
            {
                // bypassOnLocal is false and the bypass list is empty, so every request goes
                // through this proxy.
                proxy = new WebProxy(proxyUris, false, new string[] { }, credentials);
                EventLog.AlternateLog("WebProxy", "Specific credentials for specific proxy " + proxyUris.ToString());
            }
            return proxy;
        }

        /// <summary>
        /// Returns the proxy based on WebProxyMode
        /// depending on the selected mode this could either be a ForceNoProxy, DefaultProxy or SpecificProxy
        /// for the last two credentials could be needed
        /// it uses GetBUIorDefaultCredentials() to determine the default credentials) 
        /// </summary>
        /// <param name="requestUri"></param>
        /// <returns></returns>
        public IWebProxy GetProxy(Uri requestUri)
        {
            WebProxyMode mode = this.WebProxyMode;
            if(mode==WebProxyMode.ForceNoProxy)
            {
                return null;
            }
            IWebProxy proxy;
            if (mode == WebProxyMode.SpecificProxy)
            {
                proxy = GetSpecificWebProxy(requestUri);
            }
            else
            {
                // Every mode other than ForceNoProxy and SpecificProxy takes this branch.
                proxy = WebRequest.DefaultWebProxy;
                EventLog.AlternateLog("WebProxy", "Using default proxy");
            }

            // This covers a specific proxy built without stored credentials and a default proxy
            // that has none.
            if(proxy != null && proxy.Credentials==null)
            {
                EventLog.AlternateLog("WebProxy", "Updating proxy credentials as they are empty");
                proxy.Credentials = GetBUIOrDefaultCredentials( requestUri );
            }
            return proxy;
        }

        public void SaveSettings()
        {
            base.SaveSettings();
        }

        /// <summary>
        ///  returns the BUI user credentials if available or default network credentials
        /// </summary>
        public static ICredentials GetBUIOrDefaultCredentials(Uri requestUri)
        {
            // Check if we are running via CPAU and retrieve BUI creds if present
            string domain;
            string userName;
            string password;
            // The out values are used only when this returns true.
            bool useBUICredentials = StartProcess.PerformRunViaCPAU(out domain, out userName, out password);


            // Running via CPAU so use the BUI credentials
            if (useBUICredentials)
            {
                EventLog.AlternateLog("WebProxy", "Use BUI credentials for web request and/or proxy");
                return new NetworkCredential(userName, password, domain);
            }
            // Not running via CPAU so use the default credentials
            else
            {
                EventLog.AlternateLog("WebProxy", "Using default credentials for web request and/or proxy");
                // These are the credentials of the process's current security context.
                return CredentialCache.DefaultCredentials;
            }
        }
    }
}
