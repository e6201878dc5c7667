using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupEngines.Zip;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Preferences;
using WelmeVio.Tests.BA.Jobs;
using Xunit;

namespace WelmeVio.Tests.BA.Engines
{
	/// <summary>
	/// BAExecutorWinApp beside the service, in a domain of its own and connected as its
	/// PostInitialize connects: a job saved in the service's job store, its execution made and
	/// saved as the service makes one, then run by the executor as BAExecutor runs it for the key.
	/// </summary>
	public class ExecutorProcess : MarshalByRefObject
	{
		/// <summary>The executor's own data (its logs and reports) go to dataPath.</summary>
		public void Connect(string dataPath)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			ExceptionCatchingProgram.DefaultPreInitialize();
			WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
			SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
			FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
		}

		private static BackupEngine NewEngine(string engine)
		{
			switch (engine)
			{
				case "FileCopy":
					return new FileCopyEngine();
				case "Zip":
					return new ZipEngine();
				default:
					throw new ArgumentException(engine);
			}
		}

		/// <summary>
		/// A job of the engine from the folder to a local directory, saved in the service's job
		/// store, with the execution for its next backup saved Pending: the service's part of a run.
		/// </summary>
		public string SaveJobAndExecution(string engineName, string source, string target)
		{
			BackupEngine engine = NewEngine(engineName);
			BackupJob job = new BackupJob();
			job.Name = engineName + " " + Guid.NewGuid().ToString("N");
			job.BackupEngine = engine;
			// No open file manager: VSS is not to be had here.
			job.OpenFileOptions = new OpenFileSettings { OFM = OpenFileManagerType.None };
			LocalDirectory destination = engine.GetDestinations().OfType<LocalDirectory>().First();
			destination.DestinationPath = target;
			GenericBasic scheme = destination.GetBackupSchemes().OfType<GenericBasic>().First();
			destination.BackupScheme = scheme;
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.Schedule.BackupTime = new TimeSpan(23, 59, 0);
			scheme.CreateDefaultSchedule();
			job.Destination = destination;
			job.Selections.GetSelection<FileSelections>().AddSelection(new FileSelection(new PathInfo(source), true, true));
			string key = FlexibleBADaemonProxy.Instance.Jobs.AddJob(job);

			// Run now as the ManualLauncher asks for it; the service makes the execution for that
			// time and saves it Pending for the executor it starts.
			job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(key);
			RunNowConfiguration runNow;
			if (!job.Destination.BackupScheme.RunNow(false, out runNow, true, false) || !FlexibleBADaemonProxy.Instance.Jobs.UpdateJob(job))
				throw new InvalidOperationException("Run now was refused for " + job.Name);
			BackupJobExecution execution = job.CreateExecution(runNow.RunNowTime);
			execution.CurrentStatus = BackupExecutionStatus.Pending;
			execution.SaveSettings();
			return execution.Key;
		}

		/// <summary>
		/// What BAExecutor does for "je key": the execution loaded by its key, the executor made,
		/// initialized and run; the report's status and conditions come back.
		/// </summary>
		public string[] Run(string executionKey)
		{
			BackupJobExecution execution = new BackupJobExecution(executionKey);
			using (Form form = new Form())
			{
				form.CreateControl();
				WelmeVio.BA.Executor.Executor executor = new WelmeVio.BA.Executor.Executor(execution, form);
				executor.Initialize();
				executor.Run(null);
			}
			BackupJobExecution done = new BackupJobExecution(executionKey);
			BackupReport report = done.BackupReport;
			return new[] { done.CurrentStatus.ToString(), report.Status.ToString(), report.ToPlainText() }
				.Concat(report.Conditions.Select(c => c.Code.ToString())).ToArray();
		}
	}

	[Collection("Settings directory")]
	public class EngineRunTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-engines-" + Guid.NewGuid().ToString("N"));
		private readonly string source;
		private readonly string target;

		public EngineRunTests()
		{
			source = Path.Combine(root, "documents");
			target = Path.Combine(root, "backups");
			Directory.CreateDirectory(Path.Combine(source, "letters"));
			Directory.CreateDirectory(target);
			File.WriteAllText(Path.Combine(source, "notes.txt"), "notes to keep");
			File.WriteAllText(Path.Combine(source, "letters", "a.txt"), string.Join("\n", Enumerable.Repeat("a letter line", 500)));
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private ExecutorProcess StartExecutor(out AppDomain domain)
		{
			domain = AppDomain.CreateDomain("BAExecutorWinApp", null, AppDomain.CurrentDomain.SetupInformation);
			ExecutorProcess executor = (ExecutorProcess)domain.CreateInstanceAndUnwrap(typeof(ExecutorProcess).Assembly.FullName, typeof(ExecutorProcess).FullName);
			// The executor's data directory, with the logs folder an installation has (the service makes it).
			Directory.CreateDirectory(Path.Combine(root, "executor", "logs"));
			executor.Connect(Path.Combine(root, "executor"));
			return executor;
		}

		/// <summary>
		/// The licence-server stand-in refuses every activation and no trial code is issued here, so
		/// the engine's licence step, the first it runs, ends the backup: the job is completed with
		/// the missing licence as its critical condition and nothing is written to the destination.
		/// </summary>
		[Theory]
		[InlineData("FileCopy", "LICENSE_MISSING_FILECOPY_ENGINE")]
		public void ABackupRunByTheExecutorStopsAtTheEnginesLicenceCheck(string engine, string condition)
		{
			using (BAServiceWithClient service = new BAServiceWithClient())
			{
				AppDomain domain;
				ExecutorProcess executor = StartExecutor(out domain);
				try
				{
					string executionKey = executor.SaveJobAndExecution(engine, source, target);
					string[] result = executor.Run(executionKey);

					Assert.Equal("Completed", result[0]);
					Assert.Equal("Errors", result[1]);
					Assert.Contains(condition, result.Skip(3));
					Assert.Empty(Directory.GetFiles(target, "*", SearchOption.AllDirectories));
					// The executor's run log has the run's line.
					string runLog = Directory.GetFiles(Path.Combine(root, "executor"), "Job_*.csv", SearchOption.AllDirectories).Single();
					Assert.EndsWith(",Errors", File.ReadAllLines(runLog).Single());
				}
				finally
				{
					AppDomain.Unload(domain);
				}
			}
		}
	}
}
