/*
 * Builds the SMS alert text for ransomware detection. Two format strings are declared as localized
 * settings and loaded once, when the type is first used. GetSmsBaseMessage picks one by job status
 * and fills in the computer name, and both instance properties go through it.
 */
using WelmeVio.BA.Helpers;
using WelmeVio.Config;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;

namespace WelmeVio.BA.CryptoSafeGuard
{
    public class CryptoSafeGuardResourceProvider : ICryptoSafeGuardResourceProvider
    {
        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        private static string lsRansomwareMessage = "Ransomware detected on machine '{0}'.";
        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        private static string lsRansomwareWarningMessage = "Possible ransomware detected on machine '{0}'.";

        static CryptoSafeGuardResourceProvider()
        {
            // The static constructor runs before any member of the type is used, so
            // LocalizedSettings.Load has already processed both fields before any message is
            // formatted.
            LocalizedSettings.Load(typeof(CryptoSafeGuardResourceProvider));
        }

        public string SmsBaseMessageBlocked
        {
            get => GetSmsBaseMessage(CryptoSafeGuardJobStatus.BlockedFailure);
        }

        public string SmsBaseMessageWarning
        {
            get => GetSmsBaseMessage(CryptoSafeGuardJobStatus.BlockedSuspicious);
        }

        public static string GetSmsBaseMessage(CryptoSafeGuardJobStatus newJobStatus)
        {
            // Only BlockedSuspicious selects the "possible" warning text. Every other status,
            // including BlockedFailure, gets the plain detection text.
            string baseMessage = (newJobStatus == CryptoSafeGuardJobStatus.BlockedSuspicious) ? lsRansomwareWarningMessage : lsRansomwareMessage;
            return string.Format(baseMessage, MachineNameHelper.GetComputerName(WindowsInfo.Instance.FullMachineName));
        }
    }
}
