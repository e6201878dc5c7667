/*
 * HRESULT codes for particular shadow-copy failures, written as signed 32-bit ints so they can be
 * compared directly with an exception's int HResult; each has the top bit set, which is why every
 * one is negative.
 */
namespace WelmeVio.VSSInterop
{
    public static class VssErrorCodes
    {
        public const int VSS_E_INSUFFICIENT_STORAGE = -2147212513;

        public const int VSS_E_WRITERERROR_PARTIAL_FAILURE = -2147212490;

        public const int VSS_E_PROVIDER_VETO = -2147212538;

        public const int VSS_E_ASRERROR_MISSING_DYNDISK = -2147212284;

        public const int VSS_E_BAD_STATE = -2147212543;

        public const int VSS_E_SNAPSHOT_SET_IN_PROGRESS = -2147212522;
        public const int VSS_E_WRITERERROR_NONRETRYABLE = -2147212300;
    }
}
