using System;
using System.Windows.Forms;

using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.PrineRex;

namespace GRT
{
	/// <summary>
	/// Starts the granular restore (GRT.exe): its window over the catalogue named by
	/// -catalog:PATH (see -? for the other switches).
	/// </summary>
	public class Program : PrineRexExceptionCatchingProgram
	{
		private readonly string[] args;

		private Program(string[] args)
		{
			this.args = args;
		}

		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			new Program(args).Main();
		}

		/// <summary>
		/// The restore's activities are the service's (RestoreProgressController makes them through
		/// the BA daemon), so GRT reaches the service's daemons over IPC.
		/// </summary>
		protected override void PostInitialize()
		{
			WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
			SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
			FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
		}

		protected override Form CreateMainForm()
		{
			return new GRTMainForm(args);
		}
	}
}
