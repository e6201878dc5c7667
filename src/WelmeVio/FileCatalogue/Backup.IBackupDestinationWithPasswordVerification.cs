/*
 * Lets a destination check a supplied password when CanMatchPassword allows it.
 */
namespace WelmeVio.FileCatalogue
{
    public interface IBackupDestinationWithPasswordVerification
    {
        bool PasswordMatch(string password);
        bool CanMatchPassword { get; }
    }
}
