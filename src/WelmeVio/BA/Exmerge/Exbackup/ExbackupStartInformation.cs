using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Preferences;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.Exmerge.Exbackup
{
	/// <summary>
	/// The start information of an exbackup run. The tool reads it from a settings (ini) file:
	/// a [Settings] section of key=value lines and a [Mailboxes] section of one
	/// "legacyDN=pst file" line per mailbox (for a restore, the PST files to import).
	/// </summary>
	[Serializable]
	public class ExbackupStartInformation : MailboxExportStartInformation
	{
		/// <summary>
		/// The earliest date the tool filters on: an export "from the beginning" starts here.
		/// </summary>
		public static readonly DateTime MIN_SUPPORTED_DATE = new DateTime(1980, 1, 1);

		private const string dateFormat = "yyyy-MM-dd HH:mm:ss";

		private Dictionary<Path, Path> tempPathMap = new Dictionary<Path, Path>();

		public ExbackupAction ExbackupAction { get; set; }
		public string ClientAccessServerName { get; set; }
		public bool LogEachItem { get; set; }
		public bool LogMemoryUsage { get; set; }
		public bool BackupPublicFolders { get; set; }
		public MAPILoadingType MapiType { get; set; }
		public MailboxOutputRestoreInfo[] MailboxOutputRestoreInfos { get; set; }

		public ExbackupStartInformation()
		{
			this.ExbackupAction = ExbackupAction.Backup;
			this.MapiType = MAPILoadingType.Exchange_Outlook;
			this.MailboxOutputRestoreInfos = new MailboxOutputRestoreInfo[0];
		}

		/// <summary>
		/// Where the settings and log files of the runs are written.
		/// </summary>
		public static string WorkingDirectory
		{
			get { return System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, "Exbackup"); }
		}

		private string FileNameStem
		{
			get
			{
				string key = this.ExecutionKey == null ? "0" : this.ExecutionKey.Key;
				foreach (char c in System.IO.Path.GetInvalidFileNameChars())
					key = key.Replace(c, '_');
				return string.Format("exbackup_{0}_{1}", key, this.ExecutionPhase ?? this.ExbackupAction.ToString());
			}
		}

		public string IniFileName
		{
			get { return System.IO.Path.Combine(WorkingDirectory, this.FileNameStem + ".ini"); }
		}

		/// <summary>
		/// The tool writes its log next to its settings file, with the same name.
		/// </summary>
		public string LogFileName
		{
			get { return System.IO.Path.ChangeExtension(this.IniFileName, ".log"); }
		}

		/// <summary>
		/// {0} is the batch number.
		/// </summary>
		public string IniFileNameFormatForRestore
		{
			get { return System.IO.Path.Combine(WorkingDirectory, this.FileNameStem + "_{0}.ini"); }
		}

		public string LogFileNameFormatForRestore
		{
			get { return System.IO.Path.Combine(WorkingDirectory, this.FileNameStem + "_{0}.log"); }
		}

		/// <summary>
		/// PST files copied elsewhere before they are imported: original path to copy path.
		/// </summary>
		public Dictionary<Path, Path> TempPathMap
		{
			get { return this.tempPathMap; }
		}

		/// <summary>
		/// The selected mailboxes whose PST file doesn't exist yet in the target directory.
		/// </summary>
		public ExchangeMailbox[] GetMailboxesWithNoPst()
		{
			List<ExchangeMailbox> result = new List<ExchangeMailbox>();
			foreach (ExchangeMailbox mailbox in this.Mailboxes ?? new ExchangeMailbox[0])
			{
				if (!File.Exists(System.IO.Path.Combine(this.TargetDirectory, GetPSTFilenameForMailbox(mailbox))))
					result.Add(mailbox);
			}
			return result.ToArray();
		}

		/// <summary>
		/// The settings of a backup run.
		/// </summary>
		public string GetBackupIniText()
		{
			StringBuilder sb = new StringBuilder();
			AppendSettings(sb, this.TargetPSTFormat == TargetPSTFormat.OutlookUnicode ? ExbackupOutputType.UPST : ExbackupOutputType.APST,
				this.ClientAccessServerName, this.TargetDirectory, this.LogFileName);
			sb.AppendLine("[Mailboxes]");
			foreach (ExchangeMailbox mailbox in this.Mailboxes ?? new ExchangeMailbox[0])
				sb.AppendFormat("{0}={1}", mailbox.LegacyExchangeDN, System.IO.Path.Combine(this.TargetDirectory, GetPSTFilenameForMailbox(mailbox))).AppendLine();
			if (this.BackupPublicFolders)
				sb.AppendFormat("{0}={1}", "PublicFolders", System.IO.Path.Combine(this.TargetDirectory, "_PublicFolders_.pst")).AppendLine();
			return sb.ToString();
		}

		/// <summary>
		/// The settings of the restore runs, one text per batch of at most maxMailboxesPerBatch PST
		/// files. With restoredFromOriginal, each PST is imported from the path it gives (TempPathMap
		/// holds the pairs); with useCAS the client access server is connected to.
		/// </summary>
		public string[] GetRestoreIniTexts(int maxMailboxesPerBatch, Func<Path, Path> restoredFromOriginal, bool useCAS)
		{
			this.tempPathMap = new Dictionary<Path, Path>();
			List<string> texts = new List<string>();
			MailboxOutputRestoreInfo[] outputs = this.MailboxOutputRestoreInfos ?? new MailboxOutputRestoreInfo[0];
			int batchSize = Math.Max(1, maxMailboxesPerBatch);
			for (int first = 0; first < outputs.Length; first += batchSize)
			{
				StringBuilder sb = new StringBuilder();
				string logFile = string.Format(this.LogFileNameFormatForRestore, texts.Count);
				bool publicFolders = false;
				for (int i = first; i < outputs.Length && i < first + batchSize; i++)
					publicFolders |= outputs[i].IsPublicFolders;
				AppendSettings(sb, publicFolders ? ExbackupOutputType.PF : ExbackupOutputType.MBX,
					useCAS ? this.ClientAccessServerName : null, this.TargetRootDirectory, logFile);
				sb.AppendLine("[Mailboxes]");
				for (int i = first; i < outputs.Length && i < first + batchSize; i++)
				{
					Path pst = Path.FromString(outputs[i].PstPath);
					if (restoredFromOriginal != null)
					{
						Path copy = restoredFromOriginal(pst);
						this.tempPathMap[pst] = copy;
						pst = copy;
					}
					ExchangeMailbox target = this.DestinationMailbox ?? outputs[i].Mailbox;
					sb.AppendFormat("{0}={1}", target == null ? "PublicFolders" : target.LegacyExchangeDN, pst.LogicalPath).AppendLine();
				}
				texts.Add(sb.ToString());
			}
			return texts.ToArray();
		}

		private void AppendSettings(StringBuilder sb, ExbackupOutputType output, string clientAccessServer, string directory, string logFile)
		{
			sb.AppendLine("[Settings]");
			sb.AppendFormat("Action={0}", this.ExbackupAction).AppendLine();
			sb.AppendFormat("Server={0}", string.IsNullOrEmpty(clientAccessServer) ? (this.ExchangeServer == null ? string.Empty : this.ExchangeServer.Name) : clientAccessServer).AppendLine();
			sb.AppendFormat("Output={0}", output).AppendLine();
			sb.AppendFormat("MapiLoading={0}", this.MapiType).AppendLine();
			sb.AppendFormat("Directory={0}", directory).AppendLine();
			sb.AppendFormat("LogFile={0}", logFile).AppendLine();
			sb.AppendFormat("WriteMode={0}", this.WriteMode).AppendLine();
			sb.AppendFormat(CultureInfo.InvariantCulture, "StartDate={0}", this.StartDate < MIN_SUPPORTED_DATE ? MIN_SUPPORTED_DATE.ToString(dateFormat, CultureInfo.InvariantCulture) : this.StartDate.ToString(dateFormat, CultureInfo.InvariantCulture)).AppendLine();
			sb.AppendFormat(CultureInfo.InvariantCulture, "EndDate={0}", this.EndDate.ToString(dateFormat, CultureInfo.InvariantCulture)).AppendLine();
			sb.AppendFormat("IncludeFolders={0}", string.Join(";", this.FoldersToInclude)).AppendLine();
			sb.AppendFormat("ExcludeFolders={0}", string.Join(";", this.FoldersToExclude)).AppendLine();
			sb.AppendFormat("DeleteOriginal={0}", this.DeleteOriginalFromServer ? 1 : 0).AppendLine();
			sb.AppendFormat("LogEachItem={0}", this.LogEachItem ? 1 : 0).AppendLine();
			sb.AppendFormat("LogMemoryUsage={0}", this.LogMemoryUsage ? 1 : 0).AppendLine();
		}
	}
}
