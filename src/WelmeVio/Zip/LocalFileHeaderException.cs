/*
 * Exception derived from ZipException without added members, whose three constructors pass an
 * optional message and inner exception to the base.
 */
using System;

namespace WelmeVio.Zip
{
    public class LocalFileHeaderException : ZipException
    {
        public LocalFileHeaderException()
        {
        }

        public LocalFileHeaderException(String message)
            : base(message)
        {
        }

        public LocalFileHeaderException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
