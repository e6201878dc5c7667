/*
 * Creates the object that restores backups whose medium type is CloudCity, through one shared
 * instance built in the static constructor. For any other medium type, Create returns null.
 */
using WelmeVio.BA.CloudCity.Restore;
using WelmeVio.Restore;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.CloudCity.Destinations;

namespace WelmeVio.BA.CloudCity.Restore
{
    class CloudCityRestorerFactory
    {
        private static CloudCityRestorerFactory _instance;
        public static CloudCityRestorerFactory Instance
        {
            get { return _instance; }
        }

        static CloudCityRestorerFactory()
        {
            _instance = new CloudCityRestorerFactory();
        }

        public CloudCityRestorer Create(RestoreSelections selections, IPasswordPrompter<CatalogueID> passwordPrompter, bool hasEmbeddedExchangeEngine)
        {
            // Callers must check the result for null, because a non-CloudCity location produces no
            // restorer. The selections and their BackupLocationInfo must be non-null.
            if (selections.BackupLocationInfo.MediumType == FileCatalogue.FileCatalogue.MediumType.CloudCity) 
                { 
                    return new CloudCityRestorer(selections); 
                }
            return null;
        }
    }
}
