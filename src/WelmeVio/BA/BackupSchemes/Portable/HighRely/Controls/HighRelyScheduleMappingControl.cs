/*
 * A row control that maps one caddy's schedule slot to a bay. The label shows the scheme's
 * schedule name, and the combo lists one entry per drive in the system, added in bay order.
 * Because of that order, a combo index is also a bay number, and SelectedBayNum relies on this.
 * The owner calls UpdateDriveLetterText when a bay's drive changes, and it listens to
 * SelectedBayNumberChanged to store the new bay.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using IDesign.Helpers;

using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Traverser;


namespace WelmeVio.BA.BackupSchemes.Portable.HighRely.Controls
{
	public partial class HighRelyScheduleMappingControl : UserControl
	{
		HighRelySystem highRelySystem;
		IHighRelyScheme scheme;
		CaddyId caddyId;
		int currentBayNum;

		public CaddyId CaddyId { get { return caddyId; } }
		/// <summary>
		/// This holds only while items stay in bay order from 0. It is -1 when nothing is selected,
		/// for example while the not-found text is shown.
		/// </summary>
		public int SelectedBayNum { get { return driveLetterComboBox.SelectedIndex; } }

		public HighRelyScheduleMappingControl(HighRelySystem highRelySystem, CaddyId caddyId, int currentBayNum)
		{
			this.highRelySystem = highRelySystem;
			this.scheme = this.highRelySystem.BackupScheme as IHighRelyScheme;
			this.caddyId = caddyId;
			this.currentBayNum = currentBayNum;

			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(HighRelyScheduleMappingControl));
			LocalizedSettings.LocalizeControl(this, typeof(HighRelyScheduleMappingControl));
			Setup();
		}

		protected void Setup()
		{
			// For the day-of-week scheme, this is the long day name for the caddy's minor id.
			scheduleLabel.Text = scheme.GetCaddyScheduleName(caddyId);
			
			PopulateDrives();

			driveLetterComboBox.TextUpdate += new EventHandler(driveLetterComboBox_TextUpdate);
			driveLetterComboBox.SelectedIndexChanged += new EventHandler(driveLetterComboBox_SelectedIndexChanged);
		}

		/// <summary>
		/// The item is replaced in place, so its index, and with it the bay number, stays the same.
		/// bayNum must be below the item count, or the Items indexer throws.
		/// </summary>
		public void UpdateDriveLetterText(int bayNum)
		{
			string drive = highRelySystem.Drives[bayNum];
			driveLetterComboBox.Items[bayNum] = GetDriveText(bayNum, drive);
		}

		public event EventHandler SelectedBayNumberChanged;
		protected virtual void OnSelectedBayNumberChanged() { EventsHelper.UnsafeFire(SelectedBayNumberChanged, this, new EventArgs()); }

		private void driveLetterComboBox_SelectedIndexChanged(object sender, EventArgs e) { OnSelectedBayNumberChanged(); }
		private void driveLetterComboBox_TextUpdate(object sender, EventArgs e) { OnSelectedBayNumberChanged(); }

		/// <summary>
		/// Returns the ComboBox formatted text for a given bay
		/// </summary>
		/// <param name="bayNum"></param>
		/// <param name="drive"></param>
		/// <returns></returns>
		private static string GetDriveText(int bayNum, string drive)
		{
			string driveLabel = Drive.GetDriveLabel(drive[0]);

			// For example, bay 1 on "E:\" with the label "Backup" gives "Bay 1: E: Backup".
			return string.Format("Bay {0}: {1} {2}", bayNum, drive.Substring(0, 2), driveLabel);
		}

		private void PopulateDrives()
		{
			driveLetterComboBox.BeginUpdate();
			try
			{
				driveLetterComboBox.Items.Clear();

				if (BasicPreferences.SupportMode == false)
				{
					// The counter tracks each item's index, which is the bay number used in the
					// item text and in the selection.
					int bayNum = 0;
					foreach (string drive in highRelySystem.Drives)
					{
						driveLetterComboBox.Items.Add(GetDriveText(bayNum, drive));

						if (bayNum == currentBayNum)
							driveLetterComboBox.SelectedIndex = driveLetterComboBox.Items.Count - 1;

						bayNum++;
					}
				}

				// if we've still not found it, add in the text for the bay number
				if (driveLetterComboBox.SelectedIndex == -1)
				{
					// A bay that is stored but not listed, as in support mode, is shown as text,
					// such as "Bay 3: <Drive not found>". With no stored bay (a negative number),
					// the first bay is chosen.
					if (currentBayNum >= 0)
					{
						driveLetterComboBox.Text = string.Format("Bay {0}: {1}", currentBayNum, "<Drive not found>");
					}
					else if (driveLetterComboBox.Items.Count > 0)
					{
						driveLetterComboBox.SelectedIndex = 0;
					}
				}
			}
			finally
			{
				// Running this in finally means painting resumes even if building an item throws.
				driveLetterComboBox.EndUpdate();
			}
		}

		/// <summary>
		/// This is ignored because Setup overwrites the label with the schedule name.
		/// </summary>
		[IgnoreTargetedLocalizedSetting(new string[] { "scheduleLabel", "Text" })]
		protected static string lsScheduleLabelText = "<schedule label>";
		[TargetedLocalizedSetting(new string[] { "driveLetterComboBox", "Validator", "FieldDescription" })]
		protected static string lsDriveLetterComboBoxValidatorFieldDescription = "Drive letter";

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
