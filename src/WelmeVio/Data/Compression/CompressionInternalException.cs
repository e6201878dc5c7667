using System;

namespace WelmeVio.Data.Compression
{
    /// <summary>Defines an exception caused by an internal error within the compression engine.</summary>
    public class CompressionInternalException : CompressionException
    {
        /// <summary>
        /// Message used by the parameterless and inner-only constructors. Being a
        /// CompressionException, and so an IOException, this type passes unchanged through the
        /// catch (IOException) blocks in CompressedStream.
        /// </summary>
        const string m_defaultMessage = "An unexpected internal failure occurred in the compression engine.";

        /// <summary>Constructs a new instance of a CompressionInternalException</summary>
        public CompressionInternalException() : base(m_defaultMessage) {}

        /// <summary>Constructs a new instance of a CompressionInternalException using an inner exception.</summary>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public CompressionInternalException(Exception inner) : base(m_defaultMessage, inner) {}

        /// <summary>Constructs a new instance of a CompressionInternalException using a custom error message.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public CompressionInternalException(string message) : base(message) {}

        /// <summary>Constructs a new instance of a CompressionInternalException using a custom error message and an inner exception.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public CompressionInternalException(string message, Exception inner) : base(message, inner) {}
    }
}
