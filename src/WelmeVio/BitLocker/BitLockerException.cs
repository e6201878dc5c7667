/*
 * Wraps a BitLockerErrorCode as a Win32Exception, passing its numeric value as the native error
 * code.
 */
using System;
using System.ComponentModel;

namespace WelmeVio.BitLocker
{
    [Serializable]
    public class BitLockerException : Win32Exception
    {
        public BitLockerException ( BitLockerErrorCode errorCode )
            : base ( ( int ) errorCode )
        { }
    }
}
