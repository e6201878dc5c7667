using System;
using System.Windows.Forms;

using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.PrineRex;

namespace PrineRexRestore
{
	/// <summary>
	/// Starts the restore console: its main form, whose controller loads the backups of the
	/// execution keys given as arguments (or the newest known ones) once it shows.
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
		/// The confirmation screen asks the service which backups are running before a restore,
		/// so the console reaches the service's daemons over IPC.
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
			return new MainForm(args);
		}
	}
}
