using System;


using WelmeVio.Web.Cache;
using WelmeVio.Database;
using WelmeVio.Preferences;
using WelmeVio.SysInfo.Net;
using WelmeVio.Xml;
using WelmeVio.Logon;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.Reporting.Logging;
using WelmeVio.Settings;
using WelmeVio.Reporting;
using WelmeVio.Globalization;
using WelmeVio.BA.License;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    [Serializable]
    public class RegisterInstallation : BaseMessage
    {
                
        /// <summary>
        /// All content comes from BaseMessage.
        /// </summary>
        public RegisterInstallation() :base()
        {
            
        }

       
    }
}
