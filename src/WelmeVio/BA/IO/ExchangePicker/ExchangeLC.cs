using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using System;

namespace WelmeVio.BA.IO.ExchangePicker
{
    /// <summary>
    /// The category for logging and translating texts.
    /// </summary>
    [Serializable]
    [SettingContext("Log category, used in some event messages", "")]
    public class ExchangeLC : ILogCategory
    {
        /// <summary>
        /// The category.
        /// </summary>
        [LocalizedSetting]
        private static string category;

        static ExchangeLC()
        {
            // Default text, set before Load so that a localized value of the category field can
            // replace it; assigning after Load would overwrite the loaded value.
            category = "Exchange";
            LocalizedSettings.Load(typeof(ExchangeLC));
        }

        /// <summary>
        /// The category, implementation o WelmeVio.Logging.ILogCategory.
        /// </summary>
        public string Category
        {
            get { return category; }
        }

        /// <summary>
        /// Message key for detection errors, kept per instance.
        /// </summary>
        public readonly string DETECTION_ERROR = "1";
    }
}
