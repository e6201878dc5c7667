using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WelmeVio.BA.Exmerge.Exbackup {
	/// <summary>
	/// Provides status information about a mailbox which is currently
	/// being processed by Exbackup.
	/// </summary>
	[Serializable]
	public class ExbackupProgressMailboxStatistics : IExbackupMailboxStatistics {
		private string mailboxName;
		private string mailboxLegacyDSN;
		private string currentFolderName;
		private string lastMessageId;
		private uint foldersProcessedCount;
		private uint itemsProcessedCount;
		private uint itemsSuccessfulCount;
		private uint itemsFailedCount;
		private bool overflowed;
		private string outputPath;
		private bool isUnknown;

		/// <summary>
		/// Copies every value from the source once, so later changes to the source do not show up
		/// here; a null source throws when its first property is read.
		/// </summary>
		public ExbackupProgressMailboxStatistics(IExbackupMailboxStatistics source) {
			this.mailboxName = source.MailboxName;
			this.mailboxLegacyDSN = source.MailboxLegacyDSN;
			this.currentFolderName = source.CurrentFolderName;
			this.lastMessageId = source.LastMessageId;
			this.foldersProcessedCount = source.FoldersProcessedCount;
			this.itemsProcessedCount = source.ItemsProcessedCount;
			this.itemsSuccessfulCount = source.ItemsSuccessfulCount;
			this.itemsFailedCount = source.ItemsFailedCount;
			this.overflowed = source.Overflowed;
			this.outputPath = source.OutputPath;
			this.isUnknown = source.IsUnknown;
		}

		/// <summary>
		/// Retrieves the mailbox name.
		/// </summary>
		public string MailboxName
		{
			get{ return this.mailboxName; }
		}

		/// <summary>
		/// Retrieves the mailbox LegacyDN.
		/// </summary>
		public string MailboxLegacyDSN
		{
			get{ return this.mailboxLegacyDSN; }
		}

		/// <summary>
		/// Retrieves the name of the current folder.
		/// </summary>
		public string CurrentFolderName
		{
			get{ return this.currentFolderName; }
		}
		
		/// <summary>
		/// Retrieves the last Message ID which was processed by Exbackup.
		/// </summary>
		public string LastMessageId
		{
			get{ return this.lastMessageId; }
		}

		/// <summary>
		/// Retrieves the number of folders which have been backed up in the
		/// currently-running backup for this mailbox.
		/// </summary>
		public uint FoldersProcessedCount
		{
			get{ return this.foldersProcessedCount; }
		}

		/// <summary>
		/// Retrieves the number of folders items which have been examined in
		/// the current mailbox being backed up.
		/// </summary>
		public uint ItemsProcessedCount
		{
			get{ return this.itemsProcessedCount; }
		}

		/// <summary>
		/// Retrieves the number of items which were successfully backed up in
		/// the current mailbox being backed up.
		/// </summary>
		public uint ItemsSuccessfulCount
		{
			get{ return this.itemsSuccessfulCount; }
		}

		/// <summary>
		/// Retrieves the number of items which could not be backed up in
		/// the current mailbox being backed up.
		/// </summary>
		public uint ItemsFailedCount
		{
			get{ return this.itemsFailedCount; }
		}

		/// <summary>
		/// Retrieves a boolean value indicating whether or not the statistics
		/// tracking for this mailbox has overflowed a unsigned 32 bit integer.
		/// </summary>
		public bool Overflowed
		{
			get{ return this.overflowed; }
		}

		/// <summary>
		/// Retrieves the path to the backup output file for this mailbox.
		/// </summary>
		public string OutputPath
		{
			get{ return this.outputPath; }
		}

		/// <summary>
		/// Retrieves a boolean value indicating whether or not these values are 'unknown', 
		/// which usually indicates that a previous backup of this mailbox could not be found.
		/// </summary>
		public bool IsUnknown
		{
			get{ return this.isUnknown; }
		}

		/// <summary>
		/// Retrieves a list of error messages which were encountered while processing this mailbox.
		/// This implementation always returns an empty list.
		/// </summary>
		public ExbackupErrorList ErrorMessages
		{
			// A new empty list is built on each read, so anything added to the returned list is
			// lost.
			get{ return new ExbackupErrorList(); }
		}

		/// <summary>
		/// Converts the collection of mailbox statistics to their progress variants.
		/// This is provided for testing purposes.
		/// </summary>
		public static IExbackupMailboxStatistics[] ConvertToProgress(IExbackupMailboxStatistics[] sourceItems) {
			// The result keeps the order and length of the input; an empty array gives an empty
			// array, and a null array throws.
			List<IExbackupMailboxStatistics> progressItems = new List<IExbackupMailboxStatistics>();
			foreach (IExbackupMailboxStatistics sourceItem in sourceItems) {
				progressItems.Add(new ExbackupProgressMailboxStatistics(sourceItem));
			}
			return progressItems.ToArray();
		}
	}

	/// <summary>
	/// Provides a very simple summary for a mailbox which was just processed.
	/// </summary>
	[Serializable]
	public class MailboxSummaryEventArgs : EventArgs {
		public readonly string MailboxName;
		public readonly string MailboxLegacyDSN;

		public readonly uint FoldersProcessed;
		public readonly uint ItemsProcessed;
		public readonly uint ItemsWritten;
		public readonly uint ItemsSkipped;
		public readonly uint ErrorItems;

		public readonly ExbackupErrors ProcessingErrors;

		/// <summary>
		/// The counts are stored as given; nothing checks that written, skipped and error items add
		/// up to the processed total.
		/// </summary>
		public MailboxSummaryEventArgs(string mailboxName,string mailboxLegacyDSN,uint foldersProcessed,uint itemsProcessed,uint itemsWritten,uint itemsSkipped,uint errorItems,ExbackupErrors processingErrors) {
			this.MailboxName=mailboxName;
			this.MailboxLegacyDSN=mailboxLegacyDSN;

			this.FoldersProcessed=foldersProcessed;
			this.ItemsProcessed=itemsProcessed;
			this.ItemsWritten=itemsWritten;
			this.ItemsSkipped=itemsSkipped;
			this.ErrorItems=errorItems;

			this.ProcessingErrors=processingErrors;
		
		}
	}

	/// <summary>
	/// Basic wrapper around an Exbackup error message and its error 'Tag'.
	/// </summary>
	[Serializable]
	public class ExbackupError {
		public readonly string Tag;
		public readonly string ErrorMessage;
		
		public ExbackupError(string tag,string errorMessage) {
			this.Tag=tag;
			this.ErrorMessage=errorMessage;
		}

		/// <summary>
		/// Two errors are equal when both tag and message match, which is what lets the Add methods
		/// drop duplicates through Contains.
		/// </summary>
		public override bool Equals(object obj) {
			if (!(obj is ExbackupError)) return false;
			ExbackupError otherError = obj as ExbackupError;
			return ((otherError.Tag==this.Tag) && (otherError.ErrorMessage==this.ErrorMessage));
		}

		public override int GetHashCode() {
			// Hashes the same "tag:message" text that ToString builds, so equal errors always hash
			// alike.
			return this.ToString().GetHashCode();
		}

		public override string ToString() {
			return (this.Tag + ":" + this.ErrorMessage);
		}
	}

	/// <summary>
	/// Simple subclass of List with ExbackupError sorting by tag. 
	/// </summary>
	[Serializable]
	public class ExbackupErrorList : List<ExbackupError> {

		public ExbackupErrorList() : base() {}

		public ExbackupErrorList(List<ExbackupError> list) : base(list) {}

		/// <summary>
		/// Returns an array of formatted strings, containing all Exbackup errors.
		/// 
		/// Note that this property sorts its contents by tag before returning.
		/// </summary>
		public string[] FormattedMessages {
			get { 
				// Sorts this list in place, so reading the property also reorders the stored
				// errors for later readers; the sort is not stable, so errors with the same tag
				// may change order.
				this.SortByTag();
				return this.ConvertAll<string>(delegate(ExbackupError error) {
					return string.Format("({0}) {1}",error.Tag,error.ErrorMessage);
				}).ToArray();
			}
		}

		/// <summary>
		/// Returns an array of formatted strings, containing all Exbackup
		/// errors if at least one of them has an error tag of 'E' for Error;
		/// otherwise returns an empty array.
		/// </summary>
		public string[] FormattedErrorMessages{
			get {
				// Only the presence of an "E" tag is tested; once one exists, every entry is
				// returned whatever its tag, in current order and unsorted.
				if (this.Find(delegate(ExbackupError error) {
					return error.Tag=="E";
				})==null) return new string[0];
				
				return this.ConvertAll<string>(delegate(ExbackupError error) {
					return string.Format("({0}) {1}",error.Tag,error.ErrorMessage);
				}).ToArray();
			}
		}

		private int CompareByTag(ExbackupError x,ExbackupError y) {
			// Null entries sort before any error; two nulls count as equal.
			if (x==null) {
				if (y==null) return 0;
				else return -1;
			} else {
				if (y==null) return 1;
			}

			// Ordinal order is not used here, so tags sort by the current culture; a null tag on a
			// non-null error throws.
			return x.Tag.CompareTo(y.Tag);
		}

		private void SortByTag() {
			this.Sort(CompareByTag);
		}
	}

	/// <summary>
	/// Base class for ExbackupErrors instances.
	/// </summary>
	[Serializable]
	public abstract class ExbackupErrors {
		protected ExbackupErrorList configurationErrorMessages;

		/// <summary>
		/// Returns a list of configuration error messages about the current Exbackup input or output file.
		/// </summary>
		public ExbackupErrorList ConfigurationErrorMessages {
			// Hands out a copy so callers cannot add to or reorder the stored list.
			get { return new ExbackupErrorList(this.configurationErrorMessages); }
		}

		public ExbackupErrors() {
			this.configurationErrorMessages = new ExbackupErrorList();
		}

		/// <summary>
		/// Adds an error message tagged as a configuration error to the list of errors encountered while backing up the current mailbox.
		/// </summary>
		public void AddConfigurationErrorMessage(string tag,string errorMessage) {
			ExbackupError e=new ExbackupError(tag,errorMessage);
			// A repeated tag and message pair is stored only once, so each distinct error appears
			// once in its list.
			if (!this.configurationErrorMessages.Contains(e)) this.configurationErrorMessages.Add(e);
		}
	}

	/// <summary>
	/// Encapsulates configuration/catastrophic errors encountered while backing up a mailbox in an Exbackup operation.
	/// </summary>
	[Serializable]
	public class HeaderErrors : ExbackupErrors {

	}

	/// <summary>
	/// Encapsulates configuration/catastrophic and per-folder processing errors encountered while backing up a mailbox in an Exbackup operation.
	/// </summary>
	[Serializable]
	public class ProcessingErrors : ExbackupErrors {
		protected Dictionary<string,ExbackupErrorList> folderErrorMessages;

		/// <summary>
		/// Returns a string array containing the names of the folders
		/// which Exbackup encountered errors while backing up. 
		/// </summary>
		public string[] FoldersWithErrors {
			// Lists only folders that received at least one error, in the order the dictionary
			// returns its keys.
			get { return (new List<string>(this.folderErrorMessages.Keys)).ToArray(); }
		}

		/// <summary>
		/// Retrieves Exbackup's error messages while backing up a particular folder.
		/// </summary>
		public ExbackupErrorList this[string folderName] {
			get { 
				// An unknown folder gives an empty list rather than throwing; a null name throws
				// here, though adding under a null name stores it as empty.
				if (!this.folderErrorMessages.ContainsKey(folderName)) return new ExbackupErrorList();
				else return new ExbackupErrorList(this.folderErrorMessages[folderName].ConvertAll<ExbackupError>(delegate(ExbackupError error) {
					// Returns copies with the folder name put in front of the message, e.g.
					// "[Folder 'Inbox'] text", while the stored messages stay unprefixed.
					return new ExbackupError(error.Tag,string.Format("[Folder '{0}'] {1}",folderName,error.ErrorMessage));
				}));
			}
		}

		public ProcessingErrors() {
			this.folderErrorMessages=new Dictionary<string,ExbackupErrorList>();
		}

		/// <summary>
		/// Adds an error message tagged as a folder processing error to the list of error messages for a particular folder.
		/// </summary>
		public void AddFolderErrorMessage(string folderName,string tag,string errorMessage) {
			// A null folder name is kept under the empty name, because dictionary keys cannot be
			// null.
			if (folderName==null) folderName=string.Empty;
			ExbackupErrorList folderErrors=null;

			if (this.folderErrorMessages.ContainsKey(folderName)) folderErrors=this.folderErrorMessages[folderName]; 
			else {
				folderErrors=new ExbackupErrorList();
				this.folderErrorMessages.Add(folderName,folderErrors);
			}

			ExbackupError e=new ExbackupError(tag,errorMessage);
			// Duplicates are checked only within the same folder, so the same error may appear
			// under several folders.
			if (!folderErrors.Contains(e)) folderErrors.Add(e);
		}
	}
}
