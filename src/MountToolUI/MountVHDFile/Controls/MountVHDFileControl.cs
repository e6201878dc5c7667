/*
 * A user control for choosing a VHD file path and a target drive letter, then handing both to a
 * controller to mount. The Mount button is enabled only while the path ends in .vhd, or also .vhdx
 * on Windows 8 and later, and a drive letter is selected; both the text box and the drop-down
 * re-check this on every change. SetMountVHDFileController must be called before the button can be
 * used, because it supplies the controller, replaces the placeholder drive letters and subscribes
 * to later changes of the available letters.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.SupportedApplications;

namespace MountToolUI.MountVHDFile.Controls
{
	public partial class MountVHDFileControl : UserControl
	{
		/// <summary>
		/// Null until SetMountVHDFileController runs; mountButton_Click uses it directly, so that
		/// call has to come first.
		/// </summary>
		private MountVHDFileController controller;

		public MountVHDFileControl()
		{
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(MountVHDFileControl));

			// Widens the browse filter to include .vhdx on Windows 8 and later, matching the
			// extension test in IsMountable.
			if(!WindowsInfo.Instance.PreWindows8) { vhdFileTextBoxWithBrowse.FileFilter = lsVhdFileTextBoxWithBrowseWin8FileFilter; }

			vhdFileTextBoxWithBrowse.TextChanged += vhdFileTextBoxWithBrowse_TextChanged;
		}

		public void SetMountVHDFileController(MountVHDFileController controller)
		{
			this.controller = controller;

			// Replaces the designer's fixed F: and E: entries with the letters the controller
			// reports. Calling this method twice subscribes the handler twice.
			driveLetterComboBox.Items.Clear();
			driveLetterComboBox.Items.AddRange(controller.GetAvailableDriveLetters().ToArray());
			controller.DriveLettersAvailableChanged += controller_DriveLettersAvailableChanged;
		}

		private bool IsMountable()
		{
			// The extension test is case-insensitive through ToLower. For example
			// "D:\Disks\Data.VHDX" passes on Windows 8 and later but not before, and any path
			// fails while no drive letter is selected.
			return (vhdFileTextBoxWithBrowse.Text.ToLower().EndsWith(".vhd") || (!WindowsInfo.Instance.PreWindows8 && vhdFileTextBoxWithBrowse.Text.ToLower().EndsWith(".vhdx"))) &&
				  !string.IsNullOrEmpty(driveLetterComboBox.Text);
		}

		[TargetedLocalizedSetting("titleLabel", "Text")]
		static string lsTitleLabelText = "Mount a specific VHD file";

		[TargetedLocalizedSetting("mountButton", "Text")]
		static string lsMountButtonText = "Mount";

		[TargetedLocalizedSetting("driveLetterLabel", "Text")]
		static string lsDriveLetterLabelText = "As:";

		[TargetedLocalizedSetting("vhdFileTextBoxWithBrowse", "FileFilter")]
		static string lsVhdFileTextBoxWithBrowseFileFilter = "VHD files (*.vhd)|*.vhd";

		/// <summary>
		/// Not tied to a control property, so the constructor assigns it itself, and only on
		/// Windows 8 and later.
		/// </summary>
		[LocalizedSetting]
		static string lsVhdFileTextBoxWithBrowseWin8FileFilter = "VHD files (*.vhd; *.vhdx)|*.vhd;*.vhdx";

		[TargetedLocalizedSetting("vhdFileTextBoxWithBrowse", "FileBrowseTitle")]
		static string lsVhdFileTextBoxWithBrowseFileBrowseTitle = "PrineRex - Select VHD";

		[TargetedLocalizedSetting("vhdFileTextBoxWithBrowse", "Cue")]
		static string lsVhdFileTextBoxWithBrowseCue = "Example.VHD";

		[TargetedLocalizedSetting("vhdFileLabel", "Text")]
		static string lsVhdFileLabelText = "Mount:";

		private void mountButton_Click(object sender, EventArgs e)
		{
			// Takes the first character of the drop-down text, so "F:" becomes 'F'; the button is
			// enabled only when that text is non-empty. On a successful mount the path is cleared,
			// which fires TextChanged and disables the button again.
			if(controller.Mount(vhdFileTextBoxWithBrowse.Text, new DriveLetter(driveLetterComboBox.Text[0]), this.FindForm()))
			{
				vhdFileTextBoxWithBrowse.Text = string.Empty;
			}
		}

		private void controller_DriveLettersAvailableChanged(object sender, DriveLettersAvailableChangedEventArgs e)
		{
			// Clearing the list also drops the current selection, so the user must pick a letter
			// again after the available letters change.
			driveLetterComboBox.Items.Clear();
			driveLetterComboBox.Items.AddRange(e.DriveLettersAvailable.ToArray());
		}

		private void driveLetterComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			mountButton.Enabled = IsMountable();
		}

		private void vhdFileTextBoxWithBrowse_TextChanged(object sender, EventArgs e)
		{
			mountButton.Enabled = IsMountable();
		}
	}
}
