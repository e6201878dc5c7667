/*
 * Signals that a stored cloud root object could not be parsed or failed its checks, naming the
 * object and, for stream failures, the stream length and read position.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Cloud;

namespace WelmeVio.CloudDirectories
{
    [Serializable]
    class CloudRootObjectInvalidException : ApplicationException
    {
        public CloudRootObjectInvalidException(CloudObjectName name, string message)
            : base($"{name} is invalid ({message})")
        {
        }

        public CloudRootObjectInvalidException(CloudObjectName name, long streamLength, long readPosition, Exception ex = null)
            : base($"{name} is invalid ({ex?.Message}). Stream length: {streamLength}. Read position: {readPosition}", ex)
        {
        }

        /// <summary>
        /// Required for deserialising this [Serializable] exception.
        /// </summary>
        public CloudRootObjectInvalidException(SerializationInfo info, StreamingContext context)
               : base(info, context)
        {
        }
    }
}
