/*
 * Delegate reporting progress together with its status kind.
 */
using WelmeVio.RecoverAssist;

namespace WelmeVio.BA
{
	public delegate void RecoverAssistProgressEvent(object sender, StatusEventArgs.StatusKindType statusType, ProgressEventArgs args);
}
