/*
 * Serializable daemon command whose Execute starts the WebService singleton; the static
 * constructor runs StaticSettings.Load for this type once, before the class is first used.
 */
using System;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Settings;

namespace WelmeVio.BA.WebServices.Daemons.Core.Commands
{
    /// <summary>
    /// The command which starts the web service.
    /// </summary>
    [Serializable]
    public class WebServiceStartCommand : BADaemonCommand
    {
        static WebServiceStartCommand()
        {
            StaticSettings.Load(typeof(WebServiceStartCommand));
        }

        public WebServiceStartCommand()
        {
        }

        protected override void Execute()
        {
			WebService.Instance.Start();
        }
    }
}
