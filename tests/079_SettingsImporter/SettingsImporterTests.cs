using System;
using System.IO;
using System.Linq;
using System.Reflection;
using WelmeVio.Activities;
using WelmeVio.Preferences;
using WelmeVio.PrineRex.Setup;
using WelmeVio.Web.Mail;
using Xunit;

namespace WelmeVio.Tests.SettingsImporter
{
	/// <summary>
	/// A machine of the test's own, in an AppDomain with a data folder of its own: it exports its
	/// settings as the program does and imports an archive through the importer's controller.
	/// </summary>
	public class ImportingMachine : MarshalByRefObject
	{
		private object controller;

		public void UseDataPath(string dataPath)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			BasicPreferences.GetInstance().InternalVersion = "7.0.0.0";
		}

		public void SaveMailServer(string serverName)
		{
			MailServer mailServer = MailServer.CreateInstanceUsingSavedSettings();
			mailServer.Enabled = true;
			mailServer.ServerName = serverName;
			mailServer.ServerPort = 25;
			mailServer.SaveSettings();
		}

		public void SaveBackupUser(string userName)
		{
			BasicPreferences.GetInstance().UserName = userName;
			BasicPreferences.GetInstance().SaveSettings();
		}

		/// <summary>The backup user the importer's identity check reads.</summary>
		public string BackupUserName()
		{
			return BasicPreferences.GetInstance().UserName;
		}

		public string SavedMailServerName()
		{
			return MailServer.CreateInstanceUsingSavedSettings().ServerName;
		}

		public void Export(string archive)
		{
			BAExport.Export(archive);
		}

		/// <summary>
		/// Runs the importer's steps on the archive and answers each step's status, by key.
		/// </summary>
		public string[] Import(string importerPath, string archive)
		{
			Type type = Assembly.LoadFrom(importerPath).GetType("SettingsImporter.SettingsMigratorController");
			controller = Activator.CreateInstance(type);
			type.GetProperty("SettingsFilePath").SetValue(controller, archive);
			ActivityCollection root = (ActivityCollection)type.GetMethod("MakeActivities").Invoke(controller, null);
			type.GetMethod("DoActivities").Invoke(controller, null);
			return root.Cast<Activity>().Select(a => a.Key + "=" + a.Status).ToArray();
		}
	}

	[Collection("Settings directory")]
	public class SettingsImporterTests
	{
		private static string ImporterPath()
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SettingsImporterTests).Assembly.Location), "..", "..", "..", "..", "079_SettingsImporter", "bin", "Debug", "net48", "SettingsImporter.exe"));
		}

		private static ImportingMachine Machine(string name, string dataPath)
		{
			AppDomain domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
			ImportingMachine machine = (ImportingMachine)domain.CreateInstanceAndUnwrap(typeof(ImportingMachine).Assembly.FullName, typeof(ImportingMachine).FullName);
			machine.UseDataPath(dataPath);
			return machine;
		}

		/// <summary>
		/// Settings exported on one machine replace another machine's: the import step copies them
		/// in, keeping the replaced ones in SettingsBackup.zip; the steps that stop and start the
		/// Windows service reach the service control manager, which is not here, so the import as
		/// a whole is reported as not complete.
		/// </summary>
		[Fact]
		public void ImporterBringsInTheSettingsTheProgramExported()
		{
			string root = Path.Combine(Path.GetTempPath(), "welmevio-import-" + Guid.NewGuid().ToString("N"));
			string archive = Path.Combine(root, "settings.zip");
			Directory.CreateDirectory(root);
			try
			{
				ImportingMachine source = Machine("Exporter", Path.Combine(root, "source"));
				source.SaveMailServer("mail.exported.test");
				source.SaveBackupUser("exported-user");
				source.Export(archive);
				Assert.True(File.Exists(archive));

				ImportingMachine target = Machine("Importer", Path.Combine(root, "target"));
				target.SaveMailServer("mail.before-import.test");
				string[] steps = target.Import(ImporterPath(), archive);

				Assert.Contains("-3=Success", steps);
				Assert.Contains("-2=Error", steps);
				Assert.Contains("0=Success", steps);
				// the exported mail server is switched on without a sender address
				Assert.Contains("4=Error", steps);
				Assert.Equal("mail.exported.test", target.SavedMailServerName());
				Assert.Equal("exported-user", target.BackupUserName());
				// the settings the import replaced are kept beside the data
				Assert.True(File.Exists(Path.Combine(root, "target", "SettingsBackup.zip")));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}
