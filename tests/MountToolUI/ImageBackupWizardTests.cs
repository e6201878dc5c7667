using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MountToolLib;
using MountToolUI;
using MountToolUI.MountImageWizard.Controls.WizardSteps.ChooseSnapshotStep;
using MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Windows.Forms.Wizard;
using Xunit;
using static WelmeVio.Tests.MountToolUITests.PrivateFields;

namespace WelmeVio.Tests.MountToolUITests
{
	public class ImageBackupWizardTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-imagebackup-" + Guid.NewGuid().ToString("N"));

		public ImageBackupWizardTests()
		{
			Directory.CreateDirectory(root);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private string Backup(string machine, string folder, params string[] files)
		{
			string backup = Path.Combine(root, "WindowsImageBackup", machine, folder);
			Directory.CreateDirectory(backup);
			foreach (string file in files)
				File.WriteAllBytes(Path.Combine(backup, file), new byte[64 * 1024]);
			return backup;
		}

		/// <summary>
		/// The ImageBackup page: the wizard lists the Windows image backups found in the folder
		/// searched (one without a backup time in its name is not listed), a snapshot is picked, its
		/// drive ticked (it takes a free letter), and Finish goes through the main form's controller
		/// to the mount tool, which attaches the disk image through the Windows virtual disk API;
		/// it is missing here, so the mount fails as the code has it and the user is told.
		/// </summary>
		[Fact]
		public void TheWizardListsImageBackupsAndMountsTheChosenDrive()
		{
			string older = Backup("PC1", "Backup 2020-03-04 090500", Guid.NewGuid() + ".vhd");
			string newer = Backup("PC1", "Backup 2021-05-06 101500", Guid.NewGuid() + ".vhdx", "BackupSpecs.xml");
			Backup("PC1", "Backup in progress", Guid.NewGuid() + ".vhd");
			string image = Directory.GetFiles(newer, "*.vhdx").Single();
			List<string> machines = null;
			int drives = -1;
			string letter = null;
			List<string> popups = new List<string>();
			Exception failure = null;

			Thread ui = new Thread(() =>
			{
				using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 })
				{
					closer.Tick += delegate
					{
						foreach (ErrorPopup popup in Application.OpenForms.OfType<ErrorPopup>().ToArray())
						{
							popups.Add(Texts(popup));
							popup.Close();
						}
					};
					closer.Start();
					try
					{
						MainForm form = new MainForm(MountType.ImageBackup, new string[0]);
						form.Show();
						Application.DoEvents();
						WizardControl wizard = form.Controls.OfType<WizardControl>().Single();
						Step1ChooseSnapshot step1 = (Step1ChooseSnapshot)wizard.CurrentStep;
						Field<FolderBrowserTextBox>(step1, "folderBrowserTextBox").Text = root;
						step1.GetType().GetMethod("SearchFolder", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(step1, null);
						SnapshotObjectList list = Field<SnapshotObjectList>(step1, "snapshotObjectList");
						machines = list.Items.Cast<SnapshotObjectListItem>().Select(item => item.Text + " " + item.SnapshotObject.DateTime.Year).ToList();

						list.Items.Cast<SnapshotObjectListItem>().Single(item => item.SnapshotObject.DateTime.Year == 2021).Selected = true;
						Application.DoEvents();
						wizard.GoNext();
						Step2MountDrives step2 = (Step2MountDrives)wizard.CurrentStep;
						DriveMountList driveList = Field<DriveMountList>(step2, "driveMountList");
						drives = driveList.Controls.Count;
						DriveMountControl drive = (DriveMountControl)driveList.Controls[0];
						Field<CheckBox>(drive, "driveCheckBox").Checked = true;
						letter = Convert.ToString(Field<ComboBox>(drive, "driveLetterComboBox").SelectedItem);
						wizard.DoFinish();
						form.Close();
					}
					catch (Exception e) { failure = e; }
				}
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			ui.Join();
			if (failure != null) throw new Exception("UI thread failed", failure);

			Assert.Equal(new[] { "PC1 2020", "PC1 2021" }, machines.OrderBy(m => m));
			Assert.Equal(1, drives);
			Assert.Matches("^[A-Z]:$", letter);
			string popupText = Assert.Single(popups);
			Assert.Contains("Mount failed", popupText);
			Assert.Contains(image + " could not be mounted as " + letter, popupText);
			Assert.Empty(MountToolConfiguration.Instance.CurrentMountList);
		}

		private static string Texts(Control control)
		{
			return control.Text + " " + string.Join(" ", control.Controls.Cast<Control>().Select(Texts));
		}
	}
}
