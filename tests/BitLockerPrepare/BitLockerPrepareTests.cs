using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BitLockerPrepare;
using PrineRex.UI.ContentPanels.Job.PrepareMedia;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory;
using WelmeVio.FileCatalogue;
using WelmeVio.Settings;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.BitLockerPrepareTests
{
	[Collection("Settings directory")]
	public class BitLockerPrepareTests
	{
		public BitLockerPrepareTests(SettingsDirectory directory)
		{
		}

		private static void OnUiThread(Action action)
		{
			Exception failure = null;
			Thread ui = new Thread(() =>
			{
				try { action(); }
				catch (Exception e) { failure = e; }
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			ui.Join();
			if (failure != null) throw new Exception("UI thread failed: " + failure, failure);
		}

		/// <summary>
		/// A job whose scheme is manual has no scheduled media: the window only says so.
		/// </summary>
		[Fact]
		public void AManualJobHasNoMediaToPrepare()
		{
			DummyEngine engine = new DummyEngine();
			LocalDirectoryForDirectory destination = new LocalDirectoryForDirectory(engine.EngineCapabilities, engine);
			destination.BackupScheme = new LocalDirManualScheme(engine.EngineCapabilities);
			BackupJob job = new BackupJob { Name = "Nightly", BackupEngine = engine, Destination = destination };

			string[] rows = null;
			string description = null;
			OnUiThread(() =>
			{
				using (BitLockerPrepareForm form = new BitLockerPrepareForm())
				{
					form.Setup(job);
					description = form.Description;
					Control content = (Control)typeof(BitLockerPrepareForm).GetField("contentFlowPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
					rows = content.Controls.Cast<Control>().Select(c => c.Text).ToArray();
				}
			});

			Assert.Equal("Job name: Nightly", description);
			Assert.Equal(new[] { PrepareMediaContent.lsManualScheme }, rows);
		}

		/// <summary>
		/// A medium to prepare, in a job kept in the job store (as the program fetches it from the
		/// service): its row looks for it in its drive at once; with no such drive here the row
		/// says the medium is in no drive and offers no encryption.
		/// </summary>
		[Fact]
		public void AMediumInNoDriveCannotBeEncrypted()
		{
			WelmeVio.BA.BackupEngines.Zip.ZipEngine engine = new WelmeVio.BA.BackupEngines.Zip.ZipEngine();
			HardDrivePoolForFile destination = new HardDrivePoolForFile(engine.EngineCapabilities, engine);
			destination.BackupScheme = new WelmeVio.BA.BackupSchemes.Portable.Disk.DailyRotatingFullForFile(engine.EngineCapabilities);
			// a drive of its own that can't be reached: its folder would lie under a plain file
			string file = System.IO.Path.GetTempFileName();
			((IBackupDestinationWithDestinationPath)destination).DestinationPath = "Q:" + file.Replace('/', '\\') + @"\Backups";
			ScheduleInstance week1 = new ScheduleInstance(ScheduleInstanceMajorType.WeekNumbered, 0, "Week 1", "Week 1", BackupMethod.Full, BackupMode.Overwrite, FrequencyType.Weekly, true, false, null, true, ReportAction.SendStandaloneReport);
			week1.MediumNeedsPreparation = true;
			week1.LinkedGenericMedium = new HardDrive("Week 1");
			destination.BackupScheme.ScheduleInstanceCollection.AddScheduleInstance(week1);
			string key = JobService.Instance.AddJob(new BackupJob { Name = "Weekly", BackupEngine = engine, Destination = destination });
			BackupJob kept = new BackupJob(key, KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof(BackupJob)).RawSectionData);
			ScheduleInstance keptWeek1 = Assert.Single(kept.Destination.BackupScheme.ScheduleInstanceCollection.GetPreparableScheduleInstances());
			Assert.Equal("Week 1", Assert.IsType<HardDrive>(keptWeek1.LinkedGenericMedium).Label);

			PrepareBitlockerMediaStatus status = PrepareBitlockerMediaStatus.Unknown;
			string statusText = null;
			bool canEncrypt = true;
			OnUiThread(() =>
			{
				using (Form owner = new Form())
				{
					DelayedPrepareMediaControl row = new DelayedPrepareMediaControl(owner, keptWeek1, kept.Destination);
					owner.Controls.Add(row);
					owner.Show();
					DateTime until = DateTime.Now.AddSeconds(30);
					while (row.Status == PrepareBitlockerMediaStatus.SearchingMedia && DateTime.Now < until)
					{
						Application.DoEvents();
						Thread.Sleep(50);
					}
					status = row.Status;
					statusText = ((Label)typeof(DelayedPrepareMediaControl).GetField("lblStatus", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row)).Text;
					canEncrypt = row.CanEncrypt;
				}
			});

			System.IO.File.Delete(file);
			Assert.True(status == PrepareBitlockerMediaStatus.DriveNotAvailable, status + ": " + statusText);
			Assert.Equal("Week 1 is not in any drive", statusText);
			Assert.False(canEncrypt);
		}
	}
}
