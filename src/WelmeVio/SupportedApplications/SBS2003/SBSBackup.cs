/*
 * Hooks the product into Small Business Server 2003 backup and undoes it. Install replaces
 * default.htm in the folder found by GetIISBackupDirectory with a resource page and a readme
 * marker. It adds the product's message DLL to the SmallBusinessServer event source's
 * EventMessageFile list and sets the SBS Backup Configuration value to enabled. Uninstall reverses
 * the first two steps and sets the value to disabled only when the SBS scheduled backup task file
 * is absent. The Report methods write start, success and failure events to that source, picking
 * one of two event IDs for each.
 */
namespace WelmeVio.SupportedApplications.SBS2003
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using WelmeVio.Preferences;
	using Microsoft.Win32;

	[Serializable]
	public class SBSBackup
	{
		// Registry entries
		static private readonly string SBS2003EventLogKey =               @"SYSTEM\CurrentControlSet\Services\EventLog\Application\SmallBusinessServer";
		static private readonly string SBS2003EventLog_EventMessageFile = "EventMessageFile";		
		/// <summary>
		/// Resolved when the type initializes, from the installation path in BasicPreferences; this
		/// full path is the entry added to the event source's message file list.
		/// </summary>
		static private readonly string BASBSEventMessageFile =            Path.Combine(BasicPreferences.GetInstance().InstallationPath, "BASBSMsg.dll");

		/// <summary>
		/// Key under HKEY_CLASSES_ROOT that GetIISBackupDirectory reads, expecting a DLL path
		/// there.
		/// </summary>
		static private readonly string BackupTaskSchedulerDLLPathKey = @"CLSID\{3E793DBB-0E6B-48ad-A312-C280ED7B24BD}\InprocServer32";

		static private readonly string SBS2003BackupKey =                                     @"SOFTWARE\Microsoft\SmallBusinessServer\Backup";
		static private readonly string SBS2003Backup_BackupConfiguration =                    "Backup Configuration";
		/// <summary>
		/// Written to the Backup Configuration value: Enabled by Install, Disabled by Uninstall
		/// when the scheduled task file is missing.
		/// </summary>
		static private readonly int    SBS2003Backup_BackupConfiguration_Enabled =            0x1;
		static private readonly int    SBS2003Backup_BackupConfiguration_Disabled =           0x2;
        static private readonly string SBS2003Backup_ScheduledTaskFileName =                  "Back Up Small Business Server.job";       
        static private readonly string SBS2003Backup_ScheduledTaskFilePath;
        
        #region Static Constructor
        
        static SBSBackup() 
		{
	        var systemPath           = Environment.GetFolderPath(Environment.SpecialFolder.System);
	        // The Windows folder is taken as the parent of the system folder, e.g.
	        // C:\Windows\System32 gives C:\Windows, so the task file becomes C:\Windows\Tasks\Back
	        // Up Small Business Server.job.
	        var windowsPath          = new DirectoryInfo(systemPath).Parent.FullName;
            var taskSchedulerPath    = Path.Combine(windowsPath, @"Tasks");
            SBS2003Backup_ScheduledTaskFilePath = Path.Combine(taskSchedulerPath, SBS2003Backup_ScheduledTaskFileName);
		}
        
        #endregion

		public SBSBackup() { }

        
		/// <summary>
		/// Writes to the SmallBusinessServer source with category 5; emulateSBSExactly chooses
		/// between two event IDs, the other being 5632, and success and failure use 5633 and 5634
		/// in the same way.
		/// </summary>
		public void ReportStart(string message, bool emulateSBSExactly)
		{
	        EventInstance backupStartedEvent;
		    if(emulateSBSExactly)
				backupStartedEvent = new EventInstance(1074796032, 5, EventLogEntryType.Information);
		    else
			    backupStartedEvent = new EventInstance(5632, 5, EventLogEntryType.Information);
			EventLog.WriteEvent("SmallBusinessServer", backupStartedEvent, message);
		}
        
		public void ReportSuccess(string message, bool emulateSBSExactly)
		{	
            EventInstance backupCompletedEvent;
		    if(emulateSBSExactly)
				backupCompletedEvent = new EventInstance(1074796033, 5, EventLogEntryType.Information);
		    else
			    backupCompletedEvent = new EventInstance(5633, 5, EventLogEntryType.Information);
			EventLog.WriteEvent("SmallBusinessServer", backupCompletedEvent, message);
		}
        
		/// <summary>
		/// Same pattern as ReportStart, but logged as an Error entry.
		/// </summary>
		public void ReportFailure(string message, bool emulateSBSExactly)
		{
            EventInstance backupFailedEvent;
		    if(emulateSBSExactly)
				backupFailedEvent = new EventInstance(3222279682, 5, EventLogEntryType.Error);
		    else
			    backupFailedEvent = new EventInstance(5634, 5, EventLogEntryType.Error);
            EventLog.WriteEvent("SmallBusinessServer", backupFailedEvent, message);
		}

		/// <summary>
		/// Order is page, then event source, then backup configuration; the page step swallows its
		/// own file errors, so a failure there does not stop the later steps.
		/// </summary>
		public void Install()
		{
			WriteBAManagementHTML();
			AddBAToSBSEventLog();
			bool isSBSBackupScheduled;
			EnsureSBSBackupIsConfigured(out isSBSBackupScheduled);
		}

		/// <summary>
		/// Reverses Install step by step; the backup configuration is reset only when the SBS
		/// scheduled task file is absent.
		/// </summary>
		public void Uninstall()
		{
			RemoveBAManagementHTML();
			RemoveBAFromSBSEventLog();
			RestoreSBSBackupConfiguration();
		}

		/// <summary>
		/// Reports through isSBSBackupScheduled whether the task file exists, false if the check
		/// throws, then writes Enabled either way; returns false only when that registry write
		/// throws.
		/// </summary>
		protected bool EnsureSBSBackupIsConfigured(out bool isSBSBackupScheduled)
		{
			isSBSBackupScheduled = false;
            try
            {
                isSBSBackupScheduled = File.Exists(SBS2003Backup_ScheduledTaskFilePath);
            }
            catch (Exception)
            {
            }

			try
			{
				WelmeVio.Win32.RegistryKeyEx.SetIntValue(RegistryHive.LocalMachine, SBS2003BackupKey, SBS2003Backup_BackupConfiguration, SBS2003Backup_BackupConfiguration_Enabled);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		protected bool RestoreSBSBackupConfiguration()
		{
			// Starts as true, so a failed existence check counts as in use and leaves the
			// configuration untouched.
			var isSBSBackupInUse = true;
			try
			{
				isSBSBackupInUse = File.Exists(SBS2003Backup_ScheduledTaskFilePath);
			}
            catch (Exception)
            {
            }

			// An existing task file means SBS backup is still scheduled, so the value stays as is
			// and the method returns false.
			if (isSBSBackupInUse)
				return false;

			try
			{
				WelmeVio.Win32.RegistryKeyEx.SetIntValue(RegistryHive.LocalMachine, SBS2003BackupKey, SBS2003Backup_BackupConfiguration, SBS2003Backup_BackupConfiguration_Disabled);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the parent of the folder holding the registered DLL, e.g.
		/// C:\Windows\System32\x.dll gives C:\Windows; empty when the registry value is null or
		/// empty.
		/// </summary>
		protected static string GetIISBackupDirectory()
		{
			var result = string.Empty;

			var backupTaskSchedulerDLL = WelmeVio.Win32.RegistryKeyEx.GetStringValue(RegistryHive.ClassesRoot, BackupTaskSchedulerDLLPathKey, string.Empty);
			if(backupTaskSchedulerDLL != null && backupTaskSchedulerDLL != string.Empty)
			{
				var fi = new FileInfo(backupTaskSchedulerDLL);
				var backupTaskSchedulerDLLDirectory = fi.Directory;
				// Two levels up from the file: first the DLL's folder, then that folder's parent.
				var systemDirectory = backupTaskSchedulerDLLDirectory.Parent;
				result = systemDirectory.FullName;
			}

			return result;
		}
		
		protected void WriteBAManagementHTML()
		{
			
			var iisBackupPath = GetIISBackupDirectory();
			// Without a registered DLL path there is no folder to change.
			if(string.Empty == iisBackupPath)
				return;

            // The readme marker shows the page was already replaced, so a second Install leaves
            // the saved copy alone.
            if (File.Exists(Path.Combine(iisBackupPath, "PrineRex.txt")))
                return;

            try
			{
				// The original page is saved only once, and only if it exists, so a later run
				// cannot overwrite the saved copy with the replacement page.
				if(!File.Exists(Path.Combine(iisBackupPath, "default.htm.bak")) &&
					File.Exists(Path.Combine(iisBackupPath, "default.htm")))
					File.Copy(Path.Combine(iisBackupPath, "default.htm"), Path.Combine(iisBackupPath, "default.htm.bak"));

				// Create truncates an existing file, so no part of the old page remains after the
				// new text.
				var fs = new FileStream(Path.Combine(iisBackupPath, "default.htm"), FileMode.Create, FileAccess.Write);
				var w  = new StreamWriter(fs, System.Text.Encoding.UTF8);
				w.Write(Resources.ManagementHTML);
				w.Close();
				fs.Close();

				// Written after the page, so the marker exists only once the replacement
				// succeeded; an exception above skips it and is swallowed.
				fs = new FileStream(Path.Combine(iisBackupPath, "PrineRex.txt"), FileMode.OpenOrCreate, FileAccess.Write);
				w  = new StreamWriter(fs, System.Text.Encoding.UTF8);
				w.Write(Resources.ReadmeText);
				w.Close();
				fs.Close();
			}
            catch
            {
            }
		}

		/// <summary>
		/// Deletes the marker, then copies default.htm.bak back over default.htm and deletes the
		/// saved copy; each part has its own try, so a failure in one still lets the other run.
		/// </summary>
		protected void RemoveBAManagementHTML()
		{
			
			var iisBackupPath = GetIISBackupDirectory();
			if(string.Empty == iisBackupPath)
				return;

			try
			{
				if(File.Exists(Path.Combine(iisBackupPath, "PrineRex.txt")))
					File.Delete(Path.Combine(iisBackupPath, "PrineRex.txt"));
			}
            catch
            {
            }

			try
			{
				// Without a saved copy the current page stays as is; the Delete that follows does
				// nothing when the file is absent.
				if(File.Exists(Path.Combine(iisBackupPath, "default.htm.bak")))
					File.Copy(Path.Combine(iisBackupPath, "default.htm.bak"), Path.Combine(iisBackupPath, "default.htm"), true);

				File.Delete(Path.Combine(iisBackupPath, "default.htm.bak"));
			}
            catch
            {
            }
		}

		protected void AddBAToSBSEventLog()
		{
			// The value is a semicolon-separated list of message DLL paths; when it is missing, a
			// warning is logged and nothing changes.
			var eventLogEventMessageFile = WelmeVio.Win32.RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, SBS2003EventLogKey, SBS2003EventLog_EventMessageFile);
			if(null == eventLogEventMessageFile)
			{
				Logging.EventLog.LogError(Logging.ErrorLevel.Warning, "SBSBackup", "SBS87", @"Cannot setup PrineRex as an event provider for SBS: Unexpected registry entries encountered for SBS installation.");
				return;
			}
			if(eventLogEventMessageFile.IndexOf("BASBSMsg", StringComparison.CurrentCultureIgnoreCase) > 0)
				return;

			var sections = eventLogEventMessageFile.Split(';');

			var alreadyRedirected = false;
			// Any entry containing BASBSMsg (case-sensitive here) is replaced with the current
			// full path; otherwise the path is appended, e.g. "a.dll" becomes
			// "a.dll;<install>\BASBSMsg.dll".
			for(var i = 0; i < sections.Length; i++)
				if(sections[i].IndexOf("BASBSMsg") != -1)
				{
					sections[i] = BASBSEventMessageFile;
					alreadyRedirected = true;
				}
			
			eventLogEventMessageFile = string.Join(";", sections);

			if(!alreadyRedirected)
				eventLogEventMessageFile = eventLogEventMessageFile + ";" + BASBSEventMessageFile;

			WelmeVio.Win32.RegistryKeyEx.SetStringValue(RegistryHive.LocalMachine, SBS2003EventLogKey, SBS2003EventLog_EventMessageFile, eventLogEventMessageFile);
		}

		protected void RemoveBAFromSBSEventLog()
		{
			string eventLogEventMessageFile  = null;
			try
			{
				// A read that throws is treated like a missing value, and nothing is written.
				eventLogEventMessageFile = WelmeVio.Win32.RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, SBS2003EventLogKey, SBS2003EventLog_EventMessageFile);
			}
            catch
            {
            }
			if(null == eventLogEventMessageFile)
				return;

			// Blanks each BASBSMsg entry, then tidies the separators: "a.dll;x\BASBSMsg.dll"
			// becomes "a.dll;" and then "a.dll", while "a;x\BASBSMsg.dll;b" becomes "a;;b" and
			// Replace folds it to "a;b".
			var sections = eventLogEventMessageFile.Split(';');
			for(var i = 0; i < sections.Length; i++)
				if(sections[i].IndexOf("BASBSMsg") != -1)
					sections[i] = string.Empty;
			eventLogEventMessageFile = string.Join(";", sections);
			eventLogEventMessageFile = eventLogEventMessageFile.Replace(";;", ";");
			if(eventLogEventMessageFile.StartsWith(";"))
				eventLogEventMessageFile = eventLogEventMessageFile.Substring(1);
			if(eventLogEventMessageFile.EndsWith(";"))
				eventLogEventMessageFile = eventLogEventMessageFile.Substring(0, eventLogEventMessageFile.Length - 1);

			WelmeVio.Win32.RegistryKeyEx.SetStringValue(RegistryHive.LocalMachine, SBS2003EventLogKey, SBS2003EventLog_EventMessageFile, eventLogEventMessageFile);
		}
	}
}
