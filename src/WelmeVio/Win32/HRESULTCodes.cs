namespace WelmeVio.Win32
{
    /// <summary>
    /// HRESULTs held as signed int so they compare directly with int codes such as
    /// Exception.HResult; the set high bit makes every failure code negative.
    /// </summary>
    public static class HRESULTCodes
    {
        public static int S_OK = 0x00000000;

        /// <summary>
        /// Value: 0x80000001. The literal exceeds int.MaxValue, so unchecked is needed for the cast
        /// to compile.
        /// </summary>
        public static int E_NOTIMPL_ALT = unchecked((int)0x80000001);

        /// <summary>
        /// Value: 0x80004001, since 0x80004001 minus 2^32 is -2147467263.
        /// </summary>
        public static int E_NOTIMPL = -2147467263;

        /// <summary>
        /// Value: 0x80004002. No such interface supported.
        /// </summary>
        public static int E_NOINTERFACE = -2147467262;

        //
        //  Summary:
        //     Value: 0x80004003
        //  The pointer that is passed to the method is not valid.
        public static int E_POINTER = -2147467261;

        //
        //  Summary:
        //     Value: 0x80004004
        //  Operation aborted.
        public static int E_ABORT = -2147467260;

        //
        //  Summary:
        //     Value: 0x80004005
        //  Unspecified error.
        public static int E_FAIL = -2147467259;

        //
        //  Summary:
        //     Value: 0x8000FFFF
        //  Catastrophic failure.
        public static int E_UNEXPECTED = -2147418113;

        //
        //  Summary:
        //     Value: 0x80070005
        //  General access denied error.
        public static int E_ACCESSDENIED = -2147024891;

        //
        //  Summary:
        //     Value: 0x80070006
        //  Handle that is not valid.
        public static int E_HANDLE = -2147024890;

        //
        //  Summary:
        //     Value: 0x8007000E
        //  Failed to allocate necessary memory.
        public static int E_OUTOFMEMORY = -2147024882;

        //
        //  Summary:
        //     Value: 0x80070020
        //  The process cannot access the file because it is being used by another process.
        public static int E_SHARING_VIOLATION = -2147024864;

        //
        //  Summary:
        //     Value: 0x80070057
        //  One or more arguments are not valid.
        public static int E_INVALIDARG = -2147024809;
    }
}
