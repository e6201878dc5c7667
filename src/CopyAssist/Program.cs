/*
 * Entry point and host for the copy dialog: it builds the controller from the arguments and picks
 * the PrineRex or the stand-alone form. Before use it connects to running daemons over IPC when
 * the settings daemon answers, or else starts its own logging and settings daemons in-process;
 * afterwards it stops those local daemons and removes the remoting channels. Unhandled exceptions
 * also raise a popup.
 */
using System;
using System.Windows.Forms;

using WelmeVio;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Settings;

using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.PrineRex;
using WelmeVio.PrineRex.Diagnostics.UI;
using WelmeVio.Logging;

namespace CopyAssist
{
	/// <summary>
	/// This is CopyAssist, a graphical copy tool to be used as a stand-alone application or as part of the larger
	/// PrineRex program set.
	/// </summary>

	public class Program : PrineRexExceptionCatchingProgram
	{
		/// <summary>
		/// Set only when the process starts its own daemons; otherwise they stay null, which
		/// PostFinalize allows for.
		/// </summary>
		private static StandardLoggingCommandDaemon loggingDaemon;
		private static SettingsCommandDaemon settingsDaemon;
        
		#region Entry Point

		private string[] args;

		/// <summary>
		/// Visual styles and text rendering are set before any form is created, then control passes
		/// to the inherited Main of the new Program.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Required for WinXP GUI styles
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			new Program(args).Main();
		}

		#endregion

		#region Construction & Initialization

		public Program(string[] args)
		{
			this.args = args;
		}

		protected override Form CreateMainForm()
		{
			CopyAssistMainFormController controller = new CopyAssistMainFormController(this.args);

			// PrineRexMode is set only by the "-ba" argument.
			if (controller.PrineRexMode)
			{
				MainBAForm f = new MainBAForm();
				// The PrineRex form's localized Text becomes the product name.
				controller.ProductName = f.Text;

				f.Initialize(controller);
				return f;
			}
			else
			{
				MainForm f = new MainForm();
				f.Initialize(controller);
				return f;
			}
		}

		/// <summary>
		/// Builds the dialog for another application; it creates the form without going through
		/// Main.
		/// </summary>
		public static Form GetMainForm(string[] args)
		{
			Program p = new Program(args);
			return p.CreateMainForm();
		}

		protected override void PostInitialize()
		{
			WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

			SettingsDaemonProxy proxy = new SettingsDaemonProxy(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
			// When the settings daemon answers, the logging, settings and backup proxies all
			// switch to IPC invokers.
			if (proxy.CheckIsAlive())
			{
				BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

				StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
				SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
				FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
			}
			else
			{
				// No daemon answered: logging and settings run in this process, backup commands go
				// to a no-op invoker, and IsBAService is set.
				loggingDaemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
				settingsDaemon = SettingsCommandDaemon.CreateInstanceAndStart();

				StandardLoggingDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(loggingDaemon));
				SettingsDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(settingsDaemon), false);
				FlexibleBADaemonProxy.SetInstance(new NoOpCommandInvoker(), false);

				IsBAService = true;
			}

			SettingsBase.UseServer = true;
			StandardLoggingDaemonProxy.UseServer = true;
		}

		protected override void PostFinalize()
		{
			// Each daemon is stopped in its own try, so a failure stopping the first does not skip
			// the second or the channel cleanup.
			try
			{
				loggingDaemon?.Kill();
			}
			catch
			{
				// This is a big catch-all.
			}

			try
			{
				settingsDaemon?.Kill();
			}
			catch
			{
				// This is a big catch-all.
			}

			RemotingConfigurationEx.CleanupChannels();
		}

		#endregion

		#region Unhandled Exceptions

		protected override void HandleException(ExceptionCatchMethod method, string exceptionTypeDescription, object exceptionObject)
		{
			base.HandleException(method, exceptionTypeDescription, exceptionObject);

			Exception ex = exceptionObject as Exception;

			// Non-Exception objects get only the base handling, with no popup.
			if (ex == null)
				return;

			using (ExceptionPopup popup = new ExceptionPopup(ex))
				popup.ShowDialog();
		}

		#endregion
	}
}
