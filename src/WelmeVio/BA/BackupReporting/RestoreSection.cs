/*
 * Builds the restore-options section of a backup report from a BackupSummary and renders it three
 * ways: as plain text, as XML property elements and as counts for statistics. The summary
 * constructor copies everything the section needs into [Setting] fields: engine-type flags, the
 * RDX and CSV flags, volume names, Hyper-V guest IDs, Exchange and SQL groupings, and other VSS
 * application names. After that, rendering reads only those fields and never the summary itself.
 * Exchange and SQL data are jagged arrays: each row's first element is a server, guest or logical
 * path, and the remaining elements are its files or databases. The text, XML and statistics code
 * all depend on that row layout. IsEmpty gates both renderers, and an RDX imaging destination
 * suppresses the plain-text output and marks options unavailable in the XML.
 */
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Statistics;
using WelmeVio.Encryption;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Threading;
using WelmeVio.VSSInterop;
using static WelmeVio.Replicator.VssFactory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WelmeVio.BA.BackupDestinations.Portable;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable]
    [ClassSetting(ClassSectionType.IndependentGroup)]
    [SettingContext("Restore options available for this backup. Section in backup report.", "restoreoptions.jpg")]
    public class RestoreSection : BackupReportSection
    {
        [LocalizedSetting]
        private static string lsName = "Restore";

        [LocalizedSetting]
        public static string lsRestoreHyperVguests_Row = "Restore Hyper-V guest(s)";

        [LocalizedSetting]
        public static string lsHyperVGranularRestoreFromGuest_Row = "Hyper-V Granular Restore from guest(s)";

        /// <summary>
        /// {0} receives the guest count, filled in by GetRestoreHyperVDetails.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(1)]
        public static string lsRestoreHyperVguests_Details = "{0} guest(s) in the backup…";

        [LocalizedSetting]
        public static string lsRequriesAddonLicense = "Requires Add-on license";

        [LocalizedSetting]
        private static string lsTableTitle = "The following restore options are available with this backup";

        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsVolumes_Row = "Volumes {0}";

        [LocalizedSetting]
        private static string lsRestoreVolumesDetails = "Available using Windows System Restore tools.";

        [LocalizedSetting]
        private static string lsRestoreVolumesDetailsLazarus = "Available using Integrated Restore Console.";

        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsFilesOn_Row = "Files on {0}";

        [LocalizedSetting]
        private static string lsExchangeDatabases_Row = "Exchange database(s)";

        /// <summary>
        /// {0} receives the number of files or databases in a row, which is the row length minus
        /// one, and {1} receives the row's first element, the server or guest name.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(2)]
        private static string lsExchangeDatabasesOn = "{0} database(s) on {1}";

        [LocalizedSetting]
        private static string lsSQLDatabases_Row = "SQL Server database(s)";

        /// <summary>
        /// {0} receives the number of databases grouped under a logical path, and {1} receives the
        /// path itself, as filled in by GetSQLDatabasesDetails.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(2)]
        private static string lsSQLDatabasesOn = "{0} database(s) on {1}";

        [LocalizedSetting]
        private static string lsApplications_Row = "Applications";

        /// <summary>
        /// {0} receives the count of entries in Applications; the XML output adds the names in
        /// brackets after it.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsApplicationsDetails = "{0} application(s) in the backup.";

        [LocalizedSetting]
        public static string lsFilesOn_Details_RDXnotSupported = "RDX QuikStor drives do not support restore from system protection backups.";

        [LocalizedSetting]
        private static string lsRecoveryOptionHeader = "Restore option";

        [LocalizedSetting]
        private static string lsNoRestoreOptions = "This backup provides no restore options.";

        [LocalizedSetting]
        private static string lsOneRestoreOption = "This backup provides one restore option.";

        [LocalizedSetting]
        private static string lsMultipleRestoreOptions = "This backup provides multiple restore options.";

        [LocalizedSetting]
        private static string lsDedupNotRetained = "Deduplication will not be retained if data is restored";

        /// <summary>
        /// True when the engine type is Imaging; together with lazarusBackup it decides whether the
        /// whole-volume restore row can appear.
        /// </summary>
        [Setting]
        private bool systemProtectionBackup = false;

        [Setting]
        private bool lazarusBackup = false;

        [Setting]
        private bool rdxDestination = false;

        [Setting]
        private bool csvEnvironment = false;

        /// <summary>
        /// Holds names of completely backed-up volumes only, and is filled only when running on a
        /// server edition; the initializer keeps it an empty array rather than null otherwise.
        /// </summary>
        [Setting]
        private string[] volumes = new string[0];

        /// <summary>
        /// Names of every volume in the summary, whether backed up completely or not; this drives
        /// the "Files on" row.
        /// </summary>
        [Setting]
        private string[] volumesWithFiles = new string[0];

        [Setting]
        private string[] hyperVGuests = new string[0];

        /// <summary>
        /// Each row is [server or guest name, file, file, ...]; a row with length 1 names a source
        /// with no files.
        /// </summary>
        [Setting]
        private string[][] exchangeDatabases = new string[0][];

        [Setting]
        private string[] applications = new string[0];

        /// <summary>
        /// Each row is [SQL logical path, component name, component name, ...], grouped by logical
        /// path in BackupContent_GetSqlDatabases or by server in AddSqlDatabase.
        /// </summary>
        [Setting]
        private string[][] sqlDatabases = new string[0][];

        /// <summary>
        /// Only its whitespace state is read: any non-blank value adds the deduplication note to
        /// the files row and sets the dedup flag in the statistics.
        /// </summary>
        [Setting]
        private string dedupVolumesRestoreNonOptimised = string.Empty;

        public enum GRCoptions
        {
            unknown,
            licenceRequired,
            destination_rdx,
            csv
        };

        /// <summary>
        /// C# runs the static field initializers before this body, so the English defaults are
        /// already assigned when LocalizedSettings.Load is called with this type.
        /// </summary>
        static RestoreSection()
        {
            LocalizedSettings.Load(typeof(RestoreSection));
        }

        public RestoreSection()
        {
        }

        /// <summary>
        /// Fills every field from the summary in one pass, so the section no longer needs the
        /// summary once constructed; rdxDestination is written through the field, since that
        /// matches what the IsRdxImagingDestination setter does.
        /// </summary>
        public RestoreSection(BackupSummary summary)
        {
            SystemProtectionBackup = BackupContent_GetSystemProtectionBackup(summary);
            LazarusBackup = BackupContent_GetLazarusBackup(summary);
            IsCSVEnvironment = summary.HasCSVBackup;
            rdxDestination = BackupContent_IsDestination_RDXForImaging(summary);
            // On a non-server system Volumes keeps its empty initializer, so the volumes row and
            // the volumes statistic both come out as zero.
            if (IsRunningOnServer)
            {
                Volumes = BackupContent_GetVolumes(summary);
            }
            VolumesWithFiles = BackupContent_GetVolumesWithFiles(summary);
            HyperVGuests = BackupContent_GetHyperVGuests(summary);
            ExchangeDatabases = BackupContent_GetExchangeDatabases(summary);
            SqlDatabases = BackupContent_GetSqlDatabases(summary);
            Applications = BackupContent_GetApplications(summary);
        }

        /// <summary>
        /// Deserialization path: field initializers run before the base constructor, so every array
        /// field starts empty rather than null here.
        /// </summary>
        public RestoreSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Write-only; the value is consumed by WriteSectionElements and GenerateStatistics through
        /// the backing field.
        /// </summary>
        public string DedupVolumesRestoreNonOptimised
        {
            set
            {
                dedupVolumesRestoreNonOptimised = value;
            }
        }

        public bool SystemProtectionBackup
        {
            get { return systemProtectionBackup; }
            set { systemProtectionBackup = value; }
        }

        public bool LazarusBackup
        {
            get { return lazarusBackup; }
            set { lazarusBackup = value; }
        }

        /// <summary>
        /// The setter is private, so only the summary constructor sets the CSV flag, and it reaches
        /// the outside only through GenerateStatistics.
        /// </summary>
        protected bool IsCSVEnvironment
        {
            get { return csvEnvironment; }
            private set { csvEnvironment = value; }
        }

        public bool IsRdxImagingDestination
        {
            get { return rdxDestination; }
            set { rdxDestination = value; }
        }

        protected string[] Volumes
        {
            get { return volumes; }
            private set { volumes = value; }
        }

        protected string[] VolumesWithFiles
        {
            get { return volumesWithFiles; }
            private set { volumesWithFiles = value; }
        }

        protected string[] HyperVGuests
        {
            get { return hyperVGuests; }
            private set { hyperVGuests = value; }
        }

        /// <summary>
        /// The Has* properties read the backing fields directly and throw if a field was ever set
        /// to null; every shown assignment stores a non-null array.
        /// </summary>
        public bool HasHyperVGuests
        {
            get { return hyperVGuests.Length > 0; }
        }

        protected string[][] ExchangeDatabases
        {
            get { return exchangeDatabases; }
            private set { exchangeDatabases = value; }
        }

        public bool HasExchangeDatabases
        {
            get { return exchangeDatabases.Length > 0; }
        }

        protected string[][] SqlDatabases
        {
            get { return sqlDatabases; }
            private set { sqlDatabases = value; }
        }

        public bool HasSQLDatabases
        {
            get { return sqlDatabases.Length > 0; }
        }

        protected string[] Applications
        {
            get { return applications; }
            private set { applications = value; }
        }

        public bool HasOtherApplications
        {
            get { return applications.Length > 0; }
        }

        /// <summary>
        /// Read at construction time, not at render time, so the server check reflects the machine
        /// that built the section.
        /// </summary>
        protected bool IsRunningOnServer
        {
            get
            {
                return WindowsInfo.Instance.IsServer;
            }
        }

        protected bool BackupContent_GetSystemProtectionBackup(BackupSummary summary)
        {
            return summary.BackupEngineType == BackupEngineType.Imaging;
        }

        protected bool BackupContent_GetLazarusBackup(BackupSummary summary)
        {
            return summary.BackupEngineType == BackupEngineType.Lazarus;
        }

        /// <summary>
        /// A null destination counts as not RDX; otherwise only the QuikStorDriveForImaging type
        /// sets the flag.
        /// </summary>
        protected bool BackupContent_IsDestination_RDXForImaging(BackupSummary summary)
        {
            if (summary.BackupDestination == null)
            {
                return false;
            }
            return (summary.BackupDestination is QuikStorDriveForImaging);
        }

        private string[] BackupContent_GetVolumes(BackupSummary summary)
        {
            // Keeps only volumes with CompleteVolumeBackup set, which are the ones offered for
            // whole-volume restore.
            return summary.Volumes.Where(v => v.CompleteVolumeBackup).Select(v => DiscoverBackup.KnownBackups.GetVolumeName(v)).ToArray();
        }

        private string[] BackupContent_GetVolumesWithFiles(BackupSummary summary)
        {
            return summary.Volumes.Select(v => DiscoverBackup.KnownBackups.GetVolumeName(v)).ToArray();
        }

        /// <summary>
        /// Keeps Hyper-V writer components only. The caption falls back to ComponentName and then
        /// to InstanceId when blank. For a caption containing a backslash, the text after the last
        /// backslash is kept, so "A\\B" yields "B" and "A\\" yields an empty string. Without a
        /// backslash, the caption is kept only if it parses as a Guid, so a plain non-GUID caption
        /// is dropped.
        /// </summary>
        protected string[] BackupContent_GetHyperVGuests(BackupSummary summary)
        {
            List<string> guests = new List<string>();
            foreach (VssComponentBackedUp sub in summary.VSSComponents)
            {
                if (VssApplicationSupport.WriterGuids.HyperV != sub.WriterId) { continue; }
                string caption = sub.Caption;
                if (string.IsNullOrWhiteSpace(caption)) { caption = sub.ComponentName; }
                if (string.IsNullOrWhiteSpace(caption)) { caption = sub.InstanceId.ToString(); }
                bool guidYN = false;
                string guestID = "";
                int found = caption.LastIndexOf('\\');
                if (found >= 0)
                {
                    // Substring(found + 1) with found + 1 equal to the length returns an empty
                    // string instead of throwing, so a trailing backslash still adds an entry.
                    if (found + 1 <= caption.Length)
                    {
                        guestID = caption.Substring(found + 1);
                    }
                    guidYN = true;
                }
                else
                {
                    Guid guidOnly;
                    if (Guid.TryParse(caption, out guidOnly))
                    {
                        guidYN = true;
                        guestID = caption;
                    }
                    else
                    {
                        guidYN = false;
                        guestID = caption;
                    }
                }
                if (guidYN) { guests.Add(guestID); }
            }
            return guests.ToArray();
        }

        /// <summary>
        /// First takes host-level Exchange components, keyed by component name, with their files.
        /// It then adds one row per Hyper-V guest that has at least one Exchange file, keyed by
        /// guest name. Dictionary.Add throws ArgumentException if two keys are equal, for example a
        /// component and a guest with the same name.
        /// </summary>
        protected string[][] BackupContent_GetExchangeDatabases(BackupSummary summary)
        {
            Dictionary<string, string[]> dbs = new Dictionary<string, string[]>();
            foreach (ExchangeVssComponent vssC in summary.ExchangeVssComponents)
            {
                dbs.Add(vssC.Name, vssC.Files.ToArray());
            }
            foreach (HyperVGuest guest in summary.HyperVGuest)
            {
                List<string> dbsList = new List<string>();
                foreach (ExchangeVssComponent guestComponent in guest.ExchangeComponents)
                {
                    dbsList.AddRange(guestComponent.Files);
                }
                // Guests whose Exchange components hold no files get no row; host components are
                // added even with an empty file list, giving a row of length 1.
                if (dbsList.Any())
                {
                    dbs.Add(guest.GuestName, dbsList.ToArray());
                }
            }
            // Flattens each key and value into a row: name "S" with files "a","b" becomes
            // ["S","a","b"].
            List<string[]> res = new List<string[]>();
            foreach (KeyValuePair<string, string[]> kvp in dbs)
            {
                List<string> paths = new List<string>();
                paths.Add(kvp.Key);
                paths.AddRange(kvp.Value);
                res.Add(paths.ToArray());
            }
            return res.ToArray();
        }

        /// <summary>
        /// Groups SQL writer components by LogicalPath, considering only paths that are non-blank
        /// and contain a backslash. Two components named "db1" and "db2" under path "S\\I" produce
        /// the single row ["S\\I","db1","db2"]. A component name repeated under one path is added
        /// twice.
        /// </summary>
        protected string[][] BackupContent_GetSqlDatabases(BackupSummary summary)
        {
            Dictionary<string, List<string>> dbs = new Dictionary<string, List<string>>();
            foreach (VssComponentBackedUp sub in summary.VSSComponents)
            {
                if (sub.WriterId == VssApplicationSupport.WriterGuids.SQL && !string.IsNullOrWhiteSpace(sub.LogicalPath) && sub.LogicalPath.Contains("\\"))
                {
                    List<string> dbList;
                    string path = sub.LogicalPath;
                    if (dbs.TryGetValue(path, out dbList))
                    {
                        dbList.Add(sub.ComponentName);
                    }
                    else
                    {
                        dbList = new List<string>();
                        dbList.Add(sub.ComponentName);
                        dbs.Add(path, dbList);
                    }
                }
            }
            List<string[]> res = new List<string[]>();
            foreach (KeyValuePair<string, List<string>> kvp in dbs)
            {
                List<string> paths = new List<string>();
                paths.Add(kvp.Key);
                paths.AddRange(kvp.Value);
                res.Add(paths.ToArray());
            }
            return res.ToArray();
        }

        /// <summary>
        /// Returns writer names of VSS applications that are not system-state writers and not the
        /// SQL, Exchange or Hyper-V writers, since those have their own rows. An application is
        /// listed only if at least one of its components appears in summary.VSSComponents.
        /// </summary>
        protected string[] BackupContent_GetApplications(BackupSummary summary)
        {
            return summary.VSSApplications.Where(a => !a.IsSystemStateWriter &&
                                                        a.WriterId != VssApplicationSupport.WriterGuids.SQL &&
                                                        a.WriterId != VssApplicationSupport.WriterGuids.Exchange &&
                                                        a.WriterId != VssApplicationSupport.WriterGuids.HyperV &&
                                                        summary.VSSComponents.Where(c => c.WriterId == a.WriterId).Count() > 0
                ).Select(a => a.WriterName).ToArray<string>();
        }

        /// <summary>
        /// Volumes is not part of this test, so a section holding only complete volumes still
        /// reports empty and renders nothing. A null array and a zero-length array both count as
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (VolumesWithFiles == null || VolumesWithFiles.Length == 0) &&
                        (HyperVGuests == null || HyperVGuests.Length == 0) &&
                        (ExchangeDatabases == null || ExchangeDatabases.Length == 0) &&
                        (Applications == null || Applications.Length == 0) &&
                        (SqlDatabases == null || SqlDatabases.Length == 0);
            }
        }

        /// <summary>
        /// Replaces the volume list with the selection's volume names instead of merging with it; a
        /// null argument leaves the current list untouched.
        /// </summary>
        public void AddFilesOnVolumes(VolumeSelections volumes)
        {
            if (volumes == null)
            {
                return;
            }
            List<string> allVolumes = new List<string>();
            foreach (VolumeSelection volSel in volumes.Selections)
            {
                allVolumes.Add(volSel.VolumeName);
            }
            volumesWithFiles = allVolumes.ToArray();
        }

        /// <summary>
        /// Rebuilds SqlDatabases with one database merged in, matching rows by an exact,
        /// case-sensitive comparison of their first element. Starting from [["S","a"]], adding
        /// ("S","b") gives [["S","a","b"]]. Adding ("S","a") changes nothing, and adding ("T","c")
        /// appends ["T","c"].
        /// </summary>
        public void AddSqlDatabase(string sqlServer, string database)
        {
            List<List<string>> sqlDbs = new List<List<string>>();
            foreach (string[] serverAndDB in this.SqlDatabases)
            {
                // Rows with only a first element are not copied into the working list, so they
                // disappear from the rebuilt SqlDatabases.
                if (serverAndDB.Length > 1)
                {
                    sqlDbs.Add(new List<string>(serverAndDB));
                }
            }

            bool alreadyCovered = false;
            foreach (List<string> thisDBsDetails in sqlDbs)
            {
                if (thisDBsDetails[0] == sqlServer)
                {
                    if (thisDBsDetails.Where(d => d == database).Count() == 0)
                    {
                        thisDBsDetails.Add(database);
                    }
                    alreadyCovered = true;
                    // Stops at the first row whose first element matches, so a later row with the
                    // same first element is never extended.
                    break;
                }
            }
            if (!alreadyCovered)
            {
                List<string> newDatabase = new List<string>(new string[] { sqlServer, database });
                sqlDbs.Add(newDatabase);
            }
            List<string[]> sqlDatabaseArrays = new List<string[]>();
            foreach (List<string> dbsPerInstance in sqlDbs)
            {
                sqlDatabaseArrays.Add(dbsPerInstance.ToArray());
            }
            this.SqlDatabases = sqlDatabaseArrays.ToArray();
        }

        public override string ShortName
        {
            get
            {
                return lsName;
            }
        }

        /// <summary>
        /// For an RDX imaging destination nothing is appended, so the result is an empty string
        /// even when the section has content. Otherwise the rows follow this order: volumes
        /// (imaging or Lazarus backups only), files, Hyper-V with its granular-restore line,
        /// Exchange, SQL, applications.
        /// </summary>
        public override string ToPlainText()
        {
            if (IsEmpty)
            {
                return "";
            }

            StringBuilder res = new StringBuilder();
            bool rdxYN = IsRdxImagingDestination;
            if (!rdxYN)
            {
                res.Append(TextMinorHeader(lsName));
                res.AppendLine(lsTableTitle);
                if (SystemProtectionBackup || LazarusBackup)
                {
                    var volumes = Volumes;
                    if (volumes.Length > 0)
                    {
                        res.AppendFormat(lsVolumes_Row, string.Join(" ", volumes));
                        res.AppendLine();
                    }
                }
                var volumesWithFiles = VolumesWithFiles;
                if (volumesWithFiles.Length > 0)
                {
                    res.AppendFormat(lsFilesOn_Row, string.Join(" ", volumesWithFiles));
                    res.AppendLine();
                }
                var guests = HyperVGuests;
                if (guests.Length > 0)
                {
                    res.AppendFormat("{0} : {1}\n", lsRestoreHyperVguests_Row, GetRestoreHyperVDetails(guests));
                    string grcDetails = "";
                    // The license is checked on every call. When the capability is present, the
                    // granular-restore line is still written but with empty details.
                    if (!BALicenseManager.GetInstance().HasCapability(false, WelmeVio.BA.Licensing.BACapabilities.HyperVRestoreConsole))
                    {
                        grcDetails = lsRequriesAddonLicense;
                    }
                    res.AppendFormat("{0} : {1}\n", lsHyperVGranularRestoreFromGuest_Row, grcDetails);
                }
                var exchangeDBs = ExchangeDatabases;
                if (exchangeDBs.Length > 0)
                {
                    // With "\n" as separator, each Exchange server or guest gets its own line;
                    // rows without files are skipped by GetExchangeDatabasesDetails.
                    res.AppendFormat("{0} : {1}\n", lsExchangeDatabases_Row, GetExchangeDatabasesDetails(exchangeDBs, "\n", false));
                }
                var sqlDBs = SqlDatabases;
                if (sqlDBs.Length > 0)
                {
                    res.AppendFormat("{0} : {1}\n", lsSQLDatabases_Row, GetSQLDatabasesDetails(sqlDBs, "\n", false));
                }
                var apps = Applications;
                if (apps.Length > 0)
                {
                    res.AppendFormat("{0} : {1}\n", lsApplications_Row, string.Format(lsApplicationsDetails, apps.Length));
                }
                res.Append(TextSmallBreak());
            }

            return res.ToString();
        }
        
        public override string ToSmallSummary()
        {
            return string.Empty;
        }

        /// <summary>
        /// Turns the stored arrays into counts, and treats a null array as zero. Database counts
        /// exclude each row's first element, so [["S1","a","b"],["S2","c"]] gives 3 databases and 2
        /// servers. A row of length 1 still counts as a server but adds no databases.
        /// </summary>
        public RestoreStats GenerateStatistics()
        {
            bool csvEnvironment = IsCSVEnvironment;
            
            int volumesCount = Volumes == null ? 0 : Volumes.Length;
            int volumesWithFilesCount = VolumesWithFiles == null ? 0 : VolumesWithFiles.Length;
            
            int hypervCount = HyperVGuests == null ? 0 : HyperVGuests.Length;

            int exchangeDBsCount = 0;
            int exchangeServersCount = 0;
            if (ExchangeDatabases != null)
            {
                exchangeDBsCount = ExchangeDatabases.Where(s => s != null && s.Length > 1).Sum(s => s.Length - 1);
                exchangeServersCount = ExchangeDatabases.Length;
            }
            
            int applicationsCount = Applications == null ? 0 : Applications.Length;
            
            int sqlDBsCount = 0;
            int sqlServersCount = 0;
            if (SqlDatabases != null)
            {
                sqlDBsCount = SqlDatabases.Where(s => s != null && s.Length > 1).Sum(s => s.Length - 1);
                sqlServersCount = SqlDatabases.Length;
            }

            // Deduplication is reported whenever the dedup string is non-blank; its content is
            // never inspected.
            bool deDup = !string.IsNullOrWhiteSpace(dedupVolumesRestoreNonOptimised);

            return new RestoreStats(csvEnvironment, volumesCount, volumesWithFilesCount, hypervCount, exchangeDBsCount, exchangeServersCount, applicationsCount, sqlDBsCount, sqlServersCount, deDup);
        }

        private string GetRestoreHyperVDetails(string[] guests)
        {
            // When the only guest ID equals the Hyper-V writer GUID as text, an empty string is
            // returned in place of a guest count.
            if (guests.Length == 1 && guests[0] == VssApplicationSupport.WriterGuids.HyperV.ToString())
            {
                // this isn't a known guest, for VSS verbose logging isn't set, so this is system state for the host
                return "";
            }
            return string.Format(lsRestoreHyperVguests_Details, guests.Length);
        }

        /// <summary>
        /// Emits one "{count} database(s) on {name}" entry per row that has more than one element,
        /// with lineSeparator between entries but not before the first. When htmlEncode is true,
        /// each entry is encoded after formatting, so the localized text is encoded along with the
        /// name.
        /// </summary>
        private string GetExchangeDatabasesDetails(string[][] exchangeDBs, string lineSeparator, bool htmlEncode)
        {
            StringBuilder exchangeDetails = new StringBuilder();
            foreach (string[] exchangeServerAndDBs in exchangeDBs)
            {
                if (exchangeServerAndDBs.Length > 1)
                {
                    if (exchangeDetails.Length > 0)
                    {
                        exchangeDetails.Append(lineSeparator);
                    }
                    string tempStr = string.Format(lsExchangeDatabasesOn, exchangeServerAndDBs.Length - 1, exchangeServerAndDBs[0]);
                    if (htmlEncode)
                    {
                        tempStr = BackupReportSection.HTMLEncode(tempStr, true);
                    }
                    exchangeDetails.Append(tempStr);
                }
            }
            return exchangeDetails.ToString();
        }

        /// <summary>
        /// Same layout as GetExchangeDatabasesDetails, applied to SQL rows; the count excludes the
        /// logical path in element 0.
        /// </summary>
        private string GetSQLDatabasesDetails(string[][] sqlDBs, string lineSeparator, bool htmlEncode)
        {
            StringBuilder sqlDetails = new StringBuilder();
            foreach (string[] sqlServerAndDB in sqlDBs)
            {
                if (sqlServerAndDB.Length > 1)
                {
                    if (sqlDetails.Length > 0)
                    {
                        sqlDetails.Append(lineSeparator);
                    }
                    string tempStr = string.Format(lsSQLDatabasesOn, sqlServerAndDB.Length - 1, sqlServerAndDB[0]);
                    if (htmlEncode)
                    {
                        tempStr = BackupReportSection.HTMLEncode(tempStr, true);
                    }
                    sqlDetails.Append(tempStr);
                }
            }
            return sqlDetails.ToString();
        }

        protected override void WriteSectionConditions(XmlTextWriter writer)
        {
            base.WriteSectionConditions(writer);
        }

        /// <summary>
        /// Writes a tableTitle element and then, for each restore type, a *_show or *_available
        /// flag ("1" or "0"), plus title and details elements when that type has content. On an RDX
        /// destination every type is still shown but marked unavailable. numOfRestoreTypesAvailable
        /// is written last and totals the types that remain restorable.
        /// </summary>
        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            if (IsEmpty)
            {
                return;
            }

            StringBuilder tableTitle = new StringBuilder();
            tableTitle.Append(lsTableTitle);

            BackupReportSection.WritePropertyElement(writer, "tableTitle", tableTitle.ToString());

            bool rdxYN = IsRdxImagingDestination;

            int numOfRestoreTypesAvailable = 0;

            // volumes
            bool volumesAvailable = (SystemProtectionBackup || LazarusBackup) && !rdxYN;
            // Volumes need an imaging or Lazarus backup, a non-RDX destination and at least one
            // complete volume. volumes_available is written even when false, while the title and
            // details elements are written only when it is true.
            if (volumesAvailable)
            {
                var volumes = Volumes;
                volumesAvailable = volumes.Length > 0;
                if (volumesAvailable)
                {
                    // Only the joined volume names are HTML-encoded; the localized format string
                    // is inserted as it stands.
                    BackupReportSection.WritePropertyElement(writer, "volumes_title", string.Format(lsVolumes_Row, HTMLEncode(string.Join(" ", volumes), true)));
                    BackupReportSection.WritePropertyElement(writer, "volumes_details", (LazarusBackup ? lsRestoreVolumesDetailsLazarus : lsRestoreVolumesDetails));
                    numOfRestoreTypesAvailable++;
                }
            }
            BackupReportSection.WritePropertyElement(writer, "volumes_available", volumesAvailable ? "1" : "0");

            // files on volumes
            var volumesWithFiles = VolumesWithFiles;
            bool volumesWithFilesYN = volumesWithFiles.Length > 0;
            BackupReportSection.WritePropertyElement(writer, "files_show", volumesWithFilesYN ? "1" : "0");
            if (volumesWithFilesYN)
            {
                BackupReportSection.WritePropertyElement(writer, "files_title", string.Format(lsFilesOn_Row, HTMLEncode(string.Join(" ", volumesWithFiles), true)));
                // Files stay listed on RDX but are flagged unavailable, and the details element
                // then carries the RDX explanation instead of the dedup note.
                BackupReportSection.WritePropertyElement(writer, "files_available", (rdxYN ? "0" : "1"));
                var deduptext = "";
                if (!string.IsNullOrWhiteSpace(dedupVolumesRestoreNonOptimised))
                {
                    deduptext = lsDedupNotRetained;
                }
                BackupReportSection.WritePropertyElement(writer, "files_details", (rdxYN ? lsFilesOn_Details_RDXnotSupported : deduptext));
                if (!rdxYN)
                {
                    numOfRestoreTypesAvailable++;
                }
            }

            // hyperv
            var guests = HyperVGuests;
            bool guestsYN = guests.Length > 0;
            BackupReportSection.WritePropertyElement(writer, "hyperv_show", guestsYN ? "1" : "0");
            if (guestsYN)
            {
                BackupReportSection.WritePropertyElement(writer, "hyperv_title", lsRestoreHyperVguests_Row);
                BackupReportSection.WritePropertyElement(writer, "hyperv_available", (rdxYN ? "0" : "1"));
                BackupReportSection.WritePropertyElement(writer, "hyperv_details", GetRestoreHyperVDetails(guests));

                BackupReportSection.WritePropertyElement(writer, "grc_title", lsHyperVGranularRestoreFromGuest_Row);
                bool grcYN = false;
                string grcDetails = "";
                // When the capability is missing, grc_details holds ready-made markup with a
                // warning image and a red span; this value is not passed through HTMLEncode.
                if (!BALicenseManager.GetInstance().HasCapability(false, WelmeVio.BA.Licensing.BACapabilities.HyperVRestoreConsole))
                {
                    grcDetails = "<img src=\"../imgs/warning.png\"/> <span class=\"redText\">" + lsRequriesAddonLicense + "</span>";
                    grcYN = false;
                }
                else
                {
                    grcYN = true;
                }
                BackupReportSection.WritePropertyElement(writer, "grc_available", grcYN ? "1" : "0");
                BackupReportSection.WritePropertyElement(writer, "grc_details", grcDetails);
                // The granular-restore count depends only on the license check, not on rdxYN, so
                // it can add one even for an RDX destination.
                if (grcYN)
                {
                    numOfRestoreTypesAvailable++;
                }
            }

            // exchange
            var exchangeDBs = ExchangeDatabases;
            bool exchangeDBsYN = exchangeDBs.Length > 0;
            BackupReportSection.WritePropertyElement(writer, "exchange_show", exchangeDBsYN ? "1" : "0");
            if (exchangeDBsYN)
            {
                BackupReportSection.WritePropertyElement(writer, "exchange_title", lsExchangeDatabases_Row);
                BackupReportSection.WritePropertyElement(writer, "exchange_available", (rdxYN ? "0" : "1"));
                BackupReportSection.WritePropertyElement(writer, "exchange_details", (rdxYN ? "" : GetExchangeDatabasesDetails(exchangeDBs, "<br/>", true)));
                if (!rdxYN)
                {
                    // Exchange adds two to the total when available, so non-RDX Exchange plus SQL
                    // alone gives 3.
                    numOfRestoreTypesAvailable += 2;
                }
            }

            // sql
            var sqlDBs = SqlDatabases;
            bool sqlDBsYN = sqlDBs.Length > 0;
            BackupReportSection.WritePropertyElement(writer, "sql_show", sqlDBsYN ? "1" : "0");
            if (sqlDBsYN)
            {
                BackupReportSection.WritePropertyElement(writer, "sql_title", lsSQLDatabases_Row);
                BackupReportSection.WritePropertyElement(writer, "sql_available", (rdxYN ? "0" : "1"));
                BackupReportSection.WritePropertyElement(writer, "sql_details", (rdxYN ? "" : GetSQLDatabasesDetails(sqlDBs, "<br/>", true)));
                if (!rdxYN)
                {
                    numOfRestoreTypesAvailable++;
                }
            }

            // apps
            var apps = Applications;
            bool appsYN = apps.Length > 0;
            BackupReportSection.WritePropertyElement(writer, "apps_show", appsYN ? "1" : "0");
            if (appsYN)
            {
                BackupReportSection.WritePropertyElement(writer, "apps_title", lsApplications_Row);
                BackupReportSection.WritePropertyElement(writer, "apps_available", (rdxYN ? "0" : "1"));
                // Details combine the application count with the names in brackets; for ["A","B"]
                // this gives the count sentence followed by " [A, B]". The names are not
                // HTML-encoded here.
                BackupReportSection.WritePropertyElement(writer, "apps_details", (rdxYN ? "" : string.Format(lsApplicationsDetails, apps.Length) + " [" + string.Join(", ", apps) + "]"));
                if (!rdxYN)
                {
                    numOfRestoreTypesAvailable++;
                }
            }

            // A non-RDX imaging backup with complete volumes, files, and SQL only writes 3 here:
            // one each for volumes, files and SQL.
            BackupReportSection.WritePropertyElement(writer, "numrestoretypes_available", numOfRestoreTypesAvailable.ToString());

        }
    }
}
