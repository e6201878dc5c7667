/*
 * Declares the shared types for an exbackup job. These are handler delegates for state,
 * mailbox-summary, folder-error and configuration-error events, and enums for the action, the
 * content, the output target, the date property used for filtering and the MAPI loading
 * preference. They also include a StateEnum progression and read-only statistics interfaces that
 * report per-mailbox and total counts. MyExbackupSection.Update reads these statistics interfaces
 * to fill a backup report.
 */
using System;
using WelmeVio.Globalization;

namespace WelmeVio.BA.Exmerge.Exbackup
{
	public delegate void StateChangedEventHandler( object sender, StateChangedEventArgs args );
	public delegate void MailboxSummaryEventHandler( object sender, MailboxSummaryEventArgs args );
	public delegate void FolderErrorEventHandler( object sender, FolderErrorEventArgs args );
	public delegate void ConfigurationErrorEventHandler( object sender, ErrorEventArgs args );

	public enum ExbackupAction { Backup, Restore }
	public enum ExbackupContent { EmailsOnly, AllExceptEmails, All }
	/// <summary>
	/// The Description attribute on each member holds its display text, so code that shows these
	/// choices reads the attribute rather than the terse member name.
	/// </summary>
	public enum ExbackupOutputType
	{
		[Description("ANSI PST")] APST,
			[Description("Unicode PST")] UPST,
			[Description("Prefer Unicode PST")] PST,
			[Description("Import to an Exchange Mailbox")] MBX,
			[Description("Import to Exchange Public Folders")] PF
	}
	public enum FilterDateType { PR_CREATION_TIME, PR_CLIENT_SUBMIT_TIME, PR_MESSAGE_DELIVERY_TIME, PR_LAST_MODIFICATION_TIME }
	public enum MAPILoadingType
	{
		[Description("Require Exchange MAPI")] Exchange,
			[Description("Require Outlook MAPI")] Outlook,
			[Description("Prefer Exchange MAPI")] Exchange_Outlook,
			[Description("Prefer Outlook MAPI")] Outlook_Exchange
	}
	/// <summary>
	/// Members are declared in run order, from NotStarted through Summarised, and
	/// StateChangedEventArgs carries a pair of them as one transition.
	/// </summary>
	public enum StateEnum
	{
		NotStarted,
		Started,
		GettingParameters,
		Configuring,
		Configured,
		Processing,
		Completed,
		Summarised
	}
	public delegate string StringFormatHandler(object arg1);
	public interface IExbackupMailboxStatistics
	{
		string MailboxName { get; }
		string MailboxLegacyDSN { get; }
		string CurrentFolderName { get; }
		string LastMessageId { get; }
		uint FoldersProcessedCount { get; }
		uint ItemsProcessedCount { get; }
		uint ItemsSuccessfulCount { get; }
		uint ItemsFailedCount { get; }
		/// <summary>
		/// When true, MyExbackupSection.Update appends "(multiple files)" to the mailbox name and
		/// counts the mailbox toward the PST-size-limit condition.
		/// </summary>
		bool Overflowed { get; }
		string OutputPath { get; }
		ExbackupErrorList ErrorMessages { get; }
		/// <summary>
		/// MyExbackupSection.Update skips mailboxes where this is true, so they get no result row
		/// and no conditions.
		/// </summary>
		bool IsUnknown { get; }
	}
	public interface IExbackupStatistics
	{
		string SanitizedLog { get; }
		ExbackupErrorList ErrorMessages { get; }
		uint TotalFoldersProcessedCount { get; }
		uint TotalItemsProcessedCount { get; }
		uint TotalItemsSuccessfulCount { get; }
		uint TotalItemsFailedCount { get; }
		string MapiSvcInfPath { get; }
		string MapiDllPath { get; }
		string MapiVersion { get; }
		string VersionString { get; }
		bool IsDummySessionStarted { get; }
		bool IsDummySessionIncomplete { get; }
		IExbackupMailboxStatistics[] MailboxesInProgress { get; }
		IExbackupMailboxStatistics[] CompletedMailboxes { get; }
	}
	/// <summary>
	/// Both states are readonly and set once in the constructor, so a handler sees a fixed
	/// before/after pair.
	/// </summary>
	public class StateChangedEventArgs : EventArgs
	{
		public readonly StateEnum PreviousState;
		public readonly StateEnum NewState;
		public StateChangedEventArgs( StateEnum previousState, StateEnum newState )
		{
			PreviousState = previousState;
			NewState = newState;
		}
	}
}
