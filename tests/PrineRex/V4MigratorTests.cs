using System;
using System.IO;
using WelmeVio.Preferences;
using WelmeVio.PrineRex.Setup;
using Xunit;

namespace WelmeVio.Tests.PrineRex
{
	/// <summary>
	/// A new installation in an AppDomain of its own, its data in a folder of the test's, that
	/// upgrades from an older installation as the update service's Migrate does.
	/// </summary>
	public class UpgradingInstallation : MarshalByRefObject
	{
		public string ProductName()
		{
			return WelmeVio.Software.Software.Instance.BaseProductName;
		}

		/// <summary>Migrates what the data folders under commonApplicationData hold; answers the version the settings then carry.</summary>
		public string Upgrade(string dataPath, string commonApplicationData)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			new PrineRexV4Migrator(new PrineRexRegistry(), new V4DataFinder(commonApplicationData)).PerformUpgrade();
			return BasicPreferences.GetInstance().VersionNumber;
		}
	}

	public class V4MigratorTests
	{
		/// <summary>
		/// A version 4 installation's data folder is found, passes the check against downgrades,
		/// and its configuration and jobs are copied into the new data folder, whose settings
		/// then carry the running version.
		/// </summary>
		[Fact]
		public void AVersion4InstallationIsMigrated()
		{
			string root = Path.Combine(Path.GetTempPath(), "welmevio-v4-" + Guid.NewGuid().ToString("N"));
			string dataPath = Path.Combine(root, "data");
			AppDomain domain = AppDomain.CreateDomain("Upgrade", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				var installation = (UpgradingInstallation)domain.CreateInstanceAndUnwrap(typeof(UpgradingInstallation).Assembly.FullName, typeof(UpgradingInstallation).FullName);
				string v4 = Path.Combine(root, "common", installation.ProductName() + " V4");
				Directory.CreateDirectory(Path.Combine(v4, "configuration"));
				Directory.CreateDirectory(Path.Combine(v4, "jobs"));
				File.WriteAllText(Path.Combine(v4, "configuration", "WelmeVio.Preferences.BasicPreferences.config"),
					"<configuration><WelmeVio.Preferences.BasicPreferences><objects><object id=\"1\"><versionNumber>4.2.0.0</versionNumber>"
					+ "<userDomain>OFFICE</userDomain><userName>backup</userName><userPassword>secret</userPassword></object></objects>"
					+ "</WelmeVio.Preferences.BasicPreferences></configuration>");
				File.WriteAllText(Path.Combine(v4, "jobs", "nightly.job"), "v4 job");

				Assert.Equal("11.0.0.0", installation.Upgrade(dataPath, Path.Combine(root, "common")));
				Assert.Equal("v4 job", File.ReadAllText(Path.Combine(dataPath, "jobs", "nightly.job")));
			}
			finally
			{
				AppDomain.Unload(domain);
				Directory.Delete(root, true);
			}
		}
	}
}
