/*
 * Adds FTP file replication and a local backup cache to the FTP destination. Its nested actions
 * class uploads one finished backup file through the destination's FTP client, reports throttled
 * progress, and checks the server listing for a file of the expected size when the upload call
 * fails. Media usage is read from that same listing. SetFTPBackupCache hands an FTPBackupCache to
 * the actions object, which activates it for the length of each transfer. The constructor and
 * OnDeserialization both install the actions object, so the cast in SetFTPBackupCache depends on
 * one of them having run.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using WelmeVio.Settings;
using WelmeVio.Security.Cryptography;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.FTP;

using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;

using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable, ClassSetting(ClassSectionType.ClassInstance)]
    public class FTPServerForFile : FTPServer, ILocalBackupCache
    {
        #region Actions
        /// <summary>
        /// Operations run against the owning FTPServerForFile; every FTP call goes through
        /// dest.Client, so all steps share one client connection.
        /// </summary>
        [Serializable]
        protected class CActions : FTPServer.CActions
        {
            private FTPServerForFile dest;

            /// <summary>
            /// Optional cache set through SetFTPBackupCache; while it is null, ReplicateFile skips
            /// activating and deactivating a cache.
            /// </summary>
            private FTPBackupCache backupCache = null;

            /// <summary>
            /// Byte count at the last progress report, used by ftpFileCallback to throttle reports;
            /// it is reset to zero before each transfer.
            /// </summary>
            private long bytesTransferred;
            /// <summary>
            /// Size of the source file being replicated, used as the progress total and as the size
            /// a server copy must match.
            /// </summary>
            private long totalBytes;

            public FTPBackupCache FTPBackupCache
            {
                set
                {
                    this.backupCache = value;
                }
            }

            internal CActions(FTPServerForFile dest) : base(dest)
            {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Sums the sizes from the server's file listing and adds one entry per file, with its
            /// length given as both numbers. For example, files of 100 and 250 bytes give Used =
            /// 350. The status is always Success here.
            /// </summary>
            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
            {
                MediaUsageSection result = new MediaUsageSection();

                result.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                result.Header = string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.URL);

                ClientInterface.FTPFileInfo[] fileDetails = dest.Client.ListFiles();
                ulong totalSpace = 0;

                foreach (ClientInterface.FTPFileInfo fileInfo in fileDetails)
                {
                    totalSpace += (ulong)fileInfo.Length;
                    result.AddContent
                    (
                        fileInfo.Name,
                        (ulong)fileInfo.Length,
                        (ulong)fileInfo.Length
                    );
                }

                result.Used = totalSpace;
                result.Status = BackupReportStatus.Success;

                return result;
            }

            public override bool SupportsReplicateFile
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Runs connect, login and backup-path setup in order, and each step runs only if the
            /// earlier ones succeeded. A failed step adds a Critical condition and sets the status
            /// to Errors. The upload then runs only if no step failed.
            /// </summary>
            public override ReplicationSection ReplicateFile(string sourceFilename, GenericMedium medium, BackupMode mode)
            {
                ReplicationSection result = new ReplicationSection(ReplicationType.FTP);

                result.Status = BackupReportStatus.Success;

                result.SourceLocation = sourceFilename;
                // The target is reported as the destination URL plus the bare file name, so any
                // local directories are dropped.
                result.TargetLocation = dest.URL + "/" + System.IO.Path.GetFileName(sourceFilename);

                FileInfo sourceFI = new FileInfo(sourceFilename);
                // The length is captured before the upload so that progress reports and the later
                // server-side size check use the same total.
                totalBytes = sourceFI.Length;

                // connect
                bool bNoErrors = true;
                string sXErrorMessage = "";
                if (bNoErrors && !dest.Client.Connect(ref sXErrorMessage))
                {
                    result.Status = BackupReportStatus.Errors;
                    result.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.FTP_UNABLE_TO_CONNECT, sXErrorMessage, dest.GetType().Name));
                    bNoErrors = false;
                }

                // login
                if (bNoErrors && !dest.Client.Login(ref sXErrorMessage))
                {
                    result.Status = BackupReportStatus.Errors;
                    result.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.FTP_UNABLE_TO_LOGIN, sXErrorMessage, dest.GetType().Name));

                    bNoErrors = false;
                }

                // prepare backup path
                if (bNoErrors && !dest.Client.CreateBackupPath(ref sXErrorMessage))
                {
                    result.Status = BackupReportStatus.Errors;
                    result.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.FTP_UNABLE_TO_CHDIR, sXErrorMessage, dest.GetType().Name));
                    bNoErrors = false;
                }

                // The cache is activated even when connecting or logging in failed, and it is
                // deactivated before returning in every path.
                if (backupCache != null)
                {
                    backupCache.FTPServer = dest;
                    backupCache.ActivateCache(sourceFI.Length);
                }

                // transfer the file
                dest.FTPProgress += new FTPProgressHandler(this.ftpFileCallback);
                // Resetting the counter makes the first report of this transfer fire once more
                // than 250000 bytes have gone out.
                this.bytesTransferred = 0;

                // A failed upload call does not settle the result. The client is disconnected and
                // the server is checked for a file with this name and the full size. Errors are
                // reported only if that check fails twice, five seconds apart.
                if (bNoErrors && !dest.Client.TransferSingleFile(sourceFilename, null, ref sXErrorMessage))
                {
                    // miss the first result and try again
                    bool bDone = dest.Client.Disconnect(ref sXErrorMessage);

                    // Only the file name is passed because server listing entries are compared by
                    // name alone.
                    bNoErrors = this.ftpIsFileInServerCheck(System.IO.Path.GetFileName(sourceFilename), this.totalBytes);

                    if (!bNoErrors)
                    {
                        Thread.Sleep(5000);

                        if (!this.ftpIsFileInServerCheck(System.IO.Path.GetFileName(sourceFilename), this.totalBytes))
                        {
                            result.Status = BackupReportStatus.Errors;
                            // The condition carries the message from the last client call that
                            // wrote it, which may be from the reconnect done during the check.
                            result.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.FTP_UNABLE_TO_TRANSFER, sXErrorMessage, dest.GetType().Name));
                        }
                    }
                }

                if (backupCache != null)
                {
                    backupCache.DeactivateCache();
                }

                return result;
            }

            /// <summary>
            /// Reports progress only after more than 250000 bytes since the last report, or once
            /// the total is reached. For example, after a report at 0, a callback at 200000 is
            /// skipped, one at 300000 fires, and the next fires above 550000 or at the end.
            /// </summary>
            private void ftpFileCallback(long totalBytesTransferred, object state)
            {
                if ((totalBytesTransferred > this.bytesTransferred + 250000) ||
                    (totalBytesTransferred >= this.totalBytes))
                {
                    this.FireReplicateProgress(totalBytesTransferred, this.totalBytes);

                    this.bytesTransferred = totalBytesTransferred;
                }
            }

            /// <summary>
            /// Returns true only if the first listing entry whose name matches exactly,
            /// case-sensitively, also has exactly totalBytes. It returns false on an empty or null
            /// listing, a wrong size, or no match.
            /// </summary>
            private bool ftpIsFileInServerCheck(string sourceFilename, long totalBytes)
            {
                string sXErrorMessage = "";
                bool bFileFound = false;
                ClientInterface.FTPFileInfo[] fileDetails = null;

                // The results of these reconnect steps are ignored; if they fail, the listing
                // decides the outcome.
                dest.Client.Connect(ref sXErrorMessage);
                dest.Client.Login(ref sXErrorMessage);
                dest.Client.CreateBackupPath(ref sXErrorMessage);

                fileDetails = dest.Client.ListFiles();

                if (fileDetails != null && fileDetails.Length > 0)
                {
                    foreach (ClientInterface.FTPFileInfo fileInfo in fileDetails)
                    {
                        if (string.Compare(sourceFilename, fileInfo.Name) == 0)
                        {
                            if (fileInfo.Length == totalBytes)	// and see if the file is the right size
                            {
                                bFileFound = true;
                            }
                            else
                            {
                                bFileFound = false;
                            }

                            break;
                        }
                    }
                }
                else
                {
                    bFileFound = false;
                }

                return bFileFound;
            }
        }
        #endregion
        #region Members
        [Setting]
        private bool hasLocalCache;
        [Setting]
        private BackupCache localCache;
        #endregion
        
        #region Constructors

        /// <summary>
        /// Defaults to a local cache that keeps one backup, stored in a folder named after the next
        /// job key under the temp path's Backups folder.
        /// </summary>
        public FTPServerForFile(EngineCapabilities engineCapabilities) : base (engineCapabilities)
        {
            // This must be a CActions so that SetFTPBackupCache can cast it.
            this.myActions = new CActions(this);

            this.hasLocalCache = true;
            this.localCache = new BackupCache();
            this.localCache.Type = BackupCacheType.KeepNumberOfBackups;
            this.localCache.NumberOfBackupsToKeep = 1;
            this.localCache.Directory = System.IO.Path.Combine(WelmeVio.Preferences.BasicPreferences.GetInstance().TempPath, @"Backups\" + Daemons.Core.FlexibleBADaemonProxy.Instance.Jobs.PeekNextJobKey());
        }

        static FTPServerForFile()
        {
            WelmeVio.Globalization.LocalizedSettings.Load(typeof(FTPServerForFile));
        }
        #endregion

        #region Serialization
        public FTPServerForFile(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
        /// <summary>
        /// The serialization constructor sets no actions object, so one bound to this instance is
        /// built here after the base class finishes.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);

            this.myActions = new CActions(this);
        }
        #endregion

        #region UI
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            return new ExpandableSettingControl[]
            {
                new FTPServerOptionsControl(this).ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.remoteHost)),
                new LocalBackupCacheControl(this, WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.remoteHost))
            };
        }
        #endregion

        #region Schemes
        /// <summary>
        /// Returns new instances of the nine FTP schemes on every call, each built with this
        /// destination's engine capabilities.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[]
                {
                    new FTPMostRecentFull(engineCapabilities),
                    new FTPBasic(engineCapabilities),
                    new FTPIntermediate(engineCapabilities),
                    new FTPProfessional(engineCapabilities),
                    new FTPGFS(engineCapabilities),
                    new FTPDailyNWeekly(engineCapabilities),
                    new FTPNWeekDaily(engineCapabilities),
                    new FTPFileBasedCustomDailyScheme(engineCapabilities),
                    new FTPManualScheme(engineCapabilities)
                };
        }
        #endregion
        #region ILocalBackupCache Members

        public bool HasLocalCache
        {
            get
            {
                return this.hasLocalCache;
            }
            set
            {
                this.hasLocalCache = value;
            }
        }

        public BackupCache LocalCache
        {
            get
            {
                return this.localCache;
            }
            set
            {
                this.localCache = value;
            }
        }

        /// <summary>
        /// Always true, so this destination always requires a local cache.
        /// </summary>
        public bool MustHaveLocalCache
        {
            get
            {
                return true;
            }
        }
        #endregion

        /// <summary>
        /// The log line records the actual type of myActions before the cast, which throws
        /// InvalidCastException if it is not CActions.
        /// </summary>
        public void SetFTPBackupCache(FTPBackupCache ftpBackupCache)
        {
            this.LogDebug("Type of myActions = " + this.myActions.GetType().ToString());

            CActions actions = (CActions)this.myActions;

            actions.FTPBackupCache = ftpBackupCache;
        }
    }
}
