using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using WelmeVio.Activities;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using EventLog = WelmeVio.Logging.EventLog;
using Activity = WelmeVio.Activities.Activity;

namespace WelmeVio.BA.Exmerge.Exbackup
{
	/// <summary>
	/// Exports mailboxes with the exbackup tool (exbackup.exe, next to the program's files): the
	/// start information is written as the tool's settings file, the tool is run on it, its output
	/// is parsed line by line (ExbackupParser) into the activity's progress, and the parsed run
	/// becomes the report section (MyExbackupSection). The tool needs an Exchange server and MAPI:
	/// on a machine without them it fails to start and the report says so.
	/// </summary>
	public class ExbackupWrapper : IMailboxExportWrapper
	{
		private readonly ExbackupStartInformation startInfo = new ExbackupStartInformation();
		private ExbackupParser parser;
		private ExbackupCompletion completion;
		private ServerInfo exchangeServerInfo;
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
			get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exbackup.exe"); }
		}

		/// <summary>
		/// Starts a run afresh; the start information set so far is kept.
		/// </summary>
		public void Initialize()
		{
			this.parser = new ExbackupParser();
			this.completion = null;
			MyExbackupSection section = new MyExbackupSection();
			section.GroupingPeriod = this.startInfo.Period;
			this.reports = new MailboxExportSection[] { section };
		}

		/// <summary>
		/// Runs the tool on the start information; true when it ran to an exit code of 0.
		/// </summary>
		public bool Execute(Activity activity, ServerInfo exchangeServerInfo)
		{
			if (this.parser == null)
				Initialize();
			this.exchangeServerInfo = exchangeServerInfo;

			string iniFile = this.startInfo.IniFileName;
			string logFile = this.startInfo.LogFileName;
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(iniFile));
			CullOldFiles(iniFile);
			CullOldFiles(logFile);
			File.WriteAllText(iniFile, this.startInfo.GetBackupIniText(), Encoding.Default);

			ExbackupProgress progress = new ExbackupProgress(this.startInfo.ExecutionKey, exchangeServerInfo == null ? null : exchangeServerInfo.Name,
				(object)this.startInfo.Period == null ? this.startInfo.GroupingPeriodText : this.startInfo.Period.UI_Name);
			int exitCode;
			try
			{
				using (Process process = new Process())
				{
					process.StartInfo.FileName = ExePath;
					process.StartInfo.Arguments = "\"" + iniFile + "\"";
					process.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(iniFile);
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.CreateNoWindow = true;
					process.StartInfo.RedirectStandardOutput = true;
					process.StartInfo.StandardOutputEncoding = Encoding.Default;
					process.Start();

					string line;
					while (ReadLine(process.StandardOutput, out line))
					{
						this.parser.Parse(line);
						progress.Update(this.parser);
						if (activity != null)
							activity.Detail = progress;
					}
					process.WaitForExit();
					exitCode = process.ExitCode;
				}
			}
			catch (Exception ex)
			{
				// The tool could not be started (missing, or no Windows host): the run counts as
				// not started, with the reason as its log.
				EventLog.LogError(ErrorLevel.Major, "ExbackupWrapper", "exbackup could not be run", ex.ToString());
				this.parser.ForceFinish();
				this.completion = new ExbackupCompletion(ex.Message, null, -1);
				return false;
			}

			this.parser.ForceFinish();
			progress.Update(this.parser);
			if (activity != null)
				activity.Detail = progress;
			this.completion = new ExbackupCompletion(ReadLog(logFile), null, exitCode);
			return exitCode == 0;
		}

		/// <summary>
		/// Turns the parsed run into the report section.
		/// </summary>
		public void ParseLogs()
		{
			if (this.parser == null)
				Initialize();
			MyExbackupSection section = (MyExbackupSection)this.reports[0];
			section.Update(this.parser, this.completion, this.exchangeServerInfo);
		}

		/// <summary>
		/// False when the MAPI temporary profile folder (the temp folder) can't be written to, with
		/// the reason added to the section.
		/// </summary>
		public bool EnsureCanWriteToMessagingTempDir(BackupReportSection section)
		{
			string probe = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "exbackup_" + Guid.NewGuid().ToString("N") + ".tmp");
			try
			{
				File.WriteAllText(probe, string.Empty);
				File.Delete(probe);
				return true;
			}
			catch (Exception ex)
			{
				section.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.EXBACKUP_COULD_NOT_WRITE_TO_MESSAGING_TEMP_DIR, probe + " - " + ex.Message, "ExbackupWrapper"));
				return false;
			}
		}

		/// <summary>
		/// Deletes a settings or log file left by an earlier run.
		/// </summary>
		public static void CullOldFiles(string path)
		{
			if (File.Exists(path))
				File.Delete(path);
		}

		/// <summary>
		/// Reads the next output line; false once the output has ended.
		/// </summary>
		public bool ReadLine(TextReader output, out string line)
		{
			line = output.ReadLine();
			return line != null;
		}

		private static string ReadLog(string logFile)
		{
			return File.Exists(logFile) ? File.ReadAllText(logFile, Encoding.Default) : null;
		}
	}
}
