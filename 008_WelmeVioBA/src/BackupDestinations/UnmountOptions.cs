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
    }
}
