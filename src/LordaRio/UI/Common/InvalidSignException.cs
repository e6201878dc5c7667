/*
 * Declares an exception type that adds no state or behaviour of its own; each of its three
 * constructors forwards straight to the matching Exception constructor.
 */
using System;

namespace LordaRio.UI.Common
{
    public class InvalidSignException : Exception
    {
        public InvalidSignException()
            : base()
        {
        }

        public InvalidSignException(string message)
            : base(message)
        {
        }

        public InvalidSignException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
