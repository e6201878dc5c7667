using System.Collections.Generic;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Rejects a destination path with a folder name that starts or ends with a space or ends with
    /// a dot: Windows tools can't reach such folders, so backups written there may not be
    /// recoverable.
    /// </summary>
    public static class SpaceDotSyntaxValidator
    {
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationFlags.Format)]
        private static string lsInvalidSpaceDotSyntax = "The destination path '{0}' holds a folder name that starts or ends with a space or ends with a dot. Rename the folder or choose another path.";

        static SpaceDotSyntaxValidator()
        {
            LocalizedSettings.Load(typeof(SpaceDotSyntaxValidator));
        }

        /// <summary>
        /// True when the path is fine (or empty); otherwise the message goes to the error list.
        /// </summary>
        public static bool ValidateDestinationPath(string destinationPath, List<string> errorStringList)
        {
            if (string.IsNullOrWhiteSpace(destinationPath))
                return true;
            if (!Path.FromString(destinationPath).IsInvalidSpaceDotSyntax())
                return true;
            errorStringList.Add(string.Format(lsInvalidSpaceDotSyntax, destinationPath));
            return false;
        }
    }
}
