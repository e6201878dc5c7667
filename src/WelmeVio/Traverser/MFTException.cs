using System;
using System.Runtime.Serialization;

namespace WelmeVio.Traverser
{
    /// <summary>
    /// Exception class used by the <see cref="WelmeVio.Traverser"/> classes.
    /// </summary>
    [Serializable()]
    public class MFTException : Exception
    {
        /// <summary>
        /// See <see cref="Exception"/> class.
        /// </summary>
        public MFTException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// See <see cref="Exception"/> class.
        /// </summary>
        public MFTException(string message) : base(message)
        {
        }

        /// <summary>
        /// See <see cref="Exception"/> class.
        /// </summary>
        public MFTException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
