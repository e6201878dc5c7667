using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Cloud;
using WelmeVio.DB;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Settings.Samples;
using Xunit;

namespace WelmeVio.Tests.SettingsTests
{
	/// <summary>
	/// Points the program's data (and so its configuration directory) at a directory of the test's
	/// own, as BasicPreferences.DiagnosticsPath does for an export domain.
	/// </summary>
	public class SettingsDirectory : IDisposable
	{
		public readonly string DataPath = Path.Combine(Path.GetTempPath(), "welmevio-settings-" + Guid.NewGuid().ToString("N"));

		public SettingsDirectory()
		{
			BasicPreferences.DiagnosticsPath = DataPath;
		}

		public string ConfigurationFile(Type type)
		{
			return Path.Combine(Path.Combine(DataPath, "configuration"), type.FullName + ".config");
		}

		public void Dispose()
		{
			if (Directory.Exists(DataPath))
				Directory.Delete(DataPath, true);
		}
	}

	[CollectionDefinition("Settings directory")]
	public class SettingsDirectoryCollection : ICollectionFixture<SettingsDirectory> { }

	[Collection("Settings directory")]
	public class SettingsTests
	{
		readonly SettingsDirectory directory;

		public SettingsTests(SettingsDirectory directory)
		{
			this.directory = directory;
		}

		[Fact]
		public void SavedSettingsLoadBack()
		{
			SettingsSingle settings = SettingsSingle.GetInstance();
			settings.Name = "Nightly";
			settings.Date = new DateTime(2024, 2, 29, 23, 15, 0, DateTimeKind.Utc);
			settings.SaveSettings();

			settings.Name = "changed";
			settings.Date = DateTime.MinValue;
			Assert.True(settings.LoadSettings());

			Assert.Equal("Nightly", settings.Name);
			Assert.Equal(new DateTime(2024, 2, 29, 23, 15, 0, DateTimeKind.Utc), settings.Date);
			Assert.True(File.Exists(directory.ConfigurationFile(typeof(SettingsSingle))));
		}

		[Fact]
		public void ContainedSettingsObjectsLoadBackWithTheirHolder()
		{
			CloudConfiguration configuration = CloudConfiguration.GetInstance();
			CloudLimiterConfig limits = new CloudLimiterConfig(new[]
			{
				new CloudLimiterConfigEntry("https://s3.example.test", 50, true, false, 0, 100),
				new CloudLimiterConfigEntry(null, 10, false, true, 5, null),
			});
			configuration.LimiterConfig = limits;
			configuration.GarbageCollectionEnabled = true;
			configuration.Save();

			configuration.LimiterConfig = null;
			configuration.GarbageCollectionEnabled = false;
			configuration.Load();

			Assert.True(configuration.GarbageCollectionEnabled);
			Assert.True(CloudLimiterConfig.Equals(limits, configuration.LimiterConfig));
			Assert.Null(configuration.LimiterConfig.Entries[1].ServiceUrl);
		}

		[Fact]
		public void LocalCloneCarriesTheSettingsAndStandsApart()
		{
			CloudLimiterConfig limits = new CloudLimiterConfig(new[] { new CloudLimiterConfigEntry("https://s3.example.test", 50, true, false, 0, 100) });

			CloudLimiterConfig copy = SettingsBase.CloneLocal(limits);
			copy.Entries = new CloudLimiterConfigEntry[0];

			Assert.NotSame(limits, copy);
			Assert.Single(limits.Entries);
			Assert.Equal(100, SettingsBase.CloneLocal(limits).Entries[0].ConditionAtMost);
		}

		[Fact]
		public void StaticSettingsLoadBackIntoTheClass()
		{
			BackupFileSpecification.FullBackupSpecifier = "COMPLETE";
			StaticSettings.Save(typeof(BackupFileSpecification));
			BackupFileSpecification.FullBackupSpecifier = "FULL";
			try
			{
				Assert.True(StaticSettings.Load(typeof(BackupFileSpecification)));
				Assert.EndsWith("-COMPLETE.bak", BackupFileSpecification.GetBackupFilename("SRV", "Sales", new DateTime(2024, 1, 1), BackupType.Full));
			}
			finally
			{
				BackupFileSpecification.FullBackupSpecifier = "FULL";
				StaticSettings.Save(typeof(BackupFileSpecification));
			}
		}

		[Fact]
		public void MissingOrMalformedSettingsFileLeavesTheValuesAndReportsNoLoad()
		{
			SettingsSingle settings = SettingsSingle.GetInstance();
			string file = directory.ConfigurationFile(typeof(SettingsSingle));
			if (File.Exists(file))
				File.Delete(file);
			settings.Name = "kept";

			Assert.False(settings.LoadSettings());
			Assert.Equal("kept", settings.Name);

			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "<configuration><WelmeVio.Settings.Samples.SettingsSingle><Name>half");
			Assert.False(settings.LoadSettings());
			Assert.Equal("kept", settings.Name);

			File.WriteAllText(file, "<configuration><WelmeVio.Settings.Samples.SettingsSingle><Date>not a date</Date></WelmeVio.Settings.Samples.SettingsSingle></configuration>");
			Assert.False(settings.LoadSettings());
			File.Delete(file);
		}

		[Fact]
		public void TranslatedTextReachesTheControlItNames()
		{
			BasicPreferences preferences = BasicPreferences.GetInstance();
			string languageDirectory = Path.Combine(preferences.I18nPath, "de");
			Directory.CreateDirectory(languageDirectory);
			File.WriteAllText(Path.Combine(languageDirectory, typeof(SettingClassSelector).FullName + ".config"),
				"<configuration><configSections/><WelmeVio.Settings.SettingClassSelector><lsSelectButtonText>Auswählen</lsSelectButtonText></WelmeVio.Settings.SettingClassSelector></configuration>");
			preferences.LanguageCode = "de";
			try
			{
				using (SettingClassSelector selector = new SettingClassSelector())
				{
					Button button = selector.Controls.OfType<Button>().Single();
					Assert.Equal("Auswählen", button.Text);
				}
			}
			finally
			{
				preferences.LanguageCode = "en";
				Directory.Delete(preferences.I18nPath, true);
			}
		}
	}
}
