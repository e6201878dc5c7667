using System;

namespace WelmeVio
{

    /// <summary>
    /// class to handle process termination
    /// </summary>
    [Serializable]
    public class ApplicationKillerEventArgs : EventArgs
    {
        /// <summary>
        /// Carries no data; raising the event itself signals termination.
        /// </summary>
        public ApplicationKillerEventArgs()
        {

        }
    }
}
