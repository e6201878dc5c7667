using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory;
using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.BA.Notifications;
using WelmeVio.Config;
using WelmeVio.Preferences;
using WelmeVio.Tests.BA.Jobs;
using WelmeVio.Web.Mail;
using Xunit;

namespace WelmeVio.Tests.BAExecutor
{
	/// <summary>
	/// The console's side: a job run now and a destination checked through the service, which
	/// hands both to BAExecutorWinApp; their results read back.
	/// </summary>
	public class RunNowClient : ExecutorJobClient
	{
		/// <summary>
		/// A job of the dummy engine to the folder (manual unless a scheme is given), its report mailed
		/// to the address given, kept in the service; its key.
		/// </summary>
		public string AddJob(string target, BackupScheme scheme = null, string mailTo = null)
		{
			DummyEngine engine = new DummyEngine();
			LocalDirectoryForDirectory destination = new LocalDirectoryForDirectory(new EngineCapabilities(), engine);
			destination.DestinationPath = target;
			destination.BackupScheme = scheme ?? new LocalDirManualScheme(new EngineCapabilities());
			BackupJob job = new BackupJob();
			job.Name = "Dummy " + Guid.NewGuid().ToString("N");
			job.BackupEngine = engine;
			job.Destination = destination;
			if (mailTo != null)
			{
				BAMailAddress address = new BAMailAddress(mailTo, MailContentType.PlainText);
				GlobalEmailList.Instance.Add(address);
				EmailAddressKeysList recipients = new EmailAddressKeysList();
				recipients.Add(address.Key);
				job.Notifications = new NotificationCollection();
				job.Notifications.AddNotification(new ReportNotificationSettings { Recipients = recipients });
			}
			return FlexibleBADaemonProxy.Instance.Jobs.AddJob(job);
		}

		/// <summary>Whether the service's BA daemon answers within the time.</summary>
		public bool WaitForService(int seconds)
		{
			DateTime until = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < until)
			{
				try
				{
					if (FlexibleBADaemonProxy.Instance.CheckIsAlive())
						return true;
				}
				catch (Exception)
				{
				}
				Thread.Sleep(500);
			}
			return false;
		}

		/// <summary>The mail server the service sends through, saved as its settings page saves it.</summary>
		public void SaveMailServer(int port)
		{
			MailServer server = MailServer.CreateInstanceUsingSavedSettings();
			server.ServerName = "127.0.0.1";
			server.ServerPort = port;
			server.FromAddress = new MailAddress("backup@example.com");
			server.SaveSettings();
		}

		/// <summary>The job run now as the ManualLauncher asks; the execution's key.</summary>
		public string RunNow(string target, string mailTo = null)
		{
			BackupJob job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(AddJob(target, null, mailTo));
			RunNowConfiguration runNow;
			string executionKey;
			Assert.True(job.Destination.BackupScheme.RunNow(false, out runNow, true, false));
			Assert.Equal(BackupJobOverallStatus.Running, FlexibleBADaemonProxy.Instance.Jobs.UpdateJobForRunNow(job, runNow.RunNowTime, out executionKey));
			return executionKey;
		}

		/// <summary>
		/// A check of a local folder as the destination pages start it: the analyser handed to the
		/// service, which starts "BAExecutorWinApp.exe dc KEY", waited for as they wait; its result.
		/// </summary>
		public string[] CheckDestination(string path)
		{
			LocalDirectoryForDirectory destination = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = path;
			DestinationAnalyser analyser = new DestinationAnalyser(destination);
			Assert.True(FlexibleBADaemonProxy.Instance.Jobs.DestinationAnalysis_Start(analyser));
			string error;
			DateTime until = DateTime.Now.AddSeconds(120);
			while (FlexibleBADaemonProxy.Instance.Jobs.DestinationAnalysis_IsRunning(out error) && DateTime.Now < until)
				Thread.Sleep(500);
			DestinationAnalyser done = DestinationAnalyser.CreateFromSettings(analyser.Key);
			return new[] { done.Completed.ToString(), done.Succeeded.ToString(), done.Details };
		}

		/// <summary>What an executor told the monitor of the key: completed, succeeded, details.</summary>
		public string[] Monitor(string key)
		{
			ExecutorMonitorSettings monitor = new ExecutorMonitorReader(key).LoadFile();
			return new[] { monitor.Completed.ToString(), monitor.Succeeded.ToString(), monitor.Details };
		}

		/// <summary>The service's check for missed runs, as on a resume from sleep.</summary>
		public void CheckForMissedJobs()
		{
			FlexibleBADaemonProxy.Instance.Jobs.CheckForMissedJobs();
		}

		/// <summary>
		/// A job of the dummy engine backing up daily at the times of day given (its day from midnight), kept
		/// in the service and its run for the first time started as a run now of that time; the
		/// run's key.
		/// </summary>
		public string RunScheduled(string target, TimeSpan[] times)
		{
			LocalDirBasicForDirectory scheme = new LocalDirBasicForDirectory(new EngineCapabilities());
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.Schedule.BackupTimes = times;
			scheme.Schedule.IsDayShifted = false;
			scheme.CreateDefaultSchedule();
			BackupJob job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(AddJob(target, scheme));
			string executionKey;
			FlexibleBADaemonProxy.Instance.Jobs.UpdateJobForRunNow(job, DateTime.Today.Add(times[0]), out executionKey);
			return executionKey;
		}

		/// <summary>The key of the job's last execution the service has taken in as ended.</summary>
		public string LastCompleted(string jobKey)
		{
			return FlexibleBADaemonProxy.Instance.Jobs.FetchJob(jobKey).RuntimeState.LastCompletedExecutionKey;
		}

		/// <summary>Whether the service still holds the run's activity as active, and its status.</summary>
		public string RunActivity(string executionKey)
		{
			bool active = FlexibleBADaemonProxy.Instance.Activities.ListActiveActivities().Any(a => a.Key == executionKey);
			return (active ? "active " : "ended ") + FlexibleBADaemonProxy.Instance.Activities.FetchActivityByKeyIncludeEnded(executionKey).Status;
		}

		/// <summary>The execution's status, its report's status and conditions.</summary>
		public string[] Execution(string executionKey)
		{
			BackupJobExecution execution = FlexibleBADaemonProxy.Instance.History.FetchExecution(executionKey);
			BackupReport report = execution.BackupReport;
			return new[] { execution.CurrentStatus.ToString(), report == null ? "" : report.Status.ToString() }
				.Concat(report == null ? new string[0] : report.Conditions.Select(c => c.Code.ToString())).ToArray();
		}
	}

	[Collection("Settings directory")]
	public class ServiceRunTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-executor-" + Guid.NewGuid().ToString("N"));

		public ServiceRunTests()
		{
			Directory.CreateDirectory(Path.Combine(root, "backups"));
			Directory.CreateDirectory(Path.Combine(root, "data", "logs"));
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private static string ServiceFolder()
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ServiceRunTests).Assembly.Location), "..", "..", "..", "..", "src", "PrineRexService", "bin", "Debug", "net48"));
		}

		/// <summary>
		/// The service program started as its README starts it (mono-service in its own folder),
		/// with its data where the executors it starts find theirs (the DataPath setting), and a
		/// console beside it.
		/// </summary>
		private void WithService(Action<RunNowClient> test)
		{
			string data = Path.Combine(root, "data");
			IWritableRegistryConfigHelper registry = ConfigHelper.RegistryOnly;
			registry.SetProperty(ConfigHelper.DefaultConfigGroup, "DataPath", data);
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(BasicPreferences.BaseKey))
				key.Flush();
			AppDomain consoleDomain = AppDomain.CreateDomain("Console", null, AppDomain.CurrentDomain.SetupInformation);
			ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(root, "service.lock") + " PrineRexService.exe")
			{
				WorkingDirectory = ServiceFolder(),
				UseShellExecute = false,
			};
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			Process service = Process.Start(start);
			try
			{
				RunNowClient client = (RunNowClient)consoleDomain.CreateInstanceAndUnwrap(typeof(RunNowClient).Assembly.FullName, typeof(RunNowClient).FullName);
				client.Connect();
				Assert.True(client.WaitForService(60));
				test(client);
			}
			finally
			{
				using (Process kill = Process.Start("kill", service.Id.ToString()))
					kill.WaitForExit();
				if (!service.WaitForExit(60000))
					service.Kill();
				service.Dispose();
				AppDomain.Unload(consoleDomain);
				registry.DeleteProperty(ConfigHelper.DefaultConfigGroup, "DataPath");
			}
		}

		/// <summary>
		/// "dc KEY" started by the service loads the analyser it saved, waits for the process id
		/// the service saves after starting it, checks the folder and saves the result.
		/// </summary>
		[Fact]
		public void ADestinationCheckTheServiceStartsReportsItsResult()
		{
			string folder = Path.Combine(root, "backups", "nightly");
			WithService(client =>
			{
				string[] result = client.CheckDestination(folder);
				Assert.Equal("True", result[0]);
				Assert.True(result[1] == "True", result[2]);
				Assert.True(Directory.Exists(folder));
			});
		}

		/// <summary>
		/// "ce JOBKEY PASSWORD", as the Web API starts it, for a job whose destination keeps no
		/// encryption: the executor refuses the change and tells the monitor the Web API waits on.
		/// </summary>
		[Fact]
		public void ConfiguringEncryptionOfAJobWhoseDestinationKeepsNoneEndsWithItsError()
		{
			WithService(client =>
			{
				string jobKey = client.AddJob(Path.Combine(root, "backups"));
				ProcessStartInfo start = new ProcessStartInfo("mono", "BAExecutorWinApp.exe ce " + jobKey + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes("new secret"))) { UseShellExecute = false, WorkingDirectory = ServiceFolder() };
				using (Process executor = Process.Start(start))
					Assert.True(executor.WaitForExit(120000));

				string[] monitor = client.Monitor(jobKey);
				Assert.Equal("True", monitor[0]);
				Assert.Equal("False", monitor[1]);
				Assert.Contains("doesn't support encryption configuration", monitor[2]);
			});
		}

		/// <summary>
		/// A daily job whose run at its first time ran, and whose second time passed unrun (more
		/// than its late time ago, not the day's last): the check for missed runs reports that
		/// run missed once; checked again later it reports it no more.
		/// </summary>
		[Fact]
		public void ARunMissedIsReportedOnce()
		{
			// The job's times are minutes either side of now, within one day.
			while (DateTime.Now.TimeOfDay < TimeSpan.FromMinutes(5) || DateTime.Now.TimeOfDay > new TimeSpan(23, 56, 0))
				Thread.Sleep(10000);
			TimeSpan now = DateTime.Now.TimeOfDay;
			TimeSpan minute = new TimeSpan(now.Hours, now.Minutes, 0);
			WithService(client =>
			{
				string first = client.RunScheduled(Path.Combine(root, "backups"), new[] { minute - TimeSpan.FromMinutes(4), minute - TimeSpan.FromMinutes(2), minute + TimeSpan.FromMinutes(2) });
				string jobKey = first.Split('.')[0];
				DateTime until = DateTime.Now.AddMinutes(2);
				while (client.LastCompleted(jobKey) != first && DateTime.Now < until)
					Thread.Sleep(1000);

				client.CheckForMissedJobs();
				string missed = jobKey + ".2";
				Assert.Equal(new[] { "Died", "MajorWarnings", "EXECUTER_MISSED" }, client.Execution(missed));
				until = DateTime.Now.AddMinutes(1);
				while (client.LastCompleted(jobKey) != missed && DateTime.Now < until)
					Thread.Sleep(1000);

				client.CheckForMissedJobs();
				Assert.Equal("New", client.Execution(jobKey + ".3")[0]);
			});
		}

		/// <summary>
		/// Run now of a job the service lets run (the dummy engine needs no licence): the service
		/// starts "BAExecutorWinApp.exe KEY.SEQ", the executor runs it and exits, and the service
		/// sees it gone and takes the completed execution in (the job has nothing selected); its
		/// report goes to a mail server that doesn't answer.
		/// </summary>
		[Fact]
		public void ARunTheServiceHandsOverEndsCompleted()
		{
			WithService(client =>
			{
				client.SaveMailServer(LocalServerProcess.FreePort());
				string executionKey = client.RunNow(Path.Combine(root, "backups"), "ops@example.com");
				string[] execution = client.Execution(executionKey);
				DateTime until = DateTime.Now.AddMinutes(2);
				while (execution[0] != "Completed" && DateTime.Now < until)
				{
					Thread.Sleep(1000);
					execution = client.Execution(executionKey);
				}
				Assert.Equal("Completed", execution[0]);
				Assert.Equal("MajorWarnings", execution[1]);
				Assert.Contains("NO_VALID_SELECTIONS_TO_BACKUP", execution.Skip(2));
				// The executor ran the service's activity for the run, which has ended with the run's result.
				Assert.Equal("ended Warning", client.RunActivity(executionKey));
				string log = Path.Combine(root, "data", "logs", "PrineRex.log");
				// The report's mail failed (its command tried five times, each failure logged), and
				// the service goes on.
				until = DateTime.Now.AddMinutes(1);
				int mailFailures;
				while ((mailFailures = Regex.Matches(File.ReadAllText(log), "SendEmailCommand").Count) < 5 && DateTime.Now < until)
					Thread.Sleep(1000);
				Assert.True(mailFailures >= 5);
				Thread.Sleep(2000);
				Task<bool> answers = Task.Run(() => client.WaitForService(10));
				Assert.True(answers.Wait(30000) && answers.Result);
				// A manual job has no scheduled run to miss: the check tries to set up no run for it.
				client.CheckForMissedJobs();
				Assert.DoesNotContain(File.ReadAllLines(log), line => line.Contains("Unable to setup job to start"));
			});
		}
	}
}
