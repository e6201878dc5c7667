using System;
using System.Runtime.Serialization;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;

namespace PrineRexRestore
{
    /// <summary>
    /// The restore console's own settings: whether its welcome screen shows at start.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Section, StoreType.File, "RestoreUI", false)]
    public class RestoreUISettings : SettingsBase
    {
        private static RestoreUISettings instance;

        [Setting]
        private bool showSplashScreen = true;

        public RestoreUISettings()
        {
        }

        public RestoreUISettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static RestoreUISettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RestoreUISettings();
                    instance.LoadSettings();
                }
                return instance;
            }
        }

        public bool ShowSplashScreen
        {
            get { return showSplashScreen; }
            set { showSplashScreen = value; }
        }
    }
}
