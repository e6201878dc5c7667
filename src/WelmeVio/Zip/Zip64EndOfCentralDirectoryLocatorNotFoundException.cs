/*
 * Exception type derived from ZipException that declares no members of its own; each of its three
 * constructors forwards an optional message and inner exception to the base class.
 */
using System;

namespace WelmeVio.Zip
{
    public class Zip64EndOfCentralDirectoryLocatorNotFoundException : ZipException
    {
        public Zip64EndOfCentralDirectoryLocatorNotFoundException()
        {
        }

        public Zip64EndOfCentralDirectoryLocatorNotFoundException(String message)
            : base(message)
        {
        }

        public Zip64EndOfCentralDirectoryLocatorNotFoundException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
