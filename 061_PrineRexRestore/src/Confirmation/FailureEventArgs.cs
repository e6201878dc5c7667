using System;
using WelmeVio.BA.Restore.Sources;

namespace PrineRexRestore.Confirmation
{
    /// <summary>
    /// Asks what to do after the restore point (system snapshot) before a restore failed; the
    /// handler sets Response (retry, skip, abort).
    /// </summary>
    public class FailureEventArgs : EventArgs
    {
        public ResponseType Response { get; set; }
    }

    public delegate void FailureEventHandler(FailureEventArgs args);
}
