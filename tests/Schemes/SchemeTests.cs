using System;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupEngines.Zip;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory;
using WelmeVio.BA.BackupSchemes.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.Scheduling;
using WelmeVio.Settings;
using Xunit;

namespace WelmeVio.Tests.BA.Schemes
{
	/// <summary>
	/// A job's scheme as the wizard sets it: picked from the schemes its destination offers, its
	/// schedule set, its default schedule made.
	/// </summary>
	[Collection("Settings directory")]
	public class SchemeTests
	{
		// Monday 1 January 2024.
		private static readonly DateTime Monday = new DateTime(2024, 1, 1);

		private static readonly bool[] MondayWednesdayFriday = { false, true, false, true, false, true, false };

		private static T SchemeOffered<T>(out LocalDirectoryForFile destination) where T : BackupScheme
		{
			destination = new LocalDirectoryForFile(new TestEngineCapabilities(), new SimpleEngine());
			T scheme = destination.GetBackupSchemes().OfType<T>().Single();
			destination.BackupScheme = scheme;
			return scheme;
		}

		[Fact]
		public void ADailySchemeRunsOnItsDaysEachDayToItsOwnFile()
		{
			LocalDirectoryForFile destination;
			LocalDirBasic scheme = SchemeOffered<LocalDirBasic>(out destination);
			scheme.Schedule.BackupDays = MondayWednesdayFriday;
			scheme.Schedule.BackupTime = new TimeSpan(22, 0, 0);
			scheme.CreateDefaultSchedule();

			DateTime next = scheme.GetNextRunDateTime(Monday.AddDays(1).AddHours(9), 7);
			Assert.Equal(Monday.AddDays(2).AddHours(22), next);
			RuntimeInstance wednesday = scheme.GetRuntimeInstanceForDateTime(next, false);
			Assert.Equal("Wednesday", wednesday.BackupLabel);
			Assert.Equal("Wednesday.bkf", wednesday.BackupPath);
			Assert.IsType<LocalDirectoryLocation>(scheme.GetGenericMediumForRuntimeInstance(wednesday));

			// Over the weekend the next run is Monday's, to Monday's file.
			DateTime afterFriday = scheme.GetNextRunDateTime(Monday.AddDays(4).AddHours(23), 7);
			Assert.Equal(Monday.AddDays(7).AddHours(22), afterFriday);
			Assert.Equal("Monday.bkf", scheme.GetRuntimeInstanceForDateTime(afterFriday, false).BackupPath);
		}

		[Fact]
		public void ADailyBackupBeforeTheLogicalDayStartRunsTheFollowingMorning()
		{
			LocalDirectoryForFile destination;
			LocalDirBasic scheme = SchemeOffered<LocalDirBasic>(out destination);
			scheme.Schedule.BackupDays = new[] { false, true, false, false, false, false, false };
			scheme.Schedule.BackupTime = new TimeSpan(2, 0, 0);
			scheme.CreateDefaultSchedule();

			// 02:00 is before the 06:00 day start, so Monday's backup runs early on Tuesday.
			DateTime next = scheme.GetNextRunDateTime(Monday, 7);
			Assert.Equal(Monday.AddDays(1).AddHours(2), next);
			Assert.Equal("Monday", scheme.GetRuntimeInstanceForDateTime(next, false).BackupLabel);
		}

		[Fact]
		public void ACustomSchemeGivesItsWeeklyAndMonthlyDaysToTheirOwnFilesAndItsCacheToEveryMedium()
		{
			LocalDirectoryForFile destination;
			LocalDirFileBasedCustomDailyScheme scheme = SchemeOffered<LocalDirFileBasedCustomDailyScheme>(out destination);
			scheme.Schedule.BackupDays = new[] { false, true, true, true, true, true, false };
			scheme.WeeklySchedule.Weekdays = new[] { false, false, false, false, false, true, false };
			scheme.WeeklyBackupName = "Weekly.bkf";
			scheme.MonthlySchedule.Options = SchOptMonthlySchedule.ScheduledOptions.OnLastSpecifiedWeekday;
			scheme.MonthlySchedule.SpecifiedWeekday = DayOfWeek.Friday;
			scheme.MonthlyBackupName = "Monthly.bkf";
			scheme.CreateDefaultSchedule();

			DateTime thursday = scheme.GetNextRunDateTime(Monday.AddDays(3), 7);
			Assert.Equal(Monday.AddDays(3).AddHours(22), thursday);
			RuntimeInstance daily = scheme.GetRuntimeInstanceForDateTime(thursday, false);
			Assert.Equal(FrequencyType.Daily, daily.FrequencyType);
			Assert.Equal("Thursday", daily.BackupLabel);

			DateTime friday = scheme.GetNextRunDateTime(thursday.AddMinutes(1), 7);
			Assert.Equal(Monday.AddDays(4).AddHours(22), friday);
			RuntimeInstance weekly = scheme.GetRuntimeInstanceForDateTime(friday, false);
			Assert.Equal(FrequencyType.Weekly, weekly.FrequencyType);
			Assert.Equal("Weekly.bkf", weekly.BackupPath);
			// Friday runs once: the weekly run takes the day from the daily one.
			Assert.Single(scheme.GetRuntimeInstancesForDay(Monday.AddDays(4), false));

			// The month's last Friday goes to the monthly file instead.
			RuntimeInstance monthly = scheme.GetRuntimeInstanceForDateTime(Monday.AddDays(25).AddHours(22), false);
			Assert.Equal(FrequencyType.Monthly, monthly.FrequencyType);
			Assert.Equal("Monthly.bkf", monthly.BackupPath);
			Assert.Equal(FrequencyType.Weekly, scheme.GetRuntimeInstanceForDateTime(Monday.AddDays(18).AddHours(22), false).FrequencyType);

			GenericMedium medium = scheme.GetGenericMediumForRuntimeInstance(weekly);
			Assert.IsType<LocalDirectoryLocation>(medium);
			Assert.Same(scheme.GetBackupCache(), medium.Cache);
		}

		[Fact]
		public void APortableCustomSchemeNamesItsDailyFilesWithTheEngineExtensionOnce()
		{
			HardDrivePoolForFile destination = new HardDrivePoolForFile(new TestEngineCapabilities(), new SimpleEngine());
			DiskFileBasedCustomDailyScheme scheme = destination.GetBackupSchemes().OfType<DiskFileBasedCustomDailyScheme>().Single();
			destination.BackupScheme = scheme;
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.CreateDefaultSchedule();

			// The daily pool rotates from the current week, so the run looked at is the next one; its
			// default name takes the engine's extension once.
			DateTime next = scheme.GetNextRunDateTime(DateTime.Now, 7);
			Assert.Equal("%WEEKDAYLONG%.bkf", scheme.GetRuntimeInstanceForDateTime(next, false).BackupPath);
		}

		[Fact]
		public void ThePoolSizePanelLinksTheHelpOfItsOwnEngine()
		{
			Assert.Contains("zip-options", new DiskQuantitiesControl(new SchOptHardDrivePoolSize(), null, true).ToExpandableControl(new ZipEngineCapabilities()).HelpLink);
			Assert.Contains("replication-options", new DiskQuantitiesControl(new SchOptHardDrivePoolSize(), null, true).ToExpandableControl(new FileCopyEngineCapabilities()).HelpLink);
		}

		[Fact]
		public void APortableCustomSchemesFirstScheduledQuarterlyAndYearlyRunInTheQuartersAndEachYearsFirstMonth()
		{
			HardDrivePoolForFile destination = new HardDrivePoolForFile(new TestEngineCapabilities(), new SimpleEngine());
			DiskFileBasedCustomDailyScheme scheme = destination.GetBackupSchemes().OfType<DiskFileBasedCustomDailyScheme>().Single();
			destination.BackupScheme = scheme;
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.QuarterlySchedule.Options = SchOptQuarterlySchedule.ScheduledOptions.OnFirstScheduled;
			scheme.QuarterlyRotationPool = 1;
			scheme.CreateDefaultSchedule();

			DateTime april = new DateTime(DateTime.Now.Year + 1, 4, 1);
			Assert.Equal(FrequencyType.Quarterly, scheme.GetRuntimeInstanceForDateTime(scheme.GetNextRunDateTime(april, 7), false).FrequencyType);

			// A single yearly runs every year, whatever the monthly pool.
			scheme.YearlySchedule.Options = SchOptYearlySchedule.ScheduledOptions.OnFirstScheduledOfYear;
			scheme.CreateDefaultSchedule();
			DateTime[] januaries = { april.AddMonths(-3), april.AddMonths(9) };
			Assert.All(januaries, january => Assert.Equal(FrequencyType.Yearly, scheme.GetRuntimeInstanceForDateTime(scheme.GetNextRunDateTime(january, 7), false).FrequencyType));
		}

		[Fact]
		public void APortableCustomSchemesSingleQuarterlyOnChosenWeeksGoesToItsOwnDriveNotTheMonthlys()
		{
			HardDrivePoolForFile destination = new HardDrivePoolForFile(new TestEngineCapabilities(), new SimpleEngine());
			DiskFileBasedCustomDailyScheme scheme = destination.GetBackupSchemes().OfType<DiskFileBasedCustomDailyScheme>().Single();
			destination.BackupScheme = scheme;
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.MonthlySchedule.Weeks = new[] { false, true, false, false, false };
			scheme.MonthlySchedule.Weekdays = new[] { false, false, false, true, false, false, false };
			scheme.MonthlyRotationPool = 1;
			scheme.QuarterlySchedule.Options = SchOptQuarterlySchedule.ScheduledOptions.WeeksAndWeekdays;
			scheme.QuarterlySchedule.Weeks = new[] { false, true, false, false, false };
			scheme.QuarterlySchedule.Weekdays = new[] { false, false, false, true, false, false, false };
			scheme.QuarterlyRotationPool = 1;
			scheme.CreateDefaultSchedule();

			DateTime april = new DateTime(DateTime.Now.Year + 1, 4, 1);
			RuntimeInstance[] runs = Enumerable.Range(0, 61).SelectMany(d => scheme.GetRuntimeInstancesForDay(april.AddDays(d), false)).ToArray();
			RuntimeInstance quarterly = runs.First(r => r.FrequencyType == FrequencyType.Quarterly);
			RuntimeInstance monthly = runs.First(r => r.FrequencyType == FrequencyType.Monthly);
			Assert.NotEqual(((PortableMedium)monthly.LinkedGenericMedium).Label, ((PortableMedium)quarterly.LinkedGenericMedium).Label);
		}

		[Fact]
		public void APortableCustomSchemesSingleYearlyOnChosenDaysGoesToItsOwnDriveNotTheMonthlys()
		{
			HardDrivePoolForFile destination = new HardDrivePoolForFile(new TestEngineCapabilities(), new SimpleEngine());
			DiskFileBasedCustomDailyScheme scheme = destination.GetBackupSchemes().OfType<DiskFileBasedCustomDailyScheme>().Single();
			destination.BackupScheme = scheme;
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.MonthlySchedule.Weeks = new[] { false, true, false, false, false };
			scheme.MonthlySchedule.Weekdays = new[] { false, false, false, true, false, false, false };
			scheme.MonthlyRotationPool = 1;
			scheme.YearlySchedule.Options = SchOptYearlySchedule.ScheduledOptions.MonthsAndDays;
			scheme.YearlySchedule.Months = new[] { false, false, false, false, false, true, false, false, false, false, false, false };
			bool[] days = new bool[32];
			days[14] = true;
			scheme.YearlySchedule.Days = days;
			scheme.CreateDefaultSchedule();

			DateTime may = new DateTime(DateTime.Now.Year + 1, 5, 1);
			RuntimeInstance[] runs = Enumerable.Range(0, 61).SelectMany(d => scheme.GetRuntimeInstancesForDay(may.AddDays(d), false)).ToArray();
			RuntimeInstance yearly = runs.First(r => r.FrequencyType == FrequencyType.Yearly);
			RuntimeInstance monthly = runs.First(r => r.FrequencyType == FrequencyType.Monthly);
			Assert.NotEqual(((PortableMedium)monthly.LinkedGenericMedium).Label, ((PortableMedium)yearly.LinkedGenericMedium).Label);
		}

		[Fact]
		public void AMonthlyArchiveOnTheLastFridayRunsOnTheLastFridayOfTheMonth()
		{
			// A pool destination offers it to engines with incremental backups.
			MonthBasedArchiveForFile scheme = new MonthBasedArchiveForFile(new TestEngineCapabilities());
			scheme.ArchivingDay.HasYearly = false;
			scheme.ArchivingDay.HasQuarterly = false;
			scheme.ArchivingDay.Monthly.ArchiveDay = ArchiveDayEnum.LastDayOfWeek;
			scheme.ArchivingDay.Monthly.ArchiveDayOfWeek = DayOfWeek.Friday;
			scheme.CreateDefaultSchedule();

			// January 2024's last Friday is the 26th; its first is the 5th.
			Assert.Equal(Monday.AddDays(25), scheme.GetNextRunDateTime(Monday, 40).Date);
		}

		[Fact]
		public void ADailyAndWeeklySchemeRotatesItsWeeklyDayThroughItsWeeklyFiles()
		{
			LocalDirectoryForFile destination;
			LocalDirDailyNWeekly scheme = SchemeOffered<LocalDirDailyNWeekly>(out destination);
			scheme.Schedule.BackupDays = new[] { false, true, true, true, true, true, false };
			scheme.WeeklyParameters.NumWeeks = 3;
			scheme.WeeklyParameters.WeeklyDay = DayOfWeek.Friday;
			scheme.WeeklyParameters.StartDateTime = Monday;
			scheme.CreateDefaultSchedule();

			Assert.Equal(Monday.AddDays(4).AddHours(22), scheme.GetNextRunDateTime(Monday.AddDays(3).AddHours(23), 7));
			string[] paths = new[] { 3, 4, 11, 18, 25 }.Select(day => scheme.GetRuntimeInstanceForDateTime(Monday.AddDays(day).AddHours(22), false).BackupPath).ToArray();

			Assert.Equal(new[] { "Thursday", DateTimeWords.WeekN(1), DateTimeWords.WeekN(2), DateTimeWords.WeekN(3), DateTimeWords.WeekN(1) }.Select(name => name + ".bkf"), paths);
		}

		[Fact]
		public void AJobsSchemeAndItsRunNowSavedInTheJobStoreLoadBackWithTheirRunsAndMedia()
		{
			LocalDirectoryForFile destination;
			LocalDirFileBasedCustomDailyScheme scheme = SchemeOffered<LocalDirFileBasedCustomDailyScheme>(out destination);
			scheme.WeeklySchedule.Weekdays = new[] { false, false, false, false, false, true, false };
			scheme.WeeklyBackupName = "Weekly.bkf";
			scheme.GetBackupCache().Type = BackupCacheType.KeepNumberOfBackups;
			scheme.CreateDefaultSchedule();
			BackupJob job = new BackupJob();
			job.Name = "Scheme " + Guid.NewGuid();
			job.BackupEngine = new SimpleEngine();
			job.Destination = destination;
			RunNowConfiguration runNow;
			Assert.True(job.Destination.BackupScheme.RunNow(false, out runNow, true, false));
			string key = JobService.Instance.AddJob(job);

			BackupJob loaded = new BackupJob(key, KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof(BackupJob)).RawSectionData);
			LocalDirFileBasedCustomDailyScheme loadedScheme = Assert.IsType<LocalDirFileBasedCustomDailyScheme>(loaded.Destination.BackupScheme);
			DateTime friday = loadedScheme.GetNextRunDateTime(Monday.AddDays(3).AddHours(23), 7);
			Assert.Equal(Monday.AddDays(4).AddHours(22), friday);
			RuntimeInstance weekly = loadedScheme.GetRuntimeInstanceForDateTime(friday, false);
			Assert.Equal("Weekly.bkf", weekly.BackupPath);
			GenericMedium medium = loadedScheme.GetGenericMediumForRuntimeInstance(weekly);
			Assert.IsType<LocalDirectoryLocation>(medium);
			Assert.Equal(BackupCacheType.KeepNumberOfBackups, medium.Cache.Type);
			Assert.True(loadedScheme.GetRuntimeInstancesForDay(runNow.RunNowTime, true).Single().IsManualRun);
			// The job names as its next run the first regular run after the one the run now skips.
			DateTime skipped = runNow.OverridesToAdd.OfType<ScheduleOverride>().Single().RuntimeInstanceDateTime;
			Assert.Null(loadedScheme.GetRuntimeInstanceForDateTime(skipped, false));
			Assert.Equal(loadedScheme.GetNextRunDateTime(skipped.AddMinutes(1), 7), loaded.NextRunDateTime);
			JobService.Instance.RemoveJob(loaded);
		}

		[Fact]
		public void RunNowOnAJobWithNothingScheduledRunsTheManualTemplateAtOnceAndADailySchemeWithNoDaysRefuses()
		{
			LocalDirectoryForFile destination;
			LocalDirManualScheme manual = SchemeOffered<LocalDirManualScheme>(out destination);
			manual.CreateDefaultSchedule();
			BackupJob job = new BackupJob();
			job.Destination = destination;
			Assert.Equal(DateTime.MinValue, job.Destination.BackupScheme.GetNextRunDateTime(DateTime.Now, BackupJob.NextRunFutureDaysSearch));

			RunNowConfiguration runNow;
			Assert.True(job.Destination.BackupScheme.RunNow(false, out runNow, true, false));

			DateTime next = manual.GetNextRunDateTime(runNow.RunNowTime, 1);
			Assert.Equal(runNow.RunNowTime, next);
			RuntimeInstance run = manual.GetRuntimeInstanceForDateTime(next, true);
			Assert.True(run.IsManualRun);
			Assert.Equal(manual.TemplateInstance.BackupLabel, run.BackupLabel);
			Assert.IsType<LocalDirectoryLocation>(manual.GetGenericMediumForRuntimeInstance(run));

			LocalDirBasic daily = SchemeOffered<LocalDirBasic>(out destination);
			daily.Schedule.BackupDays = new bool[7];
			daily.CreateDefaultSchedule();
			Assert.False(daily.RunNow(false, out runNow, true, false));
			Assert.Empty(daily.ManualOverrideCollection);
		}

		[Fact]
		public void RunNowOnADailySchemeRunsTheNextScheduledBackupNowAndSkipsItAtItsTimeOrRunsThePastOneAgain()
		{
			LocalDirectoryForFile destination;
			LocalDirBasic scheme = SchemeOffered<LocalDirBasic>(out destination);
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.CreateDefaultSchedule();
			DateTime scheduled = scheme.GetNextRunDateTime(DateTime.Now, 2);
			string label = scheme.GetRuntimeInstanceForDateTime(scheduled, false).BackupLabel;

			RunNowConfiguration runNow;
			Assert.True(scheme.RunNow(false, out runNow, true, false));

			RuntimeInstance now = scheme.GetRuntimeInstancesForDay(runNow.RunNowTime, true).First();
			Assert.True(now.IsManualRun);
			Assert.Equal(label, now.BackupLabel);
			Assert.Equal(scheduled, now.ScheduleTime);
			Assert.Null(scheme.GetRuntimeInstanceForDateTime(scheduled, false));

			// Asked for the past backup, it runs the last one again and skips nothing.
			DateTime past = scheme.GetLastScheduledBackupTime();
			Assert.True(scheme.RunNow(false, out runNow, true, true));
			Assert.Equal(past, runNow.OverridesToAdd.Cast<ScheduleOverride>().Single().RuntimeInstanceDateTime);
		}
	}
}
