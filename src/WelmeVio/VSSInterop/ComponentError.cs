using System;

using WelmeVio.Functional;

namespace WelmeVio.VSSInterop
{
    /// <summary>
    /// Per-component VSS error. Either code being non-zero counts as failure.
    /// </summary>
    [Serializable]
    public class ComponentError : IPrettyPrintable
    {
        /// <summary>
        /// Property that gets used Win32 system error code for the VSS writer component.
        /// </summary>
        public int ErrorCode
        {
            get { return errorCode; }
        }

        /// <summary>
        /// Property that gets custom VSS/application-defined error code for the VSS writer component.
        /// Can be 0 (S_OK) even if failed.
        /// </summary>
        public int ApplicationError
        {
            get { return applicationError; }
        }

        /// <summary>
        /// Gets a friendly (native error description). Can be empty (e.g. if Application error is not 0).
        /// </summary>
        public string ApplicationErrorMessage
        {
            get { return applicationErrorMessage; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentError"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="applicationError">The application error.</param>
        /// <param name="applicationErrorMessage">The application error message.</param>
        public ComponentError( int errorCode, int applicationError, string applicationErrorMessage )
        {
            this.errorCode = errorCode;
            this.applicationError = applicationError;
            this.applicationErrorMessage = applicationErrorMessage;
        }


        /// <summary>
        /// Gets a value indicating whether this backup <see cref="ComponentError"/> is failed.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if failed; otherwise, <c>false</c>.
        /// </returns>
        public bool IsFailed()
        {
            // Either code being non-zero counts as failure, because ApplicationError can be 0 even
            // when ErrorCode reports a failure.
            return ( ErrorCode != 0 || ApplicationError != 0 );
        }


        /// <summary>
        /// Support for pretty printing.
        /// </summary>
        /// <returns>this.</returns>
        public virtual PrettyPrinter PrettyPrint()
        {
            // Codes print as hex, and negative values show their 32-bit pattern. ErrorCode
            // -2147467259 with ApplicationError 0 prints "0x80004005 (0x0)".
            return PrettyPrinter.FormatLine( "ErrorCode: 0x{0:X} (0x{1:X}) - {2}", ErrorCode, ApplicationError, ApplicationErrorMessage );
        }

        private int errorCode;
        private int applicationError;
        private string applicationErrorMessage;
    }
}
