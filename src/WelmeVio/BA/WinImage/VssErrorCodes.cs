/*
 * Holds a set of named VSS error codes and formats any of them as a hexadecimal string.
 */
namespace WelmeVio.BA.WinImage
{
    public class VssErrorCodes
    {
        /// <summary>
        /// Pads to eight uppercase digits, so VSS_E_BAD_STATE gives "0x80042301".
        /// </summary>
        public static string GetHexString(Code code) => string.Format("0x{0:X8}", (uint)code);


        /// <summary>
        /// Backed by uint because each value has its top bit set and would not fit in int.
        /// </summary>
        public enum Code : uint
        {
            VSS_E_INSUFFICIENT_STORAGE = 0x8004231F,
            VSS_E_WRITERERROR_PARTIAL_FAILURE = 0x80042336,
            VSS_E_PROVIDER_VETO = 0x80042306,
            VSS_E_ASRERROR_MISSING_DYNDISK = 0x80042404,
            VSS_E_BAD_STATE = 0x80042301,
            VSS_E_SNAPSHOT_SET_IN_PROGRESS = 0x80042316,
            VSS_E_WRITERERROR_NONRETRYABLE = 0x800423F4
        }

    }
}
