/*
 * A row control for choosing which fixed local drive serves one bay of a HighRelySystem. The
 * constructor stores the system and bay number, builds and localizes the UI, then Setup fills the
 * combo and selects the drive the system already records for the bay. Any selection change or
 * typed edit raises SelectedDriveLetterChanged, and the owner then reads BayNum and SelectedDrive
 * to write the choice back. The handlers are attached only after the combo is filled, so the
 * initial selection raises no event.
 */
using System;
using System.Windows.Forms;
using IDesign.Helpers;

using WelmeVio.Globalization;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupSchemes.Portable.HighRely.Controls
{
	public partial class HighRelyBayMappingControl : UserControl
	{
		HighRelySystem highRelySystem;
		int bayNum;

		public int BayNum { get { return bayNum; } }
		/// <summary>
		/// Only the first two characters of the combo text are kept, so "E: Backup" becomes
		/// "E:". The text is used so that a typed drive or the not-found entry is also returned
		/// when nothing is selected.
		/// </summary>
		public Path SelectedDrive { get { return Path.FromString(driveLetterComboBox.Text.Substring(0, 2)); } }

		/// <summary>
		/// Both fields must be set before Setup runs, because Setup reads them to fill the label
		/// and the drive list.
		/// </summary>
		public HighRelyBayMappingControl(HighRelySystem highRelySystem, int bayNum)
		{
			this.highRelySystem = highRelySystem;
			this.bayNum = bayNum;

			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(HighRelyBayMappingControl));
			LocalizedSettings.LocalizeControl(this, typeof(HighRelyBayMappingControl));
			Setup();
		}

		protected void Setup()
		{
			// The designer text is replaced here; for bay 2, "Bay {0}" gives "Bay 2". This is why
			// the label's designer text is marked as ignored below.
			bayLabel.Text = string.Format(lsBayLabelFormat, bayNum);

			// The system's indexer supplies the drive path stored for this bay, and PopulateDrives
			// tries to select it. Passing true means an empty list pops up the no-drives message.
			PopulateDrives(highRelySystem[bayNum], true);

			// Subscribing after PopulateDrives means setting SelectedIndex during the fill raises
			// no change event back to the owner.
			driveLetterComboBox.TextUpdate += new EventHandler(driveLetterComboBox_TextUpdate);
			driveLetterComboBox.SelectedIndexChanged += new EventHandler(driveLetterComboBox_SelectedIndexChanged);
		}

		public event EventHandler SelectedDriveLetterChanged;
		protected virtual void OnSelectedDriveLetterChanged() { EventsHelper.UnsafeFire(SelectedDriveLetterChanged, this, new EventArgs()); }

		private void driveLetterComboBox_SelectedIndexChanged(object sender, EventArgs e) { OnSelectedDriveLetterChanged(); }
		private void driveLetterComboBox_TextUpdate(object sender, EventArgs e) { OnSelectedDriveLetterChanged(); }

		/// <summary>
		/// Rebuilds the combo from scratch and selects the entry that matches selectedDrive. In
		/// support mode no drives are listed, so only the fallback text below can apply.
		/// </summary>
		private void PopulateDrives(Path selectedDrive, bool showPopupIfNoDevices)
		{
			driveLetterComboBox.BeginUpdate();
			try
			{
				driveLetterComboBox.Items.Clear();

				if (BasicPreferences.SupportMode == false)
				{
					string[] drives = Environment.GetLogicalDrives();
					foreach (string driveFullName in drives)
					{
						Path drivePath = Path.FromString(driveFullName);
						// Only fixed drives are offered, and the volume that holds the system
						// directory is excluded.
						if (Drive.GetDriveType(driveFullName) == DriveType.Fixed && !(Path.FromString(Environment.SystemDirectory).VolumeRoot == drivePath))
						{
							string driveLabel = Drive.GetDriveLabel(driveFullName[0]);

							// For example, "E:\" with the label "Backup" becomes "E: Backup". The
							// first two characters are the part that SelectedDrive reads back.
							string comboItem = string.Format("{0} {1}", driveFullName.Substring(0, 2), driveLabel);

							driveLetterComboBox.Items.Add(comboItem);

							if (drivePath == selectedDrive)
								driveLetterComboBox.SelectedIndex = driveLetterComboBox.Items.Count - 1;
						}
					}
				}
				// if we've still not found it, add in the text for the drive number
				if (driveLetterComboBox.SelectedIndex == -1)
				{
					// A recorded drive that is not attached is kept as text, such as "E: (<Drive
					// not found>)", so the bay mapping still shows and still reads back as "E:".
					// With no recorded drive, the first listed drive is chosen. With no drives at
					// all, the combo stays empty.
					if (selectedDrive != null)
						driveLetterComboBox.Text = string.Format("{0} ({1})", selectedDrive.LogicalPath.Substring(0, 2), "<Drive not found>");
					else if (driveLetterComboBox.Items.Count > 0)
						driveLetterComboBox.SelectedIndex = 0;
				}

				// The message also appears in support mode, because the list is always empty
				// there.
				if (driveLetterComboBox.Items.Count == 0 && showPopupIfNoDevices)
					MessageBox.Show(lsNoDrivesFound);
			}
			finally
			{
				// Running this in finally means the combo resumes painting even if drive
				// enumeration throws.
				driveLetterComboBox.EndUpdate();
			}
		}

		[IgnoreTargetedLocalizedSetting(new string[] { "bayLabel", "Text" })]
		protected static string lsBayLabelText = "Bay <num>";
		[TargetedLocalizedSetting(new string[] { "driveLetterComboBox", "Validator", "FieldDescription" })]
		protected static string lsDriveLetterComboBoxValidatorFieldDescription = "Drive letter";
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsBayLabelFormat = "Bay {0}";
		[LocalizedSetting]
		private static string lsNoDrivesFound = "No USB or Firewire external drives were detected.\n\nPlease ensure it is plugged in, and assigned a valid drive letter.\n\nIf you are using an eSata device, you will need to manually type in its drive letter.";

		#region Private Class: CaddyComboBoxItem
		/// <summary>
		/// Holds all the relevant data for a caddy, so it can be saved in the control item list
		/// </summary>
		[Serializable]
		public class CaddyComboBoxItem
		{
			CaddyId caddyId;
			string name;

			public CaddyId CaddyId { get { return caddyId; } }
			public string Name { get { return name; } }

			public CaddyComboBoxItem(CaddyId caddyId, string name)
			{
				this.caddyId = caddyId;
				this.name = name;
			}
		}
		#endregion
	}
}
