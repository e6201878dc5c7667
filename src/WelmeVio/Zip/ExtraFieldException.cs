/*
 * ZipException subclass with no members of its own; its constructors forward an optional message
 * and inner exception to the base.
 */
using System;

namespace WelmeVio.Zip
{
    public class ExtraFieldException : ZipException
    {
        public ExtraFieldException()
        {
        }

        public ExtraFieldException(String message)
            : base(message)
        {
        }

        public ExtraFieldException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
