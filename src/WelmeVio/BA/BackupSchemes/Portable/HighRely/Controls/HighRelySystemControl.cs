/*
 * A settings panel for a HighRelySystem with a bay-count spinner, a list of bay-to-drive rows and
 * a list of caddy-to-bay rows. Row events write straight into dest and set HasChanged. A drive
 * change for a bay also refreshes that bay's caption in every schedule row. Leaving the spinner
 * with a new count updates dest and calls Setup again, which rebuilds both lists from dest.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Traverser;

using WelmeVio.BA.BackupDestinations.Portable;

namespace WelmeVio.BA.BackupSchemes.Portable.HighRely.Controls
{
	public partial class HighRelySystemControl : AutosizingSettingContainer
	{
		HighRelySystem dest;
		IHighRelyScheme scheme;
		List<HighRelyBayMappingControl> bayControlList;
		List<HighRelyScheduleMappingControl> scheduleControlList;

		public HighRelySystemControl(HighRelySystem dest)
		{
			this.dest = dest;
			scheme = this.dest.BackupScheme as IHighRelyScheme;

			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(HighRelySystemControl));
			Setup();
		}

		protected void Setup()
		{
			// The designer limits the spinner to 0–24. A NumericUpDown throws if a value outside
			// that range is assigned.
			numBaysNumericUpDown.Value = dest.NumberOfBays;

			bayControlList = new List<HighRelyBayMappingControl>();
			for (int bay = 0; bay < dest.NumberOfDrives; bay++)
			{
				var control = new HighRelyBayMappingControl(dest, bay);
				control.SelectedDriveLetterChanged += new EventHandler(control_SelectedDriveLetterChanged);
				bayControlList.Add(control);
			}
			// Clearing first means a rebuild after a bay-count change replaces the rows instead of
			// adding to them.
			bayMappingFlowSettingContainer.Clear();
			bayMappingFlowSettingContainer.Add(bayControlList.ToArray());

			scheduleControlList = new List<HighRelyScheduleMappingControl>();
			foreach (HighRelySystem.DriveMapping driveMapping in dest.Mappings)
			{
				var control = new HighRelyScheduleMappingControl(dest, driveMapping.CaddyId, driveMapping.BayNumber);
				control.SelectedBayNumberChanged += new EventHandler(control_SelectedBayNumberChanged);
				scheduleControlList.Add(control);
			}
			scheduleMappingFlowSettingContainer.Clear();
			scheduleMappingFlowSettingContainer.Add(scheduleControlList.ToArray());
		}

		void control_SelectedDriveLetterChanged(object sender, EventArgs e)
		{
			HighRelyBayMappingControl ctrl = sender as HighRelyBayMappingControl;

			// The sender is the bay row that changed, so its own bay and drive are what get
			// stored. Afterwards, every schedule row redraws that bay's item, so the new drive
			// letter shows in them too.
			dest.SetBayDriveLetter(ctrl.BayNum, ctrl.SelectedDrive);
			HasChanged = true;

			// update the captions on the lower controls
			foreach (HighRelyScheduleMappingControl control in scheduleControlList)
				control.UpdateDriveLetterText(ctrl.BayNum);
		}

		void control_SelectedBayNumberChanged(object sender, EventArgs e)
		{
			HighRelyScheduleMappingControl ctrl = sender as HighRelyScheduleMappingControl;

			// SelectedBayNum is the combo index, which matches the bay number because the schedule
			// rows list bays in order.
			dest.SetDriveMapping(ctrl.CaddyId, ctrl.SelectedBayNum);
			HasChanged = true;
		}

		/// <summary>
		/// Acting on Leave rather than on each value change means the lists are rebuilt once, when
		/// focus moves away. The early return skips a rebuild when the count is unchanged.
		/// </summary>
		private void numBaysNumericUpDown_Leave(object sender, EventArgs e)
		{
			int newNumBays = (int)numBaysNumericUpDown.Value;
			if (dest.NumberOfBays == newNumBays)
				return;

			dest.NumberOfBays = newNumBays;

			// Setup creates new row controls from dest and also sets the spinner again from
			// dest.NumberOfBays.
			Setup();
		}
	}
}
