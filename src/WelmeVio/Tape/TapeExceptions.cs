namespace WelmeVio.Tape
{
    using System.ComponentModel;

    /// <summary>
    /// A tape drive error: the Windows error of the failed call, as TapeWin32Exception.FromError
    /// maps it to the kinds below.
    /// </summary>
    public class TapeWin32Exception : Win32Exception
    {
        public TapeWin32Exception(int error, string message)
            : base(error, message)
        {
        }

        /// <summary>
        /// The exception of a drive error: no tape, write protected, end of tape, not ready,
        /// media changed, CRC error, not supported, no such drive; else this type itself.
        /// </summary>
        public static TapeWin32Exception FromError(int error, string message)
        {
            switch (error)
            {
                case 1112: return new NoTapeInDriveException(error, message);       // ERROR_NO_MEDIA_IN_DRIVE
                case 19: return new WriteProtectedException(error, message);        // ERROR_WRITE_PROTECT
                case 1100: return new EndOfTapeException(error, message);           // ERROR_END_OF_MEDIA
                case 21: return new DeviceNotReadyException(error, message);        // ERROR_NOT_READY
                case 1110: return new MediaMayHaveChangedException(error, message); // ERROR_MEDIA_CHANGED
                case 23: return new TapeCRCErrorException(error, message);          // ERROR_CRC
                case 50: return new OperationNotSupportedException(error, message); // ERROR_NOT_SUPPORTED
                case 2:                                                              // ERROR_FILE_NOT_FOUND
                case 3:                                                              // ERROR_PATH_NOT_FOUND
                case 1167: return new NoTapeDriveException(error, message);         // ERROR_DEVICE_NOT_CONNECTED
                default: return new TapeWin32Exception(error, message);
            }
        }
    }

    public class NoTapeInDriveException : TapeWin32Exception
    {
        public NoTapeInDriveException(int error, string message) : base(error, message) { }
    }

    public class WriteProtectedException : TapeWin32Exception
    {
        public WriteProtectedException(int error, string message) : base(error, message) { }
    }

    public class EndOfTapeException : TapeWin32Exception
    {
        public EndOfTapeException(int error, string message) : base(error, message) { }
    }

    public class DeviceNotReadyException : TapeWin32Exception
    {
        public DeviceNotReadyException(int error, string message) : base(error, message) { }
    }

    public class MediaMayHaveChangedException : TapeWin32Exception
    {
        public MediaMayHaveChangedException(int error, string message) : base(error, message) { }
    }

    public class TapeCRCErrorException : TapeWin32Exception
    {
        public TapeCRCErrorException(int error, string message) : base(error, message) { }
    }

    public class OperationNotSupportedException : TapeWin32Exception
    {
        public OperationNotSupportedException(int error, string message) : base(error, message) { }
    }

    public class NoTapeDriveException : TapeWin32Exception
    {
        public NoTapeDriveException(int error, string message) : base(error, message) { }
    }
}
