/*
 * Defines the result codes of the Lazarus wrapper as one int-backed enum, and pairs each member
 * with a fixed number and a Description text. Zero means success, and 1223 is the only positive
 * value. Every other member is a negative code from -1000000 up to -997600. The negative codes are
 * declared in ascending order and grouped into blocks, each starting at a multiple of one hundred
 * and counting up by one. The type holds no logic: code that uses it compares or casts values, and
 * the attributes attach display text to each member.
 */
using WelmeVio.Globalization;

namespace Lazarus.LazarusWrapper
{
    /// <summary>
    /// Every member below has exactly one Description attribute and an explicit value. Because no
    /// value is implied by position, moving or inserting a member never renumbers the others. The
    /// enum has no Flags attribute, so the values are separate codes and not bits. Combining two
    /// members with a bitwise OR gives an unrelated number, and ToString does not split it back
    /// into names.
    /// </summary>
    [LocalizedSetting()]
    public enum LazarusReturnType
    {
        /// <summary>
        /// Zero is default(LazarusReturnType), so an unassigned field, a new array element or a
        /// zero-filled struct of this type reads as LBK_OK. Code that uses zero as its initial
        /// result starts out reporting success until something sets a failure.
        /// </summary>
        [Description("No errors")]
        LBK_OK = 0,

        /// <summary>
        /// This is the only member above zero. A check such as "result &lt; 0" treats a cancel as a
        /// non-error, while "result != LBK_OK" treats it as a failure. Code that branches on the
        /// result has to choose which of these two tests it means.
        /// </summary>
        [Description("Cancelled by user")]
        LBK_USER_CANCELED = 1223,

        /// <summary>
        /// This is the lowest value in the enum and starts the first block: -1000000, -999999,
        /// -999998 and -999997, four members in all. No member holds -999996 through -999901.
        /// Casting one of those integers still yields a LazarusReturnType, but Enum.IsDefined
        /// returns false for it and ToString returns the bare number.
        /// </summary>
        [Description("Undefined error")]
        LBK_UNDEFINED_ERROR = -1000000,

        /// <summary>
        /// The three members from here on are consecutive. Each is one above the last, so the
        /// block's values are -999999, -999998 and -999997.
        /// </summary>
        [Description("Error in mem alloc")]
        LBK_GENERIC_MEM_ERR = -999999,

        [Description("Error in mem alloc for image data")]
        LBK_IMAGEDATA_MEM_ERR = -999998,

        [Description("Error in mem alloc for disk info")]
        LBK_DISK_INFO_MEM_ERR = -999997,

        /// <summary>
        /// A new block starts here at -999900 and runs without gaps to -999844, 57 members in all.
        /// The next block starts at -999800, so only -999843 through -999801 are free for additions
        /// to this group. Any value chosen must not collide with an existing member. C# accepts two
        /// members with one value, and after that they can no longer be told apart when converted
        /// back from an integer.
        /// </summary>
        [Description("Error in mem alloc for volume bitmap")]
        LBK_UNUSED14 = -999900,

        [Description("Error in indexer: offset is invalid")]
        LBK_INDEXER_OFFSET_INVALID_ERR = -999899,

        [Description("Volume info is invalid")]
        LBK_VOLUME_INFO_INVALID_ERR = -999898,

        [Description("Volume length is invalid")]
        LBK_VOLUME_LENGTH_INVALID_ERR = -999897,

        [Description("File system size information is invalid")]
        LBK_FILE_SYSTEM_SIZE_INVALID_ERR = -999896,

        [Description("Image index: not initialized")]
        LBK_IMAGEINDEX_NOT_INITIALIZED_ERR = -999895,

        /// <summary>
        /// The lowercase opening of this text and the next one matters only where the text is
        /// shown. Comparisons between results use the numeric value, never the description.
        /// </summary>
        [Description("volume is complex, it has multiple extents")]
        LBK_VOLUME_IS_COMPLEX = -999894,

        [Description("volume not found on the disk")]
        LBK_VOLUME_NOT_FOUND_ON_DISK = -999893,

        [Description("DiskID is empty")]
        LBK_DISKID_IS_EMPTY = -999892,

        [Description("DiskID is not unique")]
        LBK_DISKID_IS_NOT_UNIQUE = -999891,

        [Description("PartitionID is empty")]
        LBK_PARTITIONID_IS_EMPTY = -999890,

        [Description("PartitionID is not unique")]
        LBK_PARTITIONID_IS_NOT_UNIQUE = -999889,

        /// <summary>
        /// The prefix "Error in restore session" groups this text with the later
        /// LBK_RSTSESSION_OUT_OF_RANGE at -999862. The two members are still far apart in value, so
        /// sorting by number does not place related texts together.
        /// </summary>
        [Description("Error in restore session: no volumes to restore")]
        LBK_RSTSESSION_NO_VOLUMES_TO_RESTORE = -999888,

        [Description("VolumePath not found")]
        LBK_VOLUME_PATH_NOT_FOUND = -999887,

        [Description("Image data: validation error")]
        LBK_IMAGEDATA_VALIDATION_ERROR = -999886,

        [Description("Image data: not initialized")]
        LBK_IMAGEDATA_NOT_INITIALIZED_ERR = -999885,

        [Description("Partition offset not found")]
        LBK_PARTITION_OFFSET_NOT_FOUND = -999884,

        [Description("Unsupported partition style (RAW)")]
        LBK_PARTITION_STYLE_IS_RAW = -999883,

        /// <summary>
        /// A Description can be a full instruction of more than one sentence, as here. Whatever
        /// shows it must allow for long text, not only short labels.
        /// </summary>
        [Description("Error in restore: The critical volumes are unable to restore to different disk destinations. Select one disk as destination.")]
        LBK_CANNOT_RESTORE_CRITICAL_VOLUMES_TO_DIFFERENT_DISKS = -999882,

        [Description("Reverse incremental: invalid parameter")]
        LBK_REVERSE_INVALID_PARAM = -999881,

        [Description("Error in backup: completed value more than total")]
        LBK_BACKUP_INVALID_COMPLETED_VALUE = -999880,

        [Description("Unsupported volume type")]
        LBK_BKP_UNSUPPORTED_VOLUME_TYPE_ERR = -999879,

        [Description("Error in backup session: out of range")]
        LBK_BKPSESSION_OUT_OF_RANGE = -999878,

        [Description("Error in getting volumes: cannot get disk ID")]
        LBK_UNUSED22 = -999877,

        [Description("Error in coalescer: invalid data")]
        LBK_COALESCER_INVALID_DATA = -999876,

        [Description("Error in coalescer: wrong buffer size")]
        LBK_COALESCER_WRONG_BUF_SIZES = -999875,

        [Description("Error: volume size mismatch")]
        LBK_COPY_VOLUME_SIZE_MISMATCH = -999874,

        [Description("Error in indexer: buffer overrun")]
        LBK_INDEXER_BUFFER_OVERRUN_ERR = -999873,

        [Description("Error in indexer: size mismatch")]
        LBK_INDEXER_SIZE_MISMATCH_ERR = -999872,

        [Description("Error in initilizing disk: unsupported style")]
        LBK_INIT_DISK_UNSUPPORTED_STYLE = -999871,

        [Description("Error: invalid destination disk ID")]
        LBK_INVALID_DESTINATION_DISK_ID = -999870,

        [Description("Error in making bootable: dynamic volume unsupported")]
        LBK_UNUSED02 = -999869,

        /// <summary>
        /// The name and the text of this member differ in wording. When looking up a case, search
        /// by member or by value, not by phrase.
        /// </summary>
        [Description("Error: buffer too small")]
        LBK_MORE_DATA = -999868,

        [Description("Error in raw comparer: invalid block size")]
        LBK_RAW_CMP_INVALID_BLOCK_SIZE = -999867,

        [Description("VHDX does not contain VSS snapshot metadata")]
        LBK_VHDX_NO_VSS_METADATA = -999866,

        [Description("Multiple VHDXs carry VSS metadata but none matches the target volume")]
        LBK_VHDX_AMBIGUOUS_VSS_METADATA = -999865,

        [Description("Error in restore: cannot remove spare partitions")]
        LBK_DISK_CANNOT_REMOVE_SPARE_PARTITIONS = -999864,

        /// <summary>
        /// This text and the one at -999852 differ only by "(layout)". The value decides which case
        /// happened, so keep the two numbers separate when adding similar members.
        /// </summary>
        [Description("Error in restore: volume size mismatch")]
        LBK_RESTORE_VOLUME_SIZE_MISMATCH = -999863,

        [Description("Error in restore session: out of range")]
        LBK_RSTSESSION_OUT_OF_RANGE = -999862,

        /// <summary>
        /// This text matches LBK_VOLUME_DIRECT_UNSUPPORTED_FS at -999846 except for letter case. A
        /// case-insensitive lookup by description would match two members, so map text back to a
        /// member only with an exact, case-sensitive comparison, or better, by value.
        /// </summary>
        [Description("Unsupported File System")]
        LBK_UNSUPPORTED_FILE_SYSTEM = -999861,

        [Description("Error getting VHD disk ID")]
        LBK_VHD_CANNOT_GET_DISK_ID = -999860,

        [Description("VHD handle is not initialized")]
        LBK_VHD_INVALID_HANDLE = -999859,

        /// <summary>
        /// This member is negative even though its text describes a recovery that was accepted. A
        /// plain sign test counts it as a failure. Code that wants to let it through has to compare
        /// against this member directly, before any general check for values below zero.
        /// </summary>
        [Description("Reverse incremental: recovered a restore point in a degraded state - a retained VSS snapshot had drifted for a small number of operating-system files")]
        LBK_REVERSE_DEGRADED_RECOVERY_ACCEPTED = -999858,

        [Description("Reverse incremental: the log did not yield a child path (unparseable)")]
        LBK_REVERSE_LOG_NO_CHILD_PATH = -999857,

        [Description("Error in restore: cannot mix restoring modes. Use disk Ids and volumes separately")]
        LBK_RESTORE_CANNOT_MIX_MODES = -999856,

        [Description("Error in restore: Requested flag is not supported in this mode")]
        LBK_RESTORE_FLAG_NOT_SUPPORTED = -999855,

        [Description("Error in restore: Two volumes with the same starting offset unable to be restored on the same disk destination")]
        LBK_RESTORE_OFFSET_ALREADY_INUSE = -999854,

        [Description("Error in restore: The volumes from different source disks are unable to restore to one disk destination.")]
        LBK_RESTORE_OFFSET_NOT_FOUND = -999853,

        [Description("Error in restore: volume size mismatch (layout)")]
        LBK_RESTORE_VOLUME_SIZE_MISMATCH_ON_LAYOUT = -999852,

        /// <summary>
        /// Its text marks a state that calls for a rollback, not another attempt at creating the
        /// revision. Like every value below zero, a sign test alone cannot set it apart from the
        /// other reverse-incremental failures.
        /// </summary>
        [Description("Reverse incremental: the previous revision was left partially reverted and must be rolled back, not re-created")]
        LBK_REVERSE_PREV_REVISION_NEEDS_REVERT = -999851,

        [Description("This functionality is not implemented")]
        LBK_NOT_IMPLEMENTED = -999850,

        [Description("Reverse incremental: the log file size is invalid")]
        LBK_REVERSE_LOG_INVALID_SIZE_ERROR = -999849,

        [Description("Reverse incremental: the log file checksum is invalid")]
        LBK_REVERSE_LOG_CHECKSUM_ERROR = -999848,

        [Description("Raw VHDX: get info failed")]
        LBK_RAW_VHDX_GET_INFO_ERROR = -999847,

        [Description("Unsupported file system")]
        LBK_VOLUME_DIRECT_UNSUPPORTED_FS = -999846,

        /// <summary>
        /// The two simulated-error members close the -999900 block at -999845 and -999844. A member
        /// added after them in this block would take -999843, which keeps the block contiguous and
        /// in ascending order.
        /// </summary>
        [Description("Simulated reverse-incremental step error")]
        LBK_SIMULATED_ON_REVERSE_INCR_STEP_ERR = -999845,

        [Description("Simulated error")]
        LBK_SIMULATED_ERR = -999844,

        /// <summary>
        /// A new block runs from -999800 to -999786, 15 members. It jumps from the end of the
        /// previous block at -999844, and the next block starts at -999700.
        /// </summary>
        [Description("Wrong parameter")]
        LBK_WRONG_PARAM = -999800,

        /// <summary>
        /// Most members in this block carry TEST in their names, but the value range is what groups
        /// them. A member added here must keep a value between -999785 and -999701 to stay inside
        /// the block.
        /// </summary>
        [Description("Error opening disk handle by using ID")]
        LBK_TEST_GET_DISK_HANDLE_BY_ID_ERR = -999799,

        [Description("Error in test: cannot get disk ID")]
        LBK_UNUSED23 = -999798,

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
        /// This block holds only -999700 and -999699. The next one starts at -999600.
        /// </summary>
        [Description("Error in test: querying disk layout")]
        LBK_TEST_GET_DISK_LAYOUT_ERR = -999700,

        [Description("Cannot load VSS library")]
        LBK_CANNOT_LOAD_VSS = -999699,

        /// <summary>
        /// A six-member block runs from -999600 to -999595, stepping by one.
        /// </summary>
        [Description("VSS export missing")]
        LBK_VSS_EXPORT_MISSING = -999600,

        [Description("Error reading volume reserved area for FAT")]
        LBK_GET_VOLUME_RESERVED_AREA_ERR = -999599,

        [Description("Error enumerating disks")]
        LBK_DISK_ENUMERATION_ERROR = -999598,

        [Description("Error in getting volume size info")]
        LBK_GET_VOLUME_SIZE_INFO_ERR = -999597,

        [Description("Error getting volume info")]
        LBK_GET_VOLUME_INFO_ERR = -999596,

        [Description("Cannot create security descriptor for VHD")]
        LBK_SECURITY_DESC_ERROR = -999595,

        /// <summary>
        /// A new block runs from -999500 to -999482, 19 members covering thread, volume open, lock,
        /// bitmap and file compression failures.
        /// </summary>
        [Description("Error in creating thread")]
        LBK_CREATE_THREAD_ERROR = -999500,

        [Description("Error: cannot close volume")]
        LBK_VOLUME_CLOSE_ERR = -999499,

        [Description("Error in restore: completed value is not equal to total")]
        LBK_RESTORE_INVALID_COMPLETED_VALUE = -999498,

        [Description("Error opening volume")]
        LBK_GENERIC_VOLUME_OPEN_ERR = -999497,

        [Description("Error in querying volume extents")]
        LBK_GET_VOLUME_INFO_EXTENTS_ERR = -999496,

        [Description("Error in opening volume bitmap")]
        LBK_UNUSED12 = -999495,

        [Description("Error finding volume on the disk")]
        LBK_UTIL_CANNOT_FIND_VOLUME_ON_DISK = -999494,

        [Description("Error: cannot open volume")]
        LBK_VOLUME_OPEN_ERR = -999493,

        [Description("Error: cannot open and lock the volume")]
        LBK_VOLUME_OPEN_AND_LOCK_ERR = -999492,

        /// <summary>
        /// The members from -999493 to -999491 are neighbours in value and text: open,
        /// open-and-lock, and make-writable. Keeping related members next to each other lets a
        /// range check on values pick out the group, if such a check is ever needed.
        /// </summary>
        [Description("Error: cannot make volume writable")]
        LBK_MAKE_VOLUME_WRITABLE_FAILED = -999491,

        [Description("Error in restore: write failed")]
        LBK_RESTORE_WRITE_ERR = -999490,

        [Description("Error opening volume to query the size")]
        LBK_GET_VOLUME_SIZE_OPEN_ERR = -999489,

        [Description("Error in reading volume bitmap")]
        LBK_VOL_BITMAP_GET_ERR = -999488,

        [Description("Error in querying volume bitmap")]
        LBK_VOL_BITMAP_GET2_ERR = -999487,

        [Description("Error in reading volume disk id")]
        LBK_GET_VOLUME_INFO_DISKID_ERR = -999486,

        [Description("Error in querying volume offset")]
        LBK_GET_VOLUME_INFO_OFFSET_ERR = -999485,

        [Description("Error: cannot lock volume")]
        LBK_VOLUME_LOCK_ERR = -999484,

        /// <summary>
        /// The next two members share the file compression subject. The second adds the
        /// handle-close step, so its value is one above the first.
        /// </summary>
        [Description("Error: Unable to remove compression for the file")]
        LBK_FILE_REMOVE_COMPRESSION_ERR = -999483,

        [Description("Error: Unable to close handle for file while removing compression")]
        LBK_FILE_REMOVE_COMPRESSION_CLOSEHANDLE_ERR = -999482,

        /// <summary>
        /// A new block runs from -999400 to -999379, 22 members covering disk layout, online state,
        /// signatures and sector size.
        /// </summary>
        [Description("Error formatting VMD volume")]
        LBK_BKP_FORMAT_VMD_ERR = -999400,

        [Description("Error in restore: cannot make disk offline")]
        LBK_RESTORE_DISK_ENSURE_OFFLINE_ERR = -999399,

        [Description("Error: the disk is offline")]
        LBK_GENERIC_DISK_OFFLINE_ERR = -999398,

        [Description("Error: query layout")]
        LBK_GENERIC_DISK_GET_LAYOUT_ERR = -999397,

        [Description("Error looking up for main volume: disk layout failed")]
        LBK_MAIN_VOLUME_DISK_GET_LAYOUT_ERR = -999396,

        /// <summary>
        /// "Error: query layout" belongs to three members in a row: -999397, -999395 and -999394.
        /// Any display of the text alone cannot tell them apart. Logging the value or the member
        /// name keeps the three cases separate.
        /// </summary>
        [Description("Error: query layout")]
        LBK_CHECK_DISK_VOLUMES_GET_LAYOUT_ERR = -999395,

        [Description("Error: query layout")]
        LBK_UNUSED00 = -999394,

        [Description("Error in restore: cannot find volume with retries")]
        LBK_UNUSED21 = -999393,

        /// <summary>
        /// This member's text names the hidden-volume lookup as the place of failure, unlike the
        /// three identical layout texts just above it.
        /// </summary>
        [Description("Error looking up hidden volumes: disk layout failed")]
        LBK_HIDDEN_VOLUMES_DISK_GET_LAYOUT_ERR = -999392,

        [Description("Error in creating disk")]
        LBK_CREATE_DISK_ERR = -999391,

        [Description("Error in deleting drive laout")]
        LBK_DELETE_DRIVE_LAYOUT_ERR = -999390,

        [Description("Error reading disk geometry")]
        LBK_DISK_GEOM_ERR = -999389,

        [Description("Error getting disk length")]
        LBK_DISK_GET_LENGTH_ERR = -999388,

        [Description("Error in initilizing disk: query layout")]
        LBK_INIT_DISK_GET_LAYOUT_ERR = -999387,

        [Description("Error in initilizing disk: set layout")]
        LBK_INIT_DISK_SET_LAYOUT_ERR = -999386,

        [Description("Error in restore: cannot make disk online")]
        LBK_RESTORE_DISK_ENSURE_ONLINE_ERR = -999385,

        [Description("Error setting disk layout")]
        LBK_RESTORE_SET_DISK_LAYOUT_ERR = -999384,

        [Description("Error in randomizing disk: query layout")]
        LBK_RANDOM_DISK_SIGNATURE_GET_LAYOUT_ERR = -999383,

        [Description("Error in randomizing disk: set layout")]
        LBK_RANDOM_DISK_SIGNATURE_SET_LAYOUT_ERR = -999382,

        /// <summary>
        /// Of all the descriptions, only this one points the reader to a specific flag to use
        /// instead. Any screen that shows the result text passes that instruction on as written.
        /// </summary>
        [Description("Error in restore: another disk exists with the same id. Use randomize flag")]
        LBK_RESTORE_DISK_ID_ALREADY_EXISTS_ERR = -999381,

        [Description("Error in restore: cannot make disk writable")]
        LBK_RESTORE_DISK_ENSURE_WRITABLE_ERR = -999380,

        [Description("Error looking up the logical sector size")]
        LBK_DISK_LOGICAL_SECTOR_ERR = -999379,

        /// <summary>
        /// A new block runs from -999300 to -999271, 30 members, almost all about NTFS handling.
        /// Its next free value is -999270, and the block has room up to -999201 before it meets the
        /// -999200 block.
        /// </summary>
        [Description("Error in updating disk properties")]
        LBK_UPDATE_DISK_PROP_ERR = -999300,

        [Description("Error in NTFS lib: cannot save file attribute")]
        LBK_NTFS_FILE_ATTR_SAVE_ERR = -999299,

        [Description("Error in NTFS lib: cannot get file name")]
        LBK_NTFS_FILE_NAME_ERR = -999298,

        [Description("Error in restore: NTFS lib volume size error")]
        LBK_RESTORE_NTFS_VOL_SIZE_ERR = -999297,

        [Description("Error in NTFS comparer: FRS index is zero")]
        LBK_NTFS_CMP_ZERO_FRS_NUM_ERR = -999296,

        [Description("Error in NTFS lib: cannot create")]
        LBK_NTFS_CREATE_ERR = -999295,

        [Description("Error in NTFS lib: file not found")]
        LBK_NTFS_FILE_NOT_FOUND = -999294,

        [Description("Error in NTFS lib: cannot read attribute extents")]
        LBK_NTFS_GET_ATTR_EXTENTS_ERR = -999293,

        /// <summary>
        /// Four members from -999292 to -999289 come in parent/source pairs. The parent member sits
        /// one below its source counterpart for total FRS count, and the same holds for the
        /// FRS-used check.
        /// </summary>
        [Description("Error in NTFS lib: cannot read total FRS number for parent")]
        LBK_NTFS_GET_TOTAL_FRS_COUNT_PARENT_ERR = -999292,

        [Description("Error in NTFS lib: cannot read total FRS number for source")]
        LBK_NTFS_GET_TOTAL_FRS_COUNT_SOURCE_ERR = -999291,

        [Description("Error in NTFS lib: cannot find if FRS is used in parent")]
        LBK_NTFS_IS_FRS_USED_PARENT_ERR = -999290,

        [Description("Error in NTFS lib: cannot find if FRS is used in source")]
        LBK_NTFS_IS_FRS_USED_SOURCE_ERR = -999289,

        [Description("Error in NTFS lookup: cannot get file name")]
        LBK_NTFS_LKP_FILE_NAME_ERR = -999288,

        [Description("Error in NTFS lookup: cannot open file")]
        LBK_NTFS_LKP_FILE_OPEN_ERR = -999287,

        [Description("Error in NTFS lib: cannot open data attribute")]
        LBK_NTFS_OPEN_DATA_ATTR_ERR = -999286,

        [Description("Error in NTFS lib: cannot open directory")]
        LBK_NTFS_OPEN_DIR_ERR = -999285,

        [Description("Error in NTFS lib: cannot query file extents")]
        LBK_NTFS_OPEN_FILE_EXTENTS_ERR = -999284,

        [Description("Error in NTFS lib: cannot open attribute raw")]
        LBK_NTFS_OPEN_RAW_ATTR_ERR = -999283,

        [Description("Error in NTFS lib: cannot open root directory")]
        LBK_NTFS_OPEN_ROOT_DIR_ERR = -999282,

        [Description("Error in NTFS lib: cannot open volume")]
        LBK_NTFS_OPEN_VOLUME_ERR = -999281,

        /// <summary>
        /// Parent and source volume opens are again one apart, -999280 and -999279. The generic
        /// NTFS volume open just above takes -999281.
        /// </summary>
        [Description("Error in NTFS lib: cannot open parent volume")]
        LBK_NTFS_OPEN_VOLUME_PARENT_ERR = -999280,

        [Description("Error in NTFS lib: cannot open source volume")]
        LBK_NTFS_OPEN_VOLUME_SOURCE_ERR = -999279,

        [Description("Error in restore: NTFS lib create error")]
        LBK_RESTORE_NTFS_CREATE_ERR = -999278,

        [Description("Error in restore: NTFS lib open volume error")]
        LBK_RESTORE_NTFS_OPEN_VOL_ERR = -999277,

        [Description("Error in restore: NTFS lib volume bitmap error")]
        LBK_RESTORE_NTFS_VOL_BITMAP_ERR = -999276,

        [Description("Error in restore: NTFS lib volume param error")]
        LBK_RESTORE_NTFS_VOL_PARAM_ERR = -999275,

        [Description("Error in NTFS lib: cannot get volume bitmap")]
        LBK_NTFS_VOLUME_BITMAP_GET_ERR = -999274,

        [Description("Error in NTFS lib: unable to get the file name")]
        LBK_NTFS_FILE_GET_NAME_ERR = -999273,

        [Description("Error in NTFS lib: cannot get volume parameters")]
        LBK_NTFS_VOLUME_PARAMETERS_GET_ERR = -999272,

        [Description("Error in NTFS lib: UpdateId failed to compute")]
        LBK_NTFS_UPDATE_ID_ERR = -999271,

        /// <summary>
        /// A new block runs from -999200 to -999172, 29 members covering log files, image data
        /// files, destination writes and parent reads.
        /// </summary>
        [Description("Error in zero file clusters: extent too small")]
        LBK_VOLUME_BITMAP_RESET_TOO_SMALL_EXTENT = -999200,

        [Description("Reverse incremental: unable to get the file size for log file")]
        LBK_REVERSE_LOG_GET_FILE_SIZE_ERROR = -999199,

        [Description("Reverse incremental: unable to open the log file")]
        LBK_REVERSE_LOG_OPEN_FILE_ERROR = -999198,

        [Description("Error: cannot read from the destination")]
        LBK_DESTINATION_READ_ERR = -999197,

        /// <summary>
        /// The five image-data file members from -999196 to -999192 each name one file operation:
        /// open, not found, read, write and create. Each operation therefore maps to its own value.
        /// </summary>
        [Description("Image data: unable to open the file")]
        LBK_IMAGEDATA_OPEN_FILE_ERROR = -999196,

        [Description("Image data: file not found")]
        LBK_IMAGEDATA_FILE_NOT_FOUND_ERROR = -999195,

        [Description("Image data: unable to read from the file")]
        LBK_IMAGEDATA_READ_FILE_ERROR = -999194,

        [Description("Image data: unable to write to the file")]
        LBK_IMAGEDATA_WRITE_FILE_ERROR = -999193,

        [Description("Image data: unable to create the file")]
        LBK_IMAGEDATA_CREATE_FILE_ERROR = -999192,

        [Description("Error in applying registry changes on restored volume")]
        LBK_REGISTRY_CHANGES_ERR = -999191,

        [Description("Error in sync mounted devices")]
        LBK_SYNC_MOUNTED_DEVICES_ERR = -999190,

        [Description("Error: cannot write to the destination")]
        LBK_DESTINATION_WRITE_ERR = -999189,

        [Description("Error in write MBR: cannot write to the destination")]
        LBK_WRITEMBR_DESTINATION_WRITE_ERR = -999188,

        /// <summary>
        /// This member's text covers reading a volume directly. Its value is separate from
        /// LBK_VOLUME_DIRECT_UNSUPPORTED_FS in the first block.
        /// </summary>
        [Description("Error when reading volume directly")]
        LBK_VOLUME_DIRECT_READ_ERROR = -999187,

        [Description("Error in reverse incremental, stage - saving changes, operation - read")]
        LBK_VOL_REV_SAVE_CHANGES_READ_ERR = -999186,

        [Description("Error in reverse incremental, stage - saving changes, operation - write")]
        LBK_VOL_REV_SAVE_CHANGES_WRITE_ERR = -999185,

        [Description("Error initializing volume bitmap")]
        LBK_VOL_BITMAP_INIT_DESTINATION_ERR = -999184,

        [Description("Error: cannot find volume with retries")]
        LBK_CANNOT_FIND_VOLUME_WITH_RETRIES = -999183,

        [Description("Error reading data from parent")]
        LBK_PARENT_READ_ERR = -999182,

        [Description("Error in raw comparer: cannot read parent 1")]
        LBK_UNUSED09 = -999181,

        [Description("Error initializing parent info")]
        LBK_VHD_CANNOT_INIT_PARENT_INFO = -999180,

        [Description("Error opening parent VHD metadata")]
        LBK_UNUSED17 = -999179,

        [Description("Error attaching VHD parent")]
        LBK_UNUSED18 = -999178,

        [Description("Error getting parent handle")]
        LBK_UNUSED19 = -999177,

        [Description("Raw VHDX: open failed")]
        LBK_RAW_VHDX_OPEN_ERROR = -999176,

        /// <summary>
        /// The log file create, write and read members run from -999175 to -999173. Open and size
        /// failures for the same log file live earlier in this block, at -999198 and -999199.
        /// </summary>
        [Description("Reverse incremental: unable to create the log file")]
        LBK_REVERSE_LOG_CREATE_FILE_ERROR = -999175,

        [Description("Reverse incremental: unable to write to the log file")]
        LBK_REVERSE_LOG_WRITE_FILE_ERROR = -999174,

        [Description("Reverse incremental: unable to read from the log file")]
        LBK_REVERSE_LOG_READ_FILE_ERROR = -999173,

        [Description("Error in VHDX CopyOnWrite: unable to fill the previous block")]
        LBK_VHDX_FILL_PREVIOUS_BLOCK_ERR = -999172,

        /// <summary>
        /// A new block runs from -999100 to -999093, 8 members for disk and sector access.
        /// </summary>
        [Description("Error in coalescer: cannot write")]
        LBK_UNUSED24 = -999100,

        [Description("Error: cannot open disk")]
        LBK_GENERIC_DISK_OPEN_ERROR = -999099,

        [Description("Error: cannot write the sector")]
        LBK_WRITE_SECTOR_ERR = -999098,

        [Description("Error: cannot read the sector")]
        LBK_READ_SECTOR_ERR = -999097,

        [Description("Error opening disk to query the size")]
        LBK_GET_DISK_SIZE_CREATE_ERR = -999096,

        [Description("Error in initilizing disk: get handle")]
        LBK_INIT_DISK_GET_HANDLE_ERR = -999095,

        [Description("Error in making disk bootable: cannot open disk")]
        LBK_MAKE_BOOTABLE_DISK_OPEN_ERR = -999094,

        [Description("Error in randomizing disk signature: get handle")]
        LBK_RANDOM_DISK_SIGNATURE_GET_HANDLE_ERR = -999093,

        /// <summary>
        /// A new block runs from -999000 to -998988, 13 members, mostly about files.
        /// </summary>
        [Description("Error in restore: cannot open disk")]
        LBK_RESTORE_DISK_OPEN_ERROR = -999000,

        [Description("Error in the copying of the image data file")]
        LBK_IMAGEDATA_CANNOT_COPY_FILE = -998999,

        [Description("Error in the moving of the image data file")]
        LBK_IMAGEDATA_CANNOT_MOVE_FILE = -998998,

        [Description("Error in copying file")]
        LBK_CANNOT_COPY_FILE = -998997,

        [Description("Error opening file to query extents")]
        LBK_QUERY_EXTENTS_OPEN_ERROR = -998996,

        [Description("Error opening bootstat.dat file")]
        LBK_CLEAR_FLAG_NO_BOOTSTAT = -998995,

        [Description("Error in restore: cannot read MBR")]
        LBK_RESTORE_DISK_READ_MBR_ERROR = -998994,

        [Description("Error in restore: cannot find input image")]
        LBK_RESTORE_NO_INPUT_IMAGE = -998993,

        [Description("Error in restore: read failed")]
        LBK_RESTORE_READ_ERR = -998992,

        /// <summary>
        /// This text is word for word the description of LBK_VHD_STRIP_PARENT_RENAME_ERR at
        /// -998597. Only the value or the member name tells the two apart.
        /// </summary>
        [Description("Error renaming VHD when stripping parent")]
        LBK_FILE_RENAME_ERR = -998991,

        [Description("Error in opening file")]
        LBK_FILE_OPEN_ERROR = -998990,

        [Description("Error in initializing the IO handle")]
        LBK_UNUSED15 = -998989,

        [Description("Error in creation of empty VMD file")]
        LBK_CANNOT_CREATE_EMPTY_VMD_FILE = -998988,

        /// <summary>
        /// A new block runs from -998900 to -998892, 9 members for the verify operations.
        /// </summary>
        [Description("Error in creation of full VMD file")]
        LBK_CANNOT_CREATE_FULL_VMD_FILE = -998900,

        [Description("Error in Verify op: the progress value is invalid")]
        LBK_VERIFY_PROGRESS_VALUE_INVALID = -998899,

        [Description("Error in Verify op: cannot read target")]
        LBK_VERIFY_READ_FILE_TARGET_ERR = -998898,

        [Description("Error in Verify op: cannot verify result")]
        LBK_VERIFY_RESULT_ERR = -998897,

        [Description("Error in Verify op: cannot set source pointer")]
        LBK_VERIFY_SETPTR_SOURCE_ERR = -998896,

        [Description("Error in Verify op: cannot set target pointer")]
        LBK_VERIFY_SETPTR_TARGET_ERR = -998895,

        [Description("Error in Verify Same Clusters op: cannot verify result")]
        LBK_VERIFY_SAME_CLUSTERS_RESULT_ERR = -998894,

        [Description("Error in Verify INDEX op: cannot verify result")]
        LBK_VERIFY_INDEX_RESULT_ERR = -998893,

        [Description("Error in Verify BITMAP EXTENTS op: cannot verify result")]
        LBK_VERIFY_BITMAP_EXTENTS_RESULT_ERR = -998892,

        /// <summary>
        /// A new block runs from -998800 to -998787, 14 members. The verify-source read error opens
        /// it, and the rest cover source disk and volume access.
        /// </summary>
        [Description("Error in Verify op: cannot read source")]
        LBK_VERIFY_READ_FILE_SOURCE_ERR = -998800,

        [Description("The disk layout is invalid. The partition ends beyond the disk. The shrink is required.")]
        LBK_SOURCE_DISK_INVALID_LAYOUT_ERR = -998799,

        [Description("Error getting disk layout")]
        LBK_GET_SOURCE_DISK_LAYOUT_ERR = -998798,

        [Description("Error getting disk size")]
        LBK_GET_SOURCE_DISK_SIZE_ERR = -998797,

        /// <summary>
        /// This text matches LBK_GET_VOLUME_INFO_ERR at -999596. Match on the value when the source
        /// of the failure matters.
        /// </summary>
        [Description("Error getting volume info")]
        LBK_GET_SOURCE_VOL_INFO_ERR = -998796,

        [Description("Error initializing source volume handle")]
        LBK_SOURCE_VOLUME_HANDLE_INIT_ERR = -998795,

        [Description("Error: get disk handle")]
        LBK_SOURCE_DISK_GET_HANDLE_ERR = -998794,

        /// <summary>
        /// This text matches LBK_VOL_BITMAP_INIT_DESTINATION_ERR at -999184. The same point
        /// applies: the description is not a unique key.
        /// </summary>
        [Description("Error initializing volume bitmap")]
        LBK_UNUSED10 = -998793,

        [Description("Error opening source volume")]
        LBK_SOURCE_VOLUME_OPEN_ERR = -998792,

        [Description("Error reading data")]
        LBK_GENERIC_IO_READ_ERR = -998791,

        [Description("Error in copying data: volume handle wrong")]
        LBK_UNUSED11 = -998790,

        [Description("Error in copying: read 2 failed")]
        LBK_UNUSED07 = -998789,

        [Description("Error in raw comparer: cannot read parent")]
        LBK_UNUSED20 = -998788,

        [Description("Error reading data from volume (source)")]
        LBK_SOURCE_READ_ERR = -998787,

        /// <summary>
        /// A new block runs from -998700 to -998684, 17 members. All except the first are described
        /// as VDS operations.
        /// </summary>
        [Description("Error opening volume to get disk info")]
        LBK_UNUSED01 = -998700,

        [Description("Unable to bring the disk online with VDS")]
        LBK_VDS_DISK_BRING_ONLINE_ERR = -998699,

        [Description("Error getting disk properties with VDS")]
        LBK_VDS_DISK_PROPERTIES_ERR = -998698,

        [Description("Error getting disk interface with VDS")]
        LBK_VDS_DISK_INTERFACE_ERR = -998697,

        [Description("Error in VDS helper")]
        LBK_VDS_HELPER_ERR = -998696,

        [Description("Error getting partition file system properties with VDS")]
        LBK_VDS_GET_PARTITION_FILE_SYSTEM_PROPS_ERR = -998695,

        [Description("Error getting disk partition interface with VDS")]
        LBK_VDS_GET_DISK_PARTITION_INTERFACE_ERR = -998694,

        [Description("Error mounting volume with VDS")]
        LBK_VDS_CREATE_VOLUME_MOUNT_ERR = -998693,

        [Description("Error in finding volume offset on the disk with VDS")]
        LBK_VDS_CANNOT_FIND_VOLUME_OFFSET_ERR = -998692,

        [Description("Error getting disk ID when creating volume with VDS")]
        LBK_VDS_CREATE_VOLUME_DISK_ID_ERR = -998691,

        [Description("Error getting disk properties when creating volume with VDS")]
        LBK_VDS_CREATE_VOLUME_DISK_PROP_ERR = -998690,

        [Description("Error generating partition when creating volume with VDS")]
        LBK_VDS_CREATE_VOLUME_PARTITION_ERR = -998689,

        [Description("Error formatting volume with VDS")]
        LBK_VDS_CREATE_VOLUME_FORMAT_ERR = -998688,

        [Description("Error waiting for formatting to complete with VDS")]
        LBK_VDS_CREATE_VOLUME_FORMAT_WAIT_ERR = -998687,

        [Description("Error getting volume object when creating volume with VDS")]
        LBK_VDS_CREATE_VOLUME_GET_VOLUME_OBJECT_ERR = -998686,

        [Description("Error querying extents when creating volume with VDS")]
        LBK_VDS_CREATE_VOLUME_QUERY_EXTENTS_ERR = -998685,

        [Description("VDS Error while formatting the volume.")]
        LBK_VDS_FORMAT_VOLUME_ERR = -998684,

        /// <summary>
        /// A new block runs from -998600 to -998579, 22 members for VHD attach, create, metadata,
        /// merge and handle-close steps.
        /// </summary>
        [Description("Error adding access path to volume with VDS")]
        LBK_VDS_CREATE_VOLUME_ADD_ACCESS_PATH_ERR = -998600,

        [Description("Error attaching VHD. Disk is read-only.")]
        LBK_VHD_ATTACH_READONLY_ERROR = -998599,

        [Description("Error attaching VHD. Disk is offline.")]
        LBK_VHD_ATTACH_OFFLINE_ERROR = -998598,

        [Description("Error renaming VHD when stripping parent")]
        LBK_VHD_STRIP_PARENT_RENAME_ERR = -998597,

        [Description("Error opening attached volume")]
        LBK_ATTACHED_VOLUME_HANDLE_ERR = -998596,

        [Description("Error attaching VHD")]
        LBK_VHD_ATTACH_ERROR = -998595,

        [Description("Error reading parent VHD path")]
        LBK_VHD_CANNOT_GET_PARENT_PATH = -998594,

        [Description("Error in creating VHD disk")]
        LBK_VHD_CREATE_ERROR = -998593,

        [Description("Error detaching VHD")]
        LBK_VHD_DETACH_ERR = -998592,

        [Description("Error reading VHD information")]
        LBK_VHD_GET_INFO_ERR = -998591,

        [Description("Error in reading VHD metadata")]
        LBK_VHD_GET_METADATA_ERR = -998590,

        /// <summary>
        /// This member's text begins with "Warning", yet its value is negative like the errors
        /// around it. Any split between warnings and errors has to name this member explicitly,
        /// because neither its sign nor its block marks it as a warning.
        /// </summary>
        [Description("Warning: VHD parent path is not resolved")]
        LBK_VHD_PARENT_IS_NOT_RESOLVED_WARNING = -998589,

        [Description("Error reading VHD physical path")]
        LBK_VHD_GET_PATH_ERR = -998588,

        [Description("Error in opening VHD")]
        LBK_VHD_OPEN_ERROR = -998587,

        [Description("Error setting VHD information")]
        LBK_VHD_SET_INFO_ERR = -998586,

        [Description("Error merging VHD")]
        LBK_VHD_MERGE_ERR = -998585,

        [Description("Error VHD is not a child")]
        LBK_VHD_NO_PARENT = -998584,

        [Description("Error unable to get VHD parent")]
        LBK_VHD_GET_PARENT_ERR = -998583,

        /// <summary>
        /// The three close-handle members from -998582 to -998580 tie the failure to the step being
        /// run: create, cleanup and strip parent.
        /// </summary>
        [Description("Error in creating VHD disk. Unable to close the handle.")]
        LBK_VHD_CREATE_CLOSEHANDLE_ERROR = -998582,

        [Description("Error in VHD cleanup. Unable to close the handle.")]
        LBK_VHD_CLEANUP_CLOSEHANDLE_ERROR = -998581,

        [Description("Error in stripping parent. Unable to close the handle.")]
        LBK_VHD_STRIP_PARENT_CLOSEHANDLE_ERROR = -998580,

        [Description("Unable to get the disk operation progress")]
        LBK_VHD_DISK_OPERATION_PROGRESS_ERROR = -998579,

        /// <summary>
        /// A new block runs from -998500 to -998473, 28 members, all described as VSS steps.
        /// </summary>
        [Description("Error in setting VHD metadata")]
        LBK_VHD_SET_METADATA_ERR = -998500,

        [Description("Error deleting VSS snapshot set")]
        LBK_VSS_DEL_SNAP_SET_ERROR = -998499,

        [Description("Cannot create VSS backup components")]
        LBK_VSS_CREATE_BKP_ERROR = -998498,

        [Description("Cannot initialize VSS for backup")]
        LBK_VSS_INIT_FOR_BKP_ERROR = -998497,

        [Description("Cannot set VSS backup context")]
        LBK_VSS_SET_CONTEXT_BKP_ERROR = -998496,

        [Description("Cannot set VSS backup state")]
        LBK_VSS_SET_BKP_STATE_ERROR = -998495,

        [Description("Cannot gather VSS writer metadata")]
        LBK_VSS_GATHER_WRITER_METADATA_ERROR = -998494,

        /// <summary>
        /// Several VSS steps here have their own wait member right after them, one value higher.
        /// For example, gather metadata is -998494 and its wait is -998493, and prepare is -998490
        /// with its wait at -998489.
        /// </summary>
        [Description("Error waiting of VSS metadata gather")]
        LBK_VSS_GATHER_WRITER_METADATA_WAIT_ERROR = -998493,

        [Description("Error in starting VSS snapshot set")]
        LBK_VSS_START_SNAPSHOT_SET_ERROR = -998492,

        [Description("Error in adding VSS snapshot to set")]
        LBK_VSS_ADD_TO_SNAPSHOT_SET_ERROR = -998491,

        [Description("Error preparing VSS for backup")]
        LBK_VSS_PREPARE_FOR_BKP_ERROR = -998490,

        [Description("Error waiting for VSS backup prepare")]
        LBK_VSS_PREPARE_FOR_BKP_WAIT_ERROR = -998489,

        [Description("Error in VSS DoSnapshotSet")]
        LBK_VSS_DO_SNAPSHOT_SET_ERROR = -998488,

        [Description("Error in Wait for DoSnapshotSet")]
        LBK_VSS_DO_SNAPSHOT_SET_WAIT_ERROR = -998487,

        [Description("Error in VSS GetSnapshotProps")]
        LBK_VSS_GET_SNAPSHOT_PROPS_ERROR = -998486,

        [Description("Error: VSS backup components is NULL")]
        LBK_VSS_BKP_COMP_NULL = -998485,

        [Description("Error deleting VSS snapshot")]
        LBK_VSS_DEL_SNAP_ERROR = -998484,

        [Description("Error in reading VSS props")]
        LBK_VSS_PROP_ERR = -998483,

        [Description("Error in executing VSS search query")]
        LBK_VSS_SEARCH_QUERY_ERR = -998482,

        [Description("Error searching VSS snapshot")]
        LBK_VSS_SNAPSHOT_NOT_FOUND = -998481,

        [Description("Error in VSS: cannot get writer metadata count")]
        LBK_VSS_GET_WRITER_METADATA_CNT_ERR = -998480,

        [Description("Error in VSS: cannot get writer metadata")]
        LBK_VSS_GET_WRITER_METADATA_ERR = -998479,

        [Description("Error in VSS: cannot get metadata identity")]
        LBK_VSS_GET_METADATA_GET_IDENTITY_ERR = -998478,

        [Description("Error in VSS: cannot get metadata file count")]
        LBK_VSS_GET_METADATA_GET_FILE_COUNTS_ERR = -998477,

        [Description("Error in VSS: cannot get metadata component")]
        LBK_VSS_GET_METADATA_GET_COMPONENT_ERR = -998476,

        [Description("Error in VSS: cannot get metadata component info")]
        LBK_VSS_GET_METADATA_GET_COMPONENT_INFO_ERR = -998475,

        [Description("Error in VSS: cannot add component")]
        LBK_VSS_ADD_COMPONENT_ERR = -998474,

        [Description("Error in VSS: cannot get required volumes")]
        LBK_VSS_UPDATE_REQ_VOLUMES_ERR = -998473,

        /// <summary>
        /// This block has a single member at -998400. The next block starts at -998300.
        /// </summary>
        [Description("Error looking up VSS snapshot: ID not found")]
        LBK_VSS_SNAPSHOT_ID_NOT_FOUND = -998400,

        /// <summary>
        /// A new block runs from -998300 to -998296, 5 members for directory creation and file
        /// deletion.
        /// </summary>
        [Description("Error in backup: cannot create output directory")]
        LBK_CANNOT_CREATE_OUTPUT_DIR = -998300,

        [Description("Error deleting file")]
        LBK_GENERIC_CANNOT_DELETE_FILE = -998299,

        [Description("Error deleting image data file")]
        LBK_IMAGEDATA_DELETE_ERR = -998298,

        [Description("Error deleting VHD when stripping parent")]
        LBK_VHD_STRIP_PARENT_DELETE_ERR = -998297,

        [Description("Error deleting differencing VHD")]
        LBK_CANNOT_DELETE_DIFFERENCING_IMAGE = -998296,

        /// <summary>
        /// A new block runs from -998200 to -998197, 4 members for output images and target disk
        /// fit.
        /// </summary>
        [Description("Error deleting existing output VHD image")]
        LBK_CANNOT_DELETE_EXISTING_OUTPUT_IMAGE = -998200,

        [Description("The size of target disk is less than the size of updated restored layout.")]
        LBK_CANNOT_REMOVE_OR_MOVE_PARTITIONS_FROM_LAYOUT_TO_FIT_REQUIRED_SIZE = -998199,

        [Description("Incompatible disk selected. The target disk is 4Kn and the source volume is 512 or 512e.")]
        LBK_CANNOT_USE_THE_DISK_BECAUSE_OF_4Kn_SECTOR_SIZE = -998198,

        [Description("Incompatible disk selected (sector size unsupported)")]
        LBK_CANNOT_USE_THE_DISK_BECAUSE_OF_SECTOR_SIZE = -998197,

        /// <summary>
        /// From here to the end, each block has one member, at -998100, -998000, -997900, -997800,
        /// -997700 and -997600.
        /// </summary>
        [Description("The size of target disk is less than the size of restored layout")]
        LBK_CANNOT_USE_THE_DISK_BECAUSE_OF_LAYOUT_SIZE = -998100,

        [Description("There is not enough space on the destination disk")]
        LBK_DESTINATION_DISKFULL = -998000,

        /// <summary>
        /// This member and the next two have general texts (access denied, object not found,
        /// network path). They are not tied to any one operation the way most earlier members are.
        /// </summary>
        [Description("Access is denied")]
        LBK_ACCESS_DENIED = -997900,

        [Description("The system cannot find the file or path specified")]
        LBK_OBJECT_NOT_FOUND = -997800,

        [Description("The network path was not found or unexpected network error occurred")]
        LBK_NETWORK_PATH_NOT_FOUND = -997700,

        /// <summary>
        /// This is the highest value and the last member. Enum.GetValues orders by the unsigned bit
        /// pattern, so it lists 0, 1223 and then -1000000 up to this member, which matches the
        /// order in this file. A member added after this one needs a comma after -997600, and a
        /// value above it keeps that order.
        /// </summary>
        [Description("The starting offset for source volume is not aligned to 4K for the disk with 4K physical sector size.")]
        LBK_UNUSED25 = -997600
    }
}
