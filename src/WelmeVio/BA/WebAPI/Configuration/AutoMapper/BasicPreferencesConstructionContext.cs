/*
 * Holds a preferences instance handed to a mapping so that settings can be written onto it, not
 * onto a new object.
 */
using WelmeVio.Preferences;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class BasicPreferencesConstructionContext
    {
        public IBasicPreferences BasicPreferences { get; }

        public BasicPreferencesConstructionContext(IBasicPreferences basicPreferences)
        {
            this.BasicPreferences = basicPreferences;
        }
    }
}
