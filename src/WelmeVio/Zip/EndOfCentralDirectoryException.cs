/*
 * Exception derived from ZipException with no members of its own; its three constructors forward
 * an optional message and inner exception to the base.
 */
using System;

namespace WelmeVio.Zip
{
    public class EndOfCentralDirectoryException : ZipException
    {
        public EndOfCentralDirectoryException()
        {
        }

        public EndOfCentralDirectoryException(String message)
            : base(message)
        {
        }

        public EndOfCentralDirectoryException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
