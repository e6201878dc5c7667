using MountToolLib.Traverser;
using WelmeVio.FileCatalogue;

namespace WelmeVio.Restore
{
	/// <summary>
	/// Opens the traverser that walks a backup's catalogue: an image backup is walked through its
	/// disk images, any other backup through the catalogue's own records.
	/// </summary>
	public class FileCatalogueTraverserFactory
	{
		private static FileCatalogueTraverserFactory instance = new FileCatalogueTraverserFactory();

		public static FileCatalogueTraverserFactory Instance { get { return instance; } set { instance = value; } }

		public virtual FileCatalogueTraverser Create(FileCatalogue.FileCatalogue catalogue, IPasswordPrompter<CatalogueID> passwordPrompter)
		{
			if (catalogue.Medium == FileCatalogue.FileCatalogue.MediumType.WinImage)
			{
				return new WinImageBackupTraverser(catalogue, passwordPrompter);
			}
			return new FileCatalogueTraverser(catalogue, passwordPrompter);
		}
	}
}
