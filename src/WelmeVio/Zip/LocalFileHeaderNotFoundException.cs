/*
 * Exception type derived from ZipException that declares nothing beyond three constructors, which
 * forward an optional message and inner exception to the base.
 */
using System;

namespace WelmeVio.Zip
{
    public class LocalFileHeaderNotFoundException : ZipException
    {
        public LocalFileHeaderNotFoundException()
        {
        }

        public LocalFileHeaderNotFoundException(String message)
            : base(message)
        {
        }

        public LocalFileHeaderNotFoundException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
