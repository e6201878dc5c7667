using System;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.MSSQL;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.PrineRex.Services;
using WelmeVio.Tests.PrineRex;
using Xunit;

namespace WelmeVio.Tests.BA.Jobs
{
	/// <summary>
	/// The service's domain, with its data (the job store among it) in a directory of the test's own.
	/// </summary>
	public class BAServiceHost : PrineRexServiceHost
	{
		public void UseDataPath(string dataPath)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
		}

		/// <summary>
		/// Waits until the worker, started on a thread of its own, has its BA daemon running (its
		/// channels are open by then).
		/// </summary>
		public bool WaitForBADaemon(int seconds)
		{
			DateTime until = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < until)
			{
				PrineRexService worker = PrineRexService.GetInstance();
				if (worker != null && worker.BACommandDaemon != null && worker.BACommandDaemon.IsAlive)
					return true;
				Thread.Sleep(100);
			}
			return false;
		}

		/// <summary>The titles of the service's latest log entries.</summary>
		public string[] LogTitles()
		{
			return StandardLoggingDaemonProxy.GetInstance().GetCurrentEntries(200).Cast<StandardLogEntry>().Select(e => e.EventTitle).ToArray();
		}
	}

	/// <summary>
	/// A client program beside the service, in a domain of its own, connected as the ManualLauncher
	/// connects: it reaches the BA daemon's jobs over the BA service's IPC channel.
	/// </summary>
	public class BAServiceClient : MarshalByRefObject
	{
		public void Connect()
		{
			ExceptionCatchingProgram.DefaultPreInitialize();
			WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
			SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
			FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
		}

		/// <summary>
		/// A job to a local directory, its daily scheme running every day at the given time, added
		/// to the service's job store.
		/// </summary>
		public string AddDailyJob(string name, TimeSpan backupTime, bool sqlEngine)
		{
			BackupEngine engine = sqlEngine ? (BackupEngine)new MSSQLEngine() : new DummyEngine();
			LocalDirectoryForFile destination = new LocalDirectoryForFile(new TestEngineCapabilities(), engine);
			LocalDirBasic scheme = destination.GetBackupSchemes().OfType<LocalDirBasic>().Single();
			destination.BackupScheme = scheme;
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.Schedule.BackupTime = backupTime;
			scheme.CreateDefaultSchedule();
			BackupJob job = new BackupJob();
			job.Name = name;
			job.BackupEngine = engine;
			job.Destination = destination;
			return FlexibleBADaemonProxy.Instance.Jobs.AddJob(job);
		}
		/// <summary>The job's name and description as the service holds them, or null.</summary>
		public string[] Fetch(string key)
		{
			BackupJob job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(key);
			return job == null ? null : new[] { job.Name, job.Description, job.BackupEngine.GetType().Name };
		}

		public bool Rename(string key, string name, string description)
		{
			BackupJob job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(key);
			job.Name = name;
			job.Description = description;
			return FlexibleBADaemonProxy.Instance.Jobs.UpdateJob(job);
		}

		/// <summary>
		/// A job the service does not hold, changed as a client would change a fetched one.
		/// </summary>
		public bool UpdateUnknown(string key)
		{
			BackupJob job = new BackupJob();
			job.Key = key;
			job.Name = key;
			return FlexibleBADaemonProxy.Instance.Jobs.UpdateJob(job);
		}

		public bool Contains(string name)
		{
			return FlexibleBADaemonProxy.Instance.Jobs.ContainsJob(name, null);
		}

		public string UniqueName(string name)
		{
			return FlexibleBADaemonProxy.Instance.Jobs.EnsureUniqueJobName(name);
		}

		/// <summary>
		/// Run now as the ManualLauncher asks for it: the job fetched, its scheme's run now
		/// configuration made, the job handed back to run at once.
		/// </summary>
		public BackupJobOverallStatus RunNow(string key, out string executionKey)
		{
			BackupJob job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(key);
			RunNowConfiguration runNow;
			executionKey = null;
			if (!job.Destination.BackupScheme.RunNow(false, out runNow, true, false))
				return BackupJobOverallStatus.NotRunning;
			return FlexibleBADaemonProxy.Instance.Jobs.UpdateJobForRunNow(job, runNow.RunNowTime, out executionKey);
		}

		/// <summary>
		/// The execution's job, the time it was run for, when the service launched it, from the
		/// service's history.
		/// </summary>
		public object[] Execution(string executionKey)
		{
			BackupJobExecution execution = FlexibleBADaemonProxy.Instance.History.FetchExecution(executionKey);
			return new object[] { execution.JobName, execution.RuntimeInstance.ScheduleTime, execution.ServiceLaunchedDateTime };
		}

		public bool Remove(string key)
		{
			return FlexibleBADaemonProxy.Instance.Jobs.RemoveJob(FlexibleBADaemonProxy.Instance.Jobs.FetchJob(key));
		}
	}

	/// <summary>
	/// The service worker in a domain of its own, a client in another: starts the service, connects
	/// the client, gives both to the test, and stops the service after it (its domain stays loaded:
	/// the BA daemon's notification service leaves a domain of its own behind).
	/// </summary>
	public sealed class BAServiceWithClient : IDisposable
	{
		public readonly BAServiceHost Host;
		public readonly BAServiceClient Client;
		private readonly AppDomain clientDomain;
		private readonly string dataPath = Path.Combine(Path.GetTempPath(), "welmevio-service-" + Guid.NewGuid().ToString("N"));

		private static AppDomain NewDomain(string name)
		{
			return AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
		}

		private static T CreateIn<T>(AppDomain domain)
		{
			return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
		}

		public BAServiceWithClient()
		{
			Host = CreateIn<BAServiceHost>(NewDomain("PrineRexService"));
			Host.UseDataPath(dataPath);
			Host.Start();
			if (!Host.WaitForBADaemon(30))
				throw new InvalidOperationException("The service's BA daemon did not start.");
			clientDomain = NewDomain("BAServiceClient");
			Client = CreateIn<BAServiceClient>(clientDomain);
			Client.Connect();
		}

		/// <summary>Waits up to the given seconds for the service to log an entry whose title passes.</summary>
		public string WaitForLogTitle(Func<string, bool> match, int seconds)
		{
			DateTime until = DateTime.Now.AddSeconds(seconds);
			while (true)
			{
				string title = Host.LogTitles().FirstOrDefault(match);
				if (title != null || DateTime.Now > until)
					return title;
				Thread.Sleep(500);
			}
		}

		public void Dispose()
		{
			Host.Kill();
			AppDomain.Unload(clientDomain);
			try
			{
				Directory.Delete(dataPath, true);
			}
			catch (IOException)
			{
			}
		}
	}

	[Collection("Settings directory")]
	public class JobServiceOverIpcTests
	{
		[Fact]
		public void AClientAddsFetchesAndChangesAJobInTheServiceOverIpc()
		{
			using (BAServiceWithClient service = new BAServiceWithClient())
			{
				BAServiceClient client = service.Client;
				string key = client.AddDailyJob("Nightly", new TimeSpan(22, 0, 0), false);
				Assert.Equal(new[] { "Nightly", null, "DummyEngine" }, client.Fetch(key));

				Assert.True(client.Rename(key, "Nightly files", "Documents to the local disk"));
				Assert.Equal(new[] { "Nightly files", "Documents to the local disk", "DummyEngine" }, client.Fetch(key));
				Assert.True(client.Contains("nightly FILES"));
				Assert.Equal("Nightly files (2)", client.UniqueName("Nightly files"));

				// A name the service holds no job by: nothing is fetched, changed or named after it.
				Assert.Null(client.Fetch("Weekly"));
				Assert.False(client.UpdateUnknown("Weekly"));
				Assert.False(client.Contains("Weekly"));
				Assert.Equal("Weekly", client.UniqueName("Weekly"));
				Assert.Null(client.Fetch("Weekly"));

				Assert.True(client.Remove(key));
				Assert.Null(client.Fetch(key));
			}
		}

		[Fact]
		public void RunNowOfAJobWhoseEngineTheLicenceDoesNotCoverIsRefused()
		{
			using (BAServiceWithClient service = new BAServiceWithClient())
			{
				string name = "SQL " + Guid.NewGuid().ToString("N");
				string key = service.Client.AddDailyJob(name, new TimeSpan(22, 0, 0), true);

				string executionKey;
				Assert.Equal(BackupJobOverallStatus.NotRunning, service.Client.RunNow(key, out executionKey));
				Assert.Null(executionKey);
				Assert.NotNull(service.WaitForLogTitle(title => title == string.Format("Job '{0}' is not licensed to run", name), 10));
				Assert.DoesNotContain(service.Host.LogTitles(), title => title.StartsWith("Starting job '" + name, StringComparison.Ordinal));
			}
		}
	}
}
