/*
 * ZipException subclass with no members of its own; its three constructors hand an optional
 * message and inner exception to the base.
 */
using System;

namespace WelmeVio.Zip
{
    public class NTFSStreamsTooLongException : ZipException
    {
        public NTFSStreamsTooLongException()
        {
        }

        public NTFSStreamsTooLongException(String message)
            : base(message)
        {
        }

        public NTFSStreamsTooLongException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
