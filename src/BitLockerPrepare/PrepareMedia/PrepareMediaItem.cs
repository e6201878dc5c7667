using WelmeVio.Globalization;

namespace PrineRex.UI.ContentPanels.Job.PrepareMedia
{
    /// <summary>
    /// A medium's row on the console's Prepare media panel: the reasons it gives when a medium
    /// can't be prepared.
    /// </summary>
    public static class PrepareMediaItem
    {
        [LocalizedSetting]
        public static string destinationMissingErrorString = "The backup destination is not available.";

        [LocalizedSetting]
        public static string noMediaErrorString = "The medium is not in the drive.";

        [LocalizedSetting]
        public static string prepareMediaFailedErrorString = "The medium could not be prepared.";

        static PrepareMediaItem()
        {
            LocalizedSettings.Load(typeof(PrepareMediaItem));
        }
    }
}
