using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Preferences;
using WelmeVio.Tests.PrineRex;
using WelmeVio.Tests.SettingsTests;
using Xunit;
using File = System.IO.File;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.GRT
{
	/// <summary>
	/// GRT.exe in an AppDomain of its own, as a program beside the service: its Main runs with the
	/// command line; once its window shows, the files named are ticked, the folder named (if any)
	/// chosen and Restore pressed, then the window is closed. Every message box is read (caption and
	/// text) and closed, as a user pressing OK.
	/// </summary>
	public class GrtProgram : MarshalByRefObject
	{
		public int DriveNodes = -1;

		private static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		public string[] Run(string dataPath, string[] args, string[] tick, string folder)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			var boxes = new List<string>();
			bool acted = false;
			Thread ui = new Thread(() =>
			{
				using (var driver = new System.Windows.Forms.Timer { Interval = 200 })
				{
					driver.Tick += delegate
					{
						foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
						{
							boxes.Add(box.Text + ": " + Field<string>(box, "msgbox_text"));
							box.Close();
						}
						var form = Application.OpenForms.OfType<global::GRT.GRTMainForm>().FirstOrDefault();
						if (acted || form == null)
							return;
						// Once the window has loaded the catalogue into its picker.
						var picker = Field<DirectoryPicker>(form, "directoryPicker");
						if (picker.Controller == null)
							return;
						acted = true;
						// 008's tree shows a fixed volume only by its drive letter
						// (CustomTreeView.GetDriveNodes): the catalogue's Unix volume "/" gets no
						// node, so each file is ticked as its node would tick it (AncestorNode.ActiveCheck
						// adds its path to the picker controller's file selections).
						DriveNodes = picker.directoryTreeView.Nodes.Count;
						foreach (string file in tick)
							picker.Selections.FileSelections.AddSelection(new FileSelection(new PathInfo(file), true, false));
						if (folder != null)
						{
							Field<RadioButton>(form, "folderRadioButton").Checked = true;
							Field<TextBox>(form, "folderTextBox").Text = folder;
						}
						// Pressed once this tick has returned, so the message boxes the restore shows are
						// met by the next ticks.
						form.BeginInvoke((Action)(() =>
						{
							Field<Button>(form, "restoreButton").PerformClick();
							form.Close();
						}));
					};
					driver.Start();
					typeof(global::GRT.Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
				}
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			ui.Join();
			return boxes.ToArray();
		}
	}

	/// <summary>
	/// The granular restore (GRT.exe) over a file copy backup made here, with the service running
	/// (the restore's activities are the service's).
	/// </summary>
	[Collection("Settings directory")]
	public class GRTTests : IDisposable
	{
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-grt-" + Guid.NewGuid().ToString("N"));
		private readonly SettingsDirectory m_settings;
		private readonly FileCopyStyleBackup m_backup;
		private readonly string m_report, m_plan;

		public GRTTests(SettingsDirectory settings)
		{
			m_settings = settings;
			ExceptionCatchingProgram.DefaultPreInitialize();
			m_backup = new FileCopyStyleBackup(m_root, "grtjob", "grtexecution");
			m_report = System.IO.Path.Combine(m_backup.Source, "report.txt");
			m_plan = System.IO.Path.Combine(m_backup.Source, "sub", "plan.txt");
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		/// <summary>
		/// Runs GRT with each command line in turn (in an AppDomain of its own) beside the service;
		/// gives the message boxes shown and the drive nodes of each run's picker (-1: none shown).
		/// </summary>
		private string[] RunGrt(int[] driveNodes, string[] tick, string folder, params string[][] commandLines)
		{
			AppDomain serviceDomain = AppDomain.CreateDomain("PrineRexService", null, AppDomain.CurrentDomain.SetupInformation);
			PrineRexServiceHost host = (PrineRexServiceHost)serviceDomain.CreateInstanceAndUnwrap(typeof(PrineRexServiceHost).Assembly.FullName, typeof(PrineRexServiceHost).FullName);
			var boxes = new List<string>();
			try
			{
				host.Start();
				AppDomain grtDomain = AppDomain.CreateDomain("GRT", null, AppDomain.CurrentDomain.SetupInformation);
				try
				{
					var grt = (GrtProgram)grtDomain.CreateInstanceAndUnwrap(typeof(GrtProgram).Assembly.FullName, typeof(GrtProgram).FullName);
					for (int i = 0; i < commandLines.Length; i++)
					{
						grt.DriveNodes = -1;
						boxes.AddRange(grt.Run(m_settings.DataPath, commandLines[i], tick, folder));
						driveNodes[i] = grt.DriveNodes;
					}
				}
				finally
				{
					AppDomain.Unload(grtDomain);
				}
			}
			finally
			{
				// As the manual launcher's test leaves it: the service's domain is not unloaded.
				host.Kill();
			}
			return boxes.ToArray();
		}

		/// <summary>
		/// GRT started with a backup's catalogue: two of its three files ticked are restored to
		/// another folder, under their full paths, with the backed-up bytes, and the user is told
		/// the restore ended without errors.
		/// </summary>
		[Fact]
		public void FilesTickedInABackupAreRestoredToAnotherFolder()
		{
			Path cataloguePath = m_backup.BackUp(false);
			string alternate = System.IO.Path.Combine(m_root, "elsewhere");
			var driveNodes = new int[1];

			string[] boxes = RunGrt(driveNodes, new[] { m_report, m_plan }, alternate, new[] { "-catalog:" + cataloguePath.LogicalPath, "-novss" });

			Assert.Equal(0, driveNodes[0]);
			string[] copies = { System.IO.Path.Combine(alternate, m_report.TrimStart('/')), System.IO.Path.Combine(alternate, m_plan.TrimStart('/')) };
			Assert.Equal(copies, Directory.GetFiles(alternate, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal));
			Assert.Equal(File.ReadAllBytes(m_report), File.ReadAllBytes(copies[0]));
			Assert.Equal(File.ReadAllBytes(m_plan), File.ReadAllBytes(copies[1]));
			Assert.Equal(new[] { global::GRT.Properties.Resources.AppName + ": The restore has finished with 0 errors and 0 warnings." }, boxes);

			// The restore's report names the backup by its execution key (kept in the catalogue's summary).
			string saved = Directory.GetFiles(System.IO.Path.Combine(m_settings.DataPath, "restoreReports"), "*.restorereport").OrderBy(File.GetLastWriteTimeUtc).Last();
			using (var stream = File.OpenRead(saved))
			{
				var report = (WelmeVio.BA.Restore.Reporting.ReportSettings)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
				Assert.Equal("grtexecution", report.ExecutionKey);
				Assert.Equal(2, report.FilesRestoredCount);
			}
		}
	}
}
