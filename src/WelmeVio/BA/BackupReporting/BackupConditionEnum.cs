using System;

namespace WelmeVio.BA.BackupReporting
{
    using WelmeVio.Globalization;
    using WelmeVio.Settings;

    /// <summary>
    /// Backup conditions and status codes.
    /// </summary>
    [LocalizedSetting, SettingContext("Error messages that appear in the report after encountering a problem running a job", "MC_tm_rep_rep.jpg")]
    public enum BackupConditionEnum
    {
        #region -----         EXECUTOR WARNINGS AND ERRORS        -----

        [Description("Unhandled exception in the Backup Executor")]
        UNHANDLED_EXCEPTION_EXECUTOR = 1,

        [Description("The Backup terminated unexpectedly or computer rebooted")]
        EXECUTOR_TERMINATED_UNEXPECTEDLY = 2,

        [Description("The Backup was interrupted by computer reboot")]
        EXECUTOR_TERMINATED_BY_OS_EVENT = 3,

        [Description("The Backup was interrupted by operating system crash")]
        EXECUTOR_TERMINATED_BY_OS_CRASH = 4,

        [Description("The Backup terminated unexpectedly")]
        EXECUTOR_PROCESS_TERMINATED = 5,

        [Description("PrineRex could not run the backup because the PrineRex service or the computer was not running")]
        EXECUTER_MISSED = 6,

        /// <summary>
        /// An error occurred running a command or script
        /// </summary>
        [Description("An error occurred when running the script")]
        SCRIPTING_FAIL = 10,

        [Description("An error occurred while disconnecting a network resource")]
        NETWORK_DISCONNECT_FAILED = 11,

        [Description("PrineRex cannot write to it's own temp directory, probably due to a permissions issue with the Backup User Identity")]
        EXECUTOR_CANNOT_WRITE_TO_TEMP = 12,

        [Description("An error occurred while connecting a network resource")]
        NETWORK_CONNECT_FAILED = 13,

        [Description("No valid selections are available for backup")]
        NO_VALID_SELECTIONS_TO_BACKUP = 20,

        [Description("No valid selections are defined for this backup job")]
        NO_VALID_SELECTIONS_FOR_JOB = 21,

        [Description("Invalid configuration - unable to read the password from config. Try to reset the password by editing the job configuration.")]
        NO_VALID_PASSWORD_CONFIGURATION_FOR_JOB = 22,

        [Description("Backup encryption may be inconsistent for this location. Please contact support for assistance")]
        ENCRYPTION_SETTINGS_REMOVED_FOR_JOB = 23,

        [Description("The user cancelled the backup")]
        USER_CANCELLED_BACKUP = 25,

        [Description("Queued job was cancelled")]
        USER_CANCELLED_QUEUED_JOB = 26,

        [Description("An operation was taking longer than expected")]
        OPERATION_UNRESPONSIVE = 29,

        [Description("An unknown error occurred trying to start the backup job")]
        EXECUTOR_HELPER_GENERIC = 30,

        [Description("This backup job requires UAC support which is not available on Operating Systems prior to Vista and Server 2008")]
        EXECUTOR_HELPER_UAC_NOT_SUPPORTED = 31,

        [Description("This backup job requires a Backup User Identity that can obtain elevated privileges under UAC, ie. an administrator account")]
        EXECUTOR_HELPER_CANNOT_ELEVATE_USER = 32,

        [Description("Could not log on the Backup User - check user name and password")]
        EXECUTOR_HELPER_CANNOT_LOGON_USER = 33,

        [Description("A hang was detected in the backup job and it was terminated.  Please run the backup again.")]
        EXECUTOR_PROCESS_HANG = 34,

        [Description("The new implementation of BMR volumes retrieval failed. It is not an issue as the engine has used the old implementation. However it would be good to provide diags to the Support for further research.")]
        GET_BMR_VOLUMES_NEW_IMPLEMENATION_FAILED = 35,

        #endregion -----         EXECUTOR WARNINGS AND ERRORS        -----

        #region ----- NETWORK USER RIGHTS ERRORS and WARNINGS Block -----

        // Always add the new messages at the end of the block for the sake of backwards compatibility.

        [Description("Backup user problem - Incorrect password/username/domain")]
        DESKTOP_RIGHTS_INVALID_UPD = 35,

        [Description("Backup user problem - Invalid logon hours")]
        DESKTOP_RIGHTS_INVALID_LOGON_HOURS = 36,

        [Description("Backup user problem - Password expired")]
        DESKTOP_RIGHTS_PASSWORD_EXPIRED = 37,

        [Description("Backup user problem - Account disabled")]
        DESKTOP_RIGHTS_ACCOUNT_DISABLED = 38,

        [Description("Backup user problem - No network logon in Group Policy")]
        DESKTOP_RIGHTS_NO_NETWORK_LOGON_IN_GROUP_POLICY = 39,

        [Description("Backup user problem - User must change password at next logon")]
        DESKTOP_RIGHTS_USER_MUST_CHANGE_PASSWORD = 40,

        [Description("Backup user problem - Cannot logon locally")]
        DESKTOP_RIGHTS_DENY_LOGON_LOCALLY = 41,

        [Description("Backup user problem - Unable to start backup")]
        DESKTOP_RIGHTS_GENERIC = 49,

        #endregion ----- NETWORK USER RIGHTS ERRORS and WARNINGS Block -----

        #region ----- Account/ User Licences related issues -----

        [LicenceNotActiveDescription]
        LICENSE_MISSING_BASE = 50,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_NTBACKUP_ENGINE = 51,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_EXMERGE_ENGINE = 52,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_MSSQL_ENGINE = 53,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_OPEN_FILES = 54,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_WINIMAGE_ENGINE = 55,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_FILECOPY_ENGINE = 56,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_RSYNC_ENGINE = 57,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_ZIP_ENGINE = 58,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_ZIP_TO_TAPE_DESTINATION = 59,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_HYPERV_GRANULAR_RESTORE = 60,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_NTBACKUP_ENGINE = 61,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_EXMERGE_ENGINE = 62,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_MSSQL_ENGINE = 63,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_OPEN_FILES = 64,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_WINIMAGE_ENGINE = 65,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_FILECOPY_ENGINE = 66,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_RSYNC_ENGINE = 67,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_ZIP_ENGINE = 68,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_ZIP_TO_TAPE_DESTINATION = 69,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_HYPERV_GRANULAR_RESTORE = 70,

        //This constant is supposed to be returned/logged only in the trial version
        LICENSE_TRIAL_NTBACKUP_ENGINE = 71,

        LICENSE_TRIAL_EXMERGE_ENGINE = 72,

        LICENSE_TRIAL_MSSQL_ENGINE = 73,

        LICENSE_TRIAL_WINIMAGE_ENGINE = 74,

        LICENSE_TRIAL_FILECOPY_ENGINE = 75,

        LICENSE_TRIAL_RSYNC_ENGINE = 76,

        LICENSE_TRIAL_ZIP_ENGINE = 77,

        LICENSE_TRIAL_ZIP_TO_TAPE_DESTINATION = 78,

        LICENSE_TRIAL_CLOUD_ENGINE = 79,

        //Starting here - the index is offset by 10.
        LICENSE_TRIAL_NTBACKUP_ENGINE_DESKTOP = 81,

        LICENSE_TRIAL_EXMERGE_ENGINE_DESKTOP = 82,

        LICENSE_TRIAL_MSSQL_ENGINE_DESKTOP = 83,

        LICENSE_TRIAL_WINIMAGE_ENGINE_DESKTOP = 84,

        LICENSE_TRIAL_FILECOPY_ENGINE_DESKTOP = 85,

        LICENSE_TRIAL_RSYNC_ENGINE_DESKTOP = 86,

        LICENSE_TRIAL_ZIP_ENGINE_DESKTOP = 87,

        LICENSE_TRIAL_ZIP_TO_TAPE_DESTINATION_DESKTOP = 88,

        LICENSE_TRIAL_CLOUD_ENGINE_DESKTOP = 89,


        [LicenceNotActiveDescription]
        LICENSE_MISSING_CLOUD_ENGINE = 90,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_CLOUD_ENGINE = 91,

        [Description("Backup verification has failed because the required licence is not active.")]
        LICENSE_MISSING_BACKUP_VERIFICATION_ENGINE = 92,

        [Description("Backup verification has failed because the required license is not available for this product.")]
        LICENSE_NOT_AVAILABLE_BACKUP_VERIFICATION_ENGINE = 93,

        LICENSE_TRIAL_BACKUP_VERIFICATION_ENGINE = 94,

        LICENSE_TRIAL_BACKUP_VERIFICATION_ENGINE_DESKTOP = 95,

        #endregion ----- Account/ User Licences related issues -----

        #region ----- Subscription On Business and Workstation Auto Updater issues -----

        [Description("BAaaS failed a subscription verification")]
        LICENSE_MSP_VERIFICATION_MISSED = 98,

        [Description("This beta version of PrineRex has expired. Please upgrade to the full release.")]
        BETA_VERSION_EXPIRED = 99,

        #endregion ----- Subscription On Business and Workstation Auto Updater issues -----

        #region ----- TASK SPECIFIC ENGINE ERRORS AND WARNINGS---------

        UNHANDLED_EXCEPTION_NTBACKUP_ENGINE = 100,

        [Description("Unhandled exception in the Windows Imaging Engine")]
        UNHANDLED_EXCEPTION_WINIMAGE_ENGINE = 101,

        [Description("Unhandled exception in the ZIP Engine")]
        UNHANDLED_EXCEPTION_ZIP_ENGINE = 102,

        [Description("Unhandled exception in the File Copy Engine")]
        UNHANDLED_EXCEPTION_FILE_COPY_ENGINE = 103,

        [Description("Unhandled exception in the SQL Engine")]
        UNHANDLED_EXCEPTION_SQL_ENGINE = 104,

        UNHANDLED_EXCEPTION_EXCHANGE_ENGINE = 105,

        [Description("Unhandled exception in the Rsync Engine")]
        UNHANDLED_EXCEPTION_RSYNC_ENGINE = 106,

        [Description("Unhandled exception in the Next Gen Engine")]
        UNHANDLED_EXCEPTION_LAZARUS_ENGINE = 108,

        [Description("Unhandled exception in the Cloud City Engine")]
        UNHANDLED_EXCEPTION_CLOUD_CITY_ENGINE = 109,

        [Description("Unhandled exception in the Backup Verification Engine")]
        UNHANDLED_EXCEPTION_BACKUP_VERIFICATION_ENGINE = 110,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_NEWIMAGING_ENGINE = 150,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_NEWIMAGING_ENGINE = 151,

        LICENSE_TRIAL_NEWIMAGING_ENGINE = 152,

        LICENSE_TRIAL_NEWIMAGING_ENGINE_DESKTOP = 153,

        [LicenceNotActiveDescription]
        LICENSE_MISSING_VSS_APPLICATION_BACKUP = 154,

        [LicenseNotAvailableInProductDescription]
        LICENSE_NOT_AVAILABLE_VSS_APPLICATION_BACKUP = 155,

        LICENSE_TRIAL_VSS_APPLICATION_BACKUP = 156,

        LICENSE_TRIAL_VSS_APPLICATION_BACKUP_DESKTOP = 157,

        #endregion ---------------------------------------------

        #region ----- FILE SYSTEM ERRORS AND WARNINGS -----

        //File System Issues 200-350
        [Description("The backup file is locked by another process")]
        BACKUP_FILE_LOCKED = 200,

        [Description("Access was denied when writing to the backup file (check file system permissions)")]
        BACKUP_FILE_ACCESS_DENIED = 201,

        [Description("Could not create backup file")]
        BACKUP_FILE_COULD_NOT_CREATE = 202,

        [Description("Backup file path was not specified correctly - check destination and local cache setup")]
        BACKUP_FILE_NOT_SPECIFIED_CORRECTLY = 203,

        [Description("Copy file target was not specified correctly - check destination and local cache setup")]
        COPY_FILE_NOT_SPECIFIED_CORRECTLY = 204,

        [Description("Backup directory does not exist - check setup")]
        BACKUP_DIRECTORY_DOES_NOT_EXIST = 205,

        [Description("Local cache device was not detected. PrineRex will try to back up to the primary destination only.")]
        LOCAL_FILE_CHECK_FAILED = 206,

        [Description("The destination volume is marked as dirty. It cannot be used for backup before it is checked by chkdsk.")]
        VOLUME_DIRTY_FLAG_IS_SET = 207,

        [Description("Cannot check media due to a Windows system error")]
        CANNOT_CHECK_MEDIA_DUE_TO_SYSTEM_ERROR = 208,

        #endregion ----- FILE SYSTEM ERRORS AND WARNINGS -----

        #region ----- TAPE DRIVE ERRORS AND WARNINGS -----

        // Tape Drive Issues 210-223

        [Description("Cannot find tape drive - ensure it is installed")]
        TAPE_CANNOT_FIND_DRIVE = 210,

        [Description("No tape in the tape drive")]
        TAPE_NO_TAPE_IN_DRIVE = 211,

        [Description("The wrong tape is inserted")]
        TAPE_WRONG_TAPE = 212,

        [Description("A new or unrecognized tape is inserted")]
        TAPE_UNRECOGNIZED_TAPE = 213,

        [Description("Cannot retension tape - please ensure that your tape drive supports retensioning")]
        TAPE_CANNOT_RETENSION = 218,

        [Description("Cannot restart RSM")]
        TAPE_CANNOT_RESTART_RSM = 219,

        [Description("Cannot find QuikStor drive - ensure it is installed")]
        QUIKSTOR_CANNOT_FIND_DRIVE = 225,

        [Description("No cartridge is in the QuikStor drive")]
        QUIKSTOR_NO_DISK_IN_DRIVE = 226,

        [Description("The wrong QuikStor cartridge is inserted")]
        QUIKSTOR_WRONG_DISK = 227,

        [Description("A new or unrecognized Quikstor cartridge is inserted")]
        QUIKSTOR_UNRECOGNIZED_DISK = 228,

        [Description("Cannot create directory on Quikstor cartridge")]
        QUIKSTOR_CANNOT_CREATE_DIRECTORY = 229,

        // External Hard Drives 233-248

        [Description("Cannot find external hard drive - ensure it is connected")]
        EXT_HARD_DRIVE_CANNOT_FIND_EXT_HARD_DRIVE = 235,

        [Description("The external hard disk drive letter has been reassigned so the backup will work")]
        EXT_HARD_DRIVE_REASSIGN_DRIVE_LETTER = 236,

        [Description("The wrong external hard disk is connected")]
        EXT_HARD_DRIVE_WRONG_DISK = 237,

        [Description("A new or unrecognized external hard disk is connected")]
        EXT_HARD_DRIVE_UNRECOGNIZED_DISK = 238,

        [Description("Destination check failed. Backup to local cache only")]
        EXT_HARD_DRIVE_BACKUP_TO_LOCAL_CACHE_ONLY = 239,

        #endregion ----- TAPE DRIVE ERRORS AND WARNINGS -----

        #region ----- NETWORK ERRORS AND WARNINGS -----

        [Description("Cannot connect to your NAS (Network attached storage)")]
        NAS_CANNOT_AUTHENTICATE = 260,

        [Description("The drive or local directory does not exist")]
        LOCAL_DIR_DOES_NOT_EXIST = 265,

        [Description("Cannot create backup directory")]
        LOCAL_DIR_CANNOT_CREATE_DIRECTORY = 266,

        #endregion ----- NETWORK ERRORS AND WARNINGS -----

        #region ----- MEDIA USAGE ERRORS AND WARNINGS -----

        [Description("The backup media is almost full.")]
        MEDIA_USAGE_ALMOST_FULL = 295,

        [Description("Cannot compile media usage report.")]
        MEDIA_USAGE_CANNOT_COMPILE = 296,

        [Description("Timeout compiling media usage report.")]
        MEDIA_USAGE_TIMEOUT = 297,

        #endregion ----- MEDIA USAGE ERRORS AND WARNINGS -----

        #region ----- VSS Exchange BS ERRORS AND WARNINGS -----

        // Exchange Mailbox Backup Issues 300-322
        [Description("The Exchange Mailbox Export Directory does not exist")]
        EXCHANGE_MAILBOX_DIRECTORY_DOES_NOT_EXIST = 300,

        #endregion ----- VSS Exchange BS ERRORS AND WARNINGS -----

        #region ---- VSS ERRORS AND WARNINGS -----

        // SQL Backup Issues 305-319

        [Description("The SQL Backup Directory does not exist")]
        SQL_BACKUP_DIRECTORY_DOES_NOT_EXIST = 305,

        [Description("Unable to share the SQL Backup Directory to allow network access")]
        SQL_BACKUP_DIRECTORY_CANNOT_SHARE = 306,

        [Description("The SharePoint Directory does not exist")]
        SHAREPOINT_DIRECTORY_DOES_NOT_EXIST = 308,

        // Removable Engineering Volumes 310-319

        [Description("Cannot automatically share REV drive")]
        REV_CANNOT_CREATE_SHARE = 310,

        [Description("The backup destination needs to be NTFS/REFS formatted")]
        NOT_NTFS_OR_REFS_DESTINATION = 311,

        #endregion ----- VSS ERRORS AND WARNINGS -----

        #region ----- SPECIFIC INFRASTRUCTURE ERRORS AND WARNINGS -----

        // General Tape Drive Issues 390-399

        [Description("Error communicating with RSM")]
        RSM_ERROR = 390,

        [Description("The tape drive has been disabled - possible conflict with other backup software")]
        RSM_BLOCKED = 391,

        [Description("The backup job cannot write to the destination because it uses a sparse file system")]
        SPARSE_FILE_NOT_SUPPORTED_2012R2 = 392,

        [Description("The backup job cannot write to the destination because it uses a sparse file system")]
        SPARSE_FILE_NOT_SUPPORTED_WIN10 = 393,

        [Description("The operation has timed out")]
        OPERATION_TIMEOUT = 394,

        [Description("The destination check is not supported. Please contact PrineRex Support.")]
        DESTINATION_CHECK_IS_NOT_SUPPORTED = 395,

        [Description("The destination check result is unexpected. Please contact PrineRex Support.")]
        DESTINATION_CHECK_RESULT_IS_UNEXPECTED = 396,

        [Description("The destination check failed")]
        DestinationCheckFailed = 397,

        [Description("Cannot access the backup destination")]
        BackupDestinationNotAccessible = 398,
        #endregion ----- SPECIFIC INFRASTRUCTURE ERRORS AND WARNINGS -----

        #region ----- FILE REPLICATION ERROR DETAIL MESSAGES -----

        [Description("Unable to copy the backup file")]
        REPLICATE_FILE_COPY_ERROR = 400,

        #endregion ----- FILE REPLICATION ERROR DETAIL MESSAGES -----

        #region ----- FTP ERROR DETAILS  -----

        [Description("Unable to connect to FTP server")]
        FTP_UNABLE_TO_CONNECT = 430,

        [Description("Unable to log in to FTP server")]
        FTP_UNABLE_TO_LOGIN = 431,

        [Description("Unable to change to backup directory on FTP server")]
        FTP_UNABLE_TO_CHDIR = 432,

        [Description("Unable to create the backup directory on FTP server")]
        FTP_UNABLE_TO_MKDIR = 433,

        [Description("Unable to transfer file to FTP server")]
        FTP_UNABLE_TO_TRANSFER = 434,

        #endregion ----- FTP ERROR DETAILS  -----

        #region ----- BSM ERROR DETAILS -----

        [Description("The PrineRex Snapshot Manager was not installed, or incorrectly installed")]
        BSM_NOT_INSTALLED = 600,

        [Description("A reboot is required after installing the PrineRex Snapshot Manager")]
        BSM_REBOOT_REQUIRED = 601,

        [Description("Access has been denied accessing the drive")]
        BSM_ACCESS_DENIED = 602,

        [Description("A snapshot could not be created due to high disk activity")]
        BSM_TIMEOUT = 603,

        [Description("A general error occurred")]
        BSM_GENERAL_ERROR = 604,

        #endregion ----- BSM ERROR DETAILS -----

        #region ----- VSS ERROR DETAILS -----

        [Description("VSS is not available. You must have Windows XP or later.")]
        VSS_NOT_AVAILABLE = 610,

        [Description("Volume Shadow Copy service is disabled.")]
        VSS_DISABLED = 611,

        [Description("Volume Shadow Copy for one or more volumes was deleted during backup.")]
        VSS_SNAPSHOT_DELETED_BY_VSS = 612,

        [Description("Insufficient space to create or grow Shadow Copy Storage Area.")]
        VSS_INSUFFICIENT_SPACE = 613,

        [Description("An error occurred while finalizing the VSS")]
        VSS_UNABLE_TO_FINALIZE_ERROR = 614,

        [Description("Volume Shadow Copy related services are in inconsistent state.")]
        VSS_RELATED_SERVICES_INCONSISTENT_STATE = 615,

        [Description("Selected VSS writer is not responding")]
        VSS_SELECTED_WRITER_UNRESPONSIVE = 616,

        [Description("Could not collect Volume Shadow Copy writer metadata; the VSS writer infrastructure is unavailable or unresponsive. Restart the VSS-related services or reboot, then retry the backup.")]
        VSS_WRITER_METADATA_QUERY_FAILED = 617,

        [Description("The snapshot failed because Windows servicing is pending a reboot. Reboot the server to clear the pending servicing state, then retry the backup.")]
        VSS_PENDING_REBOOT_SNAPSHOT_FAILURE = 618,

        #endregion ----- VSS ERROR DETAILS -----

        #region ----- SEVEN ZIP ERROR DETAILS -----

        [Description("7zip is not installed properly.")]
        SEVEN_ZIP_NOT_INSTALLED = 620,

        [Description("7zip was called improperly.")]
        SEVEN_ZIP_COMMAND_LINE = 621,

        [Description("7zip out of memory.")]
        SEVEN_ZIP_OUT_OF_MEMORY = 622,

        [Description("7zip encountered errors.")]
        SEVEN_ZIP_FATAL = 623,

        [Description("7zip was cancelled.")]
        SEVEN_ZIP_CANCELLED = 624,

        #endregion ----- SEVEN ZIP ERROR DETAILS -----

        #region ----- ZIP64 ERROR DETAILS -----

        [Description("Error while zipping backup file.")]
        ZIP64_ERROR_GENERAL = 625,

        [Description("The compress-file working directory does not exist and cannot be created.")]
        ZIP64_ERROR_WORKING_DIRECTORY_MISSING = 626,

        #endregion ----- ZIP64 ERROR DETAILS -----

        #region ----- COMPRESS BACKUP FILE ERROR MESSAGES -----

        [Description("Error while copying or deleting compressed backup file.")]
        COMPRESS_BACKUP_FILE_ERROR = 630,

        #endregion ----- COMPRESS BACKUP FILE ERROR MESSAGES -----

        #region ----- NTBACKUP ERROR DETAILS  -----

        [Description("Verify failed for one or more files")]
        BACKUP_VERIFY_FILE_FAILED = 700,

        [Description("Deleting one or more old backups failed")]
        DELETE_OLD_BACKUP_FAILED = 701,

        [Description("Invalid file exclusion specified")]
        INVALID_FILE_EXCLUSION = 702,

        [Description("Specified file selection does not exist or is inaccessible")]
        SELECTED_FILE_DOESNT_EXIST = 703,

        [Description("Specified UNC path selection does not exist or is inaccessible")]
        SELECTED_UNC_DOESNT_EXIST = 704,

        [Description("One or more files were skipped")]
        BACKUP_SKIPPED_FILES = 705,

        [Description("Insufficient space to complete backup")]
        BACKUP_INSUFFICIENT_SPACE = 706,

        [Description("The backup location is unavailable or has been disconnected")]
        BACKUP_LOCATION_UNAVAILABLE = 707,

        [Description("A required privilege is not held by the client")]
        PRIVILEGE_NOT_HELD = 708,

        [Description("Too many errors occurred - aborted backup")]
        TOO_MANY_ERRORS = 709,

        [Description("A selected Exchange Server does not exist or is not currently available")]
        SELECTED_EXCHANGE_SERVER_DOES_NOT_EXIST = 710,

        [Description("Win32 error 87 - invalid parameter")]
        INVALID_PARAMETER = 711,

        [Description("Destination does not support copying of NTFS attributes or user does not have sufficient privileges")]
        DESTINATION_DOES_NOT_SUPPORT_COPYING_NTFS_ATTRIBUTES = 712,

        [Description("The destination does not support 'single instance store', therefore the job will have to create a full copy of the selected data every time the job runs")]
        DESTINATION_DOES_NOT_SUPPORT_SINGLE_INSTANCE_STORE = 713,

        [Description("Could not copy directory attributes")]
        BACKUP_COULD_NOT_COPY_DIRECTORY_ATTRIBUTES = 714,

        [Description("Invalid handle")]
        INVALID_HANDLE = 715,

        [Description("The network path was not found")]
        BAD_NETPATH = 716,

        [Description("The specified network name is no longer available")]
        NETNAME_DELETED = 717,

        [Description("Network access is denied")]
        NETWORK_ACCESS_DENIED = 718,

        [Description("Iomega REV system software is installed - should not be installed on Vista / Server 2008 or later")]
        REV_SOFTWARE_INSTALLED = 719,

        [Description("Selected VSS Writer does not exist")]
        SELECTED_VSS_WRITER_DOESNT_EXIST = 720,

        [Description("Selected VSS Component does not exist")]
        SELECTED_VSS_COMPONENT_DOESNT_EXIST = 721,

        [Description("Destination does not support the Hidden attribute")]
        DESTINATION_DOES_NOT_SUPPORT_HIDDEN = 722,

        [Description("Destination does not support the System attribute")]
        DESTINATION_DOES_NOT_SUPPORT_SYSTEM = 723,

        [Description("Could not create hard link - copying file instead")]
        BACKUP_COULD_NOT_CREATE_HARD_LINK = 724,

        [Description("Could not set time stamps")]
        BACKUP_COULD_NOT_SET_TIMES = 725,

        [Description("CRC error - possible hardware fault")]
        BACKUP_CRC_ERROR = 726,

        [Description("Selected VSS Writer has no components")]
        SELECTED_VSS_WRITER_HAS_NO_COMPONENTS = 727,

        [Description("Selected VSS Component has a missing file, or access to the file is denied")]
        SELECTED_VSS_COMPONENT_MISSING_FILE = 728,

        [Description("A required VSS Component was implicitly added")]
        VSS_COMPONENT_IMPLICITLY_ADDED = 729,

        [Description("One or more Hyper-V guests have reported errors that could result in an incomplete backup. Check each guest's event log and review any errors reported.")]
        HYPERV_GUESTS_REPORTED_ERRORS = 730,

        [Description("The VSS Writer encountered problems communicating with one or more Hyper-V guests. The backups of the effected guests may be in an inconsistent state.")]
        HYPERV_VSS_WRITER_ERRORS = 731,

        [Description("Could not read source file")]
        BACKUP_COPYING_SOURCE = 732,

        [Description("Could not write destination file")]
        BACKUP_COPYING_DESTINATION = 733,

        [Description("Could not delete file")]
        BACKUP_DELETE_FILE = 734,

        [Description("Could not delete directory")]
        BACKUP_DELETE_DIRECTORY = 735,

        [Description("Could not create directory")]
        BACKUP_CREATE_DIRECTORY = 736,

        [Description("Could not duplicate reparse point")]
        BACKUP_DUPLICATE_REPARSE_POINT = 737,

        [Description("Skipping reparse point")]
        BACKUP_SKIP_REPARSE_POINT = 738,

        [Description("Could not delete reparse point")]
        BACKUP_DELETE_REPARSE_POINT = 739,

        [Description("Could not read source file because it is encrypted by NTFS")]
        BACKUP_COPYING_SOURCE_ENCRYPTED = 740,

        [Description("Cannot find the most recent file catalogue for the referenced backup.")]
        PARENT_BACKUP_CATALOGUE_NOT_FOUND = 741,

        [Description("Cannot access the referenced backup.")]
        PARENT_BACKUP_ACCESS_FAILURE = 742,

        [Description("Selected backup job no longer exists.")]
        BACKUP_JOB_DOES_NOT_EXIST = 743,

        /// <summary>
        /// Backup attempted while a recovery/password change was already in progress.
        /// </summary>
        [Description("The backup cannot proceed while a recovery or password change is in progress.")]
        BACKUP_UNABLE_TO_ACQUIRE_MUTEX = 744,

        [Description("The job has reached the allocated time limit.")]
        JOB_TIME_LIMIT_REACHED = 745,

        [Description("The parent job has never been run. Run the parent job before.")]
        PARENT_BACKUP_NEVER_BEEN_RUN = 746,

        [Description("The parent job has never been run successfully. Try to troubleshoot the backup of parent job first.")]
        PARENT_BACKUP_NO_SUCCESSFUL_BACKUPS_FOUND = 747,

        [Description("Cannot access the file catalogue for the referenced backup.")]
        PARENT_BACKUP_CATALOGUE_ACCESS_FAILURE = 748,

        [Description("The parent job backup has not been changed since the last cloud job has run. The backup is skipped.")]
        PARENT_BACKUP_NOT_CHANGED_SINCE_LAST_CLOUD_JOB_WARNING = 749,

        [Description("The sequence number was identified as out-of-sync with the one provided by the service. It usually happens after system restore. The current backup needs to be re-run to use the valid sequence number.")]
        SEQUENCE_NUMBER_OUT_OF_SYNC_WARNING = 750,

        [Description("Found invalid (space-dot) syntax")]
        BACKUP_FOUND_INVALID_SPACE_DOT_SYNTAX = 751,

        [Description("One or more files could not be backed up and the job did not recover. Check the File Replication section for details.")]
        BACKUP_SOURCE_READ_ERROR = 752,

        [Description("One or more files could not be written to the destination and the job did not recover. Check the File Replication section for details.")]
        BACKUP_DESTINATION_DEVICE_ERROR = 753,

        [Description("Some files could not be backed up but the job continued. Check the File Replication section for details.")]
        BACKUP_FILES_WITH_ERRORS = 754,

        // 800-849 reserved for Windows Error Codes - Do not edit / remove files from the subrange 800-809 to ensure backwards compatibility in reporting.

        #endregion ----- NTBACKUP ERROR DETAILS  -----

        #region -- Windows Error Codes (the BSOD subrange is reserved) 800-849 (Do not edit / remove files from the subrange 800-809 to ensure backwards compatibility in reporting.)

        // Reserved for WIn32 Error codes, specifically BackupWrite errors
        [Description("BackupWrite unknown stream error")]
        BACKUP_STREAM_ERROR_Unknown = 800,

        [Description("BackupWrite data stream error")]
        BACKUP_STREAM_ERROR_Data = 801,

        [Description("Skipped extended attributes stream for some files - not supported by destination")]
        BACKUP_STREAM_ERROR_ExtendedAttributeData = 802,

        [Description("Skipped security data stream for some files - not supported by destination")]
        BACKUP_STREAM_ERROR_SecurityData = 803,

        [Description("Skipped alternate data stream for some files - not supported by destination")]
        BACKUP_STREAM_ERROR_AlternativeData = 804,

        [Description("Skipped hard link data stream for some files - not supported by destination")]
        BACKUP_STREAM_ERROR_HardLinkInformation = 805,

        [Description("Skipped property data stream for some files - not supported by destination")]
        BACKUP_STREAM_ERROR_PropertyData = 806,

        [Description("Skipped object identifier stream for some files - not supported by destination")]
        BACKUP_STREAM_ERROR_ObjectIdentifier = 807,

        [Description("Skipped reparse data stream for some files - not supported by destination")]
        BACKUP_STREAM_ERROR_ReparseData = 808,

        [Description("Skipped sparse block stream for some files - not supported by destination")]
        BACKUP_STREAM_ERROR_SparseBlock = 809,

        #endregion -- Windows Error Codes  (the BSOD subrange is reserved) 800-849 (Do not edit / remove files from the subrange 800-809 to ensure backwards compatibility in reporting.)

        #region ----- EXCHANGE CONSISTENCY CHECK ERROR DETAILS  850-899 -----

        [Description("Exchange database consistency check failed")]
        EXCHANGE_CONSISTENCY_CHECK_FAIL = 850,

        [Description("Exchange database consistency check eseutil error")]
        EXCHANGE_CONSISTENCY_CHECK_ERROR_ESEUTIL = 851,

        [Description("Exchange database consistency check general error")]
        EXCHANGE_CONSISTENCY_CHECK_ERROR_GENERAL = 852,

        [Description("Exchange database consistency check setup error")]
        EXCHANGE_CONSISTENCY_CHECK_ERROR_SETUP = 853,

        [Description("Exchange database consistency check: a required volume was not selected")]
        EXCHANGE_CONSISTENCY_CHECK_ERROR_MISSING_VOLUME = 854,

        [Description("Mailbox Protection is not available for Exchange 2013 or newer.")]
        EXCHANGE_2013_NOT_SUPPORTED = 855,

        #endregion ----- EXCHANGE CONSISTENCY CHECK ERROR DETAILS  850-899 -----

        #region ----- VSS High-level Errors  900-999 -----

        [Description("Volume Shadow Copy Error 0xffffffff - catastrophic failure")]
        VSS_0xffffffff = 900,

        [Description("Volume Shadow Copy Error 0x80042301 - bad state")]
        VSS_0x80042301 = 901,

        [Description("Volume Shadow Copy Error 0x80042303 - provider already registered")]
        VSS_0x80042303 = 902,

        [Description("Volume Shadow Copy Error 0x80042304 - provider not registered")]
        VSS_0x80042304 = 903,

        [Description("Volume Shadow Copy Error 0x80042306 - provider veto")]
        VSS_0x80042306 = 904,

        [Description("Volume Shadow Copy Error 0x80042307 - provider in use")]
        VSS_0x80042307 = 905,

        [Description("Volume Shadow Copy Error 0x80042308 - object not found")]
        VSS_0x80042308 = 906,

        [Description("Volume Shadow Copy Error 0x8004230c - volume not supported")]
        VSS_0x8004230c = 907,

        [Description("Volume Shadow Copy Error 0x8004230e - volume not supported by provider")]
        VSS_0x8004230e = 908,

        [Description("Volume Shadow Copy Error 0x8004230d - object already exists")]
        VSS_0x8004230d = 909,

        [Description("Volume Shadow Copy Error 0x8004230f - unexpected provider error")]
        VSS_0x8004230f = 910,

        [Description("Volume Shadow Copy Error 0x80042310 - corrupt xml document")]
        VSS_0x80042310 = 911,

        [Description("Volume Shadow Copy Error 0x80042311 - invalid xml document")]
        VSS_0x80042311 = 912,

        [Description("Volume Shadow Copy Error 0x80042312 - maximum number of volumes reached")]
        VSS_0x80042312 = 913,

        [Description("Volume Shadow Copy Error 0x80042313 - flush writes timeout")]
        VSS_0x80042313 = 914,

        [Description("Volume Shadow Copy Error 0x80042314 - hold writes timeout")]
        VSS_0x80042314 = 915,

        [Description("Volume Shadow Copy Error 0x80042315 - unexpected writer error")]
        VSS_0x80042315 = 916,

        [Description("Volume Shadow Copy Error 0x80042316 - snapshot set in progress")]
        VSS_0x80042316 = 917,

        [Description("Volume Shadow Copy Error 0x80042317 - maximum number of snapshots reached")]
        VSS_0x80042317 = 918,

        [Description("Volume Shadow Copy Error 0x80042318 - writer infrastructure")]
        VSS_0x80042318 = 919,

        [Description("Volume Shadow Copy Error 0x80042319 - writer not responding")]
        VSS_0x80042319 = 920,

        [Description("Volume Shadow Copy Error 0x8004231a - writer already subscribed")]
        VSS_0x8004231a = 921,

        [Description("Volume Shadow Copy Error 0x8004231b - unsupported context")]
        VSS_0x8004231b = 922,

        [Description("Volume Shadow Copy Error 0x8004231d - volume in use")]
        VSS_0x8004231d = 923,

        [Description("Volume Shadow Copy Error 0x8004231e - maximum diff area associations reached")]
        VSS_0x8004231e = 924,

        [Description("Volume Shadow Copy Error 0x8004231f - insufficient storage")]
        VSS_0x8004231f = 925,

        [Description("Volume Shadow Copy Error 0x80042320 - no snapshots imported")]
        VSS_0x80042320 = 926,

        [Description("Volume Shadow Copy Error 0x80042321 - some snapshots not imported")]
        VSS_0x80042321 = 927,

        [Description("Volume Shadow Copy Error 0x80042322 - maximum number of remote machines reached")]
        VSS_0x80042322 = 928,

        [Description("Volume Shadow Copy Error 0x80042323 - remote server unavailable")]
        VSS_0x80042323 = 929,

        [Description("Volume Shadow Copy Error 0x80042324 - remote server unsupported")]
        VSS_0x80042324 = 930,

        [Description("Volume Shadow Copy Error 0x80042325 - revert in progress")]
        VSS_0x80042325 = 931,

        [Description("Volume Shadow Copy Error 0x80042326 - revert volume lost")]
        VSS_0x80042326 = 932,

        [Description("Volume Shadow Copy Error 0x80042327 - reboot required")]
        VSS_0x80042327 = 933,

        [Description("Volume Shadow Copy Error 0x800423f0 - writer error: inconsistent snapshot")]
        VSS_0x800423f0L = 950,

        [Description("Volume Shadow Copy Error 0x800423f1 - writer error: out of resources")]
        VSS_0x800423f1L = 951,

        [Description("Volume Shadow Copy Error 0x800423f2 - writer error: timeout")]
        VSS_0x800423f2L = 952,

        [Description("Volume Shadow Copy Error 0x800423f3 - writer error: retryable")]
        VSS_0x800423f3L = 953,

        [Description("Volume Shadow Copy Error 0x800423f4 - writer error: non retryable")]
        VSS_0x800423f4L = 954,

        [Description("Volume Shadow Copy Error 0x800423f5 - writer error: recovery failed")]
        VSS_0x800423f5L = 955,

        [Description("Volume Shadow Copy Error 0x8000ffff - unexpected error")]
        VSS_0x8000ffffL = 956,

        [Description("Volume Shadow Copy Error 0x80042336 - partial writer failure. Check the component level error state for more information")]
        VSS_0x80042336L = 957,

        [Description("Volume Shadow Copy Error 0x80042404 - The backup failed due to a missing disk for a dynamic volume. Ensure the disk is online and retry the backup.")]
        VSS_0x80042404L = 958,

        [Description("Volume Shadow Copy Error - no free drive letters for exposed snapshot")]
        VSS_NO_FREE_DRIVE_LETTERS = 960,

        [Description("Open files may not be backed up - could not find VSS snapshot for volume")]
        VSS_MISSING_SNAPSHOT = 961,

        [Description("One or more application components failed to backup due to skipped files")]
        SELECTED_VSS_COMPONENT_SKIPPED = 962,

        [Description("Volume Shadow Copy Writer State is unstable")]
        VSS_WRITER_STATE_UNSTABLE = 963,

        [Description("The VSS timeout is currently at the default value. Increasing the timeout could help to avoid some VSS issues. Click the Solution link for help on changing the setting.")]
        VSS_TIMEOUT_IS_DEFAULT = 964,

        [Description("The VSS timeout is currently set to a low value. Increasing the timeout could help to avoid some VSS issues. Click the Solution link for help on changing the setting.")]
        VSS_TIMEOUT_IS_LESS_THAN_RECOMMENDED = 965,

        [Description("A WMI property needed for the Hyper-V backup does not exist")]
        WmiPropertyDoesNotExists = 966,

        #endregion ----- VSS High-level Errors  0x80042000-0x800423FF -----

        #region ----- Legacy NTBACKUP possible converted error codes  1000-1299 -----

        NTBACKUP_UNABLE_TO_START = 1000,

        NTBACKUP_NOT_INSTALLED = 1001,

        NTBACKUP_TIMEOUT = 1002,

        NTBACKUP_NO_LOGFILE = 1003,

        NTBACKUP_BLANK_LOGFILE = 1004,

        NTBACKUP_POPUP_DETECTED = 1005,

        NTBACKUP_NO_BACKUP_SECTION_IN_LOG = 1006,

        NTBACKUP_PARSER_NO_DATA_STRINGS_INSTALLED = 1007,

        NTBACKUP_GENERAL_ERROR = 1008,

        NTBACKUP_WRAPPER_EXCEPTION = 1009,

        NTBACKUP_EXCHANGE_DLL_NOT_INSTALLED = 1010,

        NTBACKUP_LOGFILE_CANNOT_BE_READ = 1011,

        NTBACKUP_HrESEBackupRead = 1020,

        NTBACKUP_UNC_HAS_IP_ADDRESS = 1030,

        NTBACKUP_LOG_2000_ERROR_DETAILS_TIMEOUT_BEFORE_FUNCTION_COMPLETED = 1100,

        NTBACKUP_LOG_2000_ERROR_DETAILS_END_OF_MEDIA_EARLY_WARNING = 1101,

        NTBACKUP_LOG_2000_ERROR_DETAILS_BAD_DATA = 1102,

        NTBACKUP_LOG_2000_ERROR_DETAILS_NO_MEDIA_IS_IN_DRIVE = 1103,

        NTBACKUP_LOG_2000_ERROR_DETAILS_FILE_MARK_ENCOUNTERED = 1104,

        NTBACKUP_LOG_2000_ERROR_DETAILS_NO_DATA = 1105,

        NTBACKUP_LOG_2000_ERROR_DETAILS_INVALID_COMMAND = 1106,

        NTBACKUP_LOG_2000_ERROR_DETAILS_BUS_RESET = 1107,

        NTBACKUP_LOG_2000_ERROR_DETAILS_WRITE_PROTECTED_MEDIA = 1108,

        NTBACKUP_LOG_2000_ERROR_DETAILS_HARDWARE_FAILURE = 1109,

        NTBACKUP_LOG_2000_ERROR_DETAILS_UNKNOWN_ERROR = 1110,

        NTBACKUP_LOG_2000_ERROR_DETAILS_ATTEMPT_TO_MOVE_PAST_END_OF_MEDIA = 1111,

        NTBACKUP_LOG_2000_ERROR_DETAILS_DEVICE_BLOCK_SIZE_DIFFERS_FROM_SIZE_WITH_WHICH_MEDIA_WAS_WRITTEN = 1112,

        NTBACKUP_LOG_2000_ERROR_DETAILS_MEDIA_IS_NOT_FORMATTED = 1113,

        NTBACKUP_LOG_2000_ERROR_DETAILS_INITIALIZE = 1114,

        NTBACKUP_LOG_2000_ERROR_DETAILS_CLAIM_DEVICE = 1115,

        NTBACKUP_LOG_2000_ERROR_DETAILS_CLOSE_DEVICE = 1116,

        NTBACKUP_LOG_2000_ERROR_DETAILS_DE_INITIALIZE = 1117,

        NTBACKUP_LOG_2000_ERROR_DETAILS_READ_DATA_FROM_MEDIA = 1118,

        NTBACKUP_LOG_2000_ERROR_DETAILS_WRITE_DATA_TO_MEDIA = 1119,

        NTBACKUP_LOG_2000_ERROR_DETAILS_WRITE_A_FILE_MARK_TO_MEDIA = 1120,

        NTBACKUP_LOG_2000_ERROR_DETAILS_SPACE_FORWARD_BY_FILE_MARKS = 1121,

        NTBACKUP_LOG_2000_ERROR_DETAILS_SPACE_BACKWARD_BY_FILE_MARKS = 1122,

        NTBACKUP_LOG_2000_ERROR_DETAILS_SPACE_TO_END_OF_DATA = 1123,

        NTBACKUP_LOG_2000_ERROR_DETAILS_SPACE_FORWARD_BY_BLOCKS = 1124,

        NTBACKUP_LOG_2000_ERROR_DETAILS_SPACE_BACKWARD_BY_BLOCKS = 1125,

        NTBACKUP_LOG_2000_ERROR_DETAILS_ERASE_THE_MEDIA = 1126,

        NTBACKUP_LOG_2000_ERROR_DETAILS_REWIND_THE_TAPE = 1127,

        NTBACKUP_LOG_2000_ERROR_DETAILS_RETENSION_THE_TAPE = 1128,

        NTBACKUP_LOG_2000_ERROR_DETAILS_GET_DEVICE_STATUS = 1129,

        NTBACKUP_LOG_2000_ERROR_DETAILS_RELEASE_DEVICE = 1130,

        NTBACKUP_LOG_2000_ERROR_DETAILS_SEEK_TO_A_LOGICAL_MEDIA_ADDRESS = 1131,

        NTBACKUP_LOG_2000_ERROR_DETAILS_REPORT_CURRENT_LOGICAL_MEDIA_ADDRESS = 1132,

        NTBACKUP_LOG_2000_ERROR_DETAILS_MOUNT_THE_MEDIA = 1133,

        NTBACKUP_LOG_2000_ERROR_DETAILS_DISMOUNT_THE_MEDIA = 1134,

        NTBACKUP_LOG_2000_ERROR_DETAILS_GET_DEVICE_INFORMATION = 1135,

        NTBACKUP_LOG_2000_ERROR_DETAILS_CHANGE_PHYSICAL_BLOCK_SIZE = 1136,

        NTBACKUP_LOG_2000_ERROR_DETAILS_ENABLE_DISABLE_HARDWARE_COMPRESSION = 1137,

        NTBACKUP_LOG_2000_ERROR_DETAILS_EJECT_THE_MEDIA = 1138,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_S_IS_NOT_A_VALID_DRIVE_OR_YOU_DO_NOT_HAVE_ACCESS = 1180,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_UNABLE_TO_LOAD_PRODUCT_SPECIFIC_RESOURCE_DLL_PROGRAM_WILL_TERMINATE = 1181,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_NO_UNUSED_MEDIA_WAS_AVAILABLE = 1182,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_AN_APPEND_OPERATION_WAS_REQUESTED_FOR_NEW_MEDIA = 1183,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_BOTH_OVERWRITE_AND_APPEND_WERE_SPECIFIED = 1184,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_A_NON_UNIQUE_TAPE_NAME_WAS_SPECIFIED = 1185,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_AN_INVALID_TAPE_NAME_WAS_SPECIFIED = 1186,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_MORE_THAN_ONE_TARGET_MEDIA_WAS_SPECIFIED = 1187,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_NO_STORAGE_MEDIA_WAS_SPECIFIED = 1188,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_THE_SPECIFIED_MEDIA_CANNOT_BE_FOUND = 1189,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_A_REMOVABLE_STORAGE_GUID_WAS_SPECIFIED_FOR_THE_BACKUP_MEDIA_AND_REMOVABLE_STORAGE_WAS_NOT_LOADED = 1190,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_A_REMOVABLE_STORAGE_BACKUP_DESTINATION_WAS_SPECIFIED_FOR_THE_BACKUP_MEDIA_AND_REMOVABLE_STORAGE_WAS_NOT_LOADED = 1191,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_AN_INVALID_REMOVABLE_STORAGE_GUID_WAS_SPECIFIED = 1192,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_AN_INVALID_REMOVABLE_STORAGE_BACKUP_DESTINATION_WAS_SPECIFIED = 1193,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_INSUFFICIENT_DISK_SPACE_VERIFY_THAT_YOU_HAVE_FULL_ACCESS_TO_THE_WORKING_FOLDER_AND_THERE_IS_DISK_SPACE_AVAILABLE = 1194,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_MEDIA_IN_THE_DRIVE_IS_UNRECOGNIZABLE = 1195,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THERE_IS_NO_MEDIA_IN_THE_DRIVE = 1196,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_PROCESS_ABORTED = 1197,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_END_OF_THE_MEDIA_WAS_REACHED_INSERT_THE_NEXT_MEDIA_FOR_THIS_BACKUP = 1198,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_MEDIA_IS_FULL_INSERT_THE_NEXT_MEDIA_FOR_THIS_BACKUP = 1199,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_NO_MEDIA_IN_THE_DRIVE = 1200,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_DRIVE_IS_BUSY = 1201,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_REMOVABLE_STORAGE_DID_NOT_MOUNT_THE_REQUESTED_MEDIA_THE_OPERATION_WAS_ABORTED = 1202,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_END_OF_MEDIA_ENCOUNTERED_WHILE_BACKING_UP_TO_NON_REMOVABLE_MEDIA = 1203,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_BACKUP_CANNOT_SAVE_THE_SYSTEM_CONFIGURATION_TO_THE_REPAIR_FOLDER_THE_OPERATION_WAS_ABORTED = 1204,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_UNABLE_TO_APPEND_TO_THE_REQUESTED_MEDIA = 1205,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_UNABLE_TO_APPEND_TO_THE_REQUESTED_BACKUP_FILE = 1206,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_NETWORK_DISK_DRIVE_HAS_STOPPED_RESPONDING_BACKUP_SET_ABORTED = 1207,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_INVALID_PATH_SPECIFIED = 1208,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_INSUFFICIENT_MEMORY_AVAILABLE = 1209,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_TERMINATED_BY_THE_USER = 1210,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_IMPROPERLY_LINKED_TAPE_DRIVE_CHANNEL = 1211,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_REQUESTED_MEDIA_IS_WRITE_PROTECTED = 1212,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_UNKNOWN_TAPE_FORMAT_MESSAGE_D = 1213,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_UNKNOWN_MSG_HANDLER_MESSAGE_D = 1214,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_UNKNOWN_LOOPS_ERROR_D = 1215,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_ERROR_OPENING_THE_LOG_FILE_S = 1216,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_UNABLE_TO_WRITE_TO_THE_REQUESTED_BACKUP_FILE_IT_MAY_BE_READ_ONLY = 1217,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_ERROR_ACCESSING_THE_PASSWORD_DATABASE = 1218,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_SYNTAX_ERROR_IN_COMMAND_LINE = 1219,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_OPERATION_WAS_TERMINATED = 1220,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_REQUESTED_BACKUP_FILE_IS_UNRECOGNIZABLE_AND_CANNOT_BE_READ = 1221,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_AN_INCONSISTENCY_WAS_ENCOUNTERED_ON_THE_REQUESTED_MEDIA = 1222,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_AN_ERROR_OCCURRED_DURING_TRANSLATION_OF_DATA_TO_OR_FROM_THE_REQUESTED_MEDIA = 1223,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_AN_INCONSISTENCY_WAS_ENCOUNTERED_IN_THE_REQUESTED_BACKUP_FILE = 1224,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_ERROR_OPENING_RESOURCE_FILE_SS = 1225,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_UNKNOWN_DEVICE_DRIVER_INITIALIZATION_ERROR = 1226,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_COMMAND_LINE_MODE_PARAMETER_MISSING = 1227,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_AN_INCONSISTENCY_WAS_ENCOUNTERED_ON_THE_MEDIA_IN_S_DO_NOT_APPEND_TO_THIS_MEDIA = 1228,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_DISKETTE_IS_WRITE_PROTECTED = 1229,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_DEVICE_DRIVER_FAILED_ON_A_REQUEST_TO_S = 1230,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_DEVICE_FAILED_ON_A_REQUEST_TO_S = 1231,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THE_DEVICE_REPORTED_AN_ERROR_ON_A_REQUEST_TO_S_ERROR_REPORTED_S_ = 1232,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_DRIVE_ERROR = 1233,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THIS_OPERATION_WAS_NOT_PERFORMED_BECAUSE_THE_MEDIA_COULD_NOT_BE_MOUNTED = 1234,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_THIS_OPERATION_WAS_NOT_PERFORMED_BECAUSE_THE_DRIVE_PARAMETERS_COULD_NOT_BE_READ = 1235,

        NTBACKUP_LOG_2000_ERROR_MESSAGE_CANNOT_LOCATE_THE_ASSIGNED_MEDIA_OR_BACKUP_DEVICE_THIS_BACKUP_OPERATION_WILL_TERMINATE = 1236,

        NTBACKUP_LOG_2000_ERROR_GENERAL_ERROR = 1260,

        NTBACKUP_LOG_2000_WARNING_MESSAGE_SELECTION_FILE_S_COULD_NOT_BE_FOUND = 1280,

        NTBACKUP_LOG_2003_ERROR_DETAILS_TIMEOUT_BEFORE_FUNCTION_COMPLETED = 1300,

        NTBACKUP_LOG_2003_ERROR_DETAILS_END_OF_MEDIA_EARLY_WARNING = 1301,

        NTBACKUP_LOG_2003_ERROR_DETAILS_BAD_DATA = 1302,

        NTBACKUP_LOG_2003_ERROR_DETAILS_NO_MEDIA_IS_IN_DRIVE = 1303,

        NTBACKUP_LOG_2003_ERROR_DETAILS_FILE_MARK_ENCOUNTERED = 1304,

        NTBACKUP_LOG_2003_ERROR_DETAILS_NO_DATA = 1305,

        NTBACKUP_LOG_2003_ERROR_DETAILS_INVALID_COMMAND = 1306,

        NTBACKUP_LOG_2003_ERROR_DETAILS_BUS_RESET = 1307,

        NTBACKUP_LOG_2003_ERROR_DETAILS_WRITE_PROTECTED_MEDIA = 1308,

        NTBACKUP_LOG_2003_ERROR_DETAILS_HARDWARE_FAILURE = 1309,

        NTBACKUP_LOG_2003_ERROR_DETAILS_UNKNOWN_ERROR = 1310,

        NTBACKUP_LOG_2003_ERROR_DETAILS_ATTEMPT_TO_MOVE_PAST_END_OF_MEDIA = 1311,

        NTBACKUP_LOG_2003_ERROR_DETAILS_DEVICE_BLOCK_SIZE_DIFFERS_FROM_SIZE_WITH_WHICH_MEDIA_WAS_WRITTEN = 1312,

        NTBACKUP_LOG_2003_ERROR_DETAILS_MEDIA_IS_NOT_FORMATTED = 1313,

        NTBACKUP_LOG_2003_ERROR_DETAILS_INITIALIZE = 1314,

        NTBACKUP_LOG_2003_ERROR_DETAILS_CLAIM_DEVICE = 1315,

        NTBACKUP_LOG_2003_ERROR_DETAILS_CLOSE_DEVICE = 1316,

        NTBACKUP_LOG_2003_ERROR_DETAILS_DE_INITIALIZE = 1317,

        NTBACKUP_LOG_2003_ERROR_DETAILS_READ_DATA_FROM_MEDIA = 1318,

        NTBACKUP_LOG_2003_ERROR_DETAILS_WRITE_DATA_TO_MEDIA = 1319,

        NTBACKUP_LOG_2003_ERROR_DETAILS_WRITE_A_FILE_MARK_TO_MEDIA = 1320,

        NTBACKUP_LOG_2003_ERROR_DETAILS_SPACE_FORWARD_BY_FILE_MARKS = 1321,

        NTBACKUP_LOG_2003_ERROR_DETAILS_SPACE_BACKWARD_BY_FILE_MARKS = 1322,

        NTBACKUP_LOG_2003_ERROR_DETAILS_SPACE_TO_END_OF_DATA = 1323,

        NTBACKUP_LOG_2003_ERROR_DETAILS_SPACE_FORWARD_BY_BLOCKS = 1324,

        NTBACKUP_LOG_2003_ERROR_DETAILS_SPACE_BACKWARD_BY_BLOCKS = 1325,

        NTBACKUP_LOG_2003_ERROR_DETAILS_ERASE_THE_MEDIA = 1326,

        NTBACKUP_LOG_2003_ERROR_DETAILS_REWIND_THE_TAPE = 1327,

        NTBACKUP_LOG_2003_ERROR_DETAILS_RETENSION_THE_TAPE = 1328,

        NTBACKUP_LOG_2003_ERROR_DETAILS_GET_DEVICE_STATUS = 1329,

        NTBACKUP_LOG_2003_ERROR_DETAILS_RELEASE_DEVICE = 1330,

        NTBACKUP_LOG_2003_ERROR_DETAILS_SEEK_TO_A_LOGICAL_MEDIA_ADDRESS = 1331,

        NTBACKUP_LOG_2003_ERROR_DETAILS_REPORT_CURRENT_LOGICAL_MEDIA_ADDRESS = 1332,

        NTBACKUP_LOG_2003_ERROR_DETAILS_MOUNT_THE_MEDIA = 1333,

        NTBACKUP_LOG_2003_ERROR_DETAILS_DISMOUNT_THE_MEDIA = 1334,

        NTBACKUP_LOG_2003_ERROR_DETAILS_GET_DEVICE_INFORMATION = 1335,

        NTBACKUP_LOG_2003_ERROR_DETAILS_CHANGE_PHYSICAL_BLOCK_SIZE = 1336,

        NTBACKUP_LOG_2003_ERROR_DETAILS_ENABLE_DISABLE_HARDWARE_COMPRESSION = 1337,

        NTBACKUP_LOG_2003_ERROR_DETAILS_EJECT_THE_MEDIA = 1338,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_S_IS_NOT_A_VALID_DRIVE_OR_YOU_DO_NOT_HAVE_ACCESS = 1380,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_AN_APPEND_OPERATION_WAS_REQUESTED_FOR_NEW_MEDIA = 1381,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_BOTH_OVERWRITE_AND_APPEND_WERE_SPECIFIED = 1382,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_A_NON_UNIQUE_TAPE_NAME_WAS_SPECIFIED = 1383,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_AN_INVALID_TAPE_NAME_WAS_SPECIFIED = 1384,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_MORE_THAN_ONE_TARGET_MEDIA_WAS_SPECIFIED = 1385,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_NO_STORAGE_MEDIA_WAS_SPECIFIED = 1386,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_THE_SPECIFIED_MEDIA_CANNOT_BE_FOUND = 1387,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_AN_INVALID_REMOVABLE_STORAGE_GUID_WAS_SPECIFIED = 1388,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_NOT_PERFORMED_BECAUSE_AN_INVALID_REMOVABLE_STORAGE_BACKUP_DESTINATION_WAS_SPECIFIED = 1389,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_INSUFFICIENT_DISK_SPACE_VERIFY_THAT_YOU_HAVE_FULL_ACCESS_TO_THE_WORKING_FOLDER_AND_THERE_IS_DISK_SPACE_AVAILABLE = 1390,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_PROCESS_ABORTED = 1391,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_REQUESTED_MEDIA_FAILED_TO_MOUNT_THE_OPERATION_WAS_ABORTED = 1392,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_NETWORK_DISK_DRIVE_HAS_STOPPED_RESPONDING_BACKUP_SET_ABORTED = 1393,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_WAS_ENDED = 1394,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_DESTINATION_IS_WRITE_PROTECTED = 1395,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_ERROR_OPENING_THE_LOG_FILE_S = 1396,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_UNABLE_TO_WRITE_TO_THE_REQUESTED_BACKUP_FILE_THE_DISK_MAY_BE_READ_ONLY_OR_YOU_MAY_NOT_HAVE_PERMISSION_TO_OPEN_THE_FILE = 1397,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_INVALID_COMMAND_LINE_PARAMETER_S = 1398,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_NO_FILES_ARE_SELECTED_PLEASE_SELECT_SOME_FILES_AND_THEN_TRY_AGAIN = 1399,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_OPERATION_DID_NOT_SUCCESSFULLY_COMPLETE = 1400,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_DISKETTE_IS_WRITE_PROTECTED = 1401,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_BACKUP_DEVICE_ERROR = 1402,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_ERROR_RETURNED_WHILE_CREATING_THE_VOLUME_SHADOW_COPYS_ABORTING_BACKUP = 1403,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_DEVICE_FAILED_ON_A_REQUEST_TO_S_THERE_MAY_A_HARDWARE_OR_MEDIA_PROBLEM_PLEASE_CHECK_THE_SYSTEM_EVENT_LOG_FOR_RELEVANT_FAILURES = 1404,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_DEVICE_REPORTED_AN_ERROR_ON_A_REQUEST_TO_S_ERROR_REPORTED_S_THERE_MAY_BE_A_HARDWARE_OR_MEDIA_PROBLEM_PLEASE_CHECK_THE_SYSTEM_EVENT_LOG_FOR_RELEVANT_FAILURES = 1405,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_DRIVE_ERROR = 1406,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_INSUFFICIENT_MEMORY_AVAILABLE = 1407,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_UNKNOWN_ERROR = 1408,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_OUT_OF_SEQUENCE_ERROR = 1409,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_BACKUP_FILE_HAS_AN_UNRECOGNIZABLE_FORMAT = 1410,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_THE_BACKUP_FILE_CONTAINS_UNRECOGNIZED_DATA_AND_CANNOT_BE_USED = 1411,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_CANNOT_LOCATE_THE_SPECIFIED_MEDIA_OR_BACKUP_DEVICE_THIS_BACKUP_OPERATION_WILL_TERMINATE = 1412,

        NTBACKUP_LOG_2003_ERROR_MESSAGE_END_OF_MEDIA_ENCOUNTERED_WHILE_BACKING_UP_TO_NON_REMOVABLE_MEDIA = 1413,

        NTBACKUP_LOG_2003_ERROR_GENERAL_ERROR = 1460,

        NTBACKUP_LOG_2003_WARNING_MESSAGE_THE_SAVED_SELECTION_FILE_S_CANNOT_BE_FOUND = 1480,

        NTBACKUP_LOG_2003_WARNING_MESSAGE_ERROR_RETURNED_WHILE_CREATING_THE_VOLUME_SHADOW_COPYS_REVERTING_TO_NON_SHADOW_COPY_BACKUP_MODE = 1481,

        #endregion ----- Legacy NTBACKUP possible converted error codes  1000-1299 -----

        #region ----- SQL ERROR DETAILS  1500-1599 -----

        [Description("Unhandled exception in the MSSQL Engine")]
        SQL_UNHANDLED_EXCEPTION = 1500,

        [Description("Database not found")]
        SQL_DATABASE_NOT_FOUND = 1501,

        [Description("It is not possible to perform transaction-log backups of the master database")]
        SQL_MASTER_TRANSACTIONAL_BACKUP_ATTEMPT = 1502,

        [Description("A connection could not be made to the SQL Server instance - it could be unavailable or authentication details may have changed")]
        SQL_SERVER_NOT_AVAILABLE_FOR_BACKUP = 1503,

        [Description("None of the specified databases were available for backup - they have probably been removed since job setup")]
        SQL_NO_DATABASES_NOT_FOUND = 1504,

        [Description("Cannot open the specified destination directory from the server - it may not exist or the SQL Server may not have the correct authorisation")]
        SQL_CANNOT_OPEN_DESTINATION = 1505,

        [Description("Cannot back up the specified database as it is offline, being recovered, suspect, in the middle of a restore, or otherwise cannot be accessed at this time")]
        SQL_DATABASE_INACCESSIBLE = 1506,

        [Description("Unauthorised user")]
        SQL_UNAUTHORISED_USER = 1507,

        [Description("Database in use")]
        SQL_DATABASE_IN_USE = 1508,

        [Description("Database must be in single user mode")]
        SQL_DATABASE_MUST_BE_IN_SINGLE_USER_MODE = 1509,

        [Description("Server must be in single user mode")]
        SQL_SERVER_MUST_BE_IN_SINGLE_USER_MODE = 1510,

        [Description("Invalid database name")]
        SQL_INVALID_DATABASE_NAME = 1511,

        [Description("A Full backup must be performed before a Differential or Transaction Log backup")]
        SQL_FULL_BACKUP_REQUIRED = 1512,

        [Description("Only the master database can be restored while the server is in single user mode")]
        SQL_ONLY_MASTER_CAN_BE_RESTORED_IN_SINGLE_USER_MODE = 1513,

        [Description("The backup file doesn't match the destination database")]
        SQL_BACKUP_FILE_DOESNT_MATCH_DATABASE = 1514,

        [Description("Cannot back up transaction log for this database")]
        SQL_CANNOT_BACKUP_LOG = 1515,

        [Description("Cannot write to backup file. The disk is probably full, but could also mean any type of I/O error, like lost network connection, bad SCSI driver, etc.")]
        SQL_WRITE_FAILED = 1516,

        [Description("Simple file sharing is enabled on the PrineRex machine, which is preventing the SQL Server from being able to write to the destination directory")]
        SQL_SIMPLE_FILE_SHARING_ENABLED = 1517,

        [Description("SQL backup cannot be performed using Integrated Authentication unless a Backup User Identity is configured")]
        SQL_BACKUP_CANNOT_USE_INTEGRATED_AUTH_AS_SYSTEM = 1518,

        [Description("Multiple selections of the same SQL Server is not allowed. Please configure a new backup job if you need different authorisation to backup different databases")]
        SQL_SAME_SERVER_IN_SELECTIONS = 1519,

        [Description("The database cannot be restored because the tail of SQL log has not been backed up")]
        SQL_LOG_TAIL_NOT_BACKED_UP = 1520,

        [Description("One or more databases were not found.")]
        SQL_DATABASES_NOT_FOUND = 1521,

        #endregion ----- SQL ERROR DETAILS  1500-1599 -----

        #region ---------------- Microsoft Exchange DETAILS to 2000 ------------

        EXMERGE_UNHANDLED_EXCEPTION_EXMERGE = 1750,

        EXMERGE_SELECTED_MAILBOX_DOES_NOT_EXIST = 1751,

        EXMERGE_CANNOT_GET_MAILBOX_LIST = 1752,

        EXMERGE_INVALID_EXCHANGE_SERVER = 1753,

        EXMERGE_ADMINISTRATIVE_PRIVILEGES_REQUIRED = 1754,

        EXMERGE_CDOEXM_NOT_INSTALLED = 1755,

        EXMERGE_EXMERGE_NOT_INSTALLED = 1756,

        EXMERGE_EXMERGE_NO_MAILBOXES = 1757,

        EXMERGE_CANNOT_WRITE_TO_BACKUP_DIRECTORY = 1758,

        EXMERGE_CANNOT_SET_MAILBOX_RIGHTS = 1759,

        EXMERGE_UNRECOGNISED_MAILBOX = 1760,

        EXMERGE_EXCHANGE_DOWN = 1761,

        EXMERGE_ERROR_CONTACTING_SERVER = 1762,

        EXMERGE_MAILBOX_RIGHTS = 1770,

        EXMERGE_ANTIVIRUS_CONFLICT = 1771,

        EXMERGE_PST_FILE_READ_ONLY = 1772,

        EXMERGE_PST_FILE_CORRUPT = 1773,

        EXMERGE_OPERATION_TERMINATED = 1774,

        EXMERGE_LOCALISED_NAME_INCORRECT = 1775,

        EXMERGE_2GIG_LIMIT = 1776,

        EXMERGE_COPYING_MESSAGES_TO_AVOID_DUPLICATES = 1790,

        EXMERGE_MESSAGES_CANNOT_BE_EXPORTED = 1791,

        EXMERGE_CANNOT_SET_MAILBOX_RIGHTS_2007 = 1800,

        EXBACKUP_CANNOT_BACKUP_EXCHANGE2010_USING_OUTLOO2003 = 1870,

        EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_NETWORK_VIA_CAS = 1871,

        EXBACKUP_UNHANDLED_EXCEPTION = 1875,

        EXBACKUP_GENERAL_SETUP_ERROR = 1876,

        EXBACKUP_GENERAL_MAILBOX_ERROR = 1877,

        EXBACKUP_PST_OUTPUT_TYPE_CONFLICT = 1878,

        EXBACKUP_PST_CORRUPT = 1879,

        EXBACKUP_PST_INACCESSIBLE = 1880,

        EXBACKUP_FOLDER_INACCESSIBLE = 1881,

        EXBACKUP_MAPI_FAILURE = 1882,

        EXBACKUP_INSUFFICIENT_EXCHANGE_PRIVILEGES = 1883,

        MAILBOX_BACKUP_CANNOT_RUN_AS_SYSTEM = 1884,

        EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI = 1885,

        MAILBOX_BACKUP_MISSING_DEPENDENCIES = 1886,

        MAILBOX_PST_SIZE_LIMIT_EXCEEDED = 1887,

        EXBACKUP_CHANGED_MESSAGING_TEMP_DIR = 1888,

        EXECUTOR_COULD_NOT_CHANGE_MESSAGING_TEMP_DIR = 1889,

        EXBACKUP_COULD_NOT_WRITE_TO_MESSAGING_TEMP_DIR = 1890,

        EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_WINSOCK = 1891,

        EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_NETWORK = 1892,

        EXBACKUP_FATAL_ERROR = 1893,

        EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_AMBIGUOUS_USER = 1894,

        EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_OUTLOOK = 1895,

        EXBACKUP_RETRY_EXCEPTION_1073 = 1896,

        EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_SVC_INF = 1897,

        EXBACKUP_KILLED_DUE_TO_INACTIVITY = 1898,

        EXBACKUP_KILLED_DUE_TO_EXIT_TIMEOUT = 1899,

        #endregion ------------ Microsoft Exchange DETAILS to 2000 ------------

        #region ------------------------- Licensing DETAILS  ----- 2000-2002 -  START

        LICENSING_UNHANDLED_EXCEPTION = 2000,

        LICENSING_INVALID_USERNAME_PASSWORD_FOR_DATABASE = 2001,

        LICENSING_INVALID_DATABASE = 2002,

        //2003
        LICENSING_ERROR_INVALID_PRODUCT_KEY,

        //2004
        LICENSING_ERROR_INVALID_PRODUCT_CAPABILITY,

        //2005
        LICENSING_ERROR_ALREADY_ACTIVATED,

        //2006
        LICENSING_ERROR_NO_MORE_ACTIVATIONS,

        LICENSING_ERROR_INVALID_REQUEST = 2008,

        //2009
        LICENSING_ERROR_NO_BASE_PRODUCT,

        //2010
        LICENSING_ERROR_INVALID_PROTOCOL,

        //2011
        LICENSING_ERROR_DEACTIVATION_NOT_ALLOWED,

        //2012
        LICENSING_ERROR_INVALID_ACTIVATION_CODE,

        //2013
        LICENSING_ERROR_ALREADY_DEACTIVATED,

        //2014
        LICENSING_ERROR_CURRENT_ACTIVATIONS_ZERO,

        //2015
        LICENSING_ERROR_BASE_PRODUCT_WITH_TRIAL_FUNCTIONALITY,

        //2016
        LICENSING_ERROR_CANNOT_DEACTIVATE_TRIAL,

        //2017
        LICENSING_ERROR_NO_INTERNET,

        //2018
        LICENSING_ERROR_NO_SERVER,

        //2019
        LICENSING_ERROR_PRODUCT_FAILURES,

        LICENSING_ERROR_UNKNOWN_ERROR = 2020,

        //Activation Code has run out and is unable to activate
        LICENSING_ERROR_ACTIVATION_CODE_EXPIRED = 2021,

        //2022
        LICENSING_ERROR_INCORRECT_MACHINE,

        //2023
        LICENSING_ERROR_KEY_FOR_LEGACY_PRODUCT,

        //2024
        LICENSING_ERROR_KEY_FOR_DIFFERENT_PRODUCT,

        [Description("MBC did not return a valid license. Please contact PrineRex Support.")]
        LICENSING_ERROR_NO_STANDALONE_CAPABILITY = 2027,

        // This check happens when Core (previously known as Business Cortex) driver is being run with Zen (previously known as Business Workstation) licensed account.
        LICENSING_ERROR_CORTEX_KEY_ZEN_BUILD = 2030,

        // This check happens when Zen (previously known as Business Workstation) driver is being run with Core (previously known as Business Cortex) licensed account.
        LICENSING_ERROR_ZEN_KEY_CORTEX_BUILD = 2031,

        [Description("The backup cannot run because there is no valid Desktop subscription")]
        LICENSING_NO_WFH_SUBSCRIPTION = 2032,

        LICENSING_WARNING_WFH_SUBSCRIPTION_EXPIRY = 2033,

        [Description("The requested Product is not supported in this configuration")]
        LICENSING_ERROR_PRODUCT_CONFIGURATION_NOT_SUPPORTED = 2040,

        #endregion ------------------------- Licensing DETAILS  ----- 2000-2020 -  END

        #region ----- WINIMAGE ERROR DETAILS  2500-2599 -----

        [Description("Unhandled exception in the Windows Imaging Engine")]
        WINIMAGE_UNHANDLED_EXCEPTION = 2500,

        [Description("Imaging operation failed")]
        WINIMAGE_GENERAL_FAILURE = 2501,

        [Description("Windows Block Level Backup is not installed")]
        WINIMAGE_NOT_INSTALLED = 2502,

        [Description("Imaging operation warning")]
        WINIMAGE_GENERAL_WARNING = 2503,

        [Description("Unable to find wbadmin language files")]
        WINIMAGE_NO_WBADMIN_LANGUAGE_FILES = 2504,

        [Description("Unable to parse wbadmin output")]
        WINIMAGE_UNABLE_PARSE_LOGS = 2505,

        [Description("None of the selected files could be backed up")]
        WINIMAGE_NO_SELECTIONS = 2506,

        [Description("Another image backup is already running")]
        WINIMAGE_BACKUP_ALREADY_RUNNING = 2507,

        [Description("Drive image cannot start because Iomega REV system software is installed")]
        WINIMAGE_REV_SOFTWARE_INSTALLED = 2508,

        [Description("Unable to obtain volume information")]
        WINIMAGE_UNABLE_VOLUME_INFORMATION = 2510,

        [Description("Unable to start backup")]
        WINIMAGE_UNABLE_START_BACKUP = 2511,

        [Description("Unable to create VSS snapshot")]
        WINIMAGE_UNABLE_VSS = 2512,

        [Description("Unable to back up volume")]
        WINIMAGE_UNABLE_BACKUP_VOLUME = 2513,

        [Description("Unable to check application consistency")]
        WINIMAGE_UNABLE_APP_CONSISTENCY_CHECK = 2514,

        [Description("Unable to format media")]
        WINIMAGE_UNABLE_FORMAT_MEDIA = 2515,

        [Description("Unable to back up volume to a sparse filesystem")]
        WINIMAGE_UNABLE_BACKUP_VOLUME_TO_SPARSE_FS = 2516,

        [Description("System protection was unable to back up to a disk with 4 KB sectors.")]
        WINIMAGE_UNABLE_BACKUP_TO_4KB_SECTOR_DISK = 2517,

        [Description("System protection was unable to back up to a disk with 4 KB sectors.")]
        WINIMAGE_UNABLE_BACKUP_TO_4KB_SECTOR_DISK_UPDATE_REQUIRED = 2518,

        [Description("System protection only supports devices with 512 bytes sector size.")]
        WINIMAGE_UNABLE_BACKUP_TO_DEVICE_UNKNOWN_REASON = 2519,

        [Description("Insufficient privileges to perform backup")]
        WINIMAGE_INSUFFICIENT_PRIVILEGES = 2520,

        [Description("The backup location is unavailable or has been disconnected")]
        WINIMAGE_BACKUP_LOCATION_UNAVAILABLE = 2521,

        [Description("Unable to detect volumes that have been backed up")]
        WINIMAGE_CATALOGUE_UNABLE_TO_GET_BACKEDUP_VOLUMES = 2522,

        [Description("No backed up volume detected")]
        WINIMAGE_CATALOGUE_NO_BACKEDUP_VOLUMES_DETECTED = 2523,

        [Description("Unable to detect the most recent backup version")]
        WINIMAGE_CATALOGUE_UNABLE_TO_DETECT_LATEST_VERSION = 2524,

        [Description("Unable to locate VHD file")]
        WINIMAGE_CATALOGUE_UNABLE_TO_LOCATE_VHD_FILE = 2525,

        [Description("Unable to back up file catalogue to backup destination")]
        WINIMAGE_CATALOGUE_UNABLE_TO_BACKUP_CATALOGUE = 2526,

        [Description("Unable to catalogue backup due to an unspecified error")]
        WINIMAGE_CATALOGUE_UNSPECIFIED_ERROR = 2527,

        [Description("VHD API is not available on this machine. Unable to create backup catalogue but backup may still have succeeded")]
        WINIMAGE_VHD_MOUNT_API_NOT_AVAILABLE = 2528,

        [Description("There was a problem mounting the virtual disk, probably due to a file system limitation.")]
        WINIMAGE_MOUNTING_FROM_SELECTED_FILE_SYSTEM_NOT_SUPPORTED = 2529,

        [Description("The 'Exchange Servers' directory path for mailbox backups is not targeting a selected volume and will not be included in the main backup")]
        WINIMAGE_EMBEDDED_EXMERGE_DESTINATION_NOT_INCLUDED_IN_VOLUMES = 2530,

        [Description("The backup VHD cannot be mounted online for generating backup catalogue")]
        WINIMAGE_CATALOGUE_VHD_MOUNT_ERROR = 2531,

        [Description("Warning: This backup appears to be configured as a full system backup, but not all critical volumes were backed up. Bare metal recovery will not be possible. You can enable Bare metal recovery under \"Files and applications\"")]
        WINIMAGE_BARE_METAL_UPGRADE_RECOMMENDED = 2532,

        [Description("Windows does not support bare metal restore from a dynamic disk. You may copy the backup to a non-dynamic disk in order to perform a bare metal restore, or use a non-dynamic disk as your backup destination")]
        WINIMAGE_BARE_METAL_TO_DYNAMIC_DISK = 2533,

        [Description("PrineRex has enabled incremental Windows image backup")]
        WINIMAGE_PERFORMANCE_SETTING_SET_TO_INCREMENTAL = 2534,

        [Description("Recommended VSS hotfix is not installed")]
        WINIMAGE_MISSING_HOTFIX_KB2871085 = 2535,

        [Description("A VSS error may have caused the loss of most of your backup history while preparing for backup")]
        WINIMAGE_HISTORICAL_BACKUP_ABNORMAL_LOSS_BEFORE_BACKUP = 2536,

        [Description("A VSS error in this backup job has resulted in the loss of most of your backup history")]
        WINIMAGE_HISTORICAL_BACKUP_ABNORMAL_LOSS_AFTER_BACKUP = 2537,

        [Description("Your backup history was lost before this backup. This may have been due to user interaction such as formatting the drive, or removing or overwriting the backups")]
        WINIMAGE_HISTORICAL_BACKUP_LOSS_DETECTED_BEFORE_BACKUP = 2538,

        [Description("The oldest system protection backup has been deleted to make room for this backup")]
        WINIMAGE_DELETE_OLDEST_BACKUP_AND_RETRY_BACKUP = 2539,

        [Description("A VSS error may have caused the loss of most of your backup history while preparing for backup. Enable \"Shadow Copy Protection Mode\" under \"Imaging options\" to protect backup history")]
        WINIMAGE_HISTORICAL_BACKUP_ABNORMAL_LOSS_BEFORE_BACKUP_PD = 2540,

        [Description("A VSS error in this backup job has resulted in the loss of most of your backup history. Enable \"Shadow Copy Protection Mode\" under \"Imaging options\" to protect backup history")]
        WINIMAGE_HISTORICAL_BACKUP_ABNORMAL_LOSS_AFTER_BACKUP_PD = 2541,

        [Description("Source volume is too big to be backed up")]
        WINIMAGE_VOLUME_TOO_BIG = 2542,

        [Description("Backup volume has incompatible format. Please reformat the volume with NTFS/ReFS or specify another NTFS/ReFS volume")]
        WINIMAGE_BACKUP_LOCATION_FAT = 2543,

        [Description("The mounted backup volume is inaccessible. Please retry the operation")]
        WINIMAGE_VOLUME_INACCESSIBLE = 2544,

        [Description("There was a failure in preparing the backup image of one of the volumes in the backup set")]
        WINIMAGE_FAILURE_IN_PREPARING = 2545,

        [Description("The drive cannot find the sector requested")]
        WINIMAGE_CANNOT_FIND_SECTOR = 2546,

        [Description("Unable to complete catalogue creation")]
        WINIMAGE_CATALOGUE_POST_PROCESSING_ERROR = 2550,

        [Description("There is not enough free space on the storage location to back up the data")]
        WINIMAGE_NOT_ENOUGH_SPACE = 2551,

        [Description("Your backup history was deleted because the destination media could not write data to the shadow copy storage fast enough")]
        WINIMAGE_BACKUPS_DELETED_VSS_STORAGE_COULD_NOT_GROW_IN_TIME = 2552,

        [Description("Unable to complete catalogue creation by using MFT parser. Disable MFT parsing or run chkdsk for selected volume")]
        WINIMAGE_UNABLE_TO_COMPLETE_CATALOGUE_CREATION_WITH_MFT_PARSER = 2560,

        [Description("Unable to create catalogue by using MFT parser. The legacy (slow) traverser was used instead. Run chkdsk for selected volume to fix the issue.")]
        WINIMAGE_UNABLE_TO_CREATE_CATALOGUE_WITH_MFT_PARSER = 2561,
        #endregion ----- WINIMAGE ERROR DETAILS  2500-2599 -----

        #region ----- SPM ERROR DETAILS  2900-2999 -----

        [Description("Shadow Copy Protection Mode encountered an unexpected problem")]
        SPM_UNEXPECTED_EXCEPTION = 2900,

        [Description("Shadow Copy Protection Mode was not enabled")]
        SPM_NOT_ENABLED = 2901,

        [Description("Shadow Copy Protection Mode could not be disabled")]
        SPM_NOT_DISABLED = 2902,

        [Description("Shadow Copy Protection Mode was not successfully initialized and was disabled")]
        SPM_PROTECTION_FAILED = 2903,

        [Description("Shadow Copy Protection Mode has successfully cleared a fault on the backup volume")]
        SPM_FAULT_CLEARED = 2904,

        [Description("Shadow Copy Protection Mode has detected a VSS fault during the backup and has protected the backup history, however the current backup will have been affected")]
        SPM_CRITICAL_FAULT_AFTER_BACKUP = 2950,

        [Description("Shadow Copy Protection Mode has successfully cleared the fault on the backup volume")]
        SPM_FAULT_CLEARED_AFTER_BACKUP = 2951,

        [Description("Shadow Copy Protection Mode could not be reset after the fault and has been disabled")]
        SPM_PROTECTION_FAILED_AFTER_BACKUP = 2953,

        [Description("Shadow Copy Protection Mode protected the backup history after a fault, and restarted the backup")]
        SPM_FAULT_CAUSED_RETRY = 2954,
        #endregion ----- SPM ERROR DETAILS  2900-2999 -----

        #region ----- RSYNC ERRORS AND WARNINGS -----

        /// <summary>
        /// A command line error occurred.
        /// <p>
        /// Exit code: 1
        /// </summary>
        [Description("Syntax or usage error")]
        RSYNC_SYNTAX_ERROR = 3001,

        /// <summary>
        /// Source and target rsync versions are not compatible or a comms error occurred.
        /// <p>
        /// Exit code: 2
        /// </summary>
        [Description("Protocol incompatibility")]
        RSYNC_PROTOCOL_INCOMPATIBILITY = 3002,

        /// <summary>
        /// An error occurred while selecting files for transfer.
        /// <p>
        /// Exit code: 3
        /// </summary>
        [Description("Errors selecting input/output files, dirs")]
        RSYNC_FILE_SELECTION_ERROR = 3003,

        /// <summary>
        /// The requested rsync action is not currently supported.
        /// <p>
        /// Exit code: 4
        /// </summary>
        [Description("Requested action not supported")]
        RSYNC_ACTION_NOT_SUPPORTED = 3004,

        /// <summary>
        /// rsync tried to start a client-server protocol and failed.
        /// <p>
        /// Exit code: 5
        /// </summary>
        [Description("Error starting client-server protocol")]
        RSYNC_ERROR_STARTING_CLIENT_SERVER_PROTOCOL = 3005,

        /// <summary>
        /// Exit code: 6
        /// </summary>
        [Description("Daemon unable to append to log-file")]
        RSYNC_UNABLE_TO_APPEND_TO_LOG_FILE = 3006,

        /// <summary>
        /// Exit code: 10
        /// </summary>
        [Description("Error in socket I/O")]
        RSYNC_SOCKET_IO_ERROR = 3010,

        /// <summary>
        /// Exit code: 11
        /// </summary>
        [Description("Error in file I/O")]
        RSYNC_FILE_IO_ERROR = 3011,

        /// <summary>
        /// Exit code: 12
        /// </summary>
        [Description("Error in rsync protocol data stream")]
        RSYNC_PROTOCOL_DATA_STREAM_ERROR = 3012,

        /// <summary>
        /// Exit code: 13
        /// </summary>
        [Description("Error with program diagnostics")]
        RSYNC_PROGRAM_DIAGNOSTICS_ERROR = 3013,

        /// <summary>
        /// Exit code: 14
        /// </summary>
        [Description("Error in IPC code")]
        RSYNC_IPC_ERROR = 3014,

        /// <summary>
        /// Sibling crashed.
        /// <p>
        /// Exit code: 15
        /// </summary>
        [Description("Sibling crashed")]
        RSYNC_SIBLING_CRASHED = 3015,

        /// <summary>
        /// Sibling process terminated abnormally.
        /// <p>
        /// Exit code: 16
        /// </summary>
        [Description("Sibling terminated abnormally")]
        RSYNC_SIBLING_TERMINATED_ABNORMALLY = 3016,

        /// <summary>
        /// Exit code: 19
        /// </summary>
        [Description("Received SISGUSR1")]
        RSYNC_RECEIVED_SIGUSR1 = 3019,

        /// <summary>
        /// Exit code: 20
        /// </summary>
        [Description("Received SIGINT, SIGTERM or SIGHUP")]
        RSYNC_RECEIVED_SIGINT = 3020,

        /// <summary>
        /// Exit code: 21
        /// </summary>
        [Description("Some error returned by waitpid()")]
        RSYNC_WAITPID_ERROR = 3021,

        /// <summary>
        /// Exit code: 22
        /// </summary>
        [Description("Error allocating core memory buffers")]
        RSYNC_ERROR_ALLOCATING_CORE_MEMORY_BUFFERS = 3022,

        /// <summary>
        /// Partial transfer due to error.
        /// <p>
        /// Exit code: 23
        /// </summary>
        [Description("Partial transfer due to error")]
        RSYNC_PARTIAL_TRANSFER_DUE_TO_ERROR = 3023,

        /// <summary>
        /// Partial transfer due to vanished source files.
        /// <p>
        /// Exit code: 24
        /// </summary>
        [Description("Partial transfer due to vanished source files")]
        RSYNC_PARTIAL_TRANSFER_DUE_TO_VANISHED_SOURCE_FILES = 3024,

        /// <summary>
        /// Exit code: 25
        /// </summary>
        [Description("The --max-delete limit stopped deletions")]
        RSYNC_MAX_DELETE_LIMIT_STOPPED_DELETIONS = 3025,

        /// <summary>
        /// Exit code: 30
        /// </summary>
        [Description("Timeout in data send/receive")]
        RSYNC_TIMEOUT_IN_DATA_SEND_RECEIVE = 3030,

        /// <summary>
        /// Exit code: 35
        /// </summary>
        [Description("Timeout waiting for daemon connection")]
        RSYNC_TIMEOUT_WAITING_FOR_DAEMON_CONNECTION = 3035,

        /// <summary>
        /// Exit code: 124
        /// </summary>
        [Description("Remote rsync command failed")]
        RSYNC_REMOTE_COMMAND_FAILED = 3124,

        /// <summary>
        /// Exit code: 125
        /// </summary>
        [Description("Remote rsync command was killed")]
        RSYNC_REMOTE_COMMAND_WAS_KILLED = 3125,

        /// <summary>
        /// Exit code: 126
        /// </summary>
        [Description("Remote rsync command not found")]
        RSYNC_REMOTE_COMMAND_NOT_FOUND = 3126,

        /// <summary>
        /// Exit code: 127
        /// </summary>
        [Description("Remote rsync command could not be run")]
        RSYNC_REMOTE_COMMAND_COULD_NOT_BE_RUN = 3127,

        /// <summary>
        /// Exit code: 300
        /// </summary>
        [Description("Could not start rsync")]
        RSYNC_COULD_NOT_START = 3300,

        /// <summary>
        /// Exit code: 301
        /// </summary>
        [Description("SSH error")]
        RSYNC_SSH_ERROR = 3301,

        /// <summary>
        /// Exit code: 302
        /// </summary>
        [Description("Could not establish connection")]
        RSYNC_COULD_NOT_ESTABLISH_CONNECTION = 3302,

        /// <summary>
        /// Exit code: 303
        /// </summary>
        [Description("Connection lost")]
        RSYNC_CONNECTION_LOST = 3303,

        /// <summary>
        /// Exit code: 304
        /// </summary>
        [Description("Could not create destination directory")]
        RSYNC_MKDIR_FAILED = 3304,

        /// <summary>
        /// Exit code: 305
        /// </summary>
        [Description("Could not resolve hostname")]
        RSYNC_HOSTNAME_RESOLUTION_FAILED = 3305,

        /// <summary>
        /// Exit code: 306
        /// </summary>
        [Description("Host key verification failed")]
        RSYNC_HOST_KEY_VERIFICATION_FAILED = 3306,

        /// <summary>
        /// Exit code: 307
        /// </summary>
        [Description("SSH public key authentication failed")]
        RSYNC_SSH_AUTH_FAILED = 3307,

        /// <summary>
        /// Exit code: 308
        /// </summary>
        [Description("Module not recognised by daemon")]
        RSYNC_UNKNOWN_MODULE = 3308,

        /// <summary>
        /// Exit code: 309
        /// </summary>
        [Description("Maximum data transfer exceeded")]
        RSYNC_MAX_DATA_TRANSFER_EXCEEDED = 3309,

        /// <summary>
        /// Exit code: 310
        /// </summary>
        [Description("Not registered with ControlCircle server")]
        RSYNC_NOT_REGISTERED_WITH_CONTROL_CIRCLE = 3310,

        /// <summary>
        /// Exit code: 311
        /// </summary>
        [Description("Rsync internal error. Please click the Solution link for more information and possible solutions.")]
        RSYNC_TP_NUM_C_BUFS_TOO_SMALL = 3311,

        /// <summary>
        /// An unknown exit code was encountered.
        /// <p>
        /// Exit code: any
        /// </summary>
        [Description("Unknown rsync error")]
        RSYNC_UNKNOWN_ERROR = 3399,

        [Description("The Rsync engine is not supported")]
        RsyncUnsupportedWarning = 3398,
        #endregion ----- RSYNC ERRORS AND WARNINGS -----

        #region ----- ZIP ERROR DETAILS  4000-4019 -----

        [Description("Unable to write Zip End of central directory. The backup destination may run out of space")]
        ZIP_END_OF_CENTRAL_DIRECTORY_IO = 4000,

        [Description("Zip64 records IO error")]
        ZIP_ZIP64_IO = 4001,

        [Description("Local file header IO error")]
        ZIP_LOCAL_FILE_HEADER_IO = 4002,

        [Description("Zip extra field is longer than 64KB")]
        ZIP_EXTRA_FIELD_TOO_LONG = 4003,

        [Description("NTFS Streams do not fit in a zip header")]
        ZIP_NTFS_STREAMS_TOO_LONG = 4004,

        [Description("Local file header not found")]
        ZIP_LOCAL_FILE_HEADER_NOT_FOUND = 4005,

        [Description("Central directory not found")]
        ZIP_CENTRAL_DIRECTORY_NOT_FOUND = 4006,

        [Description("End of central directory record not found")]
        ZIP_END_OF_CENTRAL_DIRECTORY_RECORD_NOT_FOUND = 4007,

        [Description("Zip64 End of central directory record not found")]
        ZIP_ZIP64_END_OF_CENTRAL_DIRECTORY_RECORD_NOT_FOUND = 4008,

        [Description("Zip64 End of central directory record locator not found")]
        ZIP_ZIP64_END_OF_CENTRAL_DIRECTORY_RECORD_LOCATOR_NOT_FOUND = 4009,

        [Description("Unable to open NTFS streams of some files, backup of alternate data streams skipped")]
        ZIP_BACKUPSTREAM_READ_ERROR_SERVER_ADMIN_RIGHTS_REQUIRED = 4010,

        [Description("Unable to open NTFS Backup Streams")]
        ZIP_NTFS_STREAM_ERROR = 4011,

        [Description("Cannot write backup catalogue to backup destination")]
        ZIP_CANNOT_WRITE_CATALOGUE_TO_DESTINATION = 4012,

        [Description("Too many file opening errors")]
        ZIP_TOO_MANY_FILE_OPENING_ERRORS = 4013,

        [Description("One or more files could not be opened and will not be backed up")]
        ZIP_ERROR_OPENING_FILE_INPUTSTREAMER = 4014,

        [Description("Error storing auxiliary zip in backup destination")]
        ZIP_ERROR_STORING_AUXZIP = 4015,

        [Description("Unspecified ZipEngine exception. Please contact PrineRex Support Team")]
        ZIP_UNSPECIFIED_ZIPENGINE_EXCEPTION = 4016,

        [Description("One or more files skipped due to compression or encryption error")]
        ZIP_FILE_SKIPPED_DUE_TO_COMPRESSOR_ERROR = 4017,

        [Description("Backup aborted due to too many errors. Some files and folders may not have been backed up.")]
        ZIP_TOO_MANY_SKIPPED_FILES = 4018,

        [Description("The archive bit of one or more files cannot be cleared")]
        ZIP_CANNOT_CLEAR_ARCHIVE_BIT = 4019,

        [Description("Disk I/O error. Disk may run out of space. Check free space and scan the disk")]
        ZIP_IOEXCEPTION = 4020,

        [Description("Unable to write Zip central directory. The backup destination may run out of space")]
        ZIP_CENTRAL_DIRECTORY_ERROR_IO = 4021,

        [Description("Compression aborted due to device I/O error. One or more files may be incomplete in the zip backup")]
        ZIP_COMPRESSION_ABORTED = 4022,

        [Description("One or more files cannot be linked to any existing differential/incremental backups. Please create a full backup.")]
        ZIP_CANNOT_LINK_TO_PREVIOUS_BACKUPS = 4023,

        [Description("One or more catalogues for previous backups may have been corrupted. Please remove the corrupted catalogue(s).")]
        ZIP_CORRUPTED_CATALOGUE = 4024,

        [Description("Duplicate file entries found in a backup catalogue. Please forward the catalogue to PrineRex Support before removing the catalogue.")]
        ZIP_CATALOGUE_DUPLICATE_ITEM = 4025,

        [Description("Duplicate serial numbers found in the catalogue repository. Please remove the offending catalogue(s).")]
        ZIP_CATALOGUE_DUPLICATE_SERIAL = 4026,
        [Description("The data descriptor at the end of a damaged file in the zip backup was not found")]
        ZipRootDescriptor = 4027,

        [Description("A data descriptor in the zip backup is damaged")]
        ZipDataDescriptor = 4028,

        [Description("The data of a file in the zip backup is damaged")]
        ZipDataError = 4029,

        [Description("One or more files of the most recent backup catalogue were not found; they are not in this backup")]
        FilesNotPresentInLastBackup = 4030,

        #endregion ----- ZIP ERROR DETAILS  4000-4019 -----

        #region ----- TAPE DRIVE ERROR DETAILS  4100 - 4112  -----

        [Description("Cannot write MTF header to tape")]
        ZIP_TAPE_CANNOT_WRITE_MTF_HEADER = 4100,

        [Description("End of tape reached")]
        ZIP_TAPE_END_OF_TAPE_REACHED = 4101,

        [Description("No tape in drive")]
        ZIP_TAPE_NO_TAPE_IN_DRIVE = 4102,

        [Description("The tape driver does not support the operation")]
        ZIP_TAPE_OPERATION_NOT_SUPPORTED = 4103,

        [Description("The tape is write-protected")]
        ZIP_TAPE_WRITED_PROTECTED = 4104,

        [Description("No tape drive detected")]
        ZIP_TAPE_NO_TAPE_DRIVE = 4105,

        [Description("Unspecified tape drive error")]
        ZIP_TAPE_UNSPECIFIED_TAPE_ERROR = 4106,

        [Description("Cannot write backup catalogue to tape")]
        ZIP_TAPE_CANNOT_WRITE_CATALOGUE_TO_TAPE = 4107,

        [Description("Tape drive is not ready")]
        ZIP_TAPE_TAPE_DRIVE_NOT_READY = 4108,

        [Description("Media may have changed or tape drive busy loading tape")]
        ZIP_TAPE_MEDIA_MAY_HAVE_CHANGED = 4109,

        [Description("Tape CRC error, possibly caused by ageing tape or dirty tape drive")]
        ZIP_TAPE_CRC_ERROR = 4110,

        [Description("Cannot set up tape drive - ensure it is installed and set up a backup user identity with Administrator rights")]
        ZIP_TAPE_ADMIN_RIGHTS_REQUIRED = 4111,

        [Description("Tape append threshold exceeded - old backups will be overwritten in the next job run.")]
        ZIP_TAPE_TAPE_APPEND_WILL_BE_RESET = 4112,

        #endregion ----- TAPE DRIVE ERROR DETAILS  4100 - 4112  -----

        #region ---------------- TrueCrypt ERROR DETAILS ---------- 4200 - 4205  ------------

        TRUECRYPT_COULD_NOT_MOUNT = 4200,

        TRUECRYPT_COULD_NOT_CREATE = 4201,

        TRUECRYPT_INSUFFICIENT_SPACE = 4202,

        TRUECRYPT_NOT_INSTALLED = 4203,

        TRUECRYPT_CONFLICTING_INSTALL = 4204,

        TRUECRYPT_COULD_NOT_DETERMINE_FREE_SIZE_ON_MEDIA = 4205,

        #endregion ------------ TrueCrypt ERROR DETAILS --------- 4200 - 4205  ------------

        #region ---------------- EXBACKUP COMPLETION CODE DETAILS ---------- 4300 - 4399! ------------

        EXBACKUP_COMPLETION_CODE_BASE = 4300,

        EXBACKUP_COMPLETION_CODE_INSUFFICIENT_MEMORY = 4310,

        EXBACKUP_COMPLETION_CODE_INSUFFICIENT_PERMISSION = 4312,

        EXBACKUP_COMPLETION_CODE_INTERNAL_ERROR = 4313,

        EXBACKUP_COMPLETION_CODE_DEPRECATION = 4314,

        EXBACKUP_COMPLETION_CODE_IMPORTER_INITIALIZATION_FAILED = 4320,

        EXBACKUP_COMPLETION_CODE_EXPORTER_INITIALIZATION_FAILED = 4321,

        EXBACKUP_COMPLETION_CODE_MAPI_ERROR = 4330,

        EXBACKUP_COMPLETION_CODE_OVERFLOW_ERROR = 4331,

        EXBACKUP_COMPLETION_CODE_DATA_CORRUPT = 4350,

        EXBACKUP_COMPLETION_CODE_DATA_INCONSISTENT = 4351,

        EXBACKUP_COMPLETION_CODE_FAILURE = 4399,

        #endregion ---------------- EXBACKUP COMPLETION CODE DETAILS ---------- 4300 - 4399! ------------

        #region ---------------- EXBACKUP EXIT CODE DETAILS ----------- 4400 - 4499 ------------

        EXBACKUP_EXITCODE_BASE = 4400,

        EXBACKUP_EXITCODE_INSTANCE = 4401,

        EXBACKUP_EXITCODE_EXPIRED = 4402,

        EXBACKUP_EXITCODE_SYSTEM_ERROR = 4404,

        EXBACKUP_EXITCODE_CONFLICT = 4405,

        EXBACKUP_EXITCODE_INVALID_COMMAND = 4421,

        EXBACKUP_EXITCODE_INVALID_OPTION = 4422,

        EXBACKUP_EXITCODE_INVALID_OPTION_VALUE = 4423,

        EXBACKUP_EXITCODE_MISSING_ARGUMENT = 4424,

        EXBACKUP_EXITCODE_MISSING_OPTION = 4425,

        EXBACKUP_EXITCODE_UNREADABLE_INI = 4431,

        EXBACKUP_EXITCODE_CONFIG_MISSING = 4432,

        EXBACKUP_EXITCODE_NO_SESSIONS = 4433,

        EXBACKUP_EXITCODE_USER_ABORT = 4451,

        EXBACKUP_EXITCODE_INSUFFICIENT_MEMORY = 4452,

        EXBACKUP_EXITCODE_INSUFFICIENT_DISKSPACE = 4453,

        EXBACKUP_EXITCODE_MAPI_LOAD_FAILURE = 4461,

        EXBACKUP_EXITCODE_MAPI_INIT_FAILURE = 4462,

        #endregion ---------------- EXBACKUP EXIT CODE DETAILS ----------- 4400 - 4499 ------------

        // ------------- COPYASSIST -------------
        [Description("Cannot create destination directory")]
        COPYASSIST_CANNOT_CREATE_DESTINATION_DIRECTORY = 4500,

        #region ----- ISCSI  4600-4699 -----

        [Description("Cannot mount your iSCSI Target")]
        ISCSI_CANNOT_MOUNT = 4600,
        [Description("The partition of the iSCSI target could not be found")]
        ISCSIFailedToGetPartition = 4601,
        #endregion ----- ISCSI  4600-4699 -----

        #region ----- CLUSTER SHARED VOLUMES 4700-4799 -----

        [Description("Cannot process a cluster shared volume")]
        CANNOT_PROCESS_CLUSTER_SHARED_VOLUME = 4700,

        [Description("Cannot prepare a cluster shared volume")]
        CANNOT_PREPARE_CLUSTER_SHARED_VOLUME = 4701,

        [Description("A backup is currently running on another cluster node. A cluster shared volume cannot be backed up simultaneously on more than one node")]
        CANNOT_RUN_CONCURRENT_CSV_BACKUP = 4702,

        [Description("Cannot create differencing VHD for quick restore")]
        CANNOT_CREATE_DIFFERENCING_VHD_FOR_QUICK_RESTORE = 4703,

        [Description("Cannot reparent differencing VHD for quick restore")]
        CANNOT_REPARENT_DIFFERENCING_VHD_FOR_QUICK_RESTORE = 4704,

        [Description("VHD API required for creating CSV quick restore points is not available")]
        VHD_API_NOT_AVAILABLE_FOR_CREATING_QUICK_RESTORE_POINTS = 4705,

        [Description("Cannot create quick restore points for CSV backup")]
        CANNOT_CREATE_QUICK_RESTORE_POINTS_FOR_CSV_BACKUP = 4706,

        [Description("One or more HyperV guests were not running on this host when the backup started, but have subsequently failed over or migrated to this host, and so may not have been backed up on any host")]
        VM_MISSED_BACKUP = 4707,

        [Description("CSV backup destination cleanup failed")]
        CSV_DESTINATION_CLEANUP_FAILED = 4708,

        [Description("Backup has completed but PrineRex was unable to detect virtual machines that may have missed backup.")]
        CSV_UNABLE_TO_DETECT_VM_MISSED_BACKUP = 4709,

        [Description("CSV staging disk has not been set up, skipping CSV backup")]
        CSV_STAGING_DISK_NOT_SET_UP = 4710,

        [Description("Backup of HyperV components hosted on cluster shared volumes is not supported in Server 2012. The following components were skipped:")]
        CSV_HYPERV_COMPONENTS_SKIPPED_SERVER2012 = 4711,
        #endregion ----- CLUSTER SHARED VOLUMES 4700-4799 -----

        #region ----- DataContainer  4800-4899 -----

        [Description("Could not resize the container file")]
        CONTAINER_COULD_NOT_RESIZE = 4800,

        [Description("Could not mount Data container")]
        VHDCONTAINER_COULD_NOT_MOUNT = 4801,

        [Description("Could not create Data container")]
        VHDCONTAINER_COULD_NOT_CREATE = 4802,

        [Description("Insufficient free space to create or enlarge Data container")]
        VHDCONTAINER_INSUFFICIENT_SPACE = 4803,

        [Description("The RealSCSI VHD driver used by PrineRex is not installed")]
        VHDCONTAINER_REALSCSI_NOT_INSTALLED = 4804,

        [Description("Backup destination contains Data Container of different type.")]
        DATACONTAINER_OTHER_TYPE_EXISTS = 4805,

        [Description("Cannot create Data Container of type VHDX.")]
        VHDXCONTAINER_CANT_CREATE = 4806,

        [Description("A system recovery cannot be performed using a backup in a VHDX Data container")]
        VHDXCONTAINER_HARDWARE_RECOVERY_NOT_AVAILABLE = 4807,

        [Description("The backup destination uses a sparse file system, which does not support Data Containers larger than 2TB")]
        VHDCONTAINER_CANT_CREATE_SPARSE_FILE = 4808,

        [Description("The backup destination uses a sparse file system, which doesn't support the existing VHDX Data Container")]
        VHDCONTAINER_CANT_MOUNT_VHDX_SPARSE_FILE = 4809,

        [Description("Bare metal recovery could fail with a BSOD. Change Data Container to VHDX to avoid the problem")]
        VHDCONTAINER_BMR_RESTORE_COULD_FAIL = 4810,

        [Description("Cannot access the Data Container")]
        DataContainerNotAccessible = 4811,

        #endregion ----- DataContainer  4800-4899 -----

        #region ----- Restore Test  4900-4999 -----

        [Description("One or more files failed the restore simulation")]
        RESTORETEST_TEST_ERROR = 4900,

        [Description("Unable to perform the restore simulation because the file catalogue is not available")]
        RESTORETEST_FILE_CATALOGUE_NOT_AVAILABLE = 4901,

        [Description("No files were selected for the restore simulation")]
        RESTORETEST_NO_FILE_SELECTED = 4902,

        [Description("An unexpected error occurred while running the restore simulation")]
        RESTORETEST_UNEXPECTED_ERROR = 4903,

        [Description("No volumes were found during the full restore simulation")]
        RESTORETEST_NO_VOLUME_FOUND = 4904,

        #endregion ----- Restore Test  4900-4999 -----

        #region ----- Backup Verification 4910-4959 -----

        [Description("Unable to access files in backup for Exchange consistency check")]
        EXCHANGE_CHECK_UNABLE_TO_ACCESS_FILES_IN_BACKUP = 4910,

        [Description("Unable to extract backed up files for the Exchange consistency checks")]
        EXCHANGE_CHECK_UNABLE_TO_EXTRACT_FILES_IN_BACKUP = 4911,

        [Description("One or more database files in the backup, failed the Exchange consistency checks")]
        EXCHANGE_CHECK_FAILED_CONSISTENCH_CHECK = 4912,

        [Description("Exchange VSS consistency check failed.")]
        EXCHANGE_VSS_CONSISTENCY_CHECK_FAILED = 4913,

        [Description("Unable to access backed up files for the Hyper-V guest validation")]
        HYPERV_CHECK_UNABLE_TO_ACCESS_FILES_IN_BACKUP = 4920,

        [Description("Unable to mount one or more Hyper-V guest VHDs from the backup")]
        HYPERV_CHECK_UNABLE_TO_MOUNT_VHD = 4921,

        [Description("One or more VHDs failed the integrity test")]
        HYPERV_CHECK_UNABLE_TO_VALIDATE_VHD_INTEGRITY = 4922,

        [Description("Unable to complete catalogue creation by using MFT parser for the Hyper-V guest. Disable MFT parsing or run chkdsk for Hyper-V guest volume")]
        HYPERV_UNABLE_TO_COMPLETE_CATALOGUE_CREATION_WITH_MFT_PARSER = 4930,

        [Description("Unable to create catalogue by using MFT parser for the Hyper-V guest. The legacy (slow) traverser was used instead. Run chkdsk for Hyper-V guest volume to fix the issue.")]
        HYPERV_UNABLE_TO_CREATE_CATALOGUE_WITH_MFT_PARSER = 4931,

        [Description("Hyper-V VSS consistency check failed.")]
        HYPERV_VSS_CONSISTENCY_CHECK_FAILED = 4932,

        [Description("An error occurred while running the backup verification")]
        BACKUP_VERIFICATION_GENERAL_ERROR = 4940,

        [Description("VHD driver is not available")]
        BACKUP_VERIFICATION_SKIPPED_VHD_DRIVER_NOT_AVAILABLE = 4941,

        [Description("The user cancelled the backup verification")]
        BACKUP_VERIFICATION_CANCELLED = 4942,

        [Description("Temporary directory cannot be created")]
        BACKUP_VERIFICATION_CANNOT_CREATE_TEMPDIR = 4943,

        #endregion ----- Exchange Consistency check 4910-4959 -----

        #region ----- Shadow Storage Management  5000-5099 -----

        /// <summary>
        /// Could not obtain current size of the shadow storage area
        /// </summary>
        [Description("Could not retrieve or set Shadow Storage maximum size")]
        SSM_UNEXPECTED = 5001,

        /// <summary>
        /// Shadow Storage Management - Unbounded size successfully requested
        /// Set to Unbounded size (use all available space on the destination volume)
        /// </summary>
        [Description("Shadow Storage size successfully changed to use all available space on the destination volume<br /></td></tr><tr style=\"visibility:hidden;display:none\"><td>")]
        SSM_SET_UNBOUNDED = 5002,

        /// <summary>
        /// Shadow Storage Management -  Other process has set the shadow storage size
        /// </summary>
        [Description("Shadow Storage size was modified after it has been set by PrineRex")]
        SSM_MODIFIED_BY_OTHER = 5003,

        /// <summary>
        /// Shadow Storage Management - No diff area on specified volume
        /// Diff area moved
        /// </summary>
        [Description("Shadow Storage was moved to a different volume")]
        SSM_NO_DIFF_AREA_ON_VOLUME = 5004,
        #endregion ----- Shadow Storage Management  5000-5099 -----

        #region ----- BitLocker Errors  5100-5199 -----

        /// <summary>
        /// BitLocker USB key not found
        /// </summary>
        [Description("BitLocker USB media (for encryption key) not found")]
        BITLOCKER_USB_KEY_NOT_FOUND = 5100,

        /// <summary>
        /// BitLocker USB key folder not found
        /// </summary>
        [Description("BitLocker key folder not found")]
        BITLOCKER_USB_KEY_FOLDER_NOT_FOUND = 5101,

        /// <summary>
        /// BitLocker key not found
        /// </summary>
        [Description("BitLocker key not found")]
        BITLOCKER_KEY_NOT_FOUND = 5102,

        /// <summary>
        /// BitLocker error - generic / unknown failure
        /// </summary>
        [Description("A BitLocker error has occurred")]
        BITLOCKER_ERROR = 5103,

        /// <summary>
        /// BitLocker error - destination not fully encrypted (encryption in progress?)
        /// </summary>
        [Description("BitLocker backup destination has not been fully encrypted")]
        BITLOCKER_NOT_FULLY_ENCRYPTED = 5104,

        /// <summary>
        /// BitLocker error - cannot store key due to backup destination having missing drive letter label info
        /// </summary>
        [Description("The BitLocker key cannot be stored on the same destination as the backup")]
        BITLOCKER_CANNOT_STORE_KEY_ON_SAME_DESTINATION_AS_BACKUP = 5105,

        /// <summary>
        /// Cannot unlock the BitLocker-encrypted drive.
        /// </summary>
        [Description("Error unlocking the BitLocker-encrypted drive")]
        BITLOCKER_UNLOCK_ERROR = 5106,

        /// <summary>
        /// BitLocker error - cannot mount due to backup destination needs to be mounted.
        /// </summary>
        [Description("Cannot mount BitLocker-enabled destination")]
        BITLOCKER_COULD_NOT_MOUNT = 5107,

        /// <summary>
        /// BitLocker error - cannot access or unlock the Bitlocker-encrypted drive.
        /// </summary>
        [Description("Error accessing or unlocking the Bitlocker-encrypted drive")]
        BITLOCKER_COULD_NOT_ACCESS_OR_UNLOCK = 5108,

        /// <summary>
        /// BitLocker quick encryption success
        /// </summary>
        [Description("BitLocker backup destination was encrypted successfully")]
        BITLOCKER_QUICK_ENCRYPTION_SUCCESS = 5109,


        #endregion ----- BitLocker Errors  5100-5199 -----

        #region ----- Prepare for Shadow Copy (pre-backup) Errors  5200-5299 -----

        /// <summary>
        /// Error encountered
        /// </summary>
        [Description("Error preparing backup destination")]
        PREPARE_DESTINATION_ERROR = 5200,

        /// <summary>
        /// Unknown error preparing for shadow copy
        /// </summary>
        [Description("Unknown error preparing backup destination")]
        PREPARE_DESTINATION_UNKNOWN_ERROR = 5201,

        /// <summary>
        /// Recommended minimum backup destination size: 1.5 times source size
        /// </summary>
        [Description("It is recommended that the backup destination's available space is at least 1.5 times larger than the source data being backed up.")]
        RECOMMEND_DISK_SPACE = 5202,

        /// <summary>
        /// Boot environment can be updated on the backup destination
        /// </summary>
        [Description("The backup media will be made bootable automatically.")]
        BBM_USE_EXISTING = 5203,

        /// <summary>
        /// Boot environment will be created on the backup destination
        /// </summary>
        [Description("The backup media will be made bootable automatically.")]
        BBM_CREATE = 5204,

        /// <summary>
        /// The destination drive will be shrunk to create space for a bootable BA partition
        /// </summary>
        [Description("The backup media will be made bootable automatically.")]
        BBM_SHRINK = 5205,

        /// <summary>
        /// Not enough space for the boot environment partition
        /// </summary>
        [Description("The media can't be made bootable due to insufficient disk space available.")]
        BBM_NOT_ENOUGH_SPACE = 5206,

        /// <summary>
        /// Backup destination drive is using GPT
        /// </summary>
        [Description("GPT disks are not compatible with BIOS boot mode.")]
        BBM_WRONG_FORMAT = 5207,

        /// <summary>
        /// Backup destination can't be made bootable in the boot environment
        /// </summary>
        [Description("The backup media can't be made bootable because it is not suitably formatted.")]
        BBM_INCOMPATIBLE = 5208,

        /// <summary>
        /// Not possible to check if backup destination can be prepared
        /// </summary>
        [Description("PrineRex cannot check if it can automatically create a boot environment on this backup media.")]
        BBM_FAILED_TO_CHECK = 5209,

        /// <summary>
        /// Destination boot environment does not need to be updated
        /// </summary>
        [Description("The backup media boot environment is up to date.")]
        BBM_UP_TO_DATE = 5210,

        /// <summary>
        /// Boot environment updated on the destination partition
        /// </summary>
        [Description("The backup media was made bootable.")]
        BBM_DONE_USE_EXISTING = 5212,

        /// <summary>
        /// Boot environment created on the backup destination partition
        /// </summary>
        [Description("The backup media was made bootable.")]
        BBM_DONE_CREATE = 5213,

        /// <summary>
        /// The boot environment partition has been created by shrinking the destination drive partition
        /// </summary>
        [Description("The backup media was made bootable.")]
        BBM_DONE_SHRINK = 5214,

        /// <summary>
        /// No free drive letters left. Cannot create boot environment partition
        /// </summary>
        [Description("The backup media cannot be made bootable.")]
        BBM_NO_MORE_PARTITIONS = 5215,

        /// <summary>
        /// User action required to shrink the backup destination partition and create a boot environment partition
        /// </summary>
        [Description("The backup media will not be made bootable because an existing partition needs to be shrunk to free up space for a new bootable partition.")]
        BBM_SHRINK_MANUALLY = 5216,

        /// <summary>
        /// Boot environment not created. User must shrink the backup destination partition and create a boot environment partition
        /// </summary>
        [Description("The backup media was not made bootable because an existing partition needs to be shrunk to free up space for a new bootable partition.")]
        BBM_DONE_SHRINK_MANUALLY = 5217,

        /// <summary>
        /// Unspecified issue during boot environment creation
        /// </summary>
        [Description("An error occurred while the media was being made bootable.")]
        BBM_FAILED_ERROR = 5218,

        /// <summary>
        /// The boot environment operation timed out
        /// </summary>
        [Description("An operation timed out while making the backup media bootable.")]
        BBM_TIMEOUT = 5219,

        #endregion ----- Prepare for Shadow Copy (pre-backup) Errors  5200-5299 -----

        #region ----- Hyper-V pending rapid recovery 5300-5399 -------

        /// <summary>
        /// Cannot back up a VM that has been rapidly recovered
        /// </summary>
        [Description("Cannot back up a rapidly recovered Hyper-V guest")]
        CANNOT_BACKUP_RAPIDLY_RECOVERED_GUEST = 5300,

        /// <summary>
        /// Cannot back up because destination has been rapidly recovered
        /// </summary>
        [Description("Cannot back up to a destination hosting a rapidly recovered Hyper-V guest")]
        CANNOT_BACKUP_TO_DESTINATION_HOSTING_RAPIDLY_RECOVERED_GUEST = 5301,

        #endregion ----- Hyper-V pending rapid recovery 5300-5399 -------

        #region ----- Next Gen Engine Errors 6100-6199 -----

        [Description("Next Gen Engine No Errors")]
        LAZARUS_ENGINE_OK_ERROR = 6100,

        [Description("Next Gen Engine Cancelled by user")]
        LAZARUS_ENGINE_USER_CANCELED_ERROR = 6101,

        [Description("Next Gen Engine Undefined error")]
        LAZARUS_ENGINE_UNDEFINED_ERROR = 6102,

        [Description("Next Gen Engine Memory error")]
        LAZARUS_ENGINE_MEMORY_ERROR = 6103,

        [Description("Next Gen Engine Logic error")]
        LAZARUS_ENGINE_LOGIC_ERROR = 6104,

        [Description("Next Gen Engine Test error")]
        LAZARUS_ENGINE_TEST_ERROR = 6105,

        [Description("Next Gen Engine DLL error")]
        LAZARUS_ENGINE_DLL_ERROR = 6106,

        [Description("Next Gen Engine WINAPI error")]
        LAZARUS_ENGINE_WINAPI_ERROR = 6107,

        [Description("Next Gen Engine Volume Management error")]
        LAZARUS_ENGINE_VOLUMEMGMT_ERROR = 6108,

        [Description("Next Gen Engine Disk Management error")]
        LAZARUS_ENGINE_DISKMGMT_ERROR = 6109,

        [Description("Next Gen Engine NTFSLIB error")]
        LAZARUS_ENGINE_NTFSLIB_ERROR = 6110,

        [Description("Next Gen Engine IO Destination error")]
        LAZARUS_ENGINE_IO_DESTINATION_ERROR = 6111,

        [Description("Next Gen Engine IO Disk error")]
        LAZARUS_ENGINE_IO_DISK_ERROR = 6112,

        [Description("Next Gen Engine IO File error")]
        LAZARUS_ENGINE_IO_FILE_ERROR = 6113,

        [Description("Next Gen Engine IO Verify error")]
        LAZARUS_ENGINE_IO_VERIFY_ERROR = 6114,

        [Description("Next Gen Engine IO Source error")]
        LAZARUS_ENGINE_IO_SOURCE_ERROR = 6115,

        [Description("Next Gen Engine VDS COM error")]
        LAZARUS_ENGINE_VDS_COM_ERROR = 6116,

        [Description("Next Gen Engine VDS VHD error")]
        LAZARUS_ENGINE_VDS_VHD_ERROR = 6117,

        [Description("Next Gen Engine VSS error")]
        LAZARUS_ENGINE_VSS_ERROR = 6118,

        [Description("Next Gen Engine Create Directory error")]
        LAZARUS_ENGINE_CREATEDIR_ERROR = 6119,

        [Description("Next Gen Engine Delete File error")]
        LAZARUS_ENGINE_DELETEFILE_ERROR = 6120,

        [Description("Next Gen Engine Disk size error")]
        LAZARUS_ENGINE_DISKSIZE_ERROR = 6121,

        [Description("Next Gen Engine Disk full error")]
        LAZARUS_ENGINE_DISKFULL_ERROR = 6122,

        [Description("Next Gen Engine Access denied error")]
        LAZARUS_ENGINE_ACCESS_DENIED_ERROR = 6123,

        [Description("Next Gen Engine Path or file not found error")]
        LAZARUS_ENGINE_OBJECT_NOT_FOUND_ERROR = 6124,

        [Description("The network path was not found or unexpected network error occurred")]
        LAZARUS_ENGINE_NETWORK_PATH_NOT_FOUND_ERROR = 6125,

        [Description("The source disk layout is unsupported")]
        LAZARUS_ENGINE_SOURCE_DISK_LAYOUT_ERROR = 6126,

        [Description("The previously failed reverse-incremental backup was recovered, but data for a small number of operating-system files could not be preserved exactly and was reconstructed on a best-effort basis. This restore point is usable; verify it before relying on it.")]
        LAZARUS_ENGINE_FIX_REVERSE_INCREMENTAL_REVERTED_DEGRADED = 6990,

        [Description("The automount is disabled. Please enable automount by running - \"mountvol /e\"")]
        LAZARUS_ENGINE_AUTOMOUNT_IS_DISABLED_WARNING = 6991,

        [Description("The reverse-incremental log of the previous backup is corrupt and the backup chain could not be repaired. Older restore points for this job may be incomplete. Verify them before relying on them and contact support. To resume backups, the job must be re-seeded with a new full backup.")]
        LAZARUS_ENGINE_FIX_REVERSE_INCREMENTAL_LOG_CORRUPT = 6992,

        [Description("An error occurred copying InstantBoot application to the backup destination")]
        LAZARUS_ENGINE_INSTANTBOOT_COPY_ERROR = 6993,

        [Description("Failed to fix previous reverse incremental backup; that backup has been reverted and the current backup needs to be re-run")]
        LAZARUS_ENGINE_FIX_REVERSE_INCREMENTAL_REVERTED_RETRY_BACKUP = 6994,


        [Description("The previously failed reverse-incremental backup of this job was fixed in the parent folder. The backup operation must be started again to continue.")]
        LAZARUS_ENGINE_FIXED_PREVIOUS_REVERSE_INCREMENTAL_IN_THE_PARENT_FOLDER = 6995,

        [Description("The previously failed reverse-incremental backup of this job was fixed.")]
        LAZARUS_ENGINE_FIXED_PREVIOUS_REVERSE_INCREMENTAL = 6996,

        [Description("The backup failed because the reverse-incremental merge operation was interrupted.")]
        LAZARUS_ENGINE_REVERSE_INCREMENTAL_FAILED = 6997,

        [Description("Failed to fix previous reverse incremental backup.")]
        LAZARUS_ENGINE_FIX_REVERSE_INCREMENTAL_FAILED = 6998,

        [Description("Unable to reuse the destination. Please choose another one.")]
        LAZARUS_ENGINE_CHANGE_DESTINATION_ERROR = 6999,
        #endregion ----- Next Gen Engine Errors 6100-6199 -----

        #region ------------ Cloud City Engine error/ status codes 7000-7099 ------------

        [Description("Cloud backup password incorrect")]
        CLOUD_CITY_WRONG_PASSWORD = 7000,

        [Description("Could not create container")]
        CLOUD_CITY_COULD_NOT_CREATE_CONTAINER = 7001,

        [Description("Could not back up catalogue")]
        CLOUD_CITY_COULD_NOT_BACKUP_CATALOGUE = 7002,

        [Description("Catalogue may be incomplete")]
        CLOUD_CITY_CATALOGUE_MAYBE_INCOMPLETE = 7003,

        [Description("Reuse of existing cloud container is not supported")]
        CLOUD_CITY_CAN_NOT_REUSE_CONTAINER = 7004,

        [Description("Cannot connect to the cloud destination")]
        CLOUD_CITY_DESTINATION_UNREACHABLE = 7005,

        [Description("Invalid credentials or error connecting to the cloud destination")]
        CLOUD_CITY_INVALID_CREDENTIALS = 7006,

        [Description("An error occurred while finalizing the cloud backup.  Please select a new container for the backup.")]
        CLOUD_CITY_ERROR_FINALIZING_BACKUP = 7007,

        [Description("Unable to finalize the cloud backup.")]
        CLOUD_CITY_UNEXPECTED_ISSUE_FINALIZING_BACKUP = 7008,

        [Description("This cloud container already exists in a different region. Please select the correct region or change the container name.")]
        CLOUD_CITY_INCORRECT_REGION_SELECTED = 7009,

        [Description("An unexpected error occurred while backing up to the cloud.")]
        CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION = 7010,

        [Description("While cleaning up old backups in the cloud, PrineRex encountered an error in the chunk identification process. The error has been internally handled by PrineRex, and no action is required from the user.")]
        CLOUD_CITY_GARBAGE_COLLECTOR_WRONG_CHUNK_IDENTIFICATION = 7011,

        [Description("An error occurred while validating the cloud backup.  Please run the backup again.")]
        CLOUD_CITY_ERROR_VALIDATING_BACKUP = 7012,

        [Description("Unable to validate the cloud backup.  Please run the backup again.")]
        CLOUD_CITY_UNEXPECTED_ISSUE_VALIDATING_BACKUP = 7013,

        [Description("Cannot connect to WebDAV Destination due to SSL certificate error.")]
        CLOUD_CITY_WEBDAV_SSL_CERTIFICATE_ERROR = 7014,

        [Description("Cloud container's lifecycle configuration may interfere with cloud backups.")]
        CLOUD_CITY_INCOMPATIBLE_CONTAINER_LIFECYCLE_CONFIGURATION = 7015,

        [Description("An error occurred while checking cloud container's lifecycle configuration.")]
        CLOUD_CITY_FAILED_CHECKING_LIFECYCLE_CONFIGURATION = 7016,

        [Description("Could not back up data required for bare metal recovery. Bare metal recovery will not be possible.")]
        CLOUD_CITY_COULD_NOT_BACKUP_BMR_METADATA = 7017,

        [Description("Could not delete old catalogues")]
        CLOUD_CITY_COULD_NOT_DELETE_OLD_CATALOGUES = 7018,

        [Description("An error occurred while checking the key file in the Amazon S3 bucket.  Please ensure that the entered region matches the region of the bucket.")]
        CLOUD_CITY_POSSIBLE_REGION_MISMATCH = 7019,

        [Description("Unable to complete the cloud backup validation due to the timeout setting.")]
        CLOUD_CITY_TIMEOUT_EXPIRED_VALIDATING_BACKUP = 7020,

        [Description("An unexpected error occurred while validating the existing container.")]
        CLOUD_CITY_UNEXPECTED_CONTAINER_VALIDATION_EXCEPTION = 7021,

        [Description("Immutability is enabled for this container, but no retention period is set in your cloud provider. Edit the job and set the retention days or configure the default retention period in your cloud provider.")]
        CLOUD_CITY_IMMUTABILITY_IS_CONFIGURED_WITHOUT_RETENTION_DAYS = 7022,

        [Description("Immutability requires Versioning to be enabled in your cloud provider settings.")]
        CLOUD_CITY_COMPLIANCE_IS_CONFIGURED_WITHOUT_VERSIONING = 7023,

        [Description("Immutability requires a default retention period to be configured in your cloud provider.")]
        CLOUD_CITY_COMPLIANCE_IS_CONFIGURED_WITHOUT_DEFAULT_RETENTION = 7024,

        [Description("Unable to determine the Immutability configuration of the cloud container.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATION_CANT_BE_DETERMINED = 7025,

        [Description("Azure container-level Immutability is not supported. Please enable version-level Immutability in your cloud provider settings accordingly.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATION_IS_CONTAINER_LEVEL = 7026,

        [Description("The job is configured with Immutability enabled, but the cloud container is not. Enable Immutability in your cloud provider's settings, or disable 'Enable cloud immutable backups' in the job settings.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATIONS_MISMATCH_CLOUD = 7027,

        [Description("The cloud container has Immutability enabled, but the job does not. Enable 'Cloud immutable backups' in the job settings.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATIONS_MISMATCH_LOCAL = 7028,

        [Description("The container uses the new Cloud Immutability format, but the job is not configured accordingly. Enable 'Cloud immutable backups' in the job settings and verify that Immutability is enabled in the cloud container.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATIONS_MISMATCH_FORMAT = 7029,

        [Description("The cloud container is in an invalid state, possibly due to manual modification. Revert the changes if possible, or clear the container to reuse it for future backups.")]
        CLOUD_CITY_CONTAINER_IS_IN_INVALID_STATE = 7030,

        [Description("The cloud container has immutability enabled, but this backup was created using a version of PrineRex that does not support cloud immutability. If the cloud data becomes corrupted, PrineRex will not be able to leverage the container's immutability features to seamlessly recover the original data. We recommend that you create a new immutable cloud backup job using a new cloud container with immutability enabled. This will ensure full compatibility and protection.")]
        CLOUD_CITY_CONTAINER_IS_NOT_FULLY_PROTECTED = 7031,

        [Description("A valid BackupCare subscription is required to use Cloud Immutability")]
        CLOUD_CITY_IMMUTABILITY_UNLICENSED = 7032,

        CLOUD_CITY_IMMUTABILITY_EXPIRY_WARNING = 7033,

        [Description("Immutability is enabled in both the job and the cloud container, but the existing objects in the container do not support immutability. Automatic upgrade of these objects is not supported. To use Immutability, create a new job or a new container configured for immutable storage.")]
        CLOUD_CITY_IMMUTABILITY_OLD_FORMAT_UPGRADE_NOT_SUPPORTED = 7034,

        [Description("Cloud Immutability is currently in BETA. We recommend using it only in non-critical environments.")]
        CLOUD_CITY_IMMUTABILITY_IS_BETA_FEATURE = 7035,

        [Description("The specified immutable container was not found. Please create the container via your cloud provider's portal, and ensure immutability is enabled in its configuration.")]
        CLOUD_CITY_COULD_NOT_GET_IMMUTABLE_CONTAINER = 7036,

        [Description("PrineRex could not verify the Immutability settings for this container due to access denial. In some cloud platforms, application keys created for non-immutable buckets may lack the necessary permissions. To resolve this, enable Immutability in your cloud storage account, generate a new application key, and try again.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATION_CANT_BE_DETERMINED_ACCESS_DENIED = 7037,

        [Description("Cloud container's Immutability configuration is enabled, but the cloud provider settings are different to the ones set in job settings. Please remove the default settings if possible or set them to the same value specified in UI.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATION_MISMATCH = 7038,

        [Description("Cloud container's Immutability provider settings were updated to the ones set in job settings.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATION_UPDATED = 7039,

        [Description("Wasabi's Compliance Mode is not supported. Instead please enable Object Lock when creating a new bucket in Wasabi.")]
        CLOUD_CITY_IMMUTABILITY_WASABI_COMPLIANCE_NOT_SUPPORTED = 7040,

        [Description("Immutability is configured with Governance/Unlocked policy. Please remove the default retention or set it to Compliance/Locked policy.")]
        CLOUD_CITY_IMMUTABILITY_CONFIGURATION_IS_GOVERNANCE = 7041,

        [Description("Cloud data immutability turned on.")]
        CLOUD_CITY_IMMUTABILITY_PROTECTION_NOTICE = 7042,

        [Description("An error occurred while collecting unused chunks.")]
        CLOUD_CITY_GARBAGE_COLLECTOR_ERROR = 7043,

        [Description("Could not generate catalogue")]
        CLOUD_CITY_COULD_NOT_GENERATE_CATALOGUE = 7044,

        [Description("Could not upload Cyber Black Box™ data file to the cloud.")]
        CLOUD_CITY_COULD_NOT_UPLOAD_FORENSICS = 7045,

        [Description("Could not apply retention policy to the cloud container.")]
        CLOUD_CITY_COULD_NOT_APPLY_RETENTION_POLICY = 7046,

        [Description("Could not list cloud backups")]
        CLOUD_CITY_COULD_NOT_LIST_BACKUPS = 7047,

        [Description("Cannot compile cloud media usage report.")]
        CLOUD_CITY_MEDIA_USAGE_CANNOT_COMPILE = 7048,

        #endregion ----- Cloud City Engine error/ status codes 7000-7099 ------------

        #region ----- Ransomware related issues messages (8000-8099) -----

        [Description("A ransomware infection has been detected")]
        RANSOMWARE_DETECTION = 8000,

        [Description("A possible ransomware infection has been detected")]
        RANSOMWARE_POSSIBLE_DETECTION = 8001,

        [Description("PrineRex is blocked because of a ransomware detection")]
        BLOCKED_BECAUSE_OF_RANSOMWARE = 8002,

        [Description("The user skipped the CryptoSafeGuard™ scan step")]
        SKIPPED_RANSOMWARE_DETECTION = 8003,

        [CryptoSafeGuardSubscriptionExpiring]
        RANSOMWARE_UNLICENSED = 8004,

        RANSOMWARE_EXPIRY_WARNING = 8005,

        [Description("An unexpected error occurred during the CryptoSafeGuard™ detection step")]
        RANSOMWARE_DETECTION_UNEXPECTED_ERROR = 8006,

        [Description("An unexpected error occurred during the CryptoSafeGuard™ protection step")]
        RANSOMWARE_PROTECTION_UNEXPECTED_ERROR = 8007,

        [Description("The creation of a temporary CryptoSafeGuard™ Hyper-V guest checkpoint timed out.")]
        RANSOMWARE_GUEST_CHECKPOINT_TIMEOUT = 8008,

        [Description("The CryptoSafeGuard™ scan did not run because another scan was in progress.")]
        RANSOMWARE_SKIPPED_BECAUSE_MULTIPLE_INSTANCES = 8009,

        [Description("Deletion of a temporary CryptoSafeGuard™ Hyper-V guest checkpoint failed.")]
        RANSOMWARE_GUEST_CHECKPOINT_NOT_DELETED = 8010,

        [Description("Some signs of a ransomware infection have been detected")]
        RANSOMWARE_UNLIKELY_DETECTION = 8011,

        [Description("An unexpected error occurred while starting the CryptoSafeGuard™ shield.")]
        RANSOMWARE_PROTECTION_UNABLE_TO_START_SHIELD = 8012,

        [Description("A timeout occurred while collecting storage information for Cyber Black Box™.")]
        FORENSICS_COLLECTION_TIMEOUT_STORAGE = 8013,

        [Description("A timeout occurred while collecting information for Cyber Black Box™.")]
        FORENSICS_COLLECTION_TIMEOUT_GENERAL = 8014,

        [Description("An error occurred while collecting information for Cyber Black Box™.")]
        FORENSICS_COLLECTION_ERROR = 8015,

        #endregion ------- Ransomware related issues messages (8000-8099) -----

        #region ----- CBFS general errors (8100-8199) -----
        [Description("CBFS Connect failed to initialize.")]
        CBFS_CONNECT_INITIALIZATION_ERROR = 8100,

        [Description("CBFS Connect is not installed. Unable to continue.")]
        CBFS_CONNECT_NOT_INSTALLED_ERROR = 8101,
        #endregion ----- CBFS general errors (8100-8199) -----

        #region ----- Backup integrity validation errors (8200-8299) -----
        [Description("Integrity database for the directory not found.")]
        BIV_INTEGRITY_DATA_DB_NOT_FOUND = 8200,

        [Description("File not found in the backup.")]
        BIV_FILE_NOT_FOUND_IN_BACKUP = 8201,

        [Description("No integrity data for the file is present in the backup.")]
        BIV_INTEGRITY_DATA_FOR_FILE_NOT_PRESENT = 8202,

        [Description("Cannot calculate file checksum.")]
        BIV_FAILED_TO_CALCULATE_HASH = 8203,

        [Description("Checksums do not match.")]
        BIV_FAILED_HASH_MISMATCH = 8204,

        [Description("Directory not found in the backup.")]
        BIV_DIRECTORY_NOT_FOUND_IN_BACKUP = 8205,

        [Description("No files/directories found for verification.")]
        BIV_NO_ITEMS_FOUND_FOR_VERIFICATION = 8206,

        [Description("One or more files/directories failed verification.")]
        BIV_ONE_OR_MORE_ITEMS_FAILED_VERIFICATION = 8207,

        [Description("Cannot read file from backup.")]
        BIV_FAILED_TO_READ_BACKUP = 8208,

        [Description("Unable to verify because Quick catalogue is turned on.")]
        BIV_FAST_CATALOGUE_IS_ON = 8209,

        [Description("Verification aborted: the backup volume was externally altered during the operation.")]
        BIV_VERIFICATION_ABORTED_STORAGE_FAILURE = 8210,

        #endregion ----- Backup integrity validation errors (8200-8299) -----

        #region ----- Optical discs and disc writing (7500-7599) -----
        [Description("Successful")]
        SUCCESSFUL = 0,

        [Description("The optical drive cannot be found, or access to it was denied.")]
        OPTICAL_CANNOT_FIND_DRIVE_OR_ACCESS_DENIED = 7500,

        [Description("There is no disc in the optical drive.")]
        OPTICAL_NO_DISK_IN_DRIVE = 7501,

        [Description("The disc in the optical drive is not the one expected.")]
        OPTICAL_WRONG_DISC = 7502,

        [Description("The disc in the optical drive is not recognized.")]
        OPTICAL_UNRECOGNIZED_DISC = 7503,

        [Description("There is not enough space on the disc to write the backup.")]
        REPLICATE_BURN_NOT_ENOUGH_SPACE = 7510,

        [Description("No disc writer was found.")]
        REPLICATE_BURN_NO_DRIVE = 7511,

        [Description("No disc is inserted in the disc writer.")]
        REPLICATE_BURN_NO_DISC_INSERTED = 7512,

        [Description("Erasing the disc failed.")]
        REPLICATE_BURN_ERASE_FAILED = 7513,

        [Description("Writing the disc failed.")]
        REPLICATE_BURN_BURN_FAILED = 7514,

        [Description("An error occurred while writing the disc.")]
        REPLICATE_BURN_ERROR_GENERIC = 7515,

        #endregion ----- Optical discs and disc writing (7500-7599) -----

        #region ----- Service notifications (9000-9099) -----
        [Description("Service not contactable.")]
        SERVICE_NOT_CONTACTABLE = 9000,

        [Description("Please be aware that this backup configuration is unsupported due to the use of some features (see details)")]
        UNSUPPORTED_FEATURE_USED = 9001,

        [Description("The backup has been in progress significantly longer than expected.")]
        TaskInProgressSignificantly = 9002,

        #endregion ----- Service notifications (9000-9099) -----
    }
}
