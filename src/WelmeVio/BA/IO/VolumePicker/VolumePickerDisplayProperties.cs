/*
 * Holds the two filters GetVolumesAvailable applies when listing volumes: one limits the list to
 * server file systems and the other to fixed drives.
 */
namespace WelmeVio.BA.IO.VolumePicker
{
    public class VolumePickerDisplayProperties
    {
        bool showOnlyServerFileSystems;
        bool showOnlyFixedDrives;

        /// <summary>
        /// By default only fixed drives are shown, and file systems of every type are allowed.
        /// </summary>
        public VolumePickerDisplayProperties()
            : this(false, true)
        {
        }

        /// <summary>
        /// Both flags can also be changed later through the properties, and the controller reads
        /// them each time it enumerates.
        /// </summary>
        public VolumePickerDisplayProperties(bool showOnlyServerFileSystems, bool showOnlyFixedDrives)
        {
            this.showOnlyServerFileSystems = showOnlyServerFileSystems;
            this.showOnlyFixedDrives = showOnlyFixedDrives;
        }

        public bool ShowOnlyServerFileSystems
        {
            get
            {
                return showOnlyServerFileSystems;
            }
            set
            {
                showOnlyServerFileSystems = value;
            }
        }

        public bool ShowOnlyFixedDrives
        {
            get
            {
                return showOnlyFixedDrives;
            }
            set
            {
                showOnlyFixedDrives = value;
            }
        }
    }
}
