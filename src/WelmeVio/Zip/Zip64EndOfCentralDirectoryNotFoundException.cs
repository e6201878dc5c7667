/*
 * ZipException subclass that adds nothing beyond three constructors; these pass an optional
 * message and inner exception straight through to the base class.
 */
using System;

namespace WelmeVio.Zip
{
    public class Zip64EndOfCentralDirectoryNotFoundException : ZipException
    {
        public Zip64EndOfCentralDirectoryNotFoundException()
        {
        }

        public Zip64EndOfCentralDirectoryNotFoundException(String message)
            : base(message)
        {
        }

        public Zip64EndOfCentralDirectoryNotFoundException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
