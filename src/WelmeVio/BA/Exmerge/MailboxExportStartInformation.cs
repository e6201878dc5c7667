namespace WelmeVio.BA.Exmerge
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
	using WelmeVio.BA.IO.ExchangePicker.Helpers;
	using WelmeVio.SupportedApplications;
	using WelmeVio.UserId;

	/// <summary>
	/// What one mailbox export run is given, shared by the Exmerge and Exbackup tools: server,
	/// logon, mailboxes, dates, folders and where the PST files go (TargetDirectory: the root
	/// directory, then the sub directory or else the grouping period's folder).
	/// </summary>
	[Serializable]
	public class MailboxExportStartInformation : IMailboxExportStartInformation
	{
		private List<string> foldersToExclude = new List<string>();
		private List<string> foldersToInclude = new List<string>();

		public WelmeVio.BA.BackupJobs.ExecutionKey ExecutionKey { get; set; }
		public string ExecutionPhase { get; set; }
		public GroupingPeriod Period { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public bool DeleteOriginalFromServer { get; set; }
		public ExchangeMailbox[] Mailboxes { get; set; }
		public ServerInfo ExchangeServer { get; set; }
		public LogonUPD Logon { get; set; }
		public string GroupingPeriodText { get; set; }
		public string TargetRootDirectory { get; set; }
		public string TargetSubDirectory { get; set; }
		public WriteMode WriteMode { get; set; }
		public TargetPSTFormat TargetPSTFormat { get; set; }

		/// <summary>
		/// Set for a restore into another mailbox than the one exported.
		/// </summary>
		public ExchangeMailbox DestinationMailbox { get; set; }

		public MailboxExportStartInformation()
		{
			this.StartDate = DateTime.MinValue;
			this.EndDate = DateTime.MaxValue;
			this.Mailboxes = new ExchangeMailbox[0];
		}

		public string[] FoldersToExclude
		{
			get { return this.foldersToExclude.ToArray(); }
		}

		public string[] FoldersToInclude
		{
			get { return this.foldersToInclude.ToArray(); }
		}

		/// <summary>
		/// A run either includes or excludes folders: setting one list empties the other.
		/// </summary>
		public void SetFoldersToExclude(string[] folders)
		{
			ClearFoldersToExcludeOrInclude();
			this.foldersToExclude.AddRange(folders ?? new string[0]);
		}

		public void SetFoldersToInclude(string[] folders)
		{
			ClearFoldersToExcludeOrInclude();
			this.foldersToInclude.AddRange(folders ?? new string[0]);
		}

		public void ClearFoldersToExcludeOrInclude()
		{
			this.foldersToExclude.Clear();
			this.foldersToInclude.Clear();
		}

		public bool ParametersHaveBeenSet()
		{
			return this.ExchangeServer != null
				&& this.Mailboxes != null
				&& !string.IsNullOrEmpty(this.TargetRootDirectory);
		}

		/// <summary>
		/// The folder the PST files of this run are written to.
		/// </summary>
		public string TargetDirectory
		{
			get
			{
				string sub = this.TargetSubDirectory;
				if (string.IsNullOrEmpty(sub) && (object)this.Period != null)
					sub = this.Period.Subdirectory;
				return string.IsNullOrEmpty(sub) ? this.TargetRootDirectory : Path.Combine(this.TargetRootDirectory, sub);
			}
		}

		/// <summary>
		/// The PST file name of a mailbox: its alias (the last part of its legacy DN), or its
		/// name when it has none, with the characters a file name can't hold replaced.
		/// </summary>
		public string GetPSTFilenameForMailbox(ExchangeMailbox mailbox)
		{
			string name = mailbox.MailboxID;
			if (string.IsNullOrEmpty(name))
				name = mailbox.Name;
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return name + ".pst";
		}
	}
}
