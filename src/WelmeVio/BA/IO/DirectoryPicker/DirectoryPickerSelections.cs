using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.IO.DirectoryPicker {
	/// <summary>
	/// The selections the directory picker edits. The controller hands it the job's own
	/// selection objects, so what the user picks lands in the job and is saved with it.
	/// </summary>
	public class DirectoryPickerSelections : IFileSelectionsCollection, IVssSelectionsCollection, ISystemSelectionsCollection {
		private FileSelections fileSelections = new FileSelections();
		private VssSelections vssSelections = new VssSelections();
		private SystemSelections systemSelections = new SystemSelections();
		private ExchangeMailboxSelections mailboxSelections = new ExchangeMailboxSelections();

		public FileSelections FileSelections {
			get { return fileSelections; }
			set { fileSelections = value; }
		}

		public VssSelections VssSelections {
			get { return vssSelections; }
			set { vssSelections = value; }
		}

		public SystemSelections SystemSelections {
			get { return systemSelections; }
			set { systemSelections = value; }
		}

		public ExchangeMailboxSelections MailboxSelections {
			get { return mailboxSelections; }
			set { mailboxSelections = value; }
		}

		/// <summary>
		/// The same selection objects gathered in a SelectionsCollection.
		/// </summary>
		public SelectionsCollection GetSelectionsCollections() {
			return new SelectionsCollection(new BackupSelectionsBase[] { fileSelections, vssSelections, systemSelections, mailboxSelections });
		}
	}
}
