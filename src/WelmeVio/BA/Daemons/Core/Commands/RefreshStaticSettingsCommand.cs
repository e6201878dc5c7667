/*
 * Reloads, inside the daemon process, the global email, net-send and printer lists, then the basic
 * preferences, then the trial, activation and product manager settings. This lets changes saved
 * elsewhere take effect without restarting the daemon.
 */
using System;
using System.Web;

using WelmeVio.Licensing;
using WelmeVio.Preferences;

using WelmeVio.BA.GlobalSelections.NetSend;
using WelmeVio.BA.GlobalSelections.Printer;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class RefreshStaticSettingsCommand : BADaemonCommand
	{
		public RefreshStaticSettingsCommand()
			: base()
		{
		}

		protected override void Execute()
		{
			GlobalEmailList.Init();
			NetSendList.Init();
			GlobalPrinterList.Init();

			BasicPreferences.GetInstance().LoadSettings();

            TrialManager.GetInstance().LoadSettings();
            ActivationManager.GetInstance().LoadSettings();
			// Refresh settings for the product manager, if there any changes
			// in the configuration, this will ensure that all services, BAUI, self
			// checks, BABU have the correct configuration, resulting in correct
			// licensing handling.
			ProductManager.GetInstance().LoadSettings();
		}
	}
}
