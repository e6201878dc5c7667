/*
 * Exception for file replication failures that passes a numeric error code to Win32ExceptionEx,
 * with a constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Win32;

namespace WelmeVio.CloudDirectories
{
    [Serializable]
    internal class FileReplicatorException : Win32ExceptionEx
    {
        public FileReplicatorException(int errorCode)
            : base(errorCode)
        { }

        public FileReplicatorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
