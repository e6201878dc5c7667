/*
 * Exception derived from ZipException that adds no members; its three constructors pass an
 * optional message and inner exception to the base.
 */
using System;

namespace WelmeVio.Zip
{
    public class OffsetDictionaryException : ZipException
    {
        public OffsetDictionaryException()
        {
        }

        public OffsetDictionaryException(String message)
            : base(message)
        {
        }

        public OffsetDictionaryException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
