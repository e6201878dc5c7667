/*
 * Defines the OAuth2 exception family: every type here derives from BaseAuthException, so one
 * catch of it covers failed token requests, error responses, missing client secrets and timeouts.
 * Each is marked Serializable and keeps the (SerializationInfo, StreamingContext) constructor that
 * serialization calls when recreating it.
 */
using System;

namespace WelmeVio.OAuth2
{
    [Serializable]
    public class BaseAuthException : Exception
    {
        public BaseAuthException() : base() { }

        public BaseAuthException(string message) : base(message) { }

        public BaseAuthException(string message, Exception innerException) : base(message, innerException) { }

        public BaseAuthException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the token endpoint's JSON contains an "error" key, and by
    /// OAuth2Credentials.UpdateAccessToken to wrap any refresh failure.
    /// </summary>
    [Serializable]
    public class AuthenticationException : BaseAuthException
    {
        public AuthenticationException() : base() { }

        public AuthenticationException(string message) : base(message) { }

        public AuthenticationException(string message, Exception innerException) : base(message, innerException) { }

        public AuthenticationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// No client secret could be resolved.
    /// </summary>
    [Serializable]
    public class ClientSecretUnavailableException : BaseAuthException
    {
        /// <summary>
        /// Raised from the ClientSecret getters of GoogleAuth and Office365Auth while token
        /// parameters are being built, so it escapes before any HTTP request is made;
        /// OAuth2Credentials logs its message instead of the generic re-authenticate text.
        /// </summary>
        public ClientSecretUnavailableException() : base() { }

        public ClientSecretUnavailableException(string message) : base(message) { }

        public ClientSecretUnavailableException(string message, Exception innerException) : base(message, innerException) { }

        public ClientSecretUnavailableException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Only parameterless and serialization constructors exist, so it always carries the default
    /// message.
    /// </summary>
    [Serializable]
    public class AuthTimeoutException : BaseAuthException
    {
        public AuthTimeoutException() : base() { }

        public AuthTimeoutException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
