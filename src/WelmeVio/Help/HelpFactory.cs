/*
 * Lazily creates one shared help dictionary for the version number and language code in the basic
 * preferences, and returns it on every call.
 */
using WelmeVio.Preferences;
using WelmeVio.BA.Help;


namespace WelmeVio.Help
{
	public class HelpFactory
	{
		static HelpDictionary helpDictionary;
		
		public HelpFactory() 
		{
		}
		public static HelpDictionary GetHelpDictionary() 
		{
			// Preferences are read only on the first call, so later language changes are not
			// reflected.
			if (helpDictionary == null) 
				helpDictionary = new HelpDictionary(BasicPreferences.GetInstance().VersionNumber, BasicPreferences.GetInstance().LanguageCode);

			return helpDictionary;
		}

	}
}
