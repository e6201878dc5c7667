/*
 * Defines two serializable exception types. SingletonReentrancyException is an
 * InvalidOperationException whose type-based constructor builds a message saying a singleton's
 * Instance was read while its constructor was still running. VhdmpHangException is a plain
 * Exception subclass with the usual constructor set. Both keep the serialization constructor so
 * that instances can be rebuilt from a SerializationInfo.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Logging;

namespace WelmeVio.ErrorHandling
{
    #region SingletonReentrancyException
    [Serializable()]
    public class SingletonReentrancyException : InvalidOperationException
    {
        #region Constructors
        public SingletonReentrancyException()
            : base()
        {
        }

        /// <summary>
        /// Takes the singleton's type so that the built message names it.
        /// </summary>
        public SingletonReentrancyException(Type singletonType)
            : base( BuildMessage( singletonType ) )
        {
        }

        public SingletonReentrancyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// This (message, inner) shape is the one ExceptionExtensions.Rethrow looks up through
        /// Activator.CreateInstance.
        /// </summary>
        public SingletonReentrancyException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }
        #endregion

        /// <summary>
        /// Called during deserialization; the base class restores the message and other state from
        /// info.
        /// </summary>
        public SingletonReentrancyException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }

        #region Private helpers
        private static string BuildMessage( Type singletonType )
        {
            // A null type falls back to a generic subject, so the message then begins "This
            // singleton.Instance".
            var typeName = (singletonType != null) ? singletonType.Name : "This singleton";
            return typeName + ".Instance was accessed re-entrantly during type initialization. A nested message-loop pump (e.g. Application.DoEvents(), a modal ShowDialog, or SendMessage) dispatched an event that accessed this singleton before its constructor finished. Remove the reentrant call from the call stack or delay the access.";
        }
        #endregion
    }
    #endregion

    #region Vhdmp Source Volume Lock
    [Serializable]
    public class VhdmpHangException : Exception
    {
        public VhdmpHangException()
        {
        }

        public VhdmpHangException(string message) : base(message)
        {
        }

        public VhdmpHangException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public VhdmpHangException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
    #endregion
}
