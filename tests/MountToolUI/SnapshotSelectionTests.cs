using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MountToolLib;
using MountToolUI.MountImageWizard.Controls.WizardSteps.ChooseSnapshotStep;
using MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep;
using Xunit;
using static WelmeVio.Tests.MountToolUITests.PrivateFields;

namespace WelmeVio.Tests.MountToolUITests
{
	public class SnapshotSelectionTests
	{
		/// <summary>A snapshot as the mount tool's backup search hands it on.</summary>
		class Snapshot : IBackupInformation
		{
			public string OriginalMachineName { get; set; }
			public DateTime DateTime { get; set; }
			public IMountableDrive[] Drives;
			public IMountableDrive[] AvailableDrives
			{
				get
				{
					if (Drives == null) throw new ApplicationException("a guest-level backup keeps no drives");
					return Drives;
				}
			}
			public IBackupInformation[] AvailableGuests { get; set; }
			public override string ToString() { return OriginalMachineName; }
		}

		/// <summary>
		/// A row of the snapshot list: machine, time, its drives and its guests with their count; a
		/// snapshot that keeps no drives shows the placeholder and is listed all the same.
		/// </summary>
		[Fact]
		public void TheSnapshotListShowsDrivesAndGuestsOfEachSnapshot()
		{
			DateTime taken = new DateTime(2020, 3, 4, 9, 5, 0);
			Snapshot guestA = new Snapshot { OriginalMachineName = "A", AvailableGuests = new IBackupInformation[0] };
			Snapshot guestB = new Snapshot { OriginalMachineName = "B", AvailableGuests = new IBackupInformation[0] };
			Snapshot host = new Snapshot
			{
				OriginalMachineName = "HOST",
				DateTime = taken,
				Drives = new IMountableDrive[] { new global::MountToolLib.Mountables.MountableDrive(@"C:\b\c.vhd"), new global::MountToolLib.Mountables.MountableDrive(@"C:\b\d.vhd") },
				AvailableGuests = new IBackupInformation[] { guestA, guestB }
			};

			SnapshotObjectListItem row = new SnapshotObjectListItem(host);
			Assert.Equal("HOST", row.Text);
			Assert.Equal(@"C:\b\c.vhd, C:\b\d.vhd", row.SubItems[2].Text);
			Assert.Equal("(2):A, B", row.SubItems[3].Text);

			SnapshotObjectListItem guestRow = new SnapshotObjectListItem(guestA);
			Assert.Equal("<2008 R2 drives>", guestRow.SubItems[2].Text);
			Assert.Equal("", guestRow.SubItems[3].Text);
		}

		/// <summary>
		/// The guest selector shows the host with its time and its guests; the guest option takes
		/// effect only once a guest is picked, the host option picks the host again, and each
		/// change is told to the wizard step.
		/// </summary>
		[Fact]
		public void TheGuestSelectorSwitchesBetweenHostAndAGuest()
		{
			Snapshot guest = new Snapshot { OriginalMachineName = "GUEST", AvailableGuests = new IBackupInformation[0] };
			Snapshot host = new Snapshot { OriginalMachineName = "HOST", DateTime = DateTime.Now, AvailableGuests = new IBackupInformation[] { guest } };
			List<IBackupInformation> told = new List<IBackupInformation>();

			using (SelectGuestControl selector = new SelectGuestControl())
			{
				selector.SnapshotSelectionChanged += (sender, e) => told.Add(e.SelectedSnapshot);
				selector.HostSnapshot = host;
				Assert.StartsWith("HOST(", Field<Label>(selector, "hostNameLabel").Text);
				ComboBox guests = Field<ComboBox>(selector, "guestSelectComboBox");
				Assert.Equal(new object[] { guest }, guests.Items.Cast<object>());

				// the guest option with no guest picked changes nothing
				Field<RadioButton>(selector, "guestSelectRadioButton").Checked = true;
				Assert.Same(host, selector.SelectedSnapshot);
				Assert.True(guests.Enabled);

				guests.SelectedIndex = 0;
				Assert.Same(guest, selector.SelectedSnapshot);

				Field<RadioButton>(selector, "hostSelectRadioButton").Checked = true;
				Assert.Same(host, selector.SelectedSnapshot);
				Assert.False(guests.Enabled);
			}
			Assert.Equal(new IBackupInformation[] { host, guest, host }, told);
		}
	}
}
