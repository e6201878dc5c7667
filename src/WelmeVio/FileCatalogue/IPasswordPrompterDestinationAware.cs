/*
 * Contract that gives a password prompter a settable backup destination.
 */
namespace WelmeVio.FileCatalogue {
    public interface IPasswordPrompterDestinationAware {
        IBackupDestinationForFileCatalogues BackupDestination { get; set; }
    }
}
