using System;

namespace WelmeVio.Data.Compression
{
    /// <summary>Defines a general purpose compression exception.</summary>
    public class CompressionException : System.IO.IOException
    {
        /// <summary>Constructs a new instance of a CompressionException.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public CompressionException(string message) : base(message) {}

        /// <summary>Constructs a new instance of a CompressionException using a custom error message and an inner exception.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public CompressionException(string message, Exception inner) : base(message, inner) {}
    }
}
