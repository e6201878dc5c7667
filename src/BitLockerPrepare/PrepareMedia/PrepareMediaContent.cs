using WelmeVio.Globalization;

namespace PrineRex.UI.ContentPanels.Job.PrepareMedia
{
    /// <summary>
    /// The console's Prepare media panel: what it says for a job whose media have no schedule.
    /// </summary>
    public static class PrepareMediaContent
    {
        [LocalizedSetting]
        public static string lsManualScheme = "This job uses a manual backup scheme: there are no scheduled media to prepare.";

        static PrepareMediaContent()
        {
            LocalizedSettings.Load(typeof(PrepareMediaContent));
        }
    }
}
