/*
 * Reports whether preparing a medium can be cancelled, and the message shown on cancel.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface ICanCancelPrepareMedium
	{
		bool CancelEnabled
		{
			get;
		}

		string MessageUponCancelAcknowledgement
		{
			get;
		}
	}
}
