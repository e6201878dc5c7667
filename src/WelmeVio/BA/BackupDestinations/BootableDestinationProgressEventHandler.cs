/*
 * Delegate for progress reports from making a destination bootable, carrying status arguments.
 */
using WelmeVio.RecoverAssist;

namespace WelmeVio.BA.BackupDestinations
{
	public delegate void BootableDestinationProgressEventHandler(object sender, StatusEventArgs args);
}
