/*
 * Extends the file-catalogue backup destination contract with a settable password string.
 */
using WelmeVio.BackupEncryption;
using WelmeVio.FileCatalogue;

namespace WelmeVio.FileCatalogue
{
	public interface IBackupDestinationWithPassword : IBackupDestinationForFileCatalogues
	{
		string Password{get;set;}
	}

}
