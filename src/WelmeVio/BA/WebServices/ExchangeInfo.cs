/*
 * Gathers a snapshot of Exchange-related backup and restore use, all in the constructor: the
 * add-on capability, a local exsetup.exe and its version, and active jobs of the mailbox,
 * VSS-Exchange and Hyper-V kinds. It also counts the restore points each kind has among the known
 * backups, and finds traces of past restores left as ini files and an EGR log. GetCurrent builds a
 * fresh snapshot on every call, and the read-only properties only expose the fields set here.
 * Restore point counts stay null when the matching job flag is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Linq;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Poller;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.DiscoverBackup;
using WelmeVio.FileCatalogue.BackupManagement;
using System.Diagnostics;
using WelmeVio.DB;
using System.ServiceProcess;
using WelmeVio.Text;
using WelmeVio.Preferences;
using static WelmeVio.Replicator.VssFactory;

namespace WelmeVio.BA.WebServices
{
    public class ExchangeInfo
    {
        /// <summary>
        /// All the work happens here, so constructing the object reads the license manager, PATH,
        /// the job cache, the known backups and the file system.
        /// </summary>
        private ExchangeInfo()
        {
            //  Determine if Exchange addon is installed
            hasExchangeAddon = BALicenseManager.GetInstance().HasCapability(false, BACapabilities.ExchangeGranularAddOn);

            //  Determine if Exchange is installed locally
            string exe = System.Environment.GetEnvironmentVariable("PATH").Split(';').ToList()
                .Find(p => File.Exists(Path.Combine(p, "exsetup.exe")));
            // exe holds the first PATH directory that contains exsetup.exe, not the file itself,
            // so the file path is rebuilt before its file version is read.
            if (exe != null)
            {
                hasLocalExchange = true;
                localExchangeVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(
                    Path.Combine(exe, "exsetup.exe")).FileVersion;
            }


            // check for active mailbox job
            var activeJobs = JobCache.Instance.GetJobs().ToList()
                                .FindAll(j => !j.Suspended &&
                                            j.Destination != null &&
                                            j.Destination.BackupScheme != null &&
                                            j.Destination.BackupScheme.GetNextRunDateTime(DateTimeEx.Now, 367) > DateTimeEx.Now);
            // A job counts as active when it is not suspended, has a destination with a backup
            // scheme, and that scheme's next run time computed from now is later than now. All
            // three job flags are drawn from this list.
            hasActiveMailboxJob = activeJobs
                .Exists(j => j.BackupEngine.BackupEngineType == BackupEngines.BackupEngineType.ExmergeEngine);

            // Set when any active job selects the Exchange VSS writer in any of its VssSelections.
            hasActiveVSSJob = activeJobs.Exists(j =>
                j.Selections.GetSelections(typeof(VssSelections)).Cast<VssSelections>().Any(
                    vs => vs.IsWriterSelected(VssApplicationSupport.WriterGuids.Exchange)));

            // Same check as above, but for the Hyper-V writer.
            hasActiveHVJob = activeJobs.Exists(j =>
                j.Selections.GetSelections(typeof(VssSelections)).Cast<VssSelections>().Any(
                    vs => vs.IsWriterSelected(VssApplicationSupport.WriterGuids.HyperV)));
            // get backup summaries related to these jobs
            if (hasActiveMailboxJob || hasActiveVSSJob || hasActiveHVJob)
            {
                // Backup summaries are loaded only when at least one kind of active job exists.
                KnownBackups backups = KnownBackups.LoadAll();

                // get backups with exchange servers
                if (hasActiveMailboxJob)
                {
                    // Mailbox restore points are backups that list at least one Exchange server.
                    // They are ordered by start time, so First and Last give the oldest and
                    // newest.
                    var ourBackups = from bs in backups.Backups
                                     where bs.ExchangeServers.Count() > 0
                                     orderby bs.StartTime
                                     select bs;
                    numRestorePointsMailbox = ourBackups.Count();
                    if (numRestorePointsMailbox > 0)
                    {
                        minRestorePointMailbox = ourBackups.First().StartTime;
                        maxRestorePointMailbox = ourBackups.Last().StartTime;
                    }
                }

                // get vss backups that contain exchange
                if (hasActiveVSSJob)
                {
                    var exchangeApps = backups.GetVSSApplicationBackups(VssApplicationSupport.WriterGuids.Exchange);
                    // Keeps only Exchange-writer backups in which no Hyper-V guest has Exchange
                    // components. Backups with such a guest are the ones the Hyper-V query below
                    // selects.
                    var ourBackups = from vb in exchangeApps
                                     where vb.HyperVGuest.Where(guest => guest.ExchangeComponents.Count() > 0).Count() == 0
                                     orderby vb.StartTime
                                     select vb;
                    numRestorePointsVSS = ourBackups.Count();
                    if (numRestorePointsVSS > 0)
                    {
                        minRestorePointVSS = ourBackups.First().StartTime;
                        maxRestorePointVSS = ourBackups.Last().StartTime;
                    }
                }

                // get hyper-v backups that contain exchange
                if (hasActiveHVJob)
                {
                    var ourBackups = from vb in backups.Backups
                                     where vb.HyperVGuest.Where(guest => guest.ExchangeComponents.Count() > 0).Count() > 0
                                     orderby vb.StartTime
                                     select vb;
                    // An active Hyper-V job with no matching backups is reported as no active job,
                    // and its count and dates stay null.
                    if (ourBackups.Count() == 0)
                    {
                        // if hyperV job exists, but no backups, set the flag to false.
                        hasActiveHVJob = false;
                    }
                    else
                    {
                        numRestorePointsHV = ourBackups.Count();
                        if (numRestorePointsHV > 0)
                        {
                            minRestorePointHV = ourBackups.First().StartTime;
                            maxRestorePointHV = ourBackups.Last().StartTime;
                        }
                    }
                }
            }

            // Get restore files
            var iniFiles = from fi in new List<string>(Directory.EnumerateFiles(BasicPreferences.GetInstance().TempPath, @"Exbackup-Restore-*.ini", SearchOption.TopDirectoryOnly))
                                .ConvertAll(file => new FileInfo(file))
                           orderby fi.CreationTime
                           select fi;
            // Restore ini files are searched only in the top level of the preferred temp folder.
            // They are ordered by creation time, so First and Last give the earliest and latest.
            hasRunRestoreMailbox = iniFiles.Count() > 0;
            if (hasRunRestoreMailbox)
            {
                minRestoreMailboxIni = iniFiles.First().CreationTime;
                maxRestoreMailboxIni = iniFiles.Last().CreationTime;
            }

            // The EGR log is looked up under the current user's AppData folder, and its presence
            // alone sets HasRunRestoreEGR.
            var logFile = new FileInfo(System.Environment.ExpandEnvironmentVariables(@"%AppData%\PrineRex\BA\Logs\log.xml"));
            hasRunRestoreEGR = logFile.Exists;
            if (hasRunRestoreEGR)
            {
                createDateEGRLog = logFile.CreationTime;
                modifyDateEGRLog = logFile.LastWriteTime;
            }
        }

        /// <summary>
        /// Nothing is cached: each call reruns every check in the constructor.
        /// </summary>
        public static ExchangeInfo GetCurrent()
        {
            return new ExchangeInfo();
        }

        private bool hasExchangeAddon;
        public bool HasExchangeAddon
        {
            get { return hasExchangeAddon; }
        }

        private bool hasLocalExchange;
        public bool HasLocalExchange { get { return hasLocalExchange; } }

        private string localExchangeVersion;
        public string LocalExchangeVersion { get { return localExchangeVersion; } }

        private bool hasActiveMailboxJob;
        public bool HasActiveMailboxJob { get { return hasActiveMailboxJob; } }

        private int? numRestorePointsMailbox;
        /// <summary>
        /// Null when no active mailbox job was found; 0 means such jobs exist but no backup lists
        /// an Exchange server.
        /// </summary>
        public int? NumRestorePointsMailbox { get { return numRestorePointsMailbox; } }

        private DateTime? minRestorePointMailbox;
        /// <summary>
        /// A null date is not reported as missing. GetValueOrDefault turns it into
        /// DateTime.MinValue before ToISO8601UtcString formats it, so callers need the matching
        /// flag or count to tell real dates apart. Every other date property behaves the same way.
        /// </summary>
        public string MinRestorePointMailbox { get { return minRestorePointMailbox.GetValueOrDefault().ToISO8601UtcString(); } }

        private DateTime? maxRestorePointMailbox;
        public string MaxRestorePointMailbox { get { return maxRestorePointMailbox.GetValueOrDefault().ToISO8601UtcString(); } }

        private bool hasActiveVSSJob;
        public bool HasActiveVSSJob { get { return hasActiveVSSJob; } }

        private int? numRestorePointsVSS;
        public int? NumRestorePointsVSS { get { return numRestorePointsVSS; } }

        private DateTime? minRestorePointVSS;
        public string MinRestorePointVSS { get { return minRestorePointVSS.GetValueOrDefault().ToISO8601UtcString(); } }

        private DateTime? maxRestorePointVSS;
        public string MaxRestorePointVSS { get { return maxRestorePointVSS.GetValueOrDefault().ToISO8601UtcString(); } }

        private bool hasActiveHVJob;
        public bool HasActiveHVJob { get { return hasActiveHVJob; } }

        private int? numRestorePointsHV;
        public int? NumRestorePointsHV { get { return numRestorePointsHV; } }

        private DateTime? minRestorePointHV;
        public string MinRestorePointHV { get { return minRestorePointHV.GetValueOrDefault().ToISO8601UtcString(); } }

        private DateTime? maxRestorePointHV;
        public string MaxRestorePointHV { get { return maxRestorePointHV.GetValueOrDefault().ToISO8601UtcString(); } }

        private bool hasRunRestoreMailbox;
        public bool HasRunRestoreMailbox { get { return hasRunRestoreMailbox; } }

        private DateTime? minRestoreMailboxIni;
        public string MinRestoreMailboxIni { get { return minRestoreMailboxIni.GetValueOrDefault().ToISO8601UtcString(); } }

        private DateTime? maxRestoreMailboxIni;
        public string MaxRestoreMailboxIni { get { return maxRestoreMailboxIni.GetValueOrDefault().ToISO8601UtcString(); } }

        private bool hasRunRestoreEGR;
        public bool HasRunRestoreEGR { get { return hasRunRestoreEGR; } }

        private DateTime? createDateEGRLog;
        public string CreateDateEGRLog { get { return createDateEGRLog.GetValueOrDefault().ToISO8601UtcString(); } }

        private DateTime? modifyDateEGRLog;
        public string ModifyDateEGRLog { get { return modifyDateEGRLog.GetValueOrDefault().ToISO8601UtcString(); } }
    }
}
