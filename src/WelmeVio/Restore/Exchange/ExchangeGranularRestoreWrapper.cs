using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.Restore.Exchange
{
	/// <summary>
	/// Opens an Exchange database taken out of a backup in the Exchange granular restore tool
	/// (ExchangeGranularRestore.exe, next to the program's files), where the user picks mailboxes and
	/// items to restore. The tool is a program of its own: the backup stays accessed while it runs.
	/// </summary>
	public class ExchangeGranularRestoreWrapper
	{
		private readonly Path backupFile;
		private readonly Path backupInstancesDir;
		private readonly OpeningFileFromBackupDlg parent;
		private readonly List<Path> fileInstances;

		public ExchangeGranularRestoreWrapper(Path backupFile, Path backupInstancesDir, OpeningFileFromBackupDlg parent, List<Path> fileInstances)
		{
			this.backupFile = backupFile;
			this.backupInstancesDir = backupInstancesDir;
			this.parent = parent;
			this.fileInstances = fileInstances;
		}

		public static string ExePath
		{
			get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExchangeGranularRestore.exe"); }
		}

		/// <summary>
		/// One tool runs at a time: true while a process of it is running on this machine.
		/// </summary>
		public static bool IsEGRrunning
		{
			get { return Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(ExePath)).Length > 0; }
		}

		/// <summary>
		/// Starts the tool on the database for the user it opens for; null when it could not be started.
		/// </summary>
		public static Process LaunchExchangeGranularRestore(string databasePath, string userName)
		{
			return Launch(databasePath, System.IO.Path.GetDirectoryName(databasePath), userName);
		}

		private static Process Launch(string databasePath, string workingDirectory, string userName)
		{
			try
			{
				var startInfo = new ProcessStartInfo(ExePath, "\"" + databasePath + "\"");
				startInfo.UseShellExecute = false;
				startInfo.WorkingDirectory = workingDirectory;
				EventLog.AlternateLog("ExchangeGranularRestoreWrapper", string.Format("Starting {0} on {1} for {2}", ExePath, databasePath, userName));
				return Process.Start(startInfo);
			}
			catch (Exception ex)
			{
				EventLog.AlternateLog("ExchangeGranularRestoreWrapper", string.Format("Could not start {0}: {1}", ExePath, ex.Message));
				return null;
			}
		}

		/// <summary>
		/// Opens the database in the tool from the folder its instances were extracted to (the
		/// database first, then its other files), then closes the "opening from backup" dialog.
		/// </summary>
		public void Run()
		{
			Path database = fileInstances.FirstOrDefault(p => p.FileName.Name.Equals(backupFile.FileName.Name, StringComparison.OrdinalIgnoreCase)) ?? backupFile;
			Launch(database.LogicalPath, backupInstancesDir.LogicalPath, Environment.UserName);
			parent.OnEGRLaunched();
		}
	}
}
