namespace WelmeVio.RecoverAssist
{
    #region BuildSourceType - What will be sourced to build RA boot media
    /// <summary>
    /// What will be sourced to build RA boot media
    /// </summary>
    public enum BuildSourceType
    {
        /// <summary>
        /// Unknown - initialized value
        /// </summary>
        None = 0,

        /// <summary>
        /// Currently installed version of the OS
        /// </summary>
        Installed = 1,

        /// <summary>
        /// Windows DVD
        /// </summary>
        Disc = 2,
    }
    #endregion

    #region BuildTargetType - Target device type to build boot media into
    /// <summary>
    /// Target device type to build boot media into
    /// </summary>
    public enum BuildTargetType
    {
        /// <summary>
        /// Unknown - initialized value
        /// </summary>
        None = 0,

        /// <summary>
        /// An ISO image is created anywhere as elected BaseName field
        /// </summary>
        ISO = 1,

        /// <summary>
        /// In disc burn case, the disc (CD or DVD) must be present
        /// </summary>
        Disc = 2,

        /// <summary>
        /// USB device is target
        /// </summary>
        USB = 3,

        /// <summary>
        /// Bootable USB device target. These devices will not show up as normal USB.
        /// </summary>
        BootUSB = 4,
    }
    #endregion

    #region BuildTargetOperation - Space manipulation to do when building media
    /// <summary>
    /// Space manipulation to do when building media
    /// </summary>
    public enum BuildTargetOperation
    {
        /// <summary>
        /// Unknown - initialized value
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Cannot get space for creating partitions
        /// </summary>
        NoSpace = 1,
        /// <summary>
        /// No partitions on the device
        /// </summary>
        NoPartition = 2,
        /// <summary>
        /// Use already present volume
        /// </summary>
        UseExisting = 3,
        /// <summary>
        /// Create new volume
        /// </summary>
        CreateNew = 4,
        /// <summary>
        /// The selected partition will be shrunk
        /// </summary>
        Shrink = 5,
        /// <summary>
        /// A selected volume is to be formatted
        /// </summary>
        Format = 6,
    }
    #endregion

    #region RAVersion - the type of RA version being built
    /// <summary>
	/// RA type description
	/// </summary>
	public enum RAVersion
	{
        ///<summary>
        ///Unknown - initialized value
        ///</summary>
        BA_UNDEFINED = 0,
        ///<summary>
        ///Classic Bare Metal Recovery
        ///</summary>
        BA_CLASSIC = 1,
        ///<summary>
        ///Image Manager
        ///</summary>
        BA_ER = 2,
    }
	#endregion

    #region BuildTargetOpReason
    /// <summary>
    /// Text to be displayed for the format operation
    /// </summary>
    public enum BuildTargetOpReason
    {
        /// <summary>
        /// Initialized - none
        /// </summary>
        None = 0,

        /// <summary>
        /// Format to FAT32 - applicable to EFI to only work with MBR partitioning
        /// </summary>
        Format_EFI_MBR = 1,

        /// <summary>
        /// Format to NTFS  - applicable to BIOS to only work with GPT partitioning
        /// </summary>
        Format_BIOS_GPT = 2
    }
    #endregion

    #region BuildUSBMode - indicates operations to do over the USB device to build media
	/// <summary>
	/// Tells the build what to do to the USB disk. Both format modes erase the drive with no
	/// further check, and only Untouched leaves it as it is, which is why it is the mode for space
	/// calculation.
	/// </summary>
	public enum BuildUSBMode
	{
		Untouched = 0,		// In this mode (calculate space) no USB disk drive operation will be performed
		FormatFat32 = 1,	// The drive will be UNCONDITIONALLY formatted to FAT type using 64K cluster size - no bad clusters will exist on the drive
		FormatNtfs  = 2,	// The drive will be UNCONDITIONALLY formatted to NTFS type no bad clusters will exist
	}
	#endregion
}
