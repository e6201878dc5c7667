/*
 * Configures the web service for standalone use, keeping its own port setting and credentials in
 * the application-specific "webservices" settings section. The internal constructor fills an empty
 * Username or Password with a shared default value and saves straight away. IsConfigured reports
 * whether either credential has moved away from that default or HTTPS is turned on.
 */
using System;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Serialization;
using WelmeVio.BA.WebServices.Security;
using WelmeVio.Serialization;
using WelmeVio.Serialization.Stores;
using WelmeVio.Security;
using WelmeVio.Settings;
using SettingAttribute = WelmeVio.Settings.SettingAttribute;
using WelmeVio.WebServices;
using WelmeVio.IO;
using WelmeVio.Logging;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.Api.Swagger;
using ServiceStack.Logging;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.Text;
using ServiceStack.ServiceHost;
using WelmeVio.Globalization;
using WelmeVio.Functional;

namespace WelmeVio.BA.WebServices
{
    [Synchronization]
    [Serializable, ClassSetting(ClassSectionType.Sectioned, StoreType.ApplicationSpecificOnly, "webservices", false)]
    class StandaloneWebService : WebService
    {
        static readonly string defaultUsernamePassword = "DEFAULT_CREDENTIAL_PLACEHOLDER";

        /// <summary>
        /// Defaults to one above DefaultPort and is read and written through Port.
        /// </summary>
        [Setting] int standalonePort = DefaultPort + 1;

        internal StandaloneWebService()
        {
            if (String.IsNullOrEmpty(Username))
            {
                Username = defaultUsernamePassword;
            }

            if (String.IsNullOrEmpty(Password))
            {
                Password = defaultUsernamePassword;
            }

            // Saves even when neither credential was changed.
            Save();
        }

    	/// <summary>
    	/// The deserialization constructor applies no defaults and does not save.
    	/// </summary>
    	public StandaloneWebService(SerializationInfo info, StreamingContext context) : base( info, context) {}

        public override int Port { get { return standalonePort; } set { standalonePort = value; } }

        protected override string LogName { get { return "bamm"; } }

        public override bool IsConfigured
        {
			// False only while both credentials still equal the default value and HTTPS is off.
			get { return (Username != defaultUsernamePassword || Password != defaultUsernamePassword || base.UseHttps); }
        }
    }
}
