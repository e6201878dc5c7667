/*
 * Exception derived from ZipException that adds no members of its own; its three constructors pass
 * an optional message and inner exception to the base.
 */
using System;

namespace WelmeVio.Zip
{
    public class CentralDirectoryException : ZipException
    {
        public CentralDirectoryException()
        {
        }

        public CentralDirectoryException(String message)
            : base(message)
        {
        }

        public CentralDirectoryException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
