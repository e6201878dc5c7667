/*
 * Delegate reporting one FTP protocol message and whether it was sent or received.
 */
namespace WelmeVio.BA.BackupDestinations.Fixed
{
	public delegate void FTPCommunicationsHandler(string message, bool isOutbound);
}
