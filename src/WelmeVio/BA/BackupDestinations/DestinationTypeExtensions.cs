using WelmeVio.BA.Licensing;

namespace WelmeVio.BA.BackupDestinations
{
	public static class DestinationTypeExtensions
	{
		/// <summary>
		/// The licence capability a kind of destination needs beside its engine's: tapes need tape
		/// archiving, rsync servers offsite backups, cloud stores cloud backup; the others none.
		/// </summary>
		public static BACapabilities GetBACapabilities(this DestinationType destinationType)
		{
			switch (destinationType)
			{
				case DestinationType.SingleTapeDrive:
				case DestinationType.DirectTapeDrive:
				case DestinationType.TapeDrive_Unlicensed:
					return BACapabilities.ZipToTape;
				case DestinationType.RSync:
				case DestinationType.RSyncS3:
				case DestinationType.RSync_Unlicensed:
				case DestinationType.RSyncS3_Unlicensed:
					return BACapabilities.RSync;
				case DestinationType.Cloud_AWS:
				case DestinationType.Cloud_AmazonS3Compatible:
				case DestinationType.Cloud_CustomizedS3Compatible:
				case DestinationType.Cloud_Azure:
				case DestinationType.Cloud_Rackspace:
				case DestinationType.Cloud_WebDAV:
					return BACapabilities.Cloud;
				default:
					return BACapabilities.None;
			}
		}
	}
}
