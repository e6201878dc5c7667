/*
 * Runs a backup job on demand from the command line without a main window. It connects as a client
 * to the daemons over IPC, fetches the job named by the first argument and reads option flags from
 * the remaining arguments. It then asks the job's backup scheme to run now and, if the scheme
 * agrees, sends the chosen run time back to the daemon. Remoting channels set up in PostInitialize
 * are cleaned up in PostFinalize.
 */
using System;
using System.Windows.Forms;

using WelmeVio.PrineRex;
using WelmeVio.Commands.Remoting;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Daemons;
using WelmeVio.Runtime.Remoting;
using WelmeVio.BA.BackupSchemes;

namespace PrineRexManualLauncher
{
	public class Program : PrineRexExceptionCatchingProgram
	{
		private string invalidParameter = "Invalid parameter.\n" + 
				"-u : unattended\n" + 
				"-d : don't disable scheduled backup\n" +
				"-i : unattended and don't disable scheduled backup";
		private string[] args;

		[STAThread]
		private static void Main(string[] args)
		{
			// The job name is required as args[0]; with no arguments the launcher throws before
			// any connection is made.
			if (args.Length == 0)
			{
				throw new ArgumentException();
			}
			Program program = new Program(args);
			program.Main();
		}

		public Program(string[] args)
			: base()
		{
			this.args = args;
		}

		protected override System.Windows.Forms.Form CreateMainForm()
		{
			// no main form here
			return null;
		}

		protected override void PostInitialize()
		{
			BackupJob backupJob;
			bool prineRexGUI = true;
			bool disableScheduled = true;
			bool postScriptsOnly = false;
			string message;
			RunNowConfiguration runNowInformation = null;
			
			try
			{
				// Channels are set up before the three proxies are bound, and the job fetch below
				// relies on the BA proxy already being set.
				WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
				BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

				StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
				SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
				FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
				backupJob = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(args[0]);
			
				if (args.Length > 1)
				{
					for (int i = 1; i < args.Length; i++)
					{
						if (args[i].Length < 2) //everything needs at least 2 chars
						{
							MessageBox.Show(invalidParameter);
							return;
						}
						// Only the first two lowercased characters are compared, so "-U",
						// "/unattended" and "unattended" all select the unattended case. Unknown
						// options are skipped silently. Flags only ever switch settings one way,
						// so "-p -d" still ends with postScriptsOnly true.
						switch (args[i].ToLower().Substring(0, 2))
						{
							case "/u":
							case "-u":
							case "un":
								prineRexGUI = false;
								break;
							case "/i":
							case "-i":
							case "in":
								prineRexGUI = false;
								disableScheduled = false;
								break;
							case "/p":
							case "-p":
							case "pp":
								prineRexGUI = false;
								disableScheduled = false;
								postScriptsOnly = true;
								break;
							case "/d":
							case "-d":                                                              
							case "dd":
								disableScheduled = false;		
								break;
						}
					}                        
				}
						
				// RunNow may prompt the user when prineRexGUI is true; a false return means
				// nothing is scheduled, so the job is left untouched.
				if(!backupJob.Destination.BackupScheme.RunNow (prineRexGUI, out runNowInformation, disableScheduled, postScriptsOnly))
				{
					return;
				}
          
				// This is reached only after RunNow returns true, so runNowInformation is filled
				// by then; the returned message is not displayed.
				FlexibleBADaemonProxy.Instance.Jobs.UpdateJobForRunNow(backupJob, runNowInformation.RunNowTime, out message);
			}	
			catch
			{
				// Any exception in the try block, including a failed job fetch or a failed RunNow,
				// ends with this same message.
				MessageBox.Show("Communication with the PrineRex service failed.  Please make sure that the service is running.");
				return;
			}		
		}

		protected override void PostFinalize()
		{
			RemotingConfigurationEx.CleanupChannels();
		}

	}
}
