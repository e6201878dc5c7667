using System;

namespace WelmeVio.Zip
{
    /// <summary>
    /// Base of the errors of the backup zip engine (damaged central directory, local headers,
    /// extra fields, Zip64 records, CRC mismatches).
    /// </summary>
    public class ZipException : Exception
    {
        public ZipException()
        {
        }

        public ZipException(String message)
            : base(message)
        {
        }

        public ZipException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
