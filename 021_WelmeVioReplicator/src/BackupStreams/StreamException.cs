using System;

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
    }
}
