/*
 * Destination contract that adds settable username and password strings.
 */
namespace WelmeVio.FileCatalogue {
    public interface IBackupDestinationWithCredentials : IBackupDestinationForFileCatalogues {
        string Username { get; set; }
        string Password { get; set; }
    }
}
