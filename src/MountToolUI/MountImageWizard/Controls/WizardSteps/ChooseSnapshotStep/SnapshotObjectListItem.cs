/*
 * Turns one backup snapshot into a list row. The row's Text and its three subitems follow the
 * column order of SnapshotObjectList: machine name, formatted time, drive sources and guest names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Linq;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.ChooseSnapshotStep
{
    using MountToolLib;

    public class SnapshotObjectListItem : ListViewItem
    {
        IBackupInformation snapshotObject;

        public SnapshotObjectListItem(IBackupInformation snapshotObject)
        {
            this.snapshotObject = snapshotObject;

            this.Text = snapshotObject.OriginalMachineName;

            // This placeholder stays as the drive text when building the drive string throws
            // ApplicationException; other exceptions are not caught.
            string driveLetters = "<2008 R2 drives>";
            try { driveLetters = GetDriveLettersString(snapshotObject.AvailableDrives); }
            catch (ApplicationException) { } // No drives in HL

            string guestNames = GetGuestsString(snapshotObject.AvailableGuests);

            // These subitems follow the machine name held in Text and must stay in the list's
            // column order: time, then drives, then guests.
            this.SubItems.AddRange(new string[] { Helpers.StringFormatHelper.GetDateTimeString(snapshotObject.DateTime), driveLetters, guestNames });
        }

        public IBackupInformation SnapshotObject
        {
            get { return snapshotObject; }
            // Replacing the snapshot here does not refresh the texts set by the constructor.
            set { snapshotObject = value; }
        }

        /// <summary>
        /// Appends each source string followed by ", " and trims the tail, so sources "C:" and "D:"
        /// give "C:, D:" and an empty array gives "".
        /// </summary>
        private string GetDriveLettersString(IMountableDrive[] driveLetters)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var driveLetter in driveLetters)
                sb.Append(driveLetter.OriginalSourceString + ", ");

            return sb.ToString().TrimEnd(new char[] { ',', ' ' });
        }

        /// <summary>
        /// Prefixes the guest count, so guests A and B give "(2):A, B" and no guests give "". The
        /// trim also strips any commas or spaces that end the last name.
        /// </summary>
        private string GetGuestsString(IBackupInformation[] guests)
        {
            StringBuilder sb = new StringBuilder();

            if (guests.Length > 0)
                sb.Append("(" + guests.Length + "):");

            foreach (var guest in guests)
                sb.Append(guest.OriginalMachineName + ", ");

            return sb.ToString().TrimEnd(new char[] { ',', ' ' });
        }
    }

}
