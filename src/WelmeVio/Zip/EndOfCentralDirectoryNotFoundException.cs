/*
 * Exception type derived from ZipException that adds nothing itself; each of its three
 * constructors passes an optional message and inner exception on to the base.
 */
using System;

namespace WelmeVio.Zip
{
    public class EndOfCentralDirectoryNotFoundException : ZipException
    {
        public EndOfCentralDirectoryNotFoundException()
        {
        }

        public EndOfCentralDirectoryNotFoundException(String message)
            : base(message)
        {
        }

        public EndOfCentralDirectoryNotFoundException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
