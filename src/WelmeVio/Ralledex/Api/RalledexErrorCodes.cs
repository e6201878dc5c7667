/*
 * Maps the numeric error codes returned by the Ralledex service to readable messages. The static
 * constructor fills a dictionary keyed by each code's text, from "-1" to "-18", and ErrorMessage
 * looks a code up by that exact string. RalledexCommandResult calls ErrorMessage for each error
 * value found in a parsed reply, so the lookup key is the raw reply text.
 */
using System.Collections.Generic;

namespace WelmeVio.Ralledex.Api
{
    public static class RalledexErrorCodes
    {
        /// <summary>
        /// These are the integer forms of codes -1 to -8. ErrorMessage does not use them and looks
        /// up string keys instead.
        /// </summary>
        public static readonly int ERROR_GENERAL = -1;
        public static readonly int ERROR_UNSUPPORTED_COMMAND = -2;
        public static readonly int ERROR_BAD_FS_ID = -3;
        public static readonly int ERROR_BAD_FS_ATTRIBUTE = -4;
        public static readonly int ERROR_BAD_OATH = -5;
        public static readonly int ERROR_INVALID_PASSWORD = -6;
        public static readonly int ERROR_BAD_FS_SALT = -7;
        public static readonly int ERROR_INVALID_FS_STATE = -8;
        public static readonly string ReservedErrorCodeMessage = "Unspecified error (reserved error code).";
        public static readonly string UnknownErrorCodeMessage = "Unknown error ({0}).";
        public static readonly string NoErrorsReportedMessage = "No errrors were reported.";

        /// <summary>
        /// Keys are strings rather than ints, so "-1" matches but " -1" or "-01" fall through to
        /// the unknown-code message.
        /// </summary>
        static Dictionary<string, string> _errorMessages;

        static RalledexErrorCodes()
        {
            _errorMessages = new Dictionary<string, string>();

            _errorMessages.Add("-1", "General error. Refer to Ralledex log.");
            _errorMessages.Add("-2", "Unsupported command.");
            _errorMessages.Add("-3", @"Bad FSID – there is no attached Ralledex file-system with the assigned FSID.");
            _errorMessages.Add("-4", "Bad file-system attribute or attribute value.");
            _errorMessages.Add("-5", "Bad path.");
            _errorMessages.Add("-6", "Invalid password.");
            _errorMessages.Add("-7", "Bad file system salt. The file system may be corrupted.");
            _errorMessages.Add("-8", "Invalid file-system state for the given operation.");
            // Code -9 has no message of its own and reports the shared reserved-code text.
            _errorMessages.Add("-9", RalledexErrorCodes.ReservedErrorCodeMessage);
            _errorMessages.Add("-10", "Invalid file system request. Check the file system state.");
            _errorMessages.Add("-11", "Invalid Ralledex Service Manager.");
            _errorMessages.Add("-12", "The command is not supported in this version of Ralledex.");
            _errorMessages.Add("-13", "Unable to create virtual disk image. Virtual disk image is already present.");
            _errorMessages.Add("-14", "License error.");
            _errorMessages.Add("-15", "Not enough free space for operation.");
            _errorMessages.Add("-16", "Invalid arguments- error parsing arguments.");
            _errorMessages.Add("-17", "Service is not running");
            _errorMessages.Add("-18", "Operation requested and started but timeout waiting for completion.");

        }

        /// <summary>
        /// Returns a description string for given error code
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static string ErrorMessage(string errorCode)
        {
            // A null, empty or whitespace-only code gives an empty string rather than the
            // unknown-code message.
            if (string.IsNullOrWhiteSpace(errorCode))
            {
                return string.Empty;
            }

            string message;

            if (!_errorMessages.TryGetValue(errorCode, out message))
            {
                // Unlisted codes still get a message, e.g. "-42" gives "Unknown error (-42).".
                message = string.Format(RalledexErrorCodes.UnknownErrorCodeMessage,errorCode);
            }

            return message;


        }


    }
}
