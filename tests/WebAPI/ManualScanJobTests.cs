using WelmeVio.BA.BackupEngines.CryptoSafeGuard;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.WebAPI
{
	/// <summary>
	/// The CryptoSafeGuard manual scan job that the ManualScan route registers is read back from
	/// the job store, as the service reads its jobs when it starts.
	/// </summary>
	[Collection("Settings directory")]
	public class ManualScanJobTests
	{
		public ManualScanJobTests(SettingsDirectory directory)
		{
		}

		[Fact]
		public void TheManualScanJobIsReadBackFromTheJobStore()
		{
			BackupJob job = new CryptoSafeGuardManualScanJobFactory().ConstructCryptoSafeGuardManualScanJob();
			string key = JobService.Instance.AddJob(job);
			try
			{
				BackupJob loaded = new BackupJob(key, KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof(BackupJob)).RawSectionData);
				Assert.Equal(job.Name, loaded.Name);
				Assert.IsType<CryptoSafeGuardEngineCapabilities>(loaded.Destination.EngineCapabilities);
			}
			finally
			{
				JobService.Instance.RemoveJob(job);
			}
		}

		[Fact]
		public void AVolumeSelectedInANewScanJobIsKeptWhenTheJobIsSaved()
		{
			BackupJob job = new CryptoSafeGuardManualScanJobFactory().ConstructCryptoSafeGuardManualScanJob();
			CryptoSafeGuardEngineSelectionsCollection selections = (CryptoSafeGuardEngineSelectionsCollection)job.Selections;
			Assert.False(selections.HasSelection<FileSelections>());
			selections.VolumeSelections.AddVolumeSelection(new VolumeSelection("D:"));
			string key = JobService.Instance.AddJob(job);
			try
			{
				BackupJob loaded = new BackupJob(key, KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof(BackupJob)).RawSectionData);
				CryptoSafeGuardEngineSelectionsCollection loadedSelections = (CryptoSafeGuardEngineSelectionsCollection)loaded.Selections;
				Assert.Equal(1, loadedSelections.VolumeSelections.NumSelections);
				Assert.Equal(1, loadedSelections.FileSelections.NumSelections);
			}
			finally
			{
				JobService.Instance.RemoveJob(job);
			}
		}
	}
}
