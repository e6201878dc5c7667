/*
 * Exception for a BitLocker drive that cannot be found, with a message that joins localizable text
 * and the drive name.
 */
using System;

namespace WelmeVio.BitLocker
{
    [Serializable]
    public class BitLockerDriveNotFoundException : Exception
    {
        public BitLockerDriveNotFoundException ( string drive )
        {
            this.drive = drive;
            Globalization.LocalizedSettings.Load(typeof(BitLockerDriveNotFoundException));
        }

        public override string Message
        {
            // With the default text and drive "E:", this yields "BitLocker drive not found - E:".
            get { return string.Format("{0} - {1}", lsExceptionMessage, drive); }
        }

        string drive;
        [Globalization.LocalizedSetting]
        static string lsExceptionMessage = "BitLocker drive not found";
    }

}
