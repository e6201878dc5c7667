/*
 * Holds VHD container settings attached to a BackupDestination type: whether it is selected by
 * default, whether it uses all available space, and a default container size. All three are set in
 * the constructor and stay writable afterwards.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.VHDContainer
{
    public class VHDContainerDestinationCapability : CapabilityBase<BackupDestination>
    {
        /// <summary>
        /// Same values as the fixed-destination registrations: not selected, no automatic sizing,
        /// size 0.
        /// </summary>
        public VHDContainerDestinationCapability()
            : this(false, false, 0)
        {
        }

        public VHDContainerDestinationCapability(bool selectedByDefault, bool autoUseAllAvailableSpace, ulong defaultContainerSize)
        {
            this.SelectedByDefault = selectedByDefault;
            this.AutomaticallyUseAllAvailableSpace = autoUseAllAvailableSpace;
            this.DefaultContainerSize = defaultContainerSize;
        }

        public bool SelectedByDefault
        {
            get;
            set;
        }

        public bool AutomaticallyUseAllAvailableSpace
        {
            get;
            set;
        }

        public ulong DefaultContainerSize
        {
            get;
            set;
        }
    }
}
