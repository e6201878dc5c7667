/*
 * Lets the user pick a tape drive from a combo box and shows the device path it is reached
 * through. DetectTapeDrives fills the list from WelmeVio.IO.Devcon.FindTapeDrives. It runs on a
 * Detect click, with a message box when nothing is found, and silently on every mouse press on the
 * list. After filling, a selection is restored and the symbolic name is rebuilt from the selected
 * position. The SelectedIndexChanged handler rebuilds it the same way, and the SymbolicName setter
 * writes it into the grey label.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
	public partial class DirectTapeSelectControl : UserControl
	{
		private bool showLabel = true;

		public DirectTapeSelectControl()
		{
			this.InitializeComponent();

			Globalization.LocalizedSettings.LocalizeControl(this, typeof(DirectTapeSelectControl));
		}

		[DefaultValue(true)]
		public bool ShowLabel
		{
			get { return showLabel; }
			set { showLabel = value; driveNameLabel.Visible = value; }
		}

		public string LabelText
		{
			get { return driveNameLabel.Text; }
			set { driveNameLabel.Text = value; }
		}

		public string DriveName
		{
			get { return driveNameComboBox.Text; }
			set
			{
				driveNameComboBox.Text = value;
			}
		}

		private string symbolicName;
		public string SymbolicName
		{
			get { return symbolicName; }
			set
			{
				symbolicName = value;

				// Formats the localized lsConnectedAs text, so a value of \\.\tape0 shows as
				// "Connected as \\.\tape0".
				symbolicNameLabel.Text = string.Format(lsConnectedAs, value);
			}
		}

		public void DetectTapeDrives()
		{
			this.DetectTapeDrives(false);
		}

		private void DetectTapeDrives(bool showPopup)
		{
			// Read before Items.Clear, which resets the selection to -1, so the earlier position
			// can be restored below.
			Int32 selectedIndex = driveNameComboBox.SelectedIndex;

			string[] tapeDrives = WelmeVio.IO.Devcon.FindTapeDrives();
			// An empty result leaves the old list and text untouched.
			if (tapeDrives.Length == 0)
			{
				if (showPopup == true)
				{
					MessageBox.Show(this, lsNoTapeDrivesDetected, lsTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			else
			{
				driveNameComboBox.Items.Clear();
				foreach (var drive in tapeDrives)
				{
					driveNameComboBox.Items.Add(drive);
				}
			}

			// With no previous selection, the first drive is picked whenever the list has any,
			// unless the box holds a drive name (set through DriveName), which is kept.
			if (selectedIndex == -1)
			{
				if (driveNameComboBox.Items.Count > 0 && driveNameComboBox.Text.Length == 0)
				{
					driveNameComboBox.SelectedIndex = 0;
				}
			}
			else
			{
				// The old position is reused when the new list still reaches it; for example,
				// index 2 with only two drives found falls back to index 0.
				if (driveNameComboBox.Items.Count > selectedIndex)
				{
					driveNameComboBox.SelectedIndex = selectedIndex;
				}
				else
				{
					if (driveNameComboBox.Items.Count > 0)
					{
						driveNameComboBox.SelectedIndex = 0;
					}
				}
			}

			// The symbolic name comes from the list position, not the drive text. With nothing
			// selected the index is -1, which gives a tape-1 path; a kept drive name keeps its own.
			if (driveNameComboBox.SelectedIndex != -1 || driveNameComboBox.Text.Length == 0)
				this.SymbolicName = this.BuildSymbolicName(driveNameComboBox.SelectedIndex);
		}

		private String BuildSymbolicName(Int32 tapeDeviceNumber)
		{
			// Index 0 yields \\.\tape0 and index 3 yields \\.\tape3.
			return @"\\.\" + "tape" + tapeDeviceNumber.ToString();
		}

		[Globalization.TargetedLocalizedSetting("symbolicNameLabel", "Text")]
		private static string lsSymbolicNameLabelText = "<symbolic name>";
		[Globalization.TargetedLocalizedSetting("detectButton", "Text")]
		private static string lsDetectButtonText = "Detect";

		[Globalization.TargetedLocalizedSetting("driveNameLabel", "Text")]
		private static string lsDriveNameLabelText = "Device name:";

		[Globalization.LocalizedSetting]
		[Globalization.LocalizedSettingVerification(1)]
		private static string lsConnectedAs = "Connected as {0}";

		[Globalization.LocalizedSetting]
		private static string lsNoTapeDrivesDetected = "No tape drives detected";

		[Globalization.LocalizedSetting]
		private static string lsTitle = "PrineRex - Tape drives";

		private void driveNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Also runs when DetectTapeDrives changes SelectedIndex, so the name can be set twice
			// in one detection.
			this.SymbolicName = this.BuildSymbolicName(driveNameComboBox.SelectedIndex); ;
		}

		private void detectButton_Click(object sender, EventArgs e)
		{
			this.DetectTapeDrives(true);
		}

		private void driveNameComboBox_MouseDown(object sender, MouseEventArgs e)
		{
			// Skipped in the designer, so working on the form there does not query devices.
			if (this.DesignMode == false)
			{
				// Detect tape drives
				this.DetectTapeDrives(false);
			}
		}
	}//class
}//namespace
