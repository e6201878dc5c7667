/*
 * Shows one volume as a checkable list-view row: the main text is the drive label or volume name
 * plus the file system, and three subitems hold the formatted total, used and free sizes. The
 * constructor builds the base text once and stores it in trailingText. IsDestination and
 * SetForceSelected each rebuild Text from that base plus their own suffix, then call
 * UpdateItemForeColor. That method greys the row whenever it is marked, oversized or not a server
 * file system.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using WelmeVio.IO;
using WelmeVio.Text;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.VolumePicker
{
    public class VolumeDetailsListViewItem : ListViewItem
    {
        /// <summary>
        /// Filled in by the LocalizedSettings.Load call in the static constructor, so the default
        /// here only applies when no localized value replaces it.
        /// </summary>
        [LocalizedSetting]
        private static string lsLocalDisk = "Local Disk";

        [LocalizedSetting]
        private static string lsIsDestination = "-Backup destination";

        private VolumeDetails details;
        /// <summary>
        /// The undecorated row text. Each decoration rebuilds Text from this, so a later
        /// IsDestination or SetForceSelected call replaces the other's suffix instead of adding to
        /// it.
        /// </summary>
        private string trailingText = string.Empty;

        /// <summary>
        /// With ulong.MaxValue no used-space value can exceed the limit, so the size rule never
        /// greys the row until a smaller limit is set.
        /// </summary>
        private ulong maxVolumeSize = ulong.MaxValue;
        private bool isDestination = false;
        private bool isForceSelected;

        static VolumeDetailsListViewItem()
        {
            LocalizedSettings.Load(typeof(VolumeDetailsListViewItem));
        }

        public VolumeDetailsListViewItem(VolumeDetails details, ulong maxVolumeSize)
        {
            this.details = details;
            this.maxVolumeSize = maxVolumeSize;
            string[] itemDetails = GetDetails();
            // SubItems[0] is the item's own Text, so these three strings fill the second, third
            // and fourth columns in the order total, used, free.
            this.SubItems.AddRange(itemDetails);

            // With no mount point the row shows the volume label; if reading the label throws for
            // any reason, it falls back to the raw volume string.
            if (string.IsNullOrEmpty(this.details.mountPoint))
            {
                try
                {
                    // Get label if available
                    Text = Volume.GetVolumeLabel(details.volume);
                }
                catch
                {
                    // Not available
                    Text = this.details.volume;
                }
            }
            else
            {
                Text = GetDriveText(this.details.mountPoint);
            }

            if (!IsServerFileSystem)
            {
                // For example, "Local Disk (C:)" on NTFS becomes "Local Disk (C:) -NTFS".
                Text += string.Format(" -{0}", details.filesystem);
            }

            UpdateItemForeColor();

            // Taken after the file-system suffix and before any decoration, so it is the base that
            // both decorations restore.
            trailingText = Text;
        }

        public VolumeDetailsListViewItem(VolumeDetails details)
            : this(details, ulong.MaxValue)
        {
        }

        public bool IsServerFileSystem
        {
            get
            {
                return details.IsServerFileSystem;
            }
        }

        public bool IsForceSelected
        {
            get { return isForceSelected; }
            set { isForceSelected = value; }
        }

        public bool IsDestination
        {
            get { return isDestination; }
            set 
            { 
                isDestination = value;

                // Have to do this because we need to retain
                // the trailing text even when undecorating
                if (value)
                {
                    // For example, "Local Disk (C:) -NTFS" becomes "Local Disk (C:) -NTFS -Backup
                    // destination".
                    Text = trailingText + " " + lsIsDestination;
                }
                else
                {
                    Text = trailingText;
                }

                UpdateItemForeColor();
            }
        }

        public ulong MaxVolumeSize
        {
            get { return maxVolumeSize; }
            set
            {
                maxVolumeSize = value;
                UpdateItemForeColor();
            }
        }

        public VolumeDetails Details
        {
            get { return details; }
            set { details = value; }
        }

        /// <summary>
        /// Sets Checked along with the flag. The picker's ItemCheck handler reads IsForceSelected,
        /// so setting the flag first lets a forced row stay checked. whoRequiresSelection is shown
        /// after the base text only while selected.
        /// </summary>
        public void SetForceSelected(bool selected, string whoRequiresSelection)
        {
            IsForceSelected = selected;
            Checked = selected;

            // Have to do this because we need to retain
            // the trailing text even when undecorating
            if (selected)
            {
                Text = String.Format("{0} {1}", trailingText, whoRequiresSelection);
            }
            else
            {
                Text = trailingText;
            }

            UpdateItemForeColor();
        }

        private void UpdateItemForeColor()
        {
            // Greys the row if any one of the four conditions holds; only a server file system
            // that is not forced, not the destination and within the size limit gets normal text
            // colour.
            if (IsForceSelected || IsDestination || details.usedSpace > MaxVolumeSize || !IsServerFileSystem)
            {
                ForeColor = SystemColors.GrayText;
            }
            else
            {
                ForeColor = SystemColors.ControlText;
            }
        }

        private string[] GetDetails()
        {
            string[] details = new string[3];
            details[0] = SimpleByteSizeFormatter.FormatSize(this.details.totalSpace);
            details[1] = SimpleByteSizeFormatter.FormatSize(this.details.usedSpace);
            details[2] = SimpleByteSizeFormatter.FormatSize(this.details.freeSpace);
            return details;
        }

        private string GetDriveText(string drive)
        {
            // Removes trailing backslashes for display, so "C:\" is shown as "C:"; the label
            // lookup below uses only the first character, the drive letter.
            string formattedDrive = drive.TrimEnd(new char[] { '\\' });

            if (string.IsNullOrEmpty(drive))
            {
                return drive;
            }

            string driveLabel = null;

            try
            {
                driveLabel = Drive.GetDriveLabel(drive[0]);
            }
            catch
            {
            }

            // A failed lookup and an empty label are treated alike and give, for example, "Local
            // Disk (C:)".
            if (string.IsNullOrEmpty(driveLabel))
            {
                driveLabel = lsLocalDisk;
            }

            return string.Format("{0} ({1})", driveLabel, formattedDrive);
        }
    }
}
