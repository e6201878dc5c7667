/*
 * Names the remote install MSI store, its share, and the settings and batch files, and joins them
 * onto BasePath; the static constructor hands the type to LocalizedSettings.Load.
 */
using System.IO;
using WelmeVio.Globalization;

namespace WelmeVio.SupportedApplications.RemoteInstall {
    public static class RemoteInstallPaths {
        public static string BasePath = "C:\\";
        public static string BAMSIStoreFolder = "MSIStore";
        public static string BASettingsFile = "BASettings.xml";
        public static string LegacyBAInstallerMSIStoreShareName = "BAMMInstallers";
        /// <summary>
        /// The legacy name plus a dollar sign, e.g. BAMMInstallers$; Windows hides shares ending in
        /// $ from browsing.
        /// </summary>
        public static string BAInstallerMSIStoreShareName = LegacyBAInstallerMSIStoreShareName + "$";
        public static string BatchFilename = "bamm.bat";

        [LocalizedSetting]
        public static string BAInstallerMSIStoreShareDescription = "BAMM Remote Install MSI Store";

        /// <summary>
        /// Joined on each read, so changing BasePath moves all three paths; by default this is
        /// C:\BASettings.xml.
        /// </summary>
        public static string BASettingsPath {
            get {
                return Path.Combine(BasePath, BASettingsFile);
            }
        }

        public static string BAInstallerMSIStorePath {
            get {
                return Path.Combine(BasePath, BAMSIStoreFolder);
            }
        }

        public static string BatchPath {
            get {
                return Path.Combine(BasePath, BatchFilename);
            }
        }

        static RemoteInstallPaths() {
            LocalizedSettings.Load(typeof(RemoteInstallPaths));
        }
    }
}
