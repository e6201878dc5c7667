namespace WelmeVio.BA.BackupEngines
{
    /// <summary>
    /// Engine With Password
    /// </summary>
    public interface IEngineWithPassword
    {
        /// <summary>
        /// Gets or sets a value indicating whether [encryption required].
        /// </summary>
        bool EncryptionRequired
        {
            // When true, the engine expects a Password to be set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        string Password
        {
            get;
            set;
        }
    }
}
