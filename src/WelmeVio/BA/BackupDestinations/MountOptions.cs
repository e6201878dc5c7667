using WelmeVio.BA.BackupReporting;
using WelmeVio.Functional;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Options passed to a destination's mount step.
    /// </summary>
    public class MountOptions
    {
        public MountOptions() { }

        /// <summary>
        /// False where the destination is only read (restore, browsing).
        /// </summary>
        public bool WriteRequired { get; set; }

        /// <summary>
        /// The report section the mount adds its conditions to, if any.
        /// </summary>
        public Maybe<BackupReportSection> Report { get; set; }
    }
}
