/*
 * Declares an internal class with only a parameterless constructor that calls the base
 * constructor, holding no state or behavior.
 */
using WelmeVio.Encryption;
using WelmeVio.Data;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using WelmeVio.Preferences;
using WelmeVio.BackupEncryption;
using WelmeVio.Serialization;
using WelmeVio.Serialization.Stores;


namespace WelmeVio.FileCatalogue
{
	internal class FileCatalogueGenerator
	{

		public FileCatalogueGenerator()
			: base()
		{
		} // FileCatalogueGenerator
		//end of FileCatalogueGenerator
	}
}
