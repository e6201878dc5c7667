using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using WelmeVio.Activities;
using WelmeVio.Preferences;
using WelmeVio.PrineRex.Setup;
using WelmeVio.Web.Mail;
using Xunit;
using Form = System.Windows.Forms.Form;
using Application = System.Windows.Forms.Application;
using Button = System.Windows.Forms.Button;
using Timer = System.Windows.Forms.Timer;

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

		/// <summary>
		/// Opens the importer's window on the archive and clicks Import; answers the text of each
		/// message box it shows (each answered with its default button), and the window closes
		/// after the second.
		/// </summary>
		public string[] ImportInWindow(string importerPath, string archive)
		{
			Type type = Assembly.LoadFrom(importerPath).GetType("SettingsImporter.SettingsMigratorForm");
			List<string> shown = new List<string>();
			using (Form window = (Form)Activator.CreateInstance(type, archive))
			using (Timer watcher = new Timer { Interval = 100 })
			{
				HashSet<Form> closed = new HashSet<Form>();
				DateTime until = DateTime.Now.AddSeconds(60);
				watcher.Tick += delegate
				{
					Form[] boxes = Application.OpenForms.Cast<Form>().Where(f => f != window).ToArray();
					// the window closes from its own message loop, once the last box is gone
					if ((shown.Count == 2 || DateTime.Now > until) && boxes.Length == 0)
					{
						watcher.Stop();
						window.Close();
					}
					foreach (Form box in boxes.Where(f => f.Visible && !closed.Contains(f)))
					{
						FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
						if (text == null)
							continue;
						closed.Add(box);
						shown.Add((string)text.GetValue(box));
						box.AcceptButton.PerformClick();
					}
				};
				window.Shown += delegate { ((Button)type.GetField("btnImport", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window)).PerformClick(); };
				watcher.Start();
				Application.Run(window);
			}
			return shown.ToArray();
		}
	}

	[Collection("Settings directory")]
	public class SettingsImporterTests
	{
		private static string ImporterPath()
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SettingsImporterTests).Assembly.Location), "..", "..", "..", "..", "src", "SettingsImporter", "bin", "Debug", "net48", "SettingsImporter.exe"));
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

		/// <summary>
		/// An archive of a newer version is refused at the version check: the window says so, and
		/// at the end that the import did not complete (its steps were skipped, none failed).
		/// </summary>
		[Fact]
		public void TheWindowRefusesSettingsOfANewerVersion()
		{
			string root = Path.Combine(Path.GetTempPath(), "welmevio-import-" + Guid.NewGuid().ToString("N"));
			string archive = Path.Combine(root, "newer.zip");
			Directory.CreateDirectory(root);
			try
			{
				using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
				using (StreamWriter writer = new StreamWriter(zip.CreateEntry("BAQuickVersion.txt").Open()))
					writer.Write("8.0.0.0\r\n8.0.1\r\n");

				string[] shown = Machine("Importer", Path.Combine(root, "target")).ImportInWindow(ImporterPath(), archive);

				Assert.Equal(new[] { "The settings file comes from a newer version (8.0.1) and cannot be imported.", "The settings import did not complete." }, shown);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}
