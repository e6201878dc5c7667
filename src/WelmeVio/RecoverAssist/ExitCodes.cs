using WelmeVio.Globalization;


namespace WelmeVio.RecoverAssist
{
	#region ExitCodes - Describe operation errors and codes
	public enum ExitCodes
	{
		/// <summary>
		/// Initial value
		/// </summary>
		[DescriptionAttribute("No error")]
		EXIT_NO_ERROR = 0,

		/// <summary>
		/// We do not run on 32 bit emulated mode
		/// </summary>
		[Description("RecoverAssist cannot run in WOW64 mode")]
		EXIT_WOW64 = -1,

		/// <summary>
		/// Not performed
		/// </summary>
		[Description("RecoverAssist cannot run from a network shared drive")]
		EXIT_NET_RUN = -2,

		/// <summary>
		/// Not performed
		/// </summary>
		[Description("RecoverAssist cannot run on Windows Server Core")]
		EXIT_WIN_CORE = -3,

		/// <summary>
		/// We detected first bullet of copyright text altered
		/// </summary>
		[Description("Invalid RecoverAssist license detected")]
		EXIT_BAD_APP_COPYRIGHT = -4,

		/// <summary>
		/// We detected second bullet of copyright text altered
		/// </summary>
		[Description("Invalid RecoverAssist license detected")]
		EXIT_BAD_DLL_COPYRIGHT = -5,

		/// <summary>
		/// Windows did not verified code sign certificate for enclib.dll
		/// </summary>
		[Description("DLL certificate is not verified by Windows")]
		EXIT_CERTIFICATE_NOT_VERIFIED = -6,

		/// <summary>
		/// The certificate password does not open the certificate
		/// </summary>
		[Description("Invalid certificate")]
		EXIT_BAD_CERTIFICATE = -7,

		/// <summary>
		/// RSA component couldn't be initialized
		/// </summary>
		[Description("Error initializing RSA component")]
		EXIT_RSA_ERROR = -8,

		/// <summary>
		/// Failed to load private key from the certificate file
		/// </summary>
		[Description("Error loading RSA private key")]
		EXIT_PKEY_ERROR = -9,

		/// <summary>
		/// Bad license information
		/// </summary>
		[Description("Corrupted or invalid license information")]
		EXIT_BAD_LICENSE_INFO = -10,

		/// <summary>
		/// Bad license information
		/// </summary>
		[Description("Incorrect license information format")]
		EXIT_BAD_LICENSE_FORMAT = -11,

		/// <summary>
		/// Registration has expired
		/// </summary>
		[Description("License has expired")]
		EXIT_LICENSE_TIME_EXPIRED = -12,

		/// <summary>
		/// Failed to find system Temp folder
		/// </summary>
		[Description("Unable to locate the working directory")]
		EXIT_TEMP_FOLDER_ERROR = -13,

		/// <summary>
		/// run model not in 0,1 or 2
		/// </summary>
		[Description("Run mode parameter is out of range")]
		EXIT_RUN_MODE_WRONG = -14,

		/// <summary>
		/// The selected run mode is disabled in config file
		/// </summary>
		[Description("The selected run mode is disabled")]
		EXIT_RUN_MODE_DISABLED = -15,

		/// <summary>
		/// Internal wxWidgets error
		/// </summary>
		[Description("Cannot initialize wxApp")]
		EXIT_APP_INIT = -16,

		/// <summary>
		/// This version is not supposed to run in trial mode
		/// </summary>
		[Description("Trial license detected")]
		EXIT_LICENSE_TRIAL = -17,

		/// <summary>
		/// Multiple instance detected
		/// </summary>
		[Description("RecoverAssist is already running")]
		EXIT_APP_RUNNING = -18,

		/// <summary>
		/// Failed to start new thread
		/// </summary>
		[Description("Failed to start thread")]
		EXIT_JOB_CANT_START = -19,

		/// <summary>
		/// Not enough parameters or missing properties
		/// </summary>
		[Description("Invalid configuration detected")]
		EXIT_WRONG_CONFIG = -20,

		/// <summary>
		/// Dism does not open .WIM (can be from multiple causes)
		/// </summary>
		[Description("Failed to create boot image")]
		EXIT_IMAGE_CANT_OPEN = -21,

		/// <summary>
		/// Failed when creating the archive folder
		/// </summary>
		[Description("Failed to create output directory")]
		EXIT_IMAGE_FOLDER_ERROR = -22,

		/// <summary>
		/// We could not find Dism fiels in their usual location
		/// </summary>
		[Description("Microsoft .NET package is corrupt")]
		EXIT_NET_PCKG_CORRUPTED = -23,

		/// <summary>
		/// Not performed
		/// Installer does not generates warning if run on XP machine
		/// </summary>
		[Description("Corrupted resource")]
		EXIT_UNUSED00 = -24,

		/// <summary>
		/// Couldn't find any bootmgr file
		/// </summary>
		[Description("Cannot locate bootmgr file")]
		EXIT_BOOT_MGR_MISSING = -25,

		/// <summary>
		/// It could not save the licence in the default Windows temporary folders
		/// </summary>
		[Description("Cannot create license file")]
		EXIT_LICENSE_CANT_CREATE = -26,

		/// <summary>
		/// Backup was cancelled prior to completion by the user
		/// </summary>
		[Description("Job was cancelled")]
		EXIT_CANCELLED = -27,

		/// <summary>
		/// Error when saving the .iso or .wim image
		/// </summary>
		[Description("Cannot save the image")]
		EXIT_IMAGE_CANT_SAVE = -28,

		/// <summary>
		/// It could not find starburn.dll ..
		/// </summary>
		[Description("Failed to initialize burning engine")]
		EXIT_STARBURN_INIT = -29,

		/// <summary>
		/// If the burning source is the same as target device abort the operation
		/// </summary>
		[Description("Source and Target cannot be the same device")]
		EXIT_BURN_TARGET_SAME = -30,

		/// <summary>
		/// measure success - cd is not erasable and is not empty
		/// to measure success - test if cd is erasable; if not; test if it is empty
		/// </summary>
		[Description("Target disc is not empty and cannot be erased")]
		EXIT_DISC_NOT_ERASABLE = -31,

		/// <summary>
		/// Starburn could not add all the files needed for boot media creation.
		/// We do not use files only; but a directory of files as well.
		/// </summary>
		[Description("Failed to add files for burning")]
		EXIT_STARBURN_FILES_ADD = -32,

		/// <summary>
		/// Failed to load boot sector file into Sector property
		/// </summary>
		[Description("Failed to set boot sector")]
		EXIT_BOOT_SECTOR = -33,

		/// <summary>
		/// This error is fatal and it generated by the StarBurn engine
		/// </summary>
		[Description("Failed to build image")]
		EXIT_STARBURN_BUILD_IMAGE = -34,

		/// <summary>
		/// It was impossible to save the .iso
		/// </summary>
		[Description("Failed to save .ISO image")]
		EXIT_ISO_SAVE = -35,

		/// <summary>
		/// Fatal error; we display a helpful message and return back to main loop
		/// </summary>
		[Description("Can't read image")]
		EXIT_STARBURN_READ_IMAGE = -36,

		/// <summary>
		/// The optical device is not present in the system anymore
		/// </summary>
		[Description("Failed to initialize burner")]
		EXIT_STARBURN_DEVICE = -37,

		/// <summary>
		/// An exception of type StarBurn.CdBurnException was catched while burning.
		/// </summary>
		[Description("Failed to burn image")]
		EXIT_STARBURN_BURN = -38,

		/// <summary>
		/// No operation was performed to clear the USB drive
		/// </summary>
		[Description("Cannot clear USB drive")]
		EXIT_USB_CLEAR = -39,

		/// <summary>
		/// measure success - Get volumes on the USB device
		/// </summary>
		[Description("Cannot determine USB drive volumes")]
		EXIT_USB_VOLUMES = -40,

		/// <summary>
		/// File system format failed
		/// </summary>
		[Description("Failed to format USB drive")]
		EXIT_USB_FORMAT = -41,

		/// <summary>
		/// There was an error when copying the data on the drive
		/// </summary>
		[Description("Cannot copy files to USB drive")]
		EXIT_USB_COPY_FILES = -42,

		/// <summary>
		/// Windows version is too old
		/// </summary>
		[Description("RecoverAssist is not supported on this operating system")]
		EXIT_WIN_NOT_SUPPORTED = -43,

		/// <summary>
		/// There was an error when shrinking boot media space
		/// </summary>
		[Description("Failed to shrink volume")]
		EXIT_VOLUME_SHRINK = -44,

		/// <summary>
		/// Failed to create a volume in freed space
		/// </summary>
		[Description("Failed to create volume")]
		EXIT_VOLUME_CREATE = -45,

		/// <summary>
		/// Failed to mark a volume as bootable in MBR (UEFI-only)
		/// </summary>
		[Description("Failed to mark volume as bootable")]
		EXIT_VOLUME_BOOT = -46,

		/// <summary>
		/// There was an error when copying the Efi files on the boot media
		/// </summary>
		[Description("Not all EFI files were copied")]
		EXIT_USB_COPY_FILES_EFI = -47,

		/// <summary>
		/// There was an error when removing compression flag from the image file
		/// </summary>
		[Description("Cannot disable compression on boot image")]
		EXIT_FILE_COMPRESSION = -48,

		/// <summary>
		/// One of the source files is not found
		/// </summary>
		[Description("WinRE file is not found. Unable to continue")]
		EXIT_WINRE_NOTFOUND = -49,

		/// <summary>
		/// Image file verification result did not turn out well
		/// </summary>
		[Description("WIM file verification failed")]
		EXIT_IMAGE_VERIFY_FAILED = -50,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("bkplib.dll failed to copy from BA folder")]
		EXIT_COPY_BKPLIB_FAILED = -51,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("cbfsconnect20.cab failed to copy from BA folder")]
		EXIT_COPY_CBFSCONNECT20CAB_FAILED = -52,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("bfsconnect20.dll failed to copy from BA folder")]
		EXIT_COPY_CBFSCONNECT20DLL_FAILED = -53,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("enclib.dll failed to copy from BA folder")]
		EXIT_COPY_ENCLIB_FAILED = -54,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("ra.exe failed to copy from BA folder")]
		EXIT_COPY_RAEXE_FAILED = -55,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("radiag.exe failed to copy from BA folder")]
		EXIT_COPY_RADIAGEXE_FAILED = -56,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("winpeshl.ini failed to copy from BA folder")]
		EXIT_COPY_WINPESHLINI_FAILED = -57,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("vdsmount.exe failed to copy from BA folder")]
		EXIT_COPY_VDSMOUNTEXE_FAILED = -58,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("PCRestoreHook.dll failed to copy from BA folder")]
		EXIT_COPY_PCRESTOREHOOKDLL_FAILED = -59,

		/// <summary>
		/// libwim-15.dll could not be copied
		/// </summary>
		[Description("libwim-15.dll failed to copy from BA folder")]
		EXIT_COPY_LIBWIM15DLL_FAILED = -61,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("wxbase32u_*.dll failed to copy from BA folder")]
		EXIT_COPY_WXWIDGETSDLL_FAILED = -62,

		/// <summary>
		/// Reconcile missing core files between RLS and the rest of the installer
		/// </summary>
		[Description("VS C++ CRT files failed to copy from BA folder")]
		EXIT_COPY_VSCRT_FILES_FAILED = -63,

		/// <summary>
		/// Generic error
		/// </summary>
		[Description("Unknown error")]
		EXIT_UNKNOWN_ERROR = -256,
	}
	#endregion
}
