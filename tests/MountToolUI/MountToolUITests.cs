using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MountToolLib;
using MountToolUI;
using MountToolUI.MountedDrive;
using MountToolUI.MountVHDFile;
using MountToolUI.MountVHDFile.Controls;
using WelmeVio.Windows.Forms.Popups;
using Xunit;
using static WelmeVio.Tests.MountToolUITests.PrivateFields;

namespace WelmeVio.Tests.MountToolUITests
{
	public class MountToolUITests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-mounttool-" + Guid.NewGuid().ToString("N"));

		public MountToolUITests()
		{
			Directory.CreateDirectory(root);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		/// <summary>
		/// Runs the action on a UI thread of its own; every error popup it opens is read (all its
		/// texts) and closed, as a user pressing OK.
		/// </summary>
		private static List<string> RunClosingPopups(Action action)
		{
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
					try { action(); }
					catch (Exception e) { failure = e; }
				}
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			ui.Join();
			if (failure != null) throw new Exception("UI thread failed", failure);
			return popups;
		}

		private static string Texts(Control control)
		{
			return control.Text + " " + string.Join(" ", control.Controls.Cast<Control>().Select(Texts));
		}

		/// <summary>
		/// The SingleVHD page: a .vhd file and a free letter enable Mount, and Mount goes through the
		/// page's controller to the mount tool, which attaches the file through the Windows virtual
		/// disk API (or the RealSCSI driver); neither is here, so the mount fails as the code has it,
		/// the user is shown why, nothing is on the mount list and the path stays for another try.
		/// </summary>
		[Fact]
		public void MountingAVhdFileReachesTheMountCallAndShowsItsFailure()
		{
			string vhd = Path.Combine(root, "Disk.vhd");
			File.WriteAllBytes(vhd, new byte[64 * 1024]);
			bool enabledWithoutFile = true, enabledWithFile = false;
			string pathAfterMount = null;

			List<string> popups = RunClosingPopups(() =>
			{
				MainFormController mainFormController = new MainFormController(MountType.SingleVHD);
				MountVHDFileControl page = new MountVHDFileControl();
				page.SetMountVHDFileController(new MountVHDFileController(mainFormController));
				TextBoxWithBrowseText(page, "");
				ComboBox letters = Field<ComboBox>(page, "driveLetterComboBox");
				Button mount = Field<Button>(page, "mountButton");
				Assert.NotEmpty(letters.Items);
				letters.SelectedIndex = letters.Items.Count - 1;
				enabledWithoutFile = mount.Enabled;
				TextBoxWithBrowseText(page, vhd);
				enabledWithFile = mount.Enabled;

				page.GetType().GetMethod("mountButton_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { mount, EventArgs.Empty });
				pathAfterMount = Field<Control>(page, "vhdFileTextBoxWithBrowse").Text;
				mainFormController.Detach();
			});

			Assert.False(enabledWithoutFile);
			Assert.True(enabledWithFile);
			string popupText = Assert.Single(popups);
			Assert.Contains("Mount failed", popupText);
			Assert.Contains(vhd, popupText);
			Assert.Empty(MountToolConfiguration.Instance.CurrentMountList);
			Assert.Equal(vhd, pathAfterMount);
		}

		private static void TextBoxWithBrowseText(MountVHDFileControl page, string text)
		{
			Field<Control>(page, "vhdFileTextBoxWithBrowse").Text = text;
		}

		/// <summary>
		/// A start checks the licence first: with none here the user is told which licence is
		/// missing and no window opens.
		/// </summary>
		[Fact]
		public void TheStartStopsAtTheLicenceCheck()
		{
			int forms = -1;
			List<string> popups = RunClosingPopups(() => forms = MountToolUI.Program.GetMainForm(MountType.SingleVHD, null, new string[0]).Count);

			Assert.Equal(0, forms);
			Assert.Contains("holds no licence", Assert.Single(popups));
		}
	}
}
