/*
 * Declares the exception for a domain name with invalid characters, with the usual exception
 * constructors, including the protected one that rebuilds an instance from serialized data.
 */
namespace WelmeVio.SupportedApplications
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception for when the domain name contains invalid characters.
    /// </summary>
    [Serializable()]
    public class InvalidDomainNameException : Exception
    {
        public InvalidDomainNameException() : base() { }
        public InvalidDomainNameException(string message) : base(message) { }
        public InvalidDomainNameException(string message, Exception inner) : base(message, inner) { }
        protected InvalidDomainNameException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
