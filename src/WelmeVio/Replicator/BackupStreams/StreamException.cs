using System;
using System.ComponentModel;

namespace WelmeVio.Replicator.BackupStreams
{
    /// <summary>
    /// One stream of a file (its data, security, alternate data …) could not be copied; the
    /// rest of the file may have been.
    /// </summary>
    [Serializable]
    public class StreamException : Exception
    {
        public StreamException(StreamType streamType, string message, Exception innerException)
            : base(message, innerException)
        {
            StreamType = streamType;
        }

        public StreamType StreamType { get; private set; }

        /// <summary>
        /// The Windows error the stream's copy failed with (its own message where the cause was
        /// no Windows error).
        /// </summary>
        public Win32Exception Win32Exception
        {
            get { return InnerException as Win32Exception ?? new Win32Exception(0, Message); }
        }
    }
}
