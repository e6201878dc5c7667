/*
 * Builds restore traversers, keeping the catalogue path, save-as prompter and password prompter
 * given to the constructor and handing them to each traverser it creates. The catalogue traverser
 * comes from the shared factory instance, while Hyper-V guest traversers are constructed directly.
 */
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms;

namespace WelmeVio.Restore
{
	public class TraverserFactory
	{
		public TraverserFactory(Path cataloguePath, ISaveFileAsPrompter saveFileAsPrompter, IPasswordPrompter<CatalogueID> passwordPrompter) 
		{
			CataloguePath = cataloguePath;
			PasswordPrompter = passwordPrompter;
			SaveFileAsPromter = saveFileAsPrompter;
		}

		Path CataloguePath { get; set; }
		FileCatalogue.FileCatalogue Catalogue { get; set; }
		IPasswordPrompter<CatalogueID> PasswordPrompter { get; set; }
		ISaveFileAsPrompter SaveFileAsPromter { get; set; }

		public FileCatalogueTraverser CreateFileCatalogueTraverser()
		{
			// A new catalogue object is opened on every call, so two calls give traversers over
			// separate catalogue instances.
			var catalogue = new FileCatalogue.FileCatalogue(CataloguePath.LogicalPath, false);
			FileCatalogueTraverser traverser =  FileCatalogueTraverserFactory.Instance.Create(catalogue, PasswordPrompter);
			return traverser;
		}

		public HyperVGuestTraverser CreateForHyperVGuest(HyperVGuest guest, Path selectedVhd)
		{
			return new HyperVGuestTraverser(CataloguePath, SaveFileAsPromter, PasswordPrompter, guest, selectedVhd);
		}

		/// <summary>
		/// Unlike the overload above, this uses a catalogue the caller already opened instead of
		/// CataloguePath, and forwards the loading popup.
		/// </summary>
		public HyperVGuestTraverser CreateForHyperVGuest(HyperVGuest guest, FileCatalogue.FileCatalogue catalogue, Path selectedVhd, Exchange.OpeningFileFromBackupDlg loadingPopup)
		{
			return new HyperVGuestTraverser(catalogue, SaveFileAsPromter, PasswordPrompter, guest, selectedVhd, loadingPopup);
		}
	}
}
