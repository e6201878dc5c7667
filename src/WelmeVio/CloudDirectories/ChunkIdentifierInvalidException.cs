/*
 * Defines an exception for a chunk identifier that failed to read. Its message combines the object
 * name, chunk length, read position and the inner exception's message, which is empty when none is
 * given.
 */
using System;
using System.Runtime.Serialization;

namespace WelmeVio.CloudDirectories
{
    [Serializable]
    public class ChunkIdentifierInvalidException : ApplicationException
    {
        public ChunkIdentifierInvalidException(string objectName, long chunkLength, long readPosition, Exception ex)
            : base(string.Format("{0}-{1} is invalid ({2}). Chunk length: {3}. Read position: {4}", objectName, "ChunkIdentifier", ex?.Message, chunkLength, readPosition), ex)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt from serialized data.
        /// </summary>
        public ChunkIdentifierInvalidException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
