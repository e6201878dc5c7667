/*
 * Specializes CatalogueRepository only by passing the catalogue password prompter to its base.
 */
namespace WelmeVio.FileCatalogue
{
	public class FileCatalogueRepository : CatalogueRepository
	{
		public FileCatalogueRepository( IPasswordPrompter<CatalogueID> passwordPrompter )
			: base( passwordPrompter )
		{
		}
	}
}
