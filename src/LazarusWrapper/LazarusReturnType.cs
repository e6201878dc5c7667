/*
 * Defines the integer result codes for disk, volume, VHD, VSS, NTFS, backup, restore and verify
 * operations, each paired with an English Description attribute, and marks the enum with
 * LocalizedSetting from the imported globalization namespace. Zero is success and 1223 is user
 * cancellation. Every other member is negative, and those values fall into blocks that start at a
 * multiple of one hundred and rise by one per member. The type holds only data, so there is no
 * shared state or call order to respect.
 */
using WelmeVio.Globalization;

namespace LazarusWrapper
{
	/// <summary>
	/// The underlying type is the default int, and every member has an explicit value, so
	/// reordering members never renumbers them. Casting any int to this type succeeds even when no
	/// member matches; such a value has no name and no Description, and Enum.IsDefined can detect
	/// it. C# accepts two members with the same value without complaint. None share a value here,
	/// checked across the whole list, so a new member must pick an unused number.
	/// </summary>
	[LocalizedSetting]
	public enum LazarusReturnType
	{
		/// <summary>
		/// Because this member is zero, default(LazarusReturnType) and any unassigned field of this
		/// type read as LBK_OK. An uninitialised result is therefore indistinguishable from
		/// success.
		/// </summary>
		[Description("No errors")]
		LBK_OK = 0,
		/// <summary>
		/// This is the only positive member. A test such as result &lt; 0 treats it as not failing,
		/// while result != LBK_OK treats it as failing, so the check used decides how cancellation
		/// is handled.
		/// </summary>
		[Description("Cancelled by user")]
		LBK_USER_CANCELED = 1223,
		/// <summary>
		/// This is the lowest value in the enum. Every negative member lies between -1000000 and
		/// -997700 inclusive, so that numeric range covers all of them, although unnamed integers
		/// inside it are possible too.
		/// </summary>
		[Description("Undefined error")]
		LBK_UNDEFINED_ERROR = -1000000,
		/// <summary>
		/// This value stands alone between -1000000 and the block starting at -999900. The next
		/// block is not contiguous with it.
		/// </summary>
		[Description("Error in mem alloc for disk info")]
		LBK_DISK_INFO_MEM_ERR = -999999,
		/// <summary>
		/// This block starts at -999900 and rises by one per member up to -999864, which is 37
		/// members. A new code here would take -999863 and must stay below -999800, where the next
		/// block begins.
		/// </summary>
		[Description("Error in mem alloc for volume bitmap")]
		LBK_VOL_BITMAP_MEM_ERR = -999900,
		[Description("Reverse incremental: invalid parameter")]
		LBK_REVERSE_INVALID_PARAM = -999899,
		[Description("Error in backup: completed clusters more than total")]
		LBK_BACKUP_INVALID_COMPLETED_CLUSTERS = -999898,
		[Description("Unsupported volume type")]
		LBK_BKP_UNSUPPORTED_VOLUME_TYPE_ERR = -999897,
		[Description("Error in backup session: out of range")]
		LBK_BKPSESSION_OUT_OF_RANGE = -999896,
		[Description("Error in getting boot volumes: cannot get disk ID")]
		LBK_BOOT_VOLUME_CANT_GET_DISK_ID = -999895,
		/// <summary>
		/// Coalescer codes are not kept together: they appear here at -999894 and -999893, again at
		/// -999875, and at -999100. Blocks follow numbering, not topic.
		/// </summary>
		[Description("Error in coalescer: invalid data")]
		LBK_COALESCER_INVALID_DATA = -999894,
		[Description("Error in coalescer: wrong buffer size")]
		LBK_COALESCER_WRONG_BUF_SIZES = -999893,
		[Description("Error: volume size mismatch")]
		LBK_COPY_VOLUME_SIZE_MISMATCH = -999892,
		[Description("Error in indexer: buffer overrun")]
		LBK_INDEXER_BUFFER_OVERRUN_ERR = -999891,
		[Description("Error in indexer: size mismatch")]
		LBK_INDEXER_SIZE_MISMATCH_ERR = -999890,
		[Description("Error in initilizing disk: unsupported style")]
		LBK_INIT_DISK_UNSUPPORTED_STYLE = -999889,
		[Description("Error: invalid destination disk ID")]
		LBK_INVALID_DESTINATION_DISK_ID = -999888,
		[Description("Error in making bootable: dynamic volume unsupported")]
		LBK_MKBOOT_DYNAMIC_VOL_UNSUPPORTED_ERR = -999887,
		/// <summary>
		/// The Description says the buffer is too small, whatever the member name suggests. The
		/// text is what gets reported for -999886.
		/// </summary>
		[Description("Error: buffer too small")]
		LBK_MORE_DATA = -999886,
		[Description("Error in raw comparer: invalid block size")]
		LBK_RAW_CMP_INVALID_BLOCK_SIZE = -999885,
		[Description("Error in raw comparer: no parent can be found")]
		LBK_RAW_CMP_NO_PARENT_ERR = -999884,
		[Description("Error in raw comparer: wrong buffer size")]
		LBK_RAW_CMP_WRONG_BUF_SIZE_ERR = -999883,
		[Description("Error in restore: cannot find original partition")]
		LBK_RESTORE_DISK_CANNOT_FIND_ORIG_PARTITION = -999882,
		[Description("Error in restore: volume size mismatch")]
		LBK_RESTORE_VOLUME_SIZE_MISMATCH = -999881,
		[Description("Error in restore session: out of range")]
		LBK_RSTSESSION_OUT_OF_RANGE = -999880,
		/// <summary>
		/// This text differs from the one on LBK_VOLUME_DIRECT_UNSUPPORTED_FS (-999864) only in
		/// letter case. Only the value tells the two conditions apart.
		/// </summary>
		[Description("Unsupported File System")]
		LBK_UNSUPPORTED_FILE_SYSTEM = -999879,
		[Description("Error getting VHD disk ID")]
		LBK_VHD_CANNOT_GET_DISK_ID = -999878,
		[Description("VHD handle is not initialized")]
		LBK_VHD_INVALID_HANDLE = -999877,
		[Description("Error: volume reserved area size invalid")]
		LBK_VOL_RESERVED_AREA_SIZE_INVALID = -999876,
		[Description("Error in coalescer: wrong offset")]
		LBK_WRONG_COALESCED_OFFSET_ERR = -999875,
		/// <summary>
		/// The restore-mode codes from -999874 to -999870 describe parameter combinations rejected
		/// before any data is written, per their texts: mixing disk IDs with volumes, unsupported
		/// flags, and offsets that clash or are missing.
		/// </summary>
		[Description("Error in restore: cannot mix restoring modes. Use disk Ids and volumes separately")]
		LBK_RESTORE_CANNOT_MIX_MODES = -999874,
		[Description("Error in restore: Requested flag is not supported in this mode")]
		LBK_RESTORE_FLAG_NOT_SUPPORTED = -999873,
		[Description("Error in restore: Two volumes with the same starting offset unable to be restored on the same disk destination")]
		LBK_RESTORE_OFFSET_ALREADY_INUSE = -999872,
		[Description("Error in restore: The volumes from different source disks are unable to restore to one disk destination.")]
		LBK_RESTORE_OFFSET_NOT_FOUND = -999871,
		[Description("Error in restore: volume size mismatch (layout)")]
		LBK_RESTORE_VOLUME_SIZE_MISMATCH_ON_LAYOUT = -999870,
		/// <summary>
		/// Although its text calls this a warning, the value is negative like the errors around it.
		/// A sign test alone will classify it as a failure.
		/// </summary>
		[Description("Warning in Reverse incremental: The parent changes reverted from COW Image")]
		LBK_REVERSE_PARENT_CHANGES_REVERTED_WARNING = -999869,
		/// <summary>
		/// This is a distinct code at -999868 for functionality that is not implemented. It is
		/// separate from LBK_UNDEFINED_ERROR, so the two can be told apart by value.
		/// </summary>
		[Description("This functionality is not implemented")]
		LBK_NOT_IMPLEMENTED = -999868,
		[Description("Reverse incremental: the log file size is invalid")]
		LBK_REVERSE_LOG_INVALID_SIZE_ERROR = -999867,
		[Description("Reverse incremental: the fix incremental operation failed")]
		LBK_REVERSE_LOG_FIX_INCREMENTAL_ERROR = -999866,
		[Description("Raw VHDX: get info failed")]
		LBK_RAW_VHDX_GET_INFO_ERROR = -999865,
		/// <summary>
		/// This is the last member of the -999900 block. The Description repeats
		/// LBK_UNSUPPORTED_FILE_SYSTEM's wording apart from case.
		/// </summary>
		[Description("Unsupported file system")]
		LBK_VOLUME_DIRECT_UNSUPPORTED_FS = -999864,
		/// <summary>
		/// This block starts at -999800 with a general parameter error, then rises through
		/// test-related codes to -999786. The next free value here is -999785.
		/// </summary>
		[Description("Wrong parameter")]
		LBK_WRONG_PARAM = -999800,
		[Description("Error opening disk handle by using ID")]
		LBK_TEST_GET_DISK_HANDLE_BY_ID_ERR = -999799,
		[Description("Error in test: cannot get disk ID")]
		LBK_TEST_VOLUME_CANT_GET_DISK_ID = -999798,
		[Description("Error in getting disk ID: cannot read GPT 1")]
		LBK_TEST_DISK_ID_READ_GPT1_ERROR = -999797,
		[Description("Error in getting disk ID: cannot read MBR")]
		LBK_TEST_DISK_ID_READ_MBR_ERROR = -999796,
		[Description("Error in BMR test when verifying the partition structure")]
		LBK_TEST_BMR_PARTITION_COMPARE_ERR = -999795,
		[Description("Error in test: error checking file")]
		LBK_TEST_CAN_NOT_CHECK_FILE = -999794,
		[Description("Error in test: cannot create incremental image")]
		LBK_TEST_CREATE_INCREMENTAL_VOLUME_ERROR = -999793,
		[Description("Error in test: cannot delete directory")]
		LBK_TEST_DELETE_DIR_ERROR = -999792,
		[Description("Error in test: file has been deleted")]
		LBK_TEST_FILE_HAS_BEEN_DELETED = -999791,
		[Description("Error in test: file hash mismatch")]
		LBK_TEST_FILE_HASH_NOT_MATCH = -999790,
		[Description("Error in test: find file invalid handle")]
		LBK_TEST_INVALID_HANDLE = -999789,
		[Description("Error in test: cannot validate volume")]
		LBK_TEST_VALIDATE_VOLUME_ERROR = -999788,
		[Description("Error in test: cannot verify volume")]
		LBK_TEST_VERIFY_VOLUME_ERROR = -999787,
		[Description("Error in test: enumerating all attached VHDXs")]
		LBK_TEST_ENUM_ATTACHED_VHDXS_ERR = -999786,
		/// <summary>
		/// The block at -999700 holds one test code, and -999699 then moves to the VSS library.
		/// This shows again that the number's hundreds place does not imply a subsystem.
		/// </summary>
		[Description("Error in test: querying disk layout")]
		LBK_TEST_GET_DISK_LAYOUT_ERR = -999700,
		[Description("Cannot load VSS library")]
		LBK_CANNOT_LOAD_VSS = -999699,
		/// <summary>
		/// The block starting at -999600 runs six members up to -999595. It mixes a VSS export with
		/// volume, disk-enumeration and security-descriptor failures.
		/// </summary>
		[Description("VSS export missing")]
		LBK_VSS_EXPORT_MISSING = -999600,
		[Description("Error reading volume reserved area for FAT")]
		LBK_GET_VOLUME_RESERVED_AREA_ERR = -999599,
		[Description("Error enumerating disks")]
		LBK_DISK_ENUMERATION_ERROR = -999598,
		[Description("Error in getting volume free space")]
		LBK_GET_VOLUME_FREE_SPACE_ERR = -999597,
		/// <summary>
		/// LBK_GET_SOURCE_VOL_INFO_ERR (-998796) carries the same text. Anything that reports only
		/// the Description cannot tell which of the two occurred, but the integer can.
		/// </summary>
		[Description("Error getting volume info")]
		LBK_GET_VOLUME_INFO_ERR = -999596,
		[Description("Cannot create security descriptor for VHD")]
		LBK_SECURITY_DESC_ERROR = -999595,
		[Description("Error in creating thread")]
		LBK_CREATE_THREAD_ERROR = -999500,
		[Description("Error in opening volume bitmap")]
		LBK_VOL_BITMAP_OPEN_ERR = -999499,
		[Description("Error finding volume on the disk")]
		LBK_UTIL_CANNOT_FIND_VOLUME_ON_DISK = -999498,
		[Description("Error in restore: cannot open volume")]
		LBK_RESTORE_VOLUME_OPEN_ERR = -999497,
		/// <summary>
		/// The numbered open variants (-999497, -999496, -999495) share near-identical wording.
		/// Only their values separate the three failure points.
		/// </summary>
		[Description("Error in restore: cannot open volume 2")]
		LBK_RESTORE_VOLUME_OPEN2_ERR = -999496,
		[Description("Error in restore: open volume 3 failed")]
		LBK_RESTORE_VOLUME_OPEN3_ERR = -999495,
		[Description("Error in restore: write failed")]
		LBK_RESTORE_WRITE_ERR = -999494,
		[Description("Error opening volume to query the size")]
		LBK_GET_VOLUME_SIZE_OPEN_ERR = -999493,
		[Description("Error in reading volume bitmap")]
		LBK_VOL_BITMAP_GET_ERR = -999492,
		[Description("Error in querying volume bitmap")]
		LBK_VOL_BITMAP_GET2_ERR = -999491,
		[Description("Error in reading volume disk id")]
		LBK_GET_VOLUME_INFO_DISKID_ERR = -999490,
		[Description("Error in querying volume offset")]
		LBK_GET_VOLUME_INFO_OFFSET_ERR = -999489,
		[Description("Error in restore: cannot lock volume")]
		LBK_RESTORE_VOLUME_LOCK_ERR = -999488,
		[Description("Error: Unable to remove compression for the file")]
		LBK_FILE_REMOVE_COMPRESSION_ERR = -999487,
		[Description("Error: Unable to close handle for file while removing compression")]
		LBK_FILE_REMOVE_COMPRESSION_CLOSEHANDLE_ERR = -999486,
		/// <summary>
		/// The block at -999400 runs to -999385 (16 members) and is dominated by disk layout,
		/// geometry and online or writable state codes.
		/// </summary>
		[Description("Error formatting VMD volume")]
		LBK_BKP_FORMAT_VMD_ERR = -999400,
		[Description("Error in restore: cannot find volume with retries")]
		LBK_RESTORE_CANNOT_FIND_VOLUME_WITH_RETRIES = -999399,
		[Description("Error looking up boot volumes: disk layout failed")]
		LBK_BOOT_VOLUMES_DISK_GET_LAYOUT_ERR = -999398,
		[Description("Error in creating disk")]
		LBK_CREATE_DISK_ERR = -999397,
		[Description("Error in deleting drive laout")]
		LBK_DELETE_DRIVE_LAYOUT_ERR = -999396,
		[Description("Error reading disk geometry")]
		LBK_DISK_GEOM_ERR = -999395,
		[Description("Error getting disk length")]
		LBK_DISK_GET_LENGTH_ERR = -999394,
		[Description("Error in initilizing disk: query layout")]
		LBK_INIT_DISK_GET_LAYOUT_ERR = -999393,
		[Description("Error in initilizing disk: set layout")]
		LBK_INIT_DISK_SET_LAYOUT_ERR = -999392,
		[Description("Error in restore: cannot make disk online")]
		LBK_RESTORE_DISK_ENSURE_ONLINE_ERR = -999391,
		[Description("Error setting disk layout")]
		LBK_RESTORE_SET_DISK_LAYOUT_ERR = -999390,
		[Description("Error in randomizing disk: query layout")]
		LBK_RANDOM_DISK_SIGNATURE_GET_LAYOUT_ERR = -999389,
		[Description("Error in randomizing disk: set layout")]
		LBK_RANDOM_DISK_SIGNATURE_SET_LAYOUT_ERR = -999388,
		/// <summary>
		/// Per its text, this restore failure is resolved by the randomize option. The related
		/// signature-randomising codes sit at -999389, -999388 and -999096.
		/// </summary>
		[Description("Error in restore: another disk exists with the same id. Use randomize flag")]
		LBK_RESTORE_DISK_ID_ALREADY_EXISTS_ERR = -999387,
		[Description("Error in restore: cannot make disk writable")]
		LBK_RESTORE_DISK_ENSURE_WRITABLE_ERR = -999386,
		[Description("Error looking up the logical sector size")]
		LBK_DISK_LOGICAL_SECTOR_ERR = -999385,
		/// <summary>
		/// The -999300 block holds one disk-properties code, then the NTFS comparer, library,
		/// lookup and restore-NTFS codes from -999299 up to -999275.
		/// </summary>
		[Description("Error in updating disk properties")]
		LBK_UPDATE_DISK_PROP_ERR = -999300,
		[Description("Error in NTFS comparer: FRS index is zero")]
		LBK_NTFS_CMP_ZERO_FRS_NUM_ERR = -999299,
		[Description("Error in NTFS lib: cannot create")]
		LBK_NTFS_CREATE_ERR = -999298,
		[Description("Error in NTFS lib: file not found")]
		LBK_NTFS_FILE_NOT_FOUND = -999297,
		[Description("Error in NTFS lib: cannot read attribute extents")]
		LBK_NTFS_GET_ATTR_EXTENTS_ERR = -999296,
		[Description("Error in NTFS lib: cannot read total FRS number for parent")]
		LBK_NTFS_GET_TOTAL_FRS_COUNT_PARENT_ERR = -999295,
		[Description("Error in NTFS lib: cannot read total FRS number for source")]
		LBK_NTFS_GET_TOTAL_FRS_COUNT_SOURCE_ERR = -999294,
		[Description("Error in NTFS lib: cannot find if FRS is used in parent")]
		LBK_NTFS_IS_FRS_USED_PARENT_ERR = -999293,
		[Description("Error in NTFS lib: cannot find if FRS is used in source")]
		LBK_NTFS_IS_FRS_USED_SOURCE_ERR = -999292,
		[Description("Error in NTFS lookup: cannot get file name")]
		LBK_NTFS_LKP_FILE_NAME_ERR = -999291,
		[Description("Error in NTFS lookup: cannot open file")]
		LBK_NTFS_LKP_FILE_OPEN_ERR = -999290,
		[Description("Error in NTFS lib: cannot open data attribute")]
		LBK_NTFS_OPEN_DATA_ATTR_ERR = -999289,
		[Description("Error in NTFS lib: cannot open directory")]
		LBK_NTFS_OPEN_DIR_ERR = -999288,
		[Description("Error in NTFS lib: cannot query file extents")]
		LBK_NTFS_OPEN_FILE_EXTENTS_ERR = -999287,
		[Description("Error in NTFS lib: cannot open attribute raw")]
		LBK_NTFS_OPEN_RAW_ATTR_ERR = -999286,
		[Description("Error in NTFS lib: cannot open root directory")]
		LBK_NTFS_OPEN_ROOT_DIR_ERR = -999285,
		[Description("Error in NTFS lib: cannot open volume")]
		LBK_NTFS_OPEN_VOLUME_ERR = -999284,
		[Description("Error in NTFS lib: cannot open parent volume")]
		LBK_NTFS_OPEN_VOLUME_PARENT_ERR = -999283,
		[Description("Error in NTFS lib: cannot open source volume")]
		LBK_NTFS_OPEN_VOLUME_SOURCE_ERR = -999282,
		[Description("Error in restore: NTFS lib create error")]
		LBK_RESTORE_NTFS_CREATE_ERR = -999281,
		[Description("Error in restore: NTFS lib open volume error")]
		LBK_RESTORE_NTFS_OPEN_VOL_ERR = -999280,
		[Description("Error in restore: NTFS lib volume bitmap error")]
		LBK_RESTORE_NTFS_VOL_BITMAP_ERR = -999279,
		[Description("Error in restore: NTFS lib volume param error")]
		LBK_RESTORE_NTFS_VOL_PARAM_ERR = -999278,
		[Description("Error in NTFS lib: cannot get volume bitmap")]
		LBK_NTFS_VOLUME_BITMAP_GET_ERR = -999277,
		[Description("Error in NTFS lib: unable to get the file name")]
		LBK_NTFS_FILE_GET_NAME_ERR = -999276,
		[Description("Error in NTFS lib: cannot get volume parameters")]
		LBK_NTFS_VOLUME_PARAMETERS_GET_ERR = -999275,
		/// <summary>
		/// The block at -999200 continues to -999183. It mixes bitmap, MBR, reverse-incremental
		/// log, VHD parent and VHDX copy-on-write failures.
		/// </summary>
		[Description("Error in zero file clusters: extent too small")]
		LBK_VOLUME_BITMAP_RESET_TOO_SMALL_EXTENT = -999200,
		[Description("Error in write MBR: cannot write to the destination")]
		LBK_WRITEMBR_DESTINATION_WRITE_ERR = -999199,
		[Description("Error when reading volume directly")]
		LBK_VOLUME_DIRECT_READ_ERROR = -999198,
		[Description("Error in reverse incremental, stage - saving changes, operation - read")]
		LBK_VOL_REV_SAVE_CHANGES_READ_ERR = -999197,
		[Description("Error in reverse incremental, stage - saving changes, operation - write")]
		LBK_VOL_REV_SAVE_CHANGES_WRITE_ERR = -999196,
		/// <summary>
		/// LBK_VOL_BITMAP_INIT_SOURCE_ERR (-998793) has the identical text. The names point to
		/// destination versus source, but only the numeric value survives once the text is shown.
		/// </summary>
		[Description("Error initializing volume bitmap")]
		LBK_VOL_BITMAP_INIT_DESTINATION_ERR = -999195,
		[Description("Error: cannot find volume with retries")]
		LBK_CANNOT_FIND_VOLUME_WITH_RETRIES = -999194,
		/// <summary>
		/// Numbering does not follow the suffix digits: READ2 is -999193 while READ1 is -999192.
		/// LBK_RAW_CMP_READ_ERR sits far away at -998788 with almost the same text.
		/// </summary>
		[Description("Error in raw comparer: read operation 2 failed")]
		LBK_RAW_CMP_READ2_ERR = -999193,
		[Description("Error in raw comparer: cannot read parent 1")]
		LBK_RAW_CMP_READ1_ERR = -999192,
		[Description("Error reading parent VHD info")]
		LBK_VHD_CANNOT_OPEN_PARENT_INFO = -999191,
		[Description("Error opening parent VHD metadata")]
		LBK_VHD_CANNOT_GET_PARENT_METADATA = -999190,
		[Description("Error attaching VHD parent")]
		LBK_VHD_CANNOT_ATTACH_PARENT = -999189,
		[Description("Error getting parent handle")]
		LBK_GET_PARENT_VOLUME_HANDLE_ERR = -999188,
		[Description("Raw VHDX: open failed")]
		LBK_RAW_VHDX_OPEN_ERROR = -999187,
		[Description("Reverse incremental: unable to create the log file")]
		LBK_REVERSE_LOG_CREATE_FILE_ERROR = -999186,
		[Description("Reverse incremental: unable to write to the log file")]
		LBK_REVERSE_LOG_WRITE_FILE_ERROR = -999185,
		[Description("Reverse incremental: unable to read from the log file")]
		LBK_REVERSE_LOG_READ_FILE_ERROR = -999184,
		[Description("Error in VHDX CopyOnWrite: unable to fill the previous block")]
		LBK_VHDX_FILL_PREVIOUS_BLOCK_ERR = -999183,
		/// <summary>
		/// The short block at -999100 covers write and open failures for the coalescer and for disk
		/// handles, ending at -999096.
		/// </summary>
		[Description("Error in coalescer: cannot write")]
		LBK_COALESCER_WRITE_ERR = -999100,
		[Description("Error opening disk to query the size")]
		LBK_GET_DISK_SIZE_CREATE_ERR = -999099,
		[Description("Error in initilizing disk: get handle")]
		LBK_INIT_DISK_GET_HANDLE_ERR = -999098,
		[Description("Error in making disk bootable: cannot open disk")]
		LBK_MAKE_BOOTABLE_DISK_OPEN_ERR = -999097,
		[Description("Error in randomizing disk signature: get handle")]
		LBK_RANDOM_DISK_SIGNATURE_GET_HANDLE_ERR = -999096,
		/// <summary>
		/// The block at -999000 runs through -998991. LBK_FILE_RENAME_ERR (-998994) shares its text
		/// with LBK_VHD_STRIP_PARENT_RENAME_ERR (-998599).
		/// </summary>
		[Description("Error in restore: cannot open disk")]
		LBK_RESTORE_DISK_OPEN_ERROR = -999000,
		[Description("Error opening file to query extents")]
		LBK_QUERY_EXTENTS_OPEN_ERROR = -998999,
		[Description("Error opening bootstat.dat file")]
		LBK_CLEAR_FLAG_NO_BOOTSTAT = -998998,
		[Description("Error in restore: cannot read MBR")]
		LBK_RESTORE_DISK_READ_MBR_ERROR = -998997,
		[Description("Error in restore: cannot find input image")]
		LBK_RESTORE_NO_INPUT_IMAGE = -998996,
		[Description("Error in restore: read failed")]
		LBK_RESTORE_READ_ERR = -998995,
		[Description("Error renaming VHD when stripping parent")]
		LBK_FILE_RENAME_ERR = -998994,
		[Description("Error in opening file")]
		LBK_FILE_OPEN_ERROR = -998993,
		[Description("Error in initializing the source IO")]
		LBK_SOURCEIO_INIT_ERR = -998992,
		[Description("Error in the copying of temporary VHDX file")]
		LBK_VHDX_CANNOT_COPY_TEMP_FILE = -998991,
		/// <summary>
		/// The verify codes are split: five sit at -998899 to -998895, and the source-read failure
		/// opens the next block at -998800.
		/// </summary>
		[Description("Error in copying during creation of VMD file")]
		LBK_VMD_CANNOT_COPY_VMD_FILE = -998900,
		[Description("Error in Verify op: cannot get volume handle")]
		LBK_VERIFY_GET_VOLUME_HANDLE_ERR = -998899,
		[Description("Error in Verify op: cannot read target")]
		LBK_VERIFY_READ_FILE_TARGET_ERR = -998898,
		[Description("Error in Verify op: cannot verify result")]
		LBK_VERIFY_RESULT_ERR = -998897,
		[Description("Error in Verify op: cannot set source pointer")]
		LBK_VERIFY_SETPTR_SOURCE_ERR = -998896,
		[Description("Error in Verify op: cannot set target pointer")]
		LBK_VERIFY_SETPTR_TARGET_ERR = -998895,
		[Description("Error in Verify op: cannot read source")]
		LBK_VERIFY_READ_FILE_SOURCE_ERR = -998800,
		/// <summary>
		/// The block at -998800 continues to -998787. Several entries here are source-side
		/// counterparts of earlier codes, so their texts overlap with values elsewhere in the enum.
		/// </summary>
		[Description("Error in read MBR: cannot read the source")]
		LBK_READMBR_SOURCE_READ_ERR = -998799,
		[Description("Error getting disk layout")]
		LBK_GET_SOURCE_DISK_LAYOUT_ERR = -998798,
		[Description("Error getting disk size")]
		LBK_GET_SOURCE_DISK_SIZE_ERR = -998797,
		[Description("Error getting volume info")]
		LBK_GET_SOURCE_VOL_INFO_ERR = -998796,
		[Description("Error getting volume size info")]
		LBK_GET_SOURCE_VOL_SIZE_INFO_ERR = -998795,
		[Description("Error: get disk handle")]
		LBK_SOURCE_DISK_GET_HANDLE_ERR = -998794,
		[Description("Error initializing volume bitmap")]
		LBK_VOL_BITMAP_INIT_SOURCE_ERR = -998793,
		[Description("Error getting volume type")]
		LBK_BKP_GET_VOLUME_TYPE_ERR = -998792,
		[Description("Error reading data")]
		LBK_GENERIC_IO_READ_ERR = -998791,
		[Description("Error in copying data: volume handle wrong")]
		LBK_COPY_GET_VOLUME_HANDLE_ERR = -998790,
		[Description("Error in copying: read 2 failed")]
		LBK_COPY_READ2_ERR = -998789,
		[Description("Error in raw comparer: cannot read parent")]
		LBK_RAW_CMP_READ_ERR = -998788,
		[Description("Error reading data from source VSS snapshot")]
		LBK_SOURCE_VSS_READ_ERR = -998787,
		/// <summary>
		/// The -998700 block holds ten members ending at -998691, mostly VDS volume creation and
		/// formatting steps. The access-path step is at -998600 instead.
		/// </summary>
		[Description("Error opening volume to get disk info")]
		LBK_GET_VOLUME_DISK_INFO_HANDLE_ERR = -998700,
		[Description("Error in finding volume offset on the disk with VDS")]
		LBK_VDS_CANNOT_FIND_VOLUME_OFFSET_ERR = -998699,
		[Description("Error getting disk ID when creating volume with VDS")]
		LBK_VDS_CREATE_VOLUME_DISK_ID_ERR = -998698,
		[Description("Error getting disk properties when creating volume with VDS")]
		LBK_VDS_CREATE_VOLUME_DISK_PROP_ERR = -998697,
		[Description("Error generating partition when creating volume with VDS")]
		LBK_VDS_CREATE_VOLUME_PARTITION_ERR = -998696,
		[Description("Error formatting volume with VDS")]
		LBK_VDS_CREATE_VOLUME_FORMAT_ERR = -998695,
		[Description("Error waiting for formatting to complete with VDS")]
		LBK_VDS_CREATE_VOLUME_FORMAT_WAIT_ERR = -998694,
		[Description("Error getting volume object when creating volume with VDS")]
		LBK_VDS_CREATE_VOLUME_GET_VOLUME_OBJECT_ERR = -998693,
		[Description("Error querying extents when creating volume with VDS")]
		LBK_VDS_CREATE_VOLUME_QUERY_EXTENTS_ERR = -998692,
		[Description("VDS Error while formatting the volume.")]
		LBK_VDS_FORMAT_VOLUME_ERR = -998691,
		/// <summary>
		/// The block at -998600 begins with the last VDS step and then the VHD attach, open,
		/// metadata, merge and handle-closing failures, up to -998581.
		/// </summary>
		[Description("Error adding access path to volume with VDS")]
		LBK_VDS_CREATE_VOLUME_ADD_ACCESS_PATH_ERR = -998600,
		[Description("Error renaming VHD when stripping parent")]
		LBK_VHD_STRIP_PARENT_RENAME_ERR = -998599,
		[Description("Error opening attached volume")]
		LBK_ATTACHED_VOLUME_HANDLE_ERR = -998598,
		[Description("Error attaching VHD")]
		LBK_VHD_ATTACH_ERROR = -998597,
		[Description("Error reading parent VHD path")]
		LBK_VHD_CANNOT_GET_PARENT_PATH = -998596,
		[Description("Error in creating VHD disk")]
		LBK_VHD_CREATE_ERROR = -998595,
		[Description("Error detaching VHD")]
		LBK_VHD_DETACH_ERR = -998594,
		[Description("Error reading VHD information")]
		LBK_VHD_GET_INFO_ERR = -998593,
		[Description("Error in reading VHD metadata")]
		LBK_VHD_GET_METADATA_ERR = -998592,
		[Description("Cannot read VHD metadata 2")]
		LBK_VHD_GET_METADATA2_ERR = -998591,
		[Description("Error reading VHD physical path")]
		LBK_VHD_GET_PATH_ERR = -998590,
		[Description("Error in opening VHD")]
		LBK_VHD_OPEN_ERROR = -998589,
		[Description("Error setting VHD information")]
		LBK_VHD_SET_INFO_ERR = -998588,
		[Description("Error merging VHD")]
		LBK_VHD_MERGE_ERR = -998587,
		[Description("Error VHD is not a child")]
		LBK_VHD_NO_PARENT = -998586,
		[Description("Error unable to get VHD parent")]
		LBK_VHD_GET_PARENT_ERR = -998585,
		[Description("Error in creating VHD disk. Unable to close the handle.")]
		LBK_VHD_CREATE_CLOSEHANDLE_ERROR = -998584,
		[Description("Error in VHD cleanup. Unable to close the handle.")]
		LBK_VHD_CLEANUP_CLOSEHANDLE_ERROR = -998583,
		[Description("Error in stripping parent. Unable to close the handle.")]
		LBK_VHD_STRIP_PARENT_CLOSEHANDLE_ERROR = -998582,
		[Description("Unable to get the disk operation progress")]
		LBK_VHD_DISK_OPERATION_PROGRESS_ERROR = -998581,
		/// <summary>
		/// Only this first member of the -998500 block concerns VHD. The remaining members from
		/// -998499 to -998474 trace the VSS backup sequence, from creating components through
		/// snapshot and writer-metadata queries.
		/// </summary>
		[Description("Error in setting VHD metadata")]
		LBK_VHD_SET_METADATA_ERR = -998500,
		[Description("Cannot create VSS backup components")]
		LBK_VSS_CREATE_BKP_ERROR = -998499,
		[Description("Cannot initialize VSS for backup")]
		LBK_VSS_INIT_FOR_BKP_ERROR = -998498,
		[Description("Cannot set VSS backup context")]
		LBK_VSS_SET_CONTEXT_BKP_ERROR = -998497,
		[Description("Cannot set VSS backup state")]
		LBK_VSS_SET_BKP_STATE_ERROR = -998496,
		[Description("Cannot gather VSS writer metadata")]
		LBK_VSS_GATHER_WRITER_METADATA_ERROR = -998495,
		[Description("Error waiting of VSS metadata gather")]
		LBK_VSS_GATHER_WRITER_METADATA_WAIT_ERROR = -998494,
		[Description("Error in starting VSS snapshot set")]
		LBK_VSS_START_SNAPSHOT_SET_ERROR = -998493,
		[Description("Error in adding VSS snapshot to set")]
		LBK_VSS_ADD_TO_SNAPSHOT_SET_ERROR = -998492,
		[Description("Error preparing VSS for backup")]
		LBK_VSS_PREPARE_FOR_BKP_ERROR = -998491,
		[Description("Error waiting for VSS backup prepare")]
		LBK_VSS_PREPARE_FOR_BKP_WAIT_ERROR = -998490,
		[Description("Error in VSS DoSnapshotSet")]
		LBK_VSS_DO_SNAPSHOT_SET_ERROR = -998489,
		[Description("Error in Wait for DoSnapshotSet")]
		LBK_VSS_DO_SNAPSHOT_SET_WAIT_ERROR = -998488,
		[Description("Error in VSS GetSnapshotProps")]
		LBK_VSS_GET_SNAPSHOT_PROPS_ERROR = -998487,
		[Description("Error: VSS backup components is NULL")]
		LBK_VSS_BKP_COMP_NULL = -998486,
		[Description("Error deleting VSS snapshot")]
		LBK_VSS_DEL_SNAP_ERROR = -998485,
		[Description("Error in reading VSS props")]
		LBK_VSS_PROP_ERR = -998484,
		[Description("Error in executing VSS search query")]
		LBK_VSS_SEARCH_QUERY_ERR = -998483,
		[Description("Error searching VSS snapshot")]
		LBK_VSS_SNAPSHOT_NOT_FOUND = -998482,
		[Description("Error in VSS: cannot get writer metadata count")]
		LBK_VSS_GET_WRITER_METADATA_CNT_ERR = -998481,
		[Description("Error in VSS: cannot get writer metadata")]
		LBK_VSS_GET_WRITER_METADATA_ERR = -998480,
		[Description("Error in VSS: cannot get metadata identity")]
		LBK_VSS_GET_METADATA_GET_IDENTITY_ERR = -998479,
		[Description("Error in VSS: cannot get metadata file count")]
		LBK_VSS_GET_METADATA_GET_FILE_COUNTS_ERR = -998478,
		[Description("Error in VSS: cannot get metadata component")]
		LBK_VSS_GET_METADATA_GET_COMPONENT_ERR = -998477,
		[Description("Error in VSS: cannot get metadata component info")]
		LBK_VSS_GET_METADATA_GET_COMPONENT_INFO_ERR = -998476,
		[Description("Error in VSS: cannot add component")]
		LBK_VSS_ADD_COMPONENT_ERR = -998475,
		[Description("Error in VSS: cannot get required volumes")]
		LBK_VSS_UPDATE_REQ_VOLUMES_ERR = -998474,
		/// <summary>
		/// This is a single-member block at -998400. The earlier LBK_VSS_SNAPSHOT_NOT_FOUND
		/// (-998482) is a separate value for a failed snapshot search.
		/// </summary>
		[Description("Error looking up VSS snapshot: ID not found")]
		LBK_VSS_SNAPSHOT_ID_NOT_FOUND = -998400,
		/// <summary>
		/// The blocks at -998300 and -998200 cover output directories, VHD deletion, and target
		/// disks rejected for layout size or sector size. Per the text, a 4Kn target with a 512 or
		/// 512e source gets -998198.
		/// </summary>
		[Description("Error in backup: cannot create output directory")]
		LBK_CANNOT_CREATE_OUTPUT_DIR = -998300,
		[Description("Error deleting VHD when stripping parent")]
		LBK_VHD_STRIP_PARENT_DELETE_ERR = -998299,
		[Description("Error deleting differencing VHD")]
		LBK_CANNOT_DELETE_DIFFERENCING_IMAGE = -998298,
		[Description("Error deleting existing output VHD image")]
		LBK_CANNOT_DELETE_EXISTING_OUTPUT_IMAGE = -998200,
		[Description("The size of target disk is less than the size of updated restored layout.")]
		LBK_CANNOT_REMOVE_PARTITIONS_FROM_LAYOUT_TO_FIT_REQUIRED_SIZE = -998199,
		[Description("Incompatible disk selected. The target disk is 4Kn and the source volume is 512 or 512e.")]
		LBK_CANNOT_USE_THE_DISK_BECAUSE_OF_4Kn_SECTOR_SIZE = -998198,
		[Description("Incompatible disk selected (sector size unsupported)")]
		LBK_CANNOT_USE_THE_DISK_BECAUSE_OF_SECTOR_SIZE = -998197,
		/// <summary>
		/// Each of the final five members occupies its own hundred, from -998100 up to -997700.
		/// They describe general conditions: a layout too large, a full disk, access denied, a
		/// missing object and a network path failure.
		/// </summary>
		[Description("The size of target disk is less than the size of restored layout")]
		LBK_CANNOT_USE_THE_DISK_BECAUSE_OF_LAYOUT_SIZE = -998100,
		[Description("There is not enough space on the destination disk")]
		LBK_DESTINATION_DISKFULL = -998000,
		[Description("Access is denied")]
		LBK_ACCESS_DENIED = -997900,
		[Description("The system cannot find the file or path specified")]
		LBK_OBJECT_NOT_FOUND = -997800,
		/// <summary>
		/// At -997700 this is the highest negative value. Any int above it, other than 0 and 1223,
		/// has no member and casts to an unnamed value without a Description.
		/// </summary>
		[Description("The network path was not found or unexpected network error occurred")]
		LBK_NETWORK_PATH_NOT_FOUND = -997700
	}
}
