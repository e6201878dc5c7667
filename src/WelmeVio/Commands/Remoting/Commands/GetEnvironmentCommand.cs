/*
 * When executed, records the account name, domain, machine name and whether the process runs as
 * the system account. These are stored in serializable fields, so they travel with the command
 * object.
 */
using System;
using WelmeVio.Serialization.UnRemoting;
using WelmeVio.Commands.Remoting;
using WelmeVio.Commands;

namespace WelmeVio.Commands.Remoting.Commands
{
	[Serializable]
	public class GetEnvironmentCommand : RemotableCommand
	{
		private string userName;
		private string domainName;
		private string machineName;
		private bool isSystemAccount;

		public string UserName
		{
			get { return userName; }
		}

		public string DomainName
		{
			get { return domainName; }
		}

		public string MachineName
		{
			get { return machineName; }
		}

		public bool IsSystemAccount
		{
			get { return isSystemAccount; }
		}

		public GetEnvironmentCommand()
		{
		}

		/// <summary>
		/// The values describe the process in which Execute runs, not the one that created the
		/// command.
		/// </summary>
		protected override void Execute()
		{
			userName = System.Environment.UserName;
			domainName = System.Environment.UserDomainName;
			machineName = System.Environment.MachineName;
			isSystemAccount = HelperApplications.StartProcess.AreWeRunningAsSystemAccount;
		}
	}
}
