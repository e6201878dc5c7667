using System;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.BA.Jobs
{
	/// <summary>
	/// The runs of jobs as the service keeps them when each ends (BackupJobRuntimeState registers
	/// the execution with its report in the backup history), listed as the clients ask for them,
	/// and the job service's history cleanup with the limits set in its settings.
	/// </summary>
	[Collection("Settings directory")]
	public class JobHistoryTests
	{
		private readonly SettingsDirectory m_directory;

		public JobHistoryTests(SettingsDirectory directory)
		{
			m_directory = directory;
		}

		private static BackupJob AddJob()
		{
			FileCopyEngine engine = new FileCopyEngine();
			LocalDirectory destination = engine.GetDestinations().OfType<LocalDirectory>().First();
			destination.DestinationPath = Path.GetTempPath();
			GenericBasic scheme = destination.GetBackupSchemes().OfType<GenericBasic>().First();
			destination.BackupScheme = scheme;
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.CreateDefaultSchedule();
			BackupJob job = new BackupJob();
			job.Name = "History " + Guid.NewGuid().ToString("N");
			job.BackupEngine = engine;
			job.Destination = destination;
			JobService.Instance.AddJob(job);
			return job;
		}

		private static string Run(BackupJob job, int day)
		{
			BackupJobExecution execution = job.CreateExecution(new DateTime(2024, 1, day, 22, 0, 0));
			BackupReport report = new BackupReport(execution.Key);
			execution.PopulateSkeletonReport(report);
			report.Start();
			report.FinaliseReport();
			report.End();
			execution.BackupReport = report;
			execution.SaveSettings();
			BackupHistory.GetInstance().RegisterNewHistoricalExecution(execution);
			Thread.Sleep(20);
			return execution.Key;
		}

		private static string[] Kept(params BackupJob[] jobs)
		{
			return KeySettingAttribute.GetAllKeysForSavedSections(typeof(BackupJobExecutionSummary))
				.Where(key => jobs.Any(job => key.StartsWith(job.Key + ".", StringComparison.Ordinal))).OrderBy(key => key, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void AJobsRunsAreListedNewestFirstAndTheCleanupDropsARemovedJobsRunsAndKeepsTheNewest()
		{
			BackupHistory history = BackupHistory.GetInstance();
			BackupJob first = AddJob();
			BackupJob second = AddJob();
			BackupJob removed = AddJob();
			// Oldest first: the removed job's run, the second job's, then the first job's.
			Run(removed, 1);
			Run(second, 2);
			Run(second, 3);
			string[] newest = { Run(first, 4), Run(first, 5), Run(first, 6) };

			Assert.Equal(new[] { newest[2], newest[1] }, history.FetchLatestSummaries(first.Key, 2).Select(summary => summary.ExecutionKey));

			// At most two runs in the live history and three kept, as set in the service's settings.
			Assert.True(JobService.Instance.RemoveJob(removed));
			string settings = m_directory.ConfigurationFile(typeof(JobService));
			StaticSettings.Save(typeof(JobService));
			string limits = File.ReadAllText(settings);
			File.WriteAllText(settings, limits.Replace(">500<", ">2<").Replace(">5000<", ">3<"));
			try
			{
				Assert.True(StaticSettings.Load(typeof(JobService)));
				JobService.Instance.CleanupHistory();
			}
			finally
			{
				File.WriteAllText(settings, limits);
				StaticSettings.Load(typeof(JobService));
			}

			// The removed job's run goes, files too; the newest two stay live and the newest three
			// are kept, whichever job they are of.
			Assert.Empty(history.FetchLatestSummaries(removed.Key, 0));
			Assert.Empty(Kept(removed));
			Assert.Equal(new[] { newest[2], newest[1] }, history.FetchLatestSummaries(null, 0).Where(summary => summary.JobKey == first.Key || summary.JobKey == second.Key).Select(summary => summary.ExecutionKey));
			Assert.Equal(newest, Kept(first, second));
			JobService.Instance.RemoveJob(first);
			JobService.Instance.RemoveJob(second);
		}
	}
}
