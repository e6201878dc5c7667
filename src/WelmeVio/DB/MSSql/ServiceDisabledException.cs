using System;

namespace WelmeVio.DB.MSSql
{
    /// <summary>
    /// Serializable lets instances cross serialization boundaries; no serialization constructor is
    /// defined.
    /// </summary>
    [Serializable()]
    public class ServiceDisabledException : Exception
    {
        /// <summary>
        /// Carries only the base default message; no inner exception.
        /// </summary>
        public ServiceDisabledException() : base() { }

        /// <summary>
        /// Names the disabled service in the message.
        /// </summary>
        public ServiceDisabledException(string serviceName) : base("The service '" + serviceName + "' is disabled") { }
    }
}
