namespace RealimgTiny
{
    using System;

    #region Classes/Structs

    /// <summary>
    /// Both paths are passed to the driver as given.
    /// </summary>
    public struct RealimgTinyCreateDifferentialArgs
    {
        //! Path Name including extension for new VHD
        public string VHDPath;

        //! Path Name including the extension for parent VHD
        public string ParentImage;
    };



    public struct RealimgTinyCreateDynamicArgs
    {
        //! Path Name including extension for new VHD
        public string VHDPath;

        //! Size of the virtual disk (must be multiple of 512 bytes)
        public UInt64 Size;
    };

    public struct RealimgTinyCreateFixedArgs
    {
        //! Path Name including extension for new VHD
        public string VHDPath;

        //! Size of the virtual disk
        public UInt64 Size;

        //! Turn this on for fast disk creation; should be OFF if your VHD lives on a network server!
        public bool IsFast;
    };

    /// <summary>
    /// AssignDriveLetter = false is used for the SAN-offline retry and for the parent probe.
    /// </summary>
    public struct RealimgTinyMountArgs
    {
        public string VHDPath;

        public bool IsReadOnly;

        public bool AssignDriveLetter;

    }


    //! Information for a mounted virtual disk
    public struct RealimgTinyMountedDisk
    {
        //! The private actual Disk ID that this VHD is saved in
        public uint DiskId;
        //! Number of partitions in mounted disk
        public uint PartitionCount;

        //! True if the mounted disk was mounted in read only mode
        public bool IsReadOnly;

        //! True if the mounted disk is currently mounted
        public bool IsMounted;

        //! Private value that points to the VHD filename (this is retrieved with GetMountedDisks only)
        public String VHDFileName;

        //! Private value that is the actual disk device name in windows \\?\PHYSICALDRIVE33 for example (this is retrieved with GetMountedDisks only)
        public String DeviceID;

        //! Private value that is the windows disk drive number (33 for example), this is the number to use to map the disk as a windows disk
        public uint WindowsDriveNumber;
    }

    public static class Win32Constants
    {
        public const int MaxPath = 260;
    };
    #endregion

    #region Enumerations

    /// <summary>
    /// Lists only the codes compared here. Driver results are plain ints and are compared against
    /// these casts.
    /// </summary>
    public enum Win32Errors
    {
        ERROR_SUCCESS = 0,
        ERROR_BUFFER_OVERFLOW = 111,
        ERROR_MORE_DATA = 234,
    };
    #endregion

}
