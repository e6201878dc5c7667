/*
 * Exception for remote install failures that carries a RemoteInstallErrorCode, which is Unknown
 * unless the message-and-code constructor supplies one.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Win32;

namespace WelmeVio.SupportedApplications.RemoteInstall {
    public class RemoteInstallException : Exception {
        public RemoteInstallErrorCode ErrorCode { get; set; }

        public RemoteInstallException(string msg, RemoteInstallErrorCode errorCode)
            : this(msg, null) { 

            // Runs after the chained constructor has set Unknown, so the given code replaces it.
            ErrorCode = errorCode;
        }

        public RemoteInstallException(string msg, Exception innerException)
            : base(msg, innerException) {
                
            ErrorCode = RemoteInstallErrorCode.Unknown;
        }

        public RemoteInstallException(Exception innerException)
            : this("Remote install failed", innerException) { }
    }        
}
