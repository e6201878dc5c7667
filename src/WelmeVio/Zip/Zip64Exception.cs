/*
 * Exception derived from ZipException with no members of its own; its constructors forward an
 * optional message and inner exception.
 */
using System;

namespace WelmeVio.Zip
{
    public class Zip64Exception : ZipException
    {
        public Zip64Exception()
        {
        }

        public Zip64Exception(String message)
            : base(message)
        {
        }

        public Zip64Exception(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
