using System;
using WelmeVio.BA.Daemons.Core.Commands;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Commands;

namespace WelmeVio.BA.Daemons.Core
{
	/// <summary>
	/// The client's way to the backup service's daemon: the shared instance each program sets up at
	/// start (over IPC to the service, or a no-op invoker inside it), the service proxies for jobs,
	/// activities, history, notifications and the MSP and MOP managers, and the commands that the
	/// service runs for the client.
	/// </summary>
	[Serializable]
	public class FlexibleBADaemonProxy : BADaemonProxy_Base
	{
		/// <summary>
		/// A null invoker passed to SetInstance clears this to null, so callers must handle a null
		/// Instance.
		/// </summary>
		private static FlexibleBADaemonProxy instance;

		public static FlexibleBADaemonProxy Instance
		{
			get { return instance; }
		}

		public static FlexibleBADaemonProxy SetInstance(ICommandInvoker commandInvoker, bool redirected)
		{
			instance = commandInvoker == null ? null : new FlexibleBADaemonProxy(commandInvoker, redirected);
			return instance;
		}

		public FlexibleBADaemonProxy(ICommandInvoker commandInvoker, bool redirected)
			: base(commandInvoker, redirected, null)
		{
		}

		/// <summary>
		/// A proxy of its own over the source's invoker.
		/// </summary>
		public FlexibleBADaemonProxy(FlexibleBADaemonProxy source)
			: base(source)
		{
		}

		/// <summary>
		/// Each read gives a new proxy over this one's invoker, so reading WithNoSponsorship on it
		/// changes only that proxy.
		/// </summary>
		public BADaemonProxy_JobService Jobs
		{
			get { return new BADaemonProxy_JobService(this); }
		}

		public BADaemonProxy_ActivityService Activities
		{
			get { return new BADaemonProxy_ActivityService(this); }
		}

		public BADaemonProxy_ActivityServiceSubscriptionProxy ActivitySubscriptions
		{
			get { return new BADaemonProxy_ActivityServiceSubscriptionProxy(this); }
		}

		public BADaemonProxy_BackupHistory History
		{
			get { return new BADaemonProxy_BackupHistory(this); }
		}

		public BADaemonProxy_NotificationService Notifications
		{
			get { return new BADaemonProxy_NotificationService(this); }
		}

		public IMSPManager MSPManager
		{
			get { return new BADaemonProxy_MSPManager(this); }
		}

		public IMopManager MopManager
		{
			get { return new BADaemonProxy_MopManager(this); }
		}

		/// <summary>
		/// Calls by name on this proxy itself go to the daemon; a redirected proxy passes them to
		/// the shared Instance.
		/// </summary>
		public override object GetService(IDaemonCommand daemonCommand)
		{
			if (redirected)
				return Instance.WithNoSponsorship;
			return daemonCommand.CommandDaemon;
		}

		/// <summary>
		/// Has the service reload its static settings; the caller does not wait for it.
		/// </summary>
		public virtual void RefreshStaticSettings()
		{
			BeginInvoke(new RefreshStaticSettingsCommand(), null, null);
		}

		/// <summary>
		/// Has the service open (or close) the firewall for the web service's port.
		/// </summary>
		public virtual void OpenFirewallForBACA(bool enableFirewallExceptions, int port, bool forMultiSiteManager, out string errorMessage)
		{
			ConfigureFirewallForBACACommand command = Invoke(new ConfigureFirewallForBACACommand
			{
				EnableFirewallExceptions = enableFirewallExceptions,
				BACAPort = port,
				ForMultiSiteManager = forMultiSiteManager
			});
			errorMessage = command.ErrorMessage;
		}

		/// <summary>
		/// Has the service allow (or stop allowing) the program over remote desktop; its error
		/// text is added to errorMessage.
		/// </summary>
		public virtual void ConfigureRDPRegistry(bool enableRDP, ref string errorMessage)
		{
			ConfigureRDPRegistryCommand command = Invoke(new ConfigureRDPRegistryCommand { EnableRDP = enableRDP });
			errorMessage += command.ErrorMessage;
		}
	}
}
