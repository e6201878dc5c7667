/*
 * IsRunning is true only when the firewall helper exists, the firewall is installed, and it is
 * enabled for at least one network profile. Any failing condition gives false.
 */
using System;
using System.Web;

using WelmeVio.BA.Daemons.Core;

using WelmeVio.Net;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class CheckIsWindowsFirewallRunningCommand : RemotableCommand
	{
		public bool IsRunning
		{
			get;
			private set;
		}

		public CheckIsWindowsFirewallRunningCommand()
		{
		}

		protected override void Execute()
		{
			FirewallHelper firewallHelper = FirewallHelper.Instance;

			if (firewallHelper == null || !firewallHelper.IsFirewallInstalled || !firewallHelper.IsFirewallEnabledForAnyNetworkProfile)
			{
				this.IsRunning = false;
				return;
			}

			this.IsRunning = true;
		}
	}
}
