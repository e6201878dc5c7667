using System;

namespace WelmeVio.Restore.Passwords {
    /// <summary>
    /// Represents a request for a password to open a catalogue
    /// </summary>
    public class PasswordRequestArgs : EventArgs {
        /// <summary>
        /// The id of the catalogue to open
        /// </summary>
        public string ContainerId;

        /// <summary>
        /// The password used to open the catalogue
        /// </summary>
        public string Password;

        /// <summary>
        /// Instantiates a new <see cref="PasswordRequestArgs"/> instance.
        /// </summary>
        /// <param name="containerId"></param>
        public PasswordRequestArgs(string containerId) {
            // Password is left null until a handler fills it in.
            ContainerId = containerId;
        }        
    }
}
