namespace WelmeVio.SupportedApplications
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception for when the computer is not on a domain.
    /// </summary>
    [Serializable()]
    public class NoDomainException : Exception
    {
        /// <summary>
        /// Deserialization constructor below lets this [Serializable] exception be rebuilt after
        /// crossing an AppDomain or remoting boundary.
        /// </summary>
        public NoDomainException() : base() { }
        public NoDomainException(string message) : base(message) { }
        public NoDomainException(string message, Exception inner) : base(message, inner) { }
        protected NoDomainException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
