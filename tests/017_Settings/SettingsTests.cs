using System;
using System.IO;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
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
	}
}
