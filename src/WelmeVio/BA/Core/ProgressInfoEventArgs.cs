using System;

namespace WelmeVio.BA.Core
{
    /// <summary>
    /// Carries a transfer statistics snapshot to progress event handlers.
    /// </summary>
    public class ProgressInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ProgressInfoEventArgs class.
        /// </summary>
        public ProgressInfoEventArgs()
            : base() { }

        /// <summary>
        /// Initializes a new instance of the ProgressInfoEventArgs class.
        /// </summary>
        /// <param name="transferStats"></param>
        public ProgressInfoEventArgs(TransferStats2 transferStats)
            : base()
        {
            TransferStats = transferStats;
        }

        /// <summary>
        /// Null when the parameterless constructor is used, so handlers need to check it first.
        /// </summary>
        public TransferStats2 TransferStats { get; private set; }
    }
}
