using WelmeVio.FileCatalogue.BackupManagement;

namespace WelmeVio.FileCatalogue {
    /// <summary>
    /// Interface with which a user of FileCatalogue can give a callback to be able to prompt for passwords during restore.
    /// </summary>
    /// <typeparam name="Key"></typeparam>
    public interface IPasswordPrompter<Key> {
        /// <summary>
        /// Assuming PromptForPassword is not null, this method will be called when a password is needed.
        /// </summary>
        /// <param name="key">An identifiable token that identifies the key in question.</param>
        /// <returns>True if CurrentPassword should be called for this key, false if it is a no-retry cancellation.</returns>
        bool PromptForPassword(Key key);
        /// <summary>
        /// Called only after PromptForPassword returned true for the same key.
        /// </summary>
        string CurrentPassword(Key key);
    }

    /// <summary>
    /// The restore stage at which a password was needed; None means no password was needed.
    /// </summary>
    public enum PasswordRequiredStep {
        None,
        Discover,
        Traverse,
        Recover
    }
}
