namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// An interface for classes that can prompt for a user password.
    /// </summary>
    public interface IPasswordPromptable<Key>
    {
        /// <summary>
        /// The <see cref="IPasswordPrompter{Key}"/> instance to be used
        /// </summary>
        IPasswordPrompter<Key> PasswordPrompter { set; }
    }
}
