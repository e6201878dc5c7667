/*
 * Declares an exception type with no members beyond Exception's, offering the usual parameterless,
 * message, and message-plus-cause constructors.
 */
using System;

namespace LordaRio.UI.Common
{
    public class ResourceNotExistsException : Exception
    {
        public ResourceNotExistsException()
            : base()
        {
        }

        public ResourceNotExistsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException so the underlying failure stays reachable
        /// after wrapping.
        /// </summary>
        public ResourceNotExistsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
