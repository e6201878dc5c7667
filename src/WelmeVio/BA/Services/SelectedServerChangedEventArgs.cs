/*
 * Carries the chosen host name to SelectedServerChanged listeners; the field is readonly and set
 * only in the constructor.
 */
using System;

namespace WelmeVio.BA.Services
{
    [Serializable]
    public class SelectedServerChangedEventArgs : EventArgs
    {
        public readonly string SelectedServer;

        public SelectedServerChangedEventArgs(string selectedServer)
        {
            this.SelectedServer = selectedServer;
        }
    }
}
