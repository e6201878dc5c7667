/*
 * Pairs one backed-up mailbox, or the public folders, with a date window and a restore
 * destination. It resolves which mailbox on the destination server receives the data and writes
 * the restore ini files in batches. The constructor stores the mailbox, the dates and a mailbox
 * cache shared per server, then calls UpdateRestorer. For private mailboxes that are not restored
 * to a path, UpdateRestorer calls GetDestinationMailbox, which fills the cache on first use and
 * matches by ADS path, then mailbox ID, then name. MatchingOutputs and the descriptions read the
 * result. StartInfo must hold an ExbackupStartInformation before EnumerateIniFilenames or
 * CleanupFiles runs, and both derive the file names from the same batch list.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using WelmeVio.Traverser;
using WelmeVio.SupportedApplications;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.Exmerge.Exbackup;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.Logging;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Restore.RestoreDestination;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Restore
{
    [Serializable]
    public class MailboxRestoreTask : RestoreTask
    {
        /// <summary>
        /// The static constructor passes this type to LocalizedSettings.Load, and these literals
        /// are the values the fields hold before that call runs.
        /// </summary>
        [Globalization.LocalizedSetting]
        protected static string lsStatus_ServerConnectionFailed = "Failed to find server. Please choose alternate server.";
        [Globalization.LocalizedSetting]
        protected static string lsStatus_NoDestinationMailboxes = "No destination mailboxes exist";
        [Globalization.LocalizedSetting]
        protected static string lsStatus_NoMatches = "Failed to match to a destination mailbox";

        /// <summary>
        /// EnumerateIniFilenames and CleanupFiles both pass this to GetRestoreIniTexts, so cleanup
        /// recomputes the same number of batch files that were written.
        /// </summary>
        private const int MAX_MAILBOXES_PER_BATCH = 20;

        #region member variables

        /// <summary>
        /// Together with maxDate this bounds which pst outputs MatchingOutputs offers.
        /// </summary>
        private DateTime _minDate;
        public DateTime maxDate;

        /// <summary>
        /// UpdateRestorer changes its ExchangeServer to the alternate server only when this is
        /// already set at that moment.
        /// </summary>
        private IMailboxExportStartInformation _startInfo = null;
        private ExchangeMailbox destinationMailbox = null;
        /// <summary>
        /// Taken from the restorer, and used as the fallback logon when an alternate server's own
        /// logon returns no mailboxes.
        /// </summary>
        private UserId.LogonUPD logon;
        /// <summary>
        /// Passed in by the caller and filled by GetDestinationMailbox, keyed by server. Once a
        /// server's list is added, later lookups on any task holding the same dictionary reuse it
        /// without querying the server again.
        /// </summary>
        private MailboxDictionary destinationMailboxes;

        /// <summary>
        /// EnumerateIniFilenames replaces this with the map built by the start information while it
        /// generates the ini texts.
        /// </summary>
        private Dictionary<Path, Path> _tempPathMap = new Dictionary<Path, Path>();
        #endregion

        #region Properties

        public MailboxRestoreInfo Mailbox
        {
            get
            {
                return _mailbox;
            }
        }

        public Dictionary<Path, Path> TempPathMap
        {
            get
            {
                return _tempPathMap;
            }
        }

        public override string Key
        {
            get { return Mailbox.ToString(); }
        }

        public MailboxOutputRestoreInfo[] MatchingOutputs
        {
            get
            {
                // Without a matched destination mailbox a private mailbox has nothing to restore
                // into, so no outputs are offered; public folders and a restore to a path skip this
                // check because they need no destination mailbox.
                if (!Mailbox.IsPublicFolders && DestinationMailbox == null && !(RestoreDestination is SpecificPathRestoreDestination))
                {
                    return new MailboxOutputRestoreInfo[] { };
                }

                List<MailboxOutputRestoreInfo> ret = new List<MailboxOutputRestoreInfo>();
                foreach (MailboxOutputRestoreInfo restoreOutput in Mailbox.Outputs)
                {
                    // Strict overlap test. With a window of days 10 to 20, an output covering days
                    // 1 to 15 passes (1 < 20 and 15 > 10). One covering days 20 to 30 fails
                    // because 20 < 20 is false, so ranges that only touch the window edge are
                    // dropped.
                    if (restoreOutput.MinDate < MaxDate && restoreOutput.MaxDate > MinDate)
                    {
                        // DestinationServer builds a new object on each read, so it is read once
                        // here for both the null test and the use. Path destinations give null and
                        // fall back to the backup's server.
                        var destinationServer = DestinationServer;
                        ret.Add(new MailboxOutputRestoreInfo(
                            destinationServer != null ? destinationServer.ServerInfo : Mailbox.Server,
                            restoreOutput.Logon,
                            restoreOutput.Period,
                            restoreOutput.Location,
                            DestinationMailbox,
                            restoreOutput.PstPath,
                            restoreOutput.MinDate,
                            restoreOutput.MaxDate,
                            restoreOutput.PSTFormat
                        ));
                    }
                }

                return ret.ToArray();
            }
        }

        public DateTime MinDate
        {
            get
            {
                return _minDate;
            }
        }

        public DateTime MaxDate
        {
            get
            {
                return maxDate;
            }
        }

        public IMailboxExportStartInformation StartInfo
        {
            get
            {
                return _startInfo;
            }
            set
            {
                _startInfo = value;
            }
        }

        public ExchangeMailbox DestinationMailbox
        {
            get
            {
                return destinationMailbox;
            }
            set
            {
                destinationMailbox = value;
            }
        }

        public UserId.LogonUPD Logon
        {
            get
            {
                return logon;
            }
        }

        public bool ShouldBeRestored
        {
            get { return shouldBeRestored; }
            set { shouldBeRestored = value; }
        }

        public ExchangeServer DestinationServer
        {
            get
            {
                // Original destination rebuilds the server from the backup's own server and logon.
                // An alternate server uses the settings on the destination. Any other destination,
                // such as a path, gives null.
                if (RestoreDestination is OriginalRestoreDestination)
                {
                    return new ExchangeServer(Mailbox.Server, Mailbox.Logon);
                }
                else if (RestoreDestination is SpecificServerRestoreDestination)
                {
                    var urd = RestoreDestination as SpecificServerRestoreDestination;
                    return new ExchangeServer(urd.AlternateServer, urd.ServerLogon);
                }

                return null;
            }
        }

        public override string RestoreToDescription
        {
            get
            {
                // A path destination is described by its logical path. Otherwise a matched private
                // mailbox names mailbox, ID and server, and public folders or an unmatched mailbox
                // name only the server.
                if (RestoreDestination is SpecificPathRestoreDestination)
                {
                    return ((SpecificPathRestoreDestination)RestoreDestination).AlternatePath.LogicalPath;
                }
                else if (!Mailbox.IsPublicFolders && DestinationMailbox != null)
                {
                    return string.Format("{0} ({1}) on {2}", DestinationMailbox.Name, DestinationMailbox.MailboxID, DestinationServer.Name);
                }
                else
                {
                    return DestinationServer.Name;
                }
            }
        }

        public override string RestoreFromDescription
        {
            get
            {
                // Counts every pst output of the backup, not only those that MatchingOutputs keeps
                // for the date window.
                var pstCount = Mailbox.Outputs.Length;
                var serverName = Mailbox.Server.Name;
                if (Mailbox.IsPublicFolders)
                {
                    return string.Format("Public Folders on {0} - {1} pst file(s)", serverName, pstCount);
                }

                return string.Format("{0} ({1}) on {2} - {3} pst file(s)",
                            Mailbox.Mailbox.Name, Mailbox.Mailbox.MailboxID, serverName, pstCount);
            }
        }
        #endregion

        private MailboxRestoreInfo _mailbox;

        static MailboxRestoreTask()
        {
            Globalization.LocalizedSettings.Load(typeof(MailboxRestoreTask));
        }

        public MailboxRestoreTask(MailboxRestoreInfo mailbox, DateTime minDate, DateTime maxDate, MailboxRestorer mailboxRestorer, MailboxDictionary destinationMailboxes)
        {
            this._mailbox = mailbox;
            this._minDate = minDate;
            this.maxDate = maxDate;
            this.destinationMailboxes = destinationMailboxes;
            // Runs last because it reads _mailbox and destinationMailboxes, which must already be
            // assigned.
            UpdateRestorer(mailboxRestorer);
        }

        public override void UpdateRestorer(Restorer restorer)
        {
            MailboxRestorer mailboxRestorer = restorer as MailboxRestorer;
            restoreDestination = mailboxRestorer.RestoreDestination;
            logon = mailboxRestorer.Logon;

            if (!(RestoreDestination is SpecificPathRestoreDestination))
            {
                if (!_mailbox.IsPublicFolders)
                {
                    // Re-run on each restorer update, so choosing another server re-matches the
                    // mailbox against that server's list.
                    destinationMailbox = GetDestinationMailbox(logon, destinationMailboxes);
                }
                if (_startInfo != null && RestoreDestination is SpecificServerRestoreDestination)
                {
                    _startInfo.ExchangeServer = ((SpecificServerRestoreDestination)restoreDestination).AlternateServer;
                }
            }
        }

        private ExchangeMailbox GetDestinationMailbox(UserId.LogonUPD logon, Dictionary<ServerInfo, List<ExchangeMailbox>> destinationMailboxes)
        {
            // Status starts as OK so an earlier failure does not linger. Every return below either
            // keeps OK with a result or sets Error with a message.
            this.Status = RestoreTaskStatusType.OK;
            this.StatusMessage = "";

            ExchangeServer destinationServerObject = DestinationServer;
            if (destinationServerObject == null)
            {
                return null;
            }

            // Query the server only on the first lookup for it in this dictionary.
            if (!destinationMailboxes.ContainsKey(destinationServerObject.ServerInfo))
            {
                ExchangeMailbox[] gotMailboxes = new ExchangeMailbox[] { };
                try
                {
                    gotMailboxes = destinationServerObject.GetMailBoxes(false);

                    // An empty list from a server whose logon differs from the restorer logon triggers
                    // one retry with a freshly built server object on the restorer logon.
                    if (gotMailboxes.Length == 0 && !destinationServerObject.Logon.IsEqual(Logon))
                    {
                        gotMailboxes = new ExchangeServer(destinationServerObject.ServerInfo, Logon).GetMailBoxes(false);
                    }

                    // An empty list is cached as well, so later lookups report no destination
                    // mailboxes without querying the server again.
                    destinationMailboxes.Add(destinationServerObject.ServerInfo, new List<ExchangeMailbox>(gotMailboxes));
                }
                catch (Exception exc)
                {
                    // Nothing is cached on failure, so the next lookup for this server tries the
                    // connection again.
                    Status = RestoreTaskStatusType.Error;
                    StatusMessage = lsStatus_ServerConnectionFailed;
                    EventLog.AlternateLog("MailboxRestoreTask", exc.ToString());
                    return null;
                }
            }

            List<ExchangeMailbox> getMatchesFrom = destinationMailboxes[destinationServerObject.ServerInfo];
            // Covers a null entry put into the shared dictionary by other code that fills it.
            if (getMatchesFrom == null)
            {
                Status = RestoreTaskStatusType.Error;
                StatusMessage = lsStatus_ServerConnectionFailed;
                return null;
            }

            if (getMatchesFrom.Count == 0)
            {
                Status = RestoreTaskStatusType.Error;
                StatusMessage = lsStatus_NoDestinationMailboxes;
                return null;
            }

            // Matching falls back in three steps: exact ADS path, then mailbox ID ignoring case,
            // then display name ignoring case. Within each step the first mailbox in list order
            // wins.
            ExchangeMailbox mailboxMatch = getMatchesFrom.Find(mailbox => mailbox.ADSPath == _mailbox.Mailbox.ADSPath);
            if (mailboxMatch != null)
            {
                return mailboxMatch;
            }

            mailboxMatch = getMatchesFrom.Find(mailbox => mailbox.MailboxID.ToLower() == _mailbox.Mailbox.MailboxID.ToLower());
            if (mailboxMatch != null)
            {
                return mailboxMatch;
            }

            mailboxMatch = getMatchesFrom.Find(mailbox => mailbox.Name.ToLower() == _mailbox.Mailbox.Name.ToLower());
            if (mailboxMatch != null)
            {
                return mailboxMatch;
            }

            Status = RestoreTaskStatusType.Error;
            StatusMessage = lsStatus_NoMatches;

            return null;
        }

        /// <summary>
        /// An iterator, so nothing here runs until the caller enumerates. Even the exception for a
        /// non-Exbackup start info surfaces on the first MoveNext, not at the call.
        /// </summary>
        public IEnumerable<Path> EnumerateIniFilenames(Func<Path, Path> restoredFromOriginal, bool useCAS)
        {
            ExbackupStartInformation startInfo = _startInfo as ExbackupStartInformation;
            if (startInfo == null)
            {
                throw new NotImplementedException("Haven't implemented Exmerge restore yet");
            }

            string[] texts = startInfo.GetRestoreIniTexts(MAX_MAILBOXES_PER_BATCH, restoredFromOriginal, useCAS);
            // The map is taken after GetRestoreIniTexts, which builds it using the
            // restoredFromOriginal mapping.
            _tempPathMap = startInfo.TempPathMap;

            for (int iniFileIndex = 0; iniFileIndex < texts.Length; iniFileIndex++)
            {
                if (iniFileIndex != 0)
                {
                    // No pause before the first file. Since the method is lazy, the wait happens
                    // when the caller asks for the next file, after it has used the previous one.
                    Thread.Sleep(2000); //  sleep 2 second between mailbox restore batches - maybe this will give the Exchange server time to recover
                }

                string iniFilename = string.Format(startInfo.IniFileNameFormatForRestore, iniFileIndex);
                string logfile = string.Format(startInfo.LogFileNameFormatForRestore, iniFileIndex);
                // The ini and log names are indexed the same way, so batch i uses ini file i and
                // log file i.
                ExbackupWrapper.CullOldFiles(iniFilename);
                ExbackupWrapper.CullOldFiles(logfile);
                
                //  Write the ini file
                try
                {
                    // FileMode.Create truncates any existing file of that name, so a rerun
                    // overwrites the batch.
                    using (FileStream sw = new FileStream(iniFilename, FileMode.Create, FileAccess.Write))
                    {
                        // Encoding.Default writes in the system's default code page on .NET
                        // Framework rather than UTF-8.
                        using (StreamWriter fout = new StreamWriter(sw, Encoding.Default))
                        {
                            fout.Write(texts[iniFileIndex]);
                        }
                    }
                }
                catch (Exception exc)
                {
                    EventLog.AlternateLog("MailboxRestoreTask", exc.ToString());
                    // A batch whose file cannot be written is logged and skipped, so fewer paths
                    // than ini texts can be yielded.
                    continue;
                }

                yield return Path.FromString(iniFilename);
            }
        }

        private bool shouldBeRestored = true;

        public void CleanupFiles()
        {
            ExbackupStartInformation startInfo = _startInfo as ExbackupStartInformation;
            if (startInfo == null)
            {
                throw new NotImplementedException("Haven't implemented Exmerge restore yet");
            }

            // Only the number of texts matters here, so no path mapping is given. The file names
            // come from the same format strings used when writing.
            string[] texts = startInfo.GetRestoreIniTexts(MAX_MAILBOXES_PER_BATCH, null, false);

            for (int iniFileIndex = 0; iniFileIndex < texts.Length; iniFileIndex++)
            {
                var filename = string.Format(startInfo.IniFileNameFormatForRestore, iniFileIndex);
                try
                {
                    // File.Delete does not throw for a missing file, and any other error is
                    // ignored so the remaining files are still deleted.
                    File.Delete(filename);
                }
                catch { }

                filename = string.Format(startInfo.LogFileNameFormatForRestore, iniFileIndex);
                try
                {
                    // The log file for the same batch index is removed in the same way.
                    File.Delete(filename);
                }
                catch { }
            }
        }
    }
}
