/*
 * Exception that only forwards its message to the base Exception.
 */
using System;

namespace WelmeVio.RecoverAssist
{
    public class RATimeoutException : Exception
    {
        public RATimeoutException(string message) : base(message)
        {
        }
    }
}
