/*
 * Declares a message type that adds nothing to BaseMessage; its constructor only calls the base
 * constructor.
 */
using System;
using WelmeVio.BA.SupportedApplications.CentralMonitoring;
using WelmeVio.Preferences;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    [Serializable]
    public class Ping : BaseMessage
    {
        public Ping()
            : base()
        {

        }
    }
}
