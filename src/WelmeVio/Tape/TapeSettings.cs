namespace WelmeVio.Tape
{
    using System;
    using System.Runtime.Serialization;
    using WelmeVio.Settings;

    /// <summary>
    /// Settings of one tape drive (keyed by its device number), kept across programs: the block
    /// size to use instead of the drive's own, 0 to take the drive's.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Current)]
    public class TapeSettings : SettingsBase
    {
        /// <summary> Device number of the drive, as in \\.\tapeN </summary>
        [KeySetting]
        public string DeviceNumber;

        /// <summary> Block size in bytes to use; 0 lets the drive's own block size stand </summary>
        [Setting]
        public uint OverrideTapeBlockSize;

        public TapeSettings(string deviceNumber)
        {
            this.DeviceNumber = deviceNumber;
            this.OverrideTapeBlockSize = 0;
            LoadSettings();
        }

        public TapeSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public void Save()
        {
            SaveSettings();
        }
    }
}
