using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Settings;
using WelmeVio.Tests.PrineRex;
using Xunit;

namespace WelmeVio.Tests.ManualLauncher
{
	/// <summary>
	/// The console's side in its own AppDomain: it keeps jobs in the service's BA daemon over IPC.
	/// </summary>
	public class JobConsole : MarshalByRefObject
	{
		public void Connect()
		{
			WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
			FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
			SettingsBase.UseServer = true;
		}

		public string AddManualJob(string name)
		{
			DummyEngine engine = new DummyEngine();
			LocalDirectoryForDirectory destination = new LocalDirectoryForDirectory(engine.EngineCapabilities, engine);
			destination.BackupScheme = new LocalDirManualScheme(engine.EngineCapabilities);
			BackupJob job = new BackupJob();
			job.Name = name;
			job.BackupEngine = engine;
			job.Destination = destination;
			return FlexibleBADaemonProxy.Instance.Jobs.AddJob(job);
		}

		public int ManualRuns(string key)
		{
			BackupScheme scheme = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(key).Destination.BackupScheme;
			return scheme.ManualOverrideCollection == null ? 0 : scheme.ManualOverrideCollection.Count;
		}
	}

	[Collection("Settings directory")]
	public class ManualLauncherTests
	{
		private static string LauncherPath()
		{
			return Path.Combine(Path.GetDirectoryName(typeof(ManualLauncherTests).Assembly.Location), "..", "..", "..", "..", "src", "PrineRexManualLauncher", "bin", "Debug", "net48", "PrineRexManualLauncher.exe");
		}

		/// <summary>
		/// The launcher needs the job to run: started with nothing, it stops at once with its
		/// argument error, before any service connection or message box.
		/// </summary>
		[Fact]
		public void WithoutAJobTheLauncherStopsBeforeReachingTheService()
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + LauncherPath() + "\"")
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true,
			};
			using (Process launcher = Process.Start(start))
			{
				string output = launcher.StandardOutput.ReadToEnd() + launcher.StandardError.ReadToEnd();
				Assert.True(launcher.WaitForExit(60000));

				Assert.NotEqual(0, launcher.ExitCode);
				Assert.Contains("System.ArgumentException", output);
				Assert.DoesNotContain("PostInitialize", output);
			}
		}

		/// <summary>
		/// Run now with the launcher's window (no -u): the manual scheme asks in its dialog, and OK
		/// takes the run with the description typed there.
		/// </summary>
		[Fact]
		public void TheRunNowDialogTakesTheRunAsConfirmed()
		{
			BackupScheme scheme = new LocalDirManualScheme(new EngineCapabilities());
			System.Windows.Forms.Timer confirm = new System.Windows.Forms.Timer { Interval = 100 };
			confirm.Tick += delegate
			{
				Form dialog = Application.OpenForms.OfType<RunNowManualDialog>().FirstOrDefault();
				if (dialog == null || !dialog.Visible)
					return;
				confirm.Stop();
				Button ok = (Button)dialog.AcceptButton;
				if (!ok.Visible)
				{
					// A dialog without its OK button can only be closed.
					dialog.Close();
					return;
				}
				dialog.Controls.Find("txtDescription", true).Single().Text = "Before the move";
				ok.PerformClick();
			};
			confirm.Start();

			RunNowConfiguration runNow;
			bool confirmed = scheme.RunNow(true, out runNow, true, false);
			confirm.Dispose();

			Assert.True(confirmed);
			Assert.Equal("Before the move", ((ScheduleOverride)scheme.ManualOverrideCollection.Cast<ManualOverride>().Single()).Description);
		}

		[Fact]
		public void LauncherRunsTheNamedJobNowThroughTheService()
		{
			AppDomain serviceDomain = AppDomain.CreateDomain("PrineRexService", null, AppDomain.CurrentDomain.SetupInformation);
			AppDomain consoleDomain = AppDomain.CreateDomain("Console", null, AppDomain.CurrentDomain.SetupInformation);
			PrineRexServiceHost host = (PrineRexServiceHost)serviceDomain.CreateInstanceAndUnwrap(typeof(PrineRexServiceHost).Assembly.FullName, typeof(PrineRexServiceHost).FullName);
			try
			{
				host.Start();
				JobConsole console = (JobConsole)consoleDomain.CreateInstanceAndUnwrap(typeof(JobConsole).Assembly.FullName, typeof(JobConsole).FullName);
				console.Connect();
				string key = console.AddManualJob("Launcher test " + Guid.NewGuid().ToString("N"));
				Assert.Equal(0, console.ManualRuns(key));

				// The launcher fetches the job from the service, lets its scheme set up an unattended
				// run now and hands the job back to be run; starting the run itself needs the job's
				// engine and executor, which are not here, so the launcher is stopped once the
				// service holds the run-now configuration.
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + LauncherPath() + "\" " + key + " -u") { UseShellExecute = false };
				using (Process launcher = Process.Start(start))
				{
					DateTime until = DateTime.Now.AddSeconds(60);
					while (console.ManualRuns(key) == 0 && !launcher.HasExited && DateTime.Now < until)
						Thread.Sleep(200);
					if (!launcher.HasExited)
						launcher.Kill();
				}

				Assert.Equal(1, console.ManualRuns(key));
			}
			finally
			{
				host.Kill();
				AppDomain.Unload(consoleDomain);
			}
		}
	}
}
