/*
 * Exception type that wraps an inner exception with a message; it is marked Serializable and has
 * the serialization constructor, so instances can be rebuilt from SerializationInfo.
 */
using System;

namespace WelmeVio.Cloud.Exceptions
{
    [Serializable]
    public class WebDavSslException : Exception
    {
        #region Constructors

        public WebDavSslException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public WebDavSslException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
        #endregion
    }
}
