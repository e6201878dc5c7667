/*
 * Checks whether the given credentials belong to an administrator account. Because the check needs
 * the logon-as-batch right, the command grants it for the duration if the account lacks it. The
 * right is removed again only when this command granted it and the account turns out not to be an
 * admin. On any exception the error is logged and Result stays false.
 */
using WelmeVio.BA.Daemons.Core;
using WelmeVio.HelperApplications;
using WelmeVio.Logging;
using WelmeVio.Security.UserRights;

using System;
namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class BAUIGroupMembershipCheckCommand : BADaemonCommand
	{
		public string Domain;
		public string UserName;
		public string Password;
		public bool Result;

		public BAUIGroupMembershipCheckCommand()
		{
			this.Result = false;
		}

		public BAUIGroupMembershipCheckCommand(string domain, string userName, string password)
			: this()
		{
			this.Domain = domain;
			this.UserName = userName;
			this.Password = password;
		}

		protected override void Execute()
		{
			try
			{
				Boolean fRightsWhereSelfAssigned = GrantUserRights.AccountHasRights(this.UserName, SERights.LogonAsBatch);
				if (fRightsWhereSelfAssigned == false)
				{
					GrantUserRights.AddRightsToAccount(this.UserName, SERights.LogonAsBatch);
				}

				this.Result = StartProcess.IsAdminAccount(this.UserName, this.Password, this.Domain);
				// Accounts that already had the right keep it, and admins keep a right granted
				// here.
				if (this.Result == false && fRightsWhereSelfAssigned == false)
				{
					GrantUserRights.RemoveRightsFromAccount(this.UserName, SERights.LogonAsBatch);
				}
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.Error, "Server", "BAUI01", "BAUIGroupMembershipCheckCommand", e);
			}
		}
	}
}
