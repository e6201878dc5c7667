/*
 * Serializable daemon command that stores the ICentralAdminConfigurableSettings given at
 * construction and, when executed, passes them to WebService.Instance.UpdateSettings.
 * StaticSettings.Load runs for this type once before first use.
 */
using System;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Settings;

namespace WelmeVio.BA.WebServices.Daemons.Core.Commands
{
    /// <summary>
    /// The command which updates settings of the web service.
    /// </summary>
    [Serializable]
    public class WebServiceUpdateSettingsCommand : BADaemonCommand
    {
        /// <summary>
        /// Carried inside the command, so the settings travel with it to wherever the invoker
        /// executes it.
        /// </summary>
        private ICentralAdminConfigurableSettings settings;

        static WebServiceUpdateSettingsCommand()
        {
            StaticSettings.Load(typeof(WebServiceUpdateSettingsCommand));
        }

        public WebServiceUpdateSettingsCommand(ICentralAdminConfigurableSettings settings)
        {
            this.settings = settings;
        }

        protected override void Execute()
        {
            WebService.Instance.UpdateSettings(this.settings);
        }
    }
}
