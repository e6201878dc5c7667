using System.IO;
using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Preferences;

namespace WelmeVio.BA.CloudCity.Destinations
{
    /// <summary>
    /// Where the updatable (customized S3-compatible) destination files live: one for every build
    /// and one for this licensed build, in the "destinations" folder of the configuration
    /// directory; the feature is on unless the setting turns it off.
    /// </summary>
    internal static class UpdatableDestinationsHelper
    {
        private static string DestinationsFolder
        {
            get { return Path.Combine(BasicPreferences.GetInstance().ConfigurationPath, "destinations"); }
        }

        public static bool UpdatableDestinationsEnabled
        {
            get { return ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsBool("", "UpdatableDestinationsEnabled", true); }
        }

        public static string FilePathOfUpdatableDestinations_ForAllBuilds
        {
            get { return Path.Combine(DestinationsFolder, "UpdatableDestinations.xml"); }
        }

        public static string FilePathOfUpdatableDestinations_ForThisBuildOnly
        {
            get { return Path.Combine(DestinationsFolder, "UpdatableDestinations." + (Software.Software.LicensedBuild ?? "default") + ".xml"); }
        }

        /// <summary>
        /// Makes the destinations folder where the files are placed, when the feature is on.
        /// </summary>
        public static void UpdateAllDestinations()
        {
            if (!UpdatableDestinationsEnabled)
            {
                return;
            }
            try
            {
                Directory.CreateDirectory(DestinationsFolder);
            }
            catch (IOException ex)
            {
                LoggingHelper.LogError(ex, "Could not create the updatable destinations folder " + DestinationsFolder, ErrorLevel.Error);
            }
        }
    }
}
