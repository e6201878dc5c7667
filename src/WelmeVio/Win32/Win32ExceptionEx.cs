/*
 * Extends Win32Exception with a localized message for the deduplicated-file read error and a
 * ToString that shows the native error code in hex. The static constructor loads the localized
 * settings for the type before first use, so lsDeduplicatedFileReadError may hold translated text.
 * Message returns that text only for ERROR_DEDUPE_NOT_INSTALLED_CANT_READ_FILE.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using WelmeVio.Globalization;
using System.Diagnostics;
using WelmeVio.Diagnostics;
using WelmeVio.Win32;

namespace WelmeVio.Win32
{
    [Serializable]
    public class Win32ExceptionEx : Win32Exception
    {
        public Win32ExceptionEx() : base()
        {
        }

        public Win32ExceptionEx(Int32 error) : base(error)
        {
        }

        public Win32ExceptionEx(String message) : base(message)
        {
        }

        public Win32ExceptionEx(Int32 error, String message) : base(error, message)
        {
        }

        protected Win32ExceptionEx(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public Win32ExceptionEx(String message, Exception innerException) : base(message, innerException)
        {
        }

        [LocalizedSetting()]
        public static string lsDeduplicatedFileReadError = "Read error of deduplicated file.";

        static Win32ExceptionEx()
        {
            LocalizedSettings.Load(typeof(Win32ExceptionEx));
        }

        public override String Message
        {
            get
            {
                // Any other code, including ordinary Win32 errors, falls through to the base class
                // text.
                uint errorCode = (uint)NativeErrorCode;

                switch (errorCode)
                {
                    case (uint)SystemErrorCodes.ERROR_DEDUPE_NOT_INSTALLED_CANT_READ_FILE:
                        return lsDeduplicatedFileReadError;
                }

                return base.Message;
            }
        }

        public override String ToString()
        {
            string message = this.Message;

            // For example, NativeErrorCode 5 gives "WelmeVio.Win32.Win32ExceptionEx (0x00000005)".
            // GetType is used, so a derived type shows its own name.
            var strMessage = this.GetType().ToString() + 
                " (0x" + NativeErrorCode.ToString("X8", System.Globalization.CultureInfo.InvariantCulture) + ")";

            if (!string.IsNullOrEmpty(message))
            {
                strMessage += ": " + message;
            }
            Exception innerException = this.InnerException;
            if (innerException != null)
            {
                // Inner exceptions go through the ToStringEx extension rather than ToString.
                strMessage = (strMessage + " ---> " + innerException.ToStringEx());
            }
            // StackTrace is null until the exception has been thrown, so an instance that was
            // never thrown prints without a trace.
            if (this.StackTrace != null)
            {
                strMessage += Environment.NewLine + StackTrace;
            }

            return strMessage;
        }
    }
}
