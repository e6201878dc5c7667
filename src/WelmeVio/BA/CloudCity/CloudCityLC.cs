using System;
using WelmeVio.Logging;

namespace WelmeVio.BA.CloudCity
{
    /// <summary>
    /// Logging category of the cloud backup engine's status.
    /// </summary>
    [global::WelmeVio.Settings.SettingContext("Logging category, used for some event messages", "")]
    [Serializable] public class CloudCityLC : ILogCategory
    {
        [global::WelmeVio.Globalization.LocalizedSetting]
        private static string category = "Cloud backup engine";

        public string Category { get { return category; } }

        static CloudCityLC() { WelmeVio.Globalization.LocalizedSettings.Load(typeof(CloudCityLC)); }
    }
}
