using System;
using System.Linq;
using System.ComponentModel;

namespace WelmeVio.Win32
{
    public static class SystemErrorCodes
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_PATH_NOT_FOUND = 3;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_INVALID_HANDLE = 6;
        public const int ERROR_NOT_READY = 21;
        public const int ERROR_WRITE_FAULT = 29;
        public const int ERROR_READ_FAULT = 30;
        public const int ERROR_GEN_FAILURE = 31;
        public const int ERROR_SHARING_VIOLATION = 32;
        public const int ERROR_HANDLE_DISK_FULL = 39;
        public const int ERROR_NOT_SUPPORTED = 50;
        public const int ERROR_BAD_NETPATH = 53;
        public const int ERROR_DEV_NOT_EXIST = 55; // The specified network resource or device is no longer available.
        public const int ERROR_UNEXP_NET_ERR = 59;
        public const int ERROR_NETNAME_DELETED = 64;
        public const int ERROR_CANNOT_MAKE = 82;
        public const int ERROR_INVALID_PASSWORD = 86;
        public const int ERROR_INVALID_PARAMETER = 87;
        public const int ERROR_OPEN_FAILED = 110;
        public const int ERROR_DISK_FULL = 112;
        public const int ERROR_NO_VOLUME_LABEL = 125;
        public const int ERROR_BAD_PATHNAME = 161;
        public const int WAIT_TIMEOUT = 258;
        public const int ERROR_DIRECTORY = 267; // The directory name is invalid.
        public const int ERROR_NO_SUCH_DEVICE = 433;
        public const int ERROR_OPERATION_ABORTED = 995;
        public const int ERROR_INVALID_FLAGS = 1004;
        public const int ERROR_FILE_INVALID = 1006; // The volume for a file has been externally altered so that the opened file is no longer valid.
        public const int ERROR_IO_DEVICE = 1117;
        public const int ERROR_DEVICE_NOT_CONNECTED = 1167;
        public const int ERROR_FLOPPY_WRONG_CYLINDER = 1123;
        public const int ERROR_NO_VOLUME_ID = 1173;
        public const int ERROR_CONNECTION_UNAVAIL = 1201; // There is no connection entry using the specified profile, and the connection is not a persistent one.
        public const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;
        public const int ERROR_NETWORK_UNREACHABLE = 1231;
        public const int ERROR_HOST_UNREACHABLE = 1232;
        public const int ERROR_PROTOCOL_UNREACHABLE = 1233;
        public const int ERROR_PORT_UNREACHABLE = 1234;
        public const int ERROR_CONNECTION_ABORTED = 1236;
        public const int ERROR_RETRY = 1237;
        public const int ERROR_LOGON_FAILURE = 1326;
        public const int ERROR_DISK_CORRUPT = 1393;
        public const int ERROR_TIMEOUT = 1460;
        public const int ERROR_CANT_ACCESS_FILE = 1920; // The file cannot be accessed by the system.
        public const int ERROR_BAD_USERNAME = 2202;
        /// <summary>
        /// This is not a real Win32 code. It is matched in Win32ExceptionEx.Message to pick a
        /// localized text.
        /// </summary>
        public const int ERROR_DEDUPE_NOT_INSTALLED_CANT_READ_FILE = unchecked((int)0x20000001); // Special error for detecting of read deduplicated file without Data Deduplication feature installed
        public const int ERROR_UNSPECIFIED = 0x00004005; // Unspecified errors

        /// <summary>
        /// Wraps a Win32 error in the FACILITY_WIN32 HRESULT form. Zero and negative values are
        /// returned as is, since they are either success or already an HRESULT. Example:
        /// ERROR_ACCESS_DENIED (5) becomes 0x80070005.
        /// </summary>
        public static int HResultFromWin32(int errorCode)
        {
            if (errorCode <= 0)
                return errorCode;

            return unchecked((int)0x80070000) | (errorCode & 0xFFFF);
        }


        /// <summary>
        /// Any exception is first reduced to a Win32 code, so an exception with no recognisable
        /// Win32 code counts as not a network error.
        /// </summary>
        public static bool IsNetworkError(Exception ex)
        {
            return IsNetworkError(GetWin32ErrorFromException(ex));
        }

        /// <summary>
        /// Only the connection and remote-resource codes listed below count as network errors.
        /// Timeouts, logon failures and ERROR_RETRY are not included.
        /// </summary>
        public static bool IsNetworkError(uint win32ErrorCode)
        {
            switch (win32ErrorCode)
            {
                case SystemErrorCodes.ERROR_BAD_NETPATH:
                case SystemErrorCodes.ERROR_DEV_NOT_EXIST:
                case SystemErrorCodes.ERROR_UNEXP_NET_ERR:
                case SystemErrorCodes.ERROR_NETNAME_DELETED:
                case SystemErrorCodes.ERROR_CONNECTION_UNAVAIL:
                case SystemErrorCodes.ERROR_NETWORK_UNREACHABLE:
                case SystemErrorCodes.ERROR_HOST_UNREACHABLE:
                case SystemErrorCodes.ERROR_PROTOCOL_UNREACHABLE:
                case SystemErrorCodes.ERROR_PORT_UNREACHABLE:
                case SystemErrorCodes.ERROR_CONNECTION_ABORTED:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Throws on null. For an AggregateException only the first flattened inner exception is
        /// examined.
        /// </summary>
        public static uint GetWin32ErrorFromException(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex");

            if (ex is AggregateException)
            {
                // Take the first exception in case of aggregate exception
                ex = (ex as AggregateException).Flatten().InnerExceptions.FirstOrDefault();
            }

            // Stays 0 only when a Win32Exception carries a native code of 0.
            uint win32ErrorCode = 0;

            // Try to get the Win32 error from the Win32Exception
            if (ex is Win32Exception)
            {
                win32ErrorCode = (uint)(ex as Win32Exception).NativeErrorCode;
            }
            else
            {
                // Try to get the Win32 error from the exception's HResult
                win32ErrorCode = GetWin32ErrorFromHResult(ex.HResult);
            }

            return win32ErrorCode;
        }

        /// <summary>
        /// Only the low 16 bits are kept. A FACILITY_WIN32 HRESULT with a nonzero code up to 16000
        /// gives that code. ERROR_UNSPECIFIED (0x4005) passes through. Anything else, including
        /// S_OK, becomes ERROR_ACCESS_DENIED.
        /// </summary>
        public static uint GetWin32ErrorFromHResult(int hres)
        {
            int err = hres & 0xFFFF;
            // The 0xFFFF0000 literal is a uint, so the comparison is done in long. A negative hres
            // sign-extends, and the mask still yields 0x80070000 for Win32 HRESULTs.
            bool win32success = ((hres & 0xFFFF0000) == 0x80070000);

            // ERROR_SUCCESS means that Exception.HResult property was not set by .NET Framework
            if (win32success && err <= 16000 && err != 0)
            {
                // Keep the Win32 error code
            }
            else if (err != SystemErrorCodes.ERROR_UNSPECIFIED)
            {
                err = SystemErrorCodes.ERROR_ACCESS_DENIED;
            }

            return (uint)err;
        }
    }
}
