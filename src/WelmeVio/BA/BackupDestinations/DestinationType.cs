/*
 * Kinds of backup destination. Values are implicit, so FTP is 0 and Virtual is 27; an insertion
 * renumbers every later member.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations
{
	public enum DestinationType
	{
		FTP,

		FlashDrive,

		NAS,

		RSync,

		RSyncS3,

		HardDrivePool,

		OpticalDrive,

		File,

		SingleTapeDrive,

		REVDrive,

		QuikstorDrive,

		LocalDirectory,

		SQLDirectory,

		ExchangeMailboxDirectory,

		SharePointDirectory,

		HighRelySystem,

		DirectTapeDrive,

		ISCSI,

		TapeDrive_Unlicensed,

		RSync_Unlicensed,

		RSyncS3_Unlicensed,

		Cloud_AWS,

		Cloud_AmazonS3Compatible,

		Cloud_CustomizedS3Compatible,

		Cloud_Azure,

		Cloud_Rackspace,

		Cloud_WebDAV,

		Virtual
	}
}
