/*
 * Exception reporting that BitLocker is not installed, with a message drawn from a localizable
 * setting.
 */
using System;

namespace WelmeVio.BitLocker
{
    [Serializable]
    public class BitLockerNotAvailableException : Exception
    {
        public BitLockerNotAvailableException()
        {
            Globalization.LocalizedSettings.Load(typeof(BitLockerNotAvailableException));
        }

        public override string Message
        {
            get { return lsMessage; }
        }

        /// <summary>
        /// An instance field, unlike the static text in the drive-not-found exception.
        /// </summary>
        [Globalization.LocalizedSetting]
        string lsMessage = "Not installed (BitLocker)";
    }
}
