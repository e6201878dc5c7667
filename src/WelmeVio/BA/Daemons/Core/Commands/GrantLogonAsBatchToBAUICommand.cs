/*
 * Grants the logon-as-batch right to the account named by BasicPreferences.UserName. There is no
 * error handling here, so failures propagate.
 */
using System;
using System.Web;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Preferences;
using WelmeVio.Security.UserRights;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class GrantLogonAsBatchToBAUICommand : BADaemonCommand
	{
		public GrantLogonAsBatchToBAUICommand() 
		{
		}

		protected override void Execute()
		{
            GrantUserRights.AddRightsToAccount(BasicPreferences.GetInstance().UserName, SERights.LogonAsBatch);
		}

	}
}
