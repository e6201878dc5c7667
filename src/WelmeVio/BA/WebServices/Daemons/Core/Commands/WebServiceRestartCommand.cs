/*
 * Serializable daemon command that restarts the shared web service instance when executed.
 */
using System;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.WebServices;
using WelmeVio.Settings;

namespace WelmeVio.BA.WebServices.Daemons.Core.Commands
{
    /// <summary>
    /// The command which restarts the web service.
    /// </summary>
    [Serializable]
    public class WebServiceRestartCommand : BADaemonCommand
    {
        static WebServiceRestartCommand()
        {
            // A static constructor runs once, before the type is first used.
            StaticSettings.Load(typeof(WebServiceRestartCommand));
        }

        public WebServiceRestartCommand()
        {
        }

        protected override void Execute()
        {
			// Acts on the static instance; the command carries no data of its own.
			WebService.Instance.Restart();
        }
    }
}
