/*
 * Ways a mailbox selection can be displayed, from all mailboxes to none.
 */
namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{

	public enum MailboxSelectionDisplayState
	{
		AllMailboxes,
		OnlySelectedMailboxes,
		AllExceptSelectedMailboxes,
		NoneSelected
	}
}
