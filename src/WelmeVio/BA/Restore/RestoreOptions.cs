using System;
using WelmeVio.Traverser;

namespace WelmeVio.Restore
{
    /// <summary>
    /// The choices of one restore run as the console or the web API make them: where the files
    /// go, what happens to files already there, and the cloud download limits.
    /// </summary>
    public class RestoreOptions
    {
        public RestoreOptions()
        {
            UniqueId = Guid.NewGuid().ToString();
            RestoreToOriginalLocation = true;
            SpecificRestoreDestinationPath = Path.Empty;
            OverwriteFileType = OverwriteFileType.overwriteExisting;
        }

        /// <summary>
        /// Names this run's activities.
        /// </summary>
        public string UniqueId { get; set; }

        public bool RestoreToOriginalLocation { get; set; }
        public Path SpecificRestoreDestinationPath { get; set; }
        public OverwriteFileType OverwriteFileType { get; set; }
        public bool RestoreNTFSStreams { get; set; }
        public bool TakeOwnership { get; set; }
        public string NewOwnerName { get; set; }
        public bool DryRun { get; set; }
        public bool EnableVSS { get; set; }
        public bool VerboseOutput { get; set; }
        public bool WarnAboutSkippingReparsePoints { get; set; }
        public bool IsReconstruction { get; set; }
        public bool IsCloudRestoreLimitEnabled { get; set; }
        public int DownloadSpeedLimitBytesPerSecond { get; set; }
        public int CloudMaxGetRequestsPerSecond { get; set; }
    }
}
