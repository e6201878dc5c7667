using WelmeVio.BA.BackupReporting;
using WelmeVio.Logging;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Options passed to a destination's unmount step.
    /// </summary>
    public class UnmountOptions
    {
        public UnmountOptions() { }
        public bool RequiresDeauthentication { get; set; }

        /// <summary>
        /// Unmount only a destination that would get in the way of a volume shadow copy; one that
        /// doesn't stays mounted.
        /// </summary>
        public bool OnlyIfNotVssFriendly { get; set; }
    }
}
