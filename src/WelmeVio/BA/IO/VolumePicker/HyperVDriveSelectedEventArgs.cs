/*
 * Event data carrying the drive strings picked in a Hyper-V selection; params lets callers pass
 * drives one by one or as an array.
 */
using System;

namespace WelmeVio.BA.IO.VolumePicker
{
    public class HyperVDriveSelectedEventArgs : EventArgs
    {
        private string[] drives;

        public HyperVDriveSelectedEventArgs(params string[] drives)
        {
            this.drives = drives;
        }

        public string[] Drives
        {
            get { return drives; }
            set { drives = value; }
        }
    }
}
