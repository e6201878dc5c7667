namespace WelmeVio.Ransomware.Constants
{
    /// <summary>
    /// Names and literals shared across the ransomware scanning code.
    /// </summary>
    public class RansomwareConstants
    {
        /// <summary>
        /// Default playlist name
        /// </summary>
        public const string DefaultPlaylist = "Default";

        /// <summary>
        /// Strict playlist name
        /// </summary>
        public const string StrictPlaylist = "Strict";

        /// <summary>
        /// Root namespace used for reflection of rules and filters
        /// </summary>
        public const string RootNamespace = "WelmeVio.Ransomware";

        /// <summary>
        /// Root namespace used for reflection of rules and filters in unit tests
        /// </summary>
        public const string UnitTestRootNamespace = "WelmeVio.Ransomware.UnitTests";

        /// <summary>
        /// Extension for MS Word document
        /// </summary>
        public const string WordDocumentExtension = "docx";

        /// <summary>
        /// HoneypotReadme text file name (without path)
        /// </summary>
        public const string HoneypotReadmeFileName = "README.txt";

        /// <summary>
        /// Wildcard constant found in whitelist XML path to replace with the current boot volume name
        /// <example><%VOLUME%>\Windows</example>
        /// </summary>
        public const string WhitelistVolumeWildcard = "%VOLUME%";

        /// <summary>
        /// Wildcard constant found in whitelist XML path to replace with volume name of "Guest OS X:" partition
        /// <example><%GUESTVOLUME%>\Users</example>
        /// </summary>
        public const string WhitelistGuestVolumeWildcard = "%GUESTVOLUME%";
    }
}
