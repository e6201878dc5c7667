/*
 * Serializable daemon command whose Execute stops the WebService singleton; StaticSettings.Load
 * runs for this type once, from the static constructor, before the class is first used.
 */
using System;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Settings;

namespace WelmeVio.BA.WebServices.Daemons.Core.Commands
{
    /// <summary>
    /// The command which stops the web service.
    /// </summary>
    [Serializable]
    public class WebServiceStopCommand : BADaemonCommand
    {
        static WebServiceStopCommand()
        {
            StaticSettings.Load(typeof(WebServiceStopCommand));
        }

        public WebServiceStopCommand()
        {
        }

        protected override void Execute()
        {
			WebService.Instance.Stop();
        }
    }
}
