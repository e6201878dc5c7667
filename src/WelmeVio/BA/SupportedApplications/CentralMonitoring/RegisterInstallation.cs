/*
 * Declares the installation-registration message, which adds nothing to BaseMessage.
 */
using System;


using WelmeVio.Preferences;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.Settings;
using WelmeVio.Globalization;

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
