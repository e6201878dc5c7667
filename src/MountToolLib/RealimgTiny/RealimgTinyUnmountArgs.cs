namespace RealimgTiny
{
    /// <summary>
    /// The parent probe unmounts by DiskId; Unmount uses VHDPath with UnmountByPath.
    /// </summary>
    public struct RealimgTinyUnmountArgs
    {
        public string VHDPath;

        public uint DiskId;

        public bool UnmountByPath;

        //! Whether to force close all open handles and then do the operation
        public bool Force;
    };
}
