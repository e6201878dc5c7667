/*
 * Carries the outcome of an authentication attempt: a success flag, an optional Win32 error code
 * with its system message, and whether a new connection was made. The values are filled in through
 * the three static factories, because the setters are private.
 */
using System.ComponentModel;

namespace WelmeVio.BA.BackupDestinations
{
    public class AuthenticationResult
    {
        public static AuthenticationResult CreateSuccessfulResult(bool newlyConnected = false)
        {
            return new AuthenticationResult { Success = true, NewlyConnected = newlyConnected };
        }

        public static AuthenticationResult CreateErroredResult()
        {
            return new AuthenticationResult { Success = false };
        }

        public static AuthenticationResult CreateResult(int? errorCode = null, bool newlyConnected = false)
        {
            // Null and 0 both count as success. Any other code, for example 5, is a failure whose
            // text comes from Win32Exception(5).Message.
            bool success = !errorCode.HasValue || errorCode.Value == 0;
            return new AuthenticationResult
            {
                Success = success,
                ErrorCode = errorCode,
                ErrorMessage = success ? null : new Win32Exception(errorCode.Value).Message,
                NewlyConnected = newlyConnected
            };
        }

        public bool Success { get; private set; }

        public int? ErrorCode { get; private set; }

        public bool NewlyConnected { get; private set; }

        /// <summary>
        /// CreateSuccessfulResult and CreateErroredResult leave this empty, while a successful
        /// CreateResult sets it to null, so test Success rather than the message.
        /// </summary>
        public string ErrorMessage { get; private set; } = string.Empty;
    }
}
