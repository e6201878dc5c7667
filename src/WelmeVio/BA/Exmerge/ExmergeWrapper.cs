namespace WelmeVio.BA.Exmerge
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using WelmeVio.BA.BackupReporting;
	using WelmeVio.BA.BackupSelections.MailboxRestore;
	using WelmeVio.BA.IO.ExchangePicker.Helpers;
	using WelmeVio.Logging;
	using WelmeVio.SupportedApplications;
	using Activity = WelmeVio.Activities.Activity;
	using EventLog = WelmeVio.Logging.EventLog;

	/// <summary>
	/// Exports mailboxes with the original Exmerge tool (exmerge.exe, next to the program's files).
	/// Its settings file is the template settings file followed by this run's settings; the
	/// mailboxes are listed in a file of their own, written in the encoding the server's tool reads.
	/// The tool writes its log next to its settings file.
	/// </summary>
	public class ExmergeWrapper : IMailboxExportWrapper
	{
		/// <summary>
		/// The template settings file shipped with the tool.
		/// </summary>
		public static string DefaultIniTemplate = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExMerge.ini");

		/// <summary>
		/// The start information of an Exmerge run.
		/// </summary>
		[Serializable]
		public class ExmergeStartInformation : MailboxExportStartInformation
		{
			public string DomainController { get; set; }
			public string TemplateIniFile { get; set; }
			public FileEncodingMethod IniFileEncoding { get; set; }
			public FileEncodingMethod MailboxFileEncoding { get; set; }
			public string LocalisedExchangeService { get; set; }
			public string LocalisedPersonalFolders { get; set; }
			public bool VerboseLogging { get; set; }

			public ExmergeStartInformation()
			{
				this.TemplateIniFile = DefaultIniTemplate;
				this.IniFileEncoding = FileEncodingMethod.Unicode;
				this.MailboxFileEncoding = FileEncodingMethod.Unicode;
			}

			public string IniFileName
			{
				get { return System.IO.Path.Combine(this.TargetDirectory, "ExMerge.ini"); }
			}

			public string MailboxFileName
			{
				get { return System.IO.Path.Combine(this.TargetDirectory, "Mailboxes.txt"); }
			}

			public string LogFileName
			{
				get { return System.IO.Path.ChangeExtension(this.IniFileName, ".log"); }
			}
		}

		private readonly ExmergeStartInformation startInfo = new ExmergeStartInformation();
		private ServerInfo exchangeServerInfo;
		private int exitCode;
		private MailboxExportSection[] reports = new MailboxExportSection[0];

		public IMailboxExportStartInformation StartInfo
		{
			get { return this.startInfo; }
		}

		public MailboxJobRestoreInfo RestoreInfo { get; set; }

		public MailboxExportSection[] Reports
		{
			get { return this.reports; }
		}

		public static string ExePath
		{
			get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exmerge.exe"); }
		}

		public static Encoding GetEncoding(FileEncodingMethod method)
		{
			switch (method)
			{
				case FileEncodingMethod.UTF8:
					return Encoding.UTF8;
				case FileEncodingMethod.ASCII:
					return Encoding.Default;
				default:
					return Encoding.Unicode;
			}
		}

		/// <summary>
		/// Starts a run afresh; the start information set so far is kept.
		/// </summary>
		public void Initialize()
		{
			this.exitCode = 0;
			ExchangeMailboxSection section = new ExchangeMailboxSection();
			section.GroupingPeriod = this.startInfo.Period;
			this.reports = new MailboxExportSection[] { section };
		}

		public bool Execute(Activity activity, ServerInfo exchangeServerInfo)
		{
			this.exchangeServerInfo = exchangeServerInfo;
			if (activity != null)
			{
				activity.Detail = new ExmergeProgress(this.startInfo.ExecutionKey == null ? null : this.startInfo.ExecutionKey.Key,
					exchangeServerInfo == null ? null : exchangeServerInfo.Name,
					(object)this.startInfo.Period == null ? this.startInfo.GroupingPeriodText : this.startInfo.Period.UI_Name);
			}
			bool ok = Execute();
			if (activity != null)
				((ExmergeProgress)activity.Detail).isFinished = true;
			return ok;
		}

		/// <summary>
		/// Writes the settings and mailbox files and runs the tool on them; true when it ran to an
		/// exit code of 0.
		/// </summary>
		public bool Execute()
		{
			if (this.reports.Length == 0)
				Initialize();
			Directory.CreateDirectory(this.startInfo.TargetDirectory);
			StringBuilder ini = new StringBuilder();
			if (!string.IsNullOrEmpty(this.startInfo.TemplateIniFile) && File.Exists(this.startInfo.TemplateIniFile))
				ini.AppendLine(File.ReadAllText(this.startInfo.TemplateIniFile));
			ini.AppendLine("[Settings]");
			ini.AppendFormat("DataDirectoryName={0}", this.startInfo.TargetDirectory).AppendLine();
			ini.AppendFormat("FileContainingListOfMailboxes={0}", this.startInfo.MailboxFileName).AppendLine();
			ini.AppendFormat("LogFileName={0}", this.startInfo.LogFileName).AppendLine();
			ini.AppendFormat("SourceServerName={0}", this.startInfo.ExchangeServer == null ? string.Empty : this.startInfo.ExchangeServer.Name).AppendLine();
			ini.AppendFormat("DomainControllerForSourceServer={0}", this.startInfo.DomainController).AppendLine();
			ini.AppendFormat("LocalisedExchangeServiceName={0}", this.startInfo.LocalisedExchangeService).AppendLine();
			ini.AppendFormat("LocalisedPersonalFoldersServiceName={0}", this.startInfo.LocalisedPersonalFolders).AppendLine();
			ini.AppendFormat("StartDate={0:MM/dd/yyyy HH:mm:ss}", this.startInfo.StartDate).AppendLine();
			ini.AppendFormat("EndDate={0:MM/dd/yyyy HH:mm:ss}", this.startInfo.EndDate).AppendLine();
			ini.AppendFormat("FoldersNamesToExclude={0}", string.Join(";", this.startInfo.FoldersToExclude)).AppendLine();
			ini.AppendFormat("FoldersNamesToInclude={0}", string.Join(";", this.startInfo.FoldersToInclude)).AppendLine();
			ini.AppendFormat("DeleteOriginal={0}", this.startInfo.DeleteOriginalFromServer ? 1 : 0).AppendLine();
			ini.AppendFormat("LoggingLevel={0}", this.startInfo.VerboseLogging ? 3 : 1).AppendLine();
			File.WriteAllText(this.startInfo.IniFileName, ini.ToString(), GetEncoding(this.startInfo.IniFileEncoding));

			StringBuilder mailboxes = new StringBuilder();
			foreach (ExchangeMailbox mailbox in this.startInfo.Mailboxes ?? new ExchangeMailbox[0])
				mailboxes.AppendLine(mailbox.LegacyExchangeDN);
			File.WriteAllText(this.startInfo.MailboxFileName, mailboxes.ToString(), GetEncoding(this.startInfo.MailboxFileEncoding));

			try
			{
				using (Process process = Process.Start(new ProcessStartInfo(ExePath, "\"" + this.startInfo.IniFileName + "\"") { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = this.startInfo.TargetDirectory }))
				{
					process.WaitForExit();
					this.exitCode = process.ExitCode;
				}
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Major, "ExmergeWrapper", "exmerge could not be run", ex.ToString());
				this.exitCode = -1;
			}
			return this.exitCode == 0;
		}

		/// <summary>
		/// The report of the run: the tool's log, and a failure when it didn't end with 0.
		/// </summary>
		public void ParseLogs()
		{
			if (this.reports.Length == 0)
				Initialize();
			ExchangeMailboxSection section = (ExchangeMailboxSection)this.reports[0];
			section.ServerName = this.exchangeServerInfo == null ? (this.startInfo.ExchangeServer == null ? null : this.startInfo.ExchangeServer.Name) : this.exchangeServerInfo.Name;
			if (this.exitCode != 0)
			{
				string log = File.Exists(this.startInfo.LogFileName) ? File.ReadAllText(this.startInfo.LogFileName) : string.Empty;
				section.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.EXMERGE_UNHANDLED_EXCEPTION_EXMERGE, string.Format("Exit code {0}. {1}", this.exitCode, log), "ExmergeWrapper"));
				section.Status = BackupReportStatus.Errors;
			}
			else
			{
				section.Status = BackupReportStatus.Success;
			}
		}

		/// <summary>
		/// The server's settings as the probe run showed them: the encoding the tool wrote its
		/// log in (by the log's byte order mark) is the one it reads its files in.
		/// </summary>
		public ServerSettings ParseLogsForServerSettings()
		{
			FileEncodingMethod encoding = FileEncodingMethod.ASCII;
			if (File.Exists(this.startInfo.LogFileName))
			{
				byte[] head = new byte[3];
				int read;
				using (FileStream log = File.OpenRead(this.startInfo.LogFileName))
					read = log.Read(head, 0, head.Length);
				if (read >= 2 && head[0] == 0xFF && head[1] == 0xFE)
					encoding = FileEncodingMethod.Unicode;
				else if (read >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF)
					encoding = FileEncodingMethod.UTF8;
			}
			string serverName = this.startInfo.ExchangeServer == null ? string.Empty : this.startInfo.ExchangeServer.Name;
			return new ServerSettings(serverName, encoding, encoding, null, null);
		}
	}
}
