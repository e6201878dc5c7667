namespace WelmeVio.Zip
{
    /// <summary>
    /// Version fields of the archives the engine writes: made by Windows NTFS (0x0A) at
    /// specification 4.5, which Zip64 needs to extract.
    /// </summary>
    public static class ZipConstants
    {
        public const ushort VersionMadeBy = (10 << 8) | 45;
        public const ushort VersionNeededToExtract = 45;
    }
}
