/*
 * Signals that a chunk list stream could not be parsed; the message carries the inner error, the
 * stream length and the position where reading stopped, with a constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace WelmeVio.CloudDirectories
{
    [Serializable]
    public class CloudFileChunkListInvalidException : ApplicationException
    {
        public CloudFileChunkListInvalidException(long chunkLength, long readPosition, Exception ex)
            : base($"{nameof(CloudFileChunkList)} is invalid ({ex?.Message}). Chunk length: {chunkLength}. Read position: {readPosition}", ex)
        {}

        public CloudFileChunkListInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
