using System;
using System.ComponentModel;

namespace WelmeVio.HelperApplications
{
    /// <summary>
    /// Exception thrown when one tries to log into an account that cannot be elevated.
    /// </summary>
    [Serializable]
    public class CannotElevateUserException : ApplicationException
    {
        /// <summary>
        /// Instantiate a new CannotElevateUserException object
        /// </summary>
        public CannotElevateUserException()
            : base("Login cannot be elevated")
        {
        }

        /// <summary>
        /// Instantiate a new CannotElevateUserException object
        /// </summary>
        /// <param name='domain'>
        /// Domain of account in which elevation could not be done.
        /// </param>
        /// <param name='user'>
        /// User name of account for which elevation could not be done.  
        /// </param>

        public CannotElevateUserException(string domain, string user)
            : base(String.Format(@"Login for user {0}\{1} cannot be elevated", domain, user))
        {
        }
    } ;

    /// <summary>
    /// Exception thrown when elevated rights are asked for on a Windows without UAC.
    /// </summary>
    [Serializable]
    public class UACNotSupportedException : ApplicationException
    {
        public UACNotSupportedException()
            : base("Elevation needs UAC, which this version of Windows does not have")
        {
        }

        protected UACNotSupportedException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Exception thrown when the system is not able to logon a user.
    /// </summary>
    [Serializable]
    public class CannotLogonUserException : ApplicationException
    {
        /// <summary>
        /// Instantiate a new CannotLogonUserException object.
        /// </summary>
        /// <param name="domain">Domain of the account that could not be logged on.</param>
        /// <param name="user">User name of the account that could not be logged on.</param>
        /// <param name="win32error">Win32 error code of the failed logon.</param>
        public CannotLogonUserException(string domain, string user, int win32error)
            : base(String.Format(@"Could not log on user {0}\{1}: {2}", domain, user, new Win32Exception(win32error).Message))
        {
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected CannotLogonUserException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
