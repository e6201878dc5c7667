using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PrineRexRestore.Confirmation;
using PrineRexRestore.Confirmation.Controls;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.FileCatalogue;
using WelmeVio.Preferences;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Tests.PrineRex;
using WelmeVio.Tests.SettingsTests;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.RestoreConsole
{
	/// <summary>
	/// PrineRexRestore.exe in an AppDomain of its own, as a program beside the service: its Main runs
	/// with an execution key; once the backup is loaded and selected, the search tab finds the files named, the
	/// first row is ticked and "Restore to..." pressed; on the confirmation screen the folder to
	/// restore to is chosen and Restore pressed; once the restore has completed the screen and the
	/// window are closed. Every message box is read and closed.
	/// </summary>
	public class RestoreConsoleProgram : MarshalByRefObject
	{
		private static T Field<T>(object o, string name)
		{
			for (Type type = o.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
				if (field != null)
					return (T)field.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		/// <summary>
		/// Gives the message boxes shown, then what the confirmation screen ended with: the restore's
		/// result, or "closed" when it closed before the restore completed.
		/// </summary>
		public string[] Run(string dataPath, string executionKey, string wildcard, string folder)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			var shown = new List<string>();
			int stage = 0;
			Thread ui = new Thread(() =>
			{
				using (var driver = new System.Windows.Forms.Timer { Interval = 200 })
				{
					driver.Tick += delegate
					{
						foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
						{
							shown.Add(box.Text + ": " + Field<string>(box, "msgbox_text"));
							box.Close();
						}
						// A backup of another program running in the service: the user goes on with the restore.
						foreach (Form popup in Application.OpenForms.OfType<WelmeVio.Windows.Forms.Popups.WarningPopup>().ToArray())
							Field<Button>(popup, "okButton").PerformClick();
						var main = Application.OpenForms.OfType<global::PrineRexRestore.MainForm>().FirstOrDefault();
						var confirmation = Application.OpenForms.OfType<ConfirmationForm>().FirstOrDefault();
						// The catalogue counts before the load's handlers have run, and one of them clears
						// the search list; the console selects the backup once they all have.
						if (stage == 0 && main != null && global::PrineRexRestore.MainFormController.Instance.RUIDP.NumberOfCatalogs == 1 && Field<bool>(main, "backupAutoSelected"))
						{
							stage = 1;
							var tabs = Field<TabControl>(main, "tabControl");
							tabs.SelectedTab = Field<TabPage>(main, "searchTabPage");
							var search = Field<global::PrineRexRestore.Controls.SearchAllFilterController>(main, "searchController");
							search.SearchResultData.Criteria.WildCard = wildcard;
							search.Progress = new ProgressState();
							search.NewSearch();
							Field<Control>(main, "searchResultsControl1").Controls.OfType<ListView>().Single().Items[0].Checked = true;
							main.BeginInvoke((Action)(() => Field<Button>(main, "restoreToButton").PerformClick()));
						}
						else if (stage == 1 && confirmation != null)
						{
							stage = 2;
							Field<ConfirmationController>(confirmation, "controller").AlternateDestination = new SpecificPathRestoreDestination(Path.FromString(folder));
							confirmation.BeginInvoke((Action)(() => Field<Button>(confirmation, "okButton").PerformClick()));
						}
						else if (stage == 2 && (confirmation == null || Field<bool>(confirmation, "restoreComplete")))
						{
							stage = 3;
							if (confirmation == null)
							{
								shown.Add("closed");
							}
							else
							{
								shown.Add(Field<Control>(confirmation, "resultValueLinkLabel").Text);
								Field<Button>(confirmation, "okButton").PerformClick();
							}
						}
						else if (stage == 3 && confirmation == null)
						{
							// Once the confirmation screen's own loop has ended.
							stage = 4;
							main.Close();
						}
					};
					driver.Start();
					typeof(global::PrineRexRestore.Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { executionKey } });
				}
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			// A screen left open (a restore that never completes) ends the run rather than the test run.
			if (!ui.Join(60000))
			{
				shown.Add("stuck at step " + stage);
				ui.Abort();
			}
			return shown.ToArray();
		}
	}

	/// <summary>
	/// The restore console over a file copy backup made here, with the service running (the
	/// confirmation screen asks it which backups run before it restores).
	/// </summary>
	[Collection("Settings directory")]
	public class RestoreConsoleTests : IDisposable
	{
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-console-" + Guid.NewGuid().ToString("N"));
		private readonly SettingsDirectory m_settings;
		private readonly FileCopyStyleBackup m_backup;

		public RestoreConsoleTests(SettingsDirectory settings)
		{
			m_settings = settings;
			ExceptionCatchingProgram.DefaultPreInitialize();
			m_backup = new FileCopyStyleBackup(m_root, "consolejob", "consoleexecution");
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		/// <summary>
		/// Started with the backup's execution key: the file found by the search tab and ticked is
		/// restored through the confirmation screen (its backup location left as the original) to
		/// another folder, and the screen stays open to show the restore's result; the report it saves
		/// names the backup restored from.
		/// </summary>
		[Fact]
		public void AFileFoundAndTickedIsRestoredThroughTheConfirmationScreen()
		{
			Path cataloguePath = m_backup.BackUp(false);
			string alternate = System.IO.Path.Combine(m_root, "elsewhere");
			string reportKey = ReportSettings.PeekNextKey();

			AppDomain serviceDomain = AppDomain.CreateDomain("PrineRexService", null, AppDomain.CurrentDomain.SetupInformation);
			PrineRexServiceHost host = (PrineRexServiceHost)serviceDomain.CreateInstanceAndUnwrap(typeof(PrineRexServiceHost).Assembly.FullName, typeof(PrineRexServiceHost).FullName);
			string[] shown;
			try
			{
				host.Start();
				AppDomain consoleDomain = AppDomain.CreateDomain("PrineRexRestore", null, AppDomain.CurrentDomain.SetupInformation);
				try
				{
					var console = (RestoreConsoleProgram)consoleDomain.CreateInstanceAndUnwrap(typeof(RestoreConsoleProgram).Assembly.FullName, typeof(RestoreConsoleProgram).FullName);
					shown = console.Run(m_settings.DataPath, "consoleexecution", "port", alternate);
				}
				finally
				{
					AppDomain.Unload(consoleDomain);
				}
			}
			finally
			{
				// As the manual launcher's test leaves it: the service's domain is not unloaded.
				host.Kill();
			}

			Assert.Equal(new[] { "Successful" }, shown);
			string copy = System.IO.Path.Combine(alternate, m_backup.Source.TrimStart('/'), "report.txt");
			Assert.Equal(new[] { copy }, Directory.GetFiles(alternate, "*", SearchOption.AllDirectories));
			Assert.Equal("contents of report.txt", File.ReadAllText(copy));

			ReportSettings saved = WelmeVio.Tests.Restore.RestoreTests.SavedReport(reportKey);
			var catalogue = new FileCatalogueTraverser(cataloguePath.FileName.Name.Replace(".bac", string.Empty), cataloguePath.Parent, new ConstantPasswordPrompter<CatalogueID>(string.Empty)).FileCatalogue;
			Assert.Equal(catalogue.JobRunTime, saved.BackupDateTime);
			Assert.Equal("consoleexecution", saved.ExecutionKey);
			Assert.Equal(DestinationType.LocalDirectory, saved.BackupDestination);
		}
	}
}
