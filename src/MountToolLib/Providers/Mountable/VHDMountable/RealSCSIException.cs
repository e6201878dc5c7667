/*
 * Exception raised for failed RealimgTiny driver calls, keeping the native result code in
 * ErrorCode and folding the text, the code and the driver's error string into the message.
 */
namespace MountToolLib.Providers.Mountable.VHDMountable
{
    using RealimgTiny;
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class RealSCSIException : ApplicationException
    {
        #region Fields

        public readonly uint ErrorCode;

        #endregion

        #region Constructors

        /// <summary>
        /// For example, message "Failed to unmount" with code 5 becomes "Failed to unmount. Error#5
        /// (" followed by the driver's string for 5 and ")".
        /// </summary>
        public RealSCSIException(string message, uint errorCode)
            : base(String.Format("{0}. Error#{1} ({2})", message, errorCode, RealimgTinyErrors.GetErrorString((int)errorCode)))
        {
            ErrorCode = errorCode;
        }

        public RealSCSIException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Code 1 is used when only an inner exception is known.
            ErrorCode = 1;
        }

        public RealSCSIException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion
    }
}
