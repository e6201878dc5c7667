using System;

namespace WelmeVio.BitLocker
{
    /// <summary>
    /// The return value of a Win32_EncryptableVolume method (an HRESULT, handed back as UInt32);
    /// zero is success, any other value is passed through as is.
    /// </summary>
    public enum BitLockerErrorCode : UInt32
    {
        S_OK = 0,
        Success = S_OK,
    }
}
