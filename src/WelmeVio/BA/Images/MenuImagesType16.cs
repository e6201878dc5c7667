/*
 * Three enums list menu image names, one enum per size suffix, each numbering its members from 0.
 * A shared name is not a shared value: CryptoSafeGuard is 38 in MenuImagesType16, 18 in
 * MenuImagesType32 and 11 in MenuImagesType48, so casting a value from one enum to another picks a
 * different member.
 */
namespace WelmeVio.BA.Images {
	public enum MenuImagesType16 {
		Information,
		Activate,
		MenuLeft,
		MenuRight,
		MenuUp,
		MenuDown,

		/// <summary>
		/// Every member after this blank line keeps counting on from MenuDown (5), so Help is 6;
		/// inserting a member anywhere above shifts every later value.
		/// </summary>
		Help,
		Monitor,
		NewJob,
		Overview,
		Destination,
		Scheduling,
		FilesDirs,
		Notifications,
		Exchange,
		OpenFiles,
		NTBackupOptions,
		RunNow,
		Report,
		Delete,
		Suspend,
		Calendar,
		Scripts,
		Shortcut,
		WhiteArrow,
		Refresh,
		Mail,
		EditJob,
		SQLServerSelection,
		Size,
		VistaImaging,
		Folder,
		NetworkPath,
		Copy,
		SharePoint,
		CentralizedMonitoring,
		Manual,
		Windows,
		CryptoSafeGuard
	}

	public enum MenuImagesType32 {
		BroadcastList,
		EmailList,
		Licensing,
		MailServer,
		MappedDrives,
		Settings,
		Troubleshooting,
		UserID,
		PrinterList,
		SQLRestore,
		TroubleShootingTools,
		CentralizedMonitoring,
		ProxySettings,
		HyperVRestore,
		WindowsSettings,
		File,
		RecoverAssist,
		Email,
		CryptoSafeGuard,
		CloudSettings,
	}

	public enum MenuImagesType48 {
		RSync,
		SystemProtection,
		FileProtection,
		ExchangeProtection,
		SQLProtection,
		ZipArchiving,
		LegacySystemProtection,
		Lazarus,
		LazarusSelected,
		LazarusDisabled,
		CloudBackup,
		CryptoSafeGuard,
		// The names the engines use for the images above.
		Zip = ZipArchiving,
		AddRsync = RSync,
		MailboxProtection = ExchangeProtection,
		RansomewareEngine = CryptoSafeGuard,
		CloudCity = CloudBackup
	}
}
