/*
 * Carries the scanner, shield and SMS alert preferences in a transfer template and applies them to
 * the application's basic preferences.
 */
using System;
using WelmeVio.Preferences;

namespace WelmeVio.ConfigTransfer.Configuration
{
    [Serializable]
    public class CryptoSafeGuardConfig : IImportableConfig
    {
        public bool Enabled { get; set; }

        public bool ShieldEnabled { get; set; }

        public string SmsNumber { get; set; } = string.Empty;

        public string SmsOptionalText { get; set; } = string.Empty;

        public void Import()
        {
            // Assigns onto the shared preferences object; nothing is persisted until SaveSettings
            // runs.
            var preferences = BasicPreferences.GetInstance();
            preferences.IsCryptoSafeGuardScannerEnabled = Enabled;
            preferences.IsCryptoSafeGuardShieldEnabled = ShieldEnabled;
            preferences.SmsNumber = SmsNumber;
            preferences.SmsOptionalText = SmsOptionalText;
            preferences.SaveSettings();
        }
    }
}
