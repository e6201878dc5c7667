/*
 * Collects the outcome of one backup or test-restore run and renders it as plain text, a short
 * summary, an HTML summary table and an XML record of named elements. The constructor captures the
 * start time, the version, the OS name, architecture and locale. Start, End or
 * OverrideStartAndEndTimes then set the run window, and FinaliseReport folds destination-check
 * results into the destination detail. The size, file and scan figures are computed on demand by
 * scanning the child sections in reportSections for the matching interfaces. The same type also
 * supplies the BACKUP_SIZE, RUN_LENGTH and STATUS replaceable variables, using sample values when
 * built through CreateExecutionDictionaryInstance.
 */
#region Using Directives

using System;
using System.Web;
using System.Xml;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Drawing;

using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Collections;
using WelmeVio.Text;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;
using WelmeVio.Preferences;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.BackupJobs;

using WelmeVio.BA.Statistics;
using System.Linq;

using WelmeVio.Rsync;
using Newtonsoft.Json;
using WelmeVio.Custom;

#endregion

namespace WelmeVio.BA.BackupReporting
{
    /// <summary>
    /// Top-level report for a job run. It holds job-wide metadata itself and takes its counts,
    /// sizes and CryptoSafeGuard results from the sections it contains, so its figures reflect
    /// whichever sections were added before a getter is read.
    /// </summary>
    [ClassSetting(ClassSectionType.BackupTask)]
    [SettingContext("Information that may appear in any report, html or plaintext", @"MC_tm_rep_plain_backupselections.jpg")]
    [Serializable]

    public class BackupReport : BackupReportSectionGroup, IExecutionDictionaryProvider
    {
        #region Variables
        /// <summary>
        /// Labels and fragments used in the text, HTML and XML output; they are static so every
        /// report instance shares one set of strings.
        /// </summary>
        [LocalizedSetting()]
        static string lsShortName = "Backup";
        [LocalizedSetting()]
        static string STR_PrineRexReport = "PrineRex report";
        [LocalizedSetting()]
        static string ls64bit = "64-bit";
        [LocalizedSetting()]
        static string ls32bit = "32-bit";

        [LocalizedSetting()]
        static string lsEnvironment = "ENVIRONMENT";
        [LocalizedSetting()]
        static string lsConfiguration = "CONFIGURATION";
        [LocalizedSetting()]
        static string lsStatistics = "STATISTICS";

        [LocalizedSetting()]
        static string lsHeadTemplateHeading = "Report";
        [LocalizedSetting()]
        static string lsReportDestinationHeading = "Report";
        [LocalizedSetting()]
        static string lsDestinationElement1 = "Backup";
        [LocalizedSetting()]
        static string lsDestinationElement2 = "to:";
        [LocalizedSetting()]
        static string lsDestinationDate = "Date:";

        [LocalizedSetting()]
        static string lsHelpSection = "How to read backup reports";
        [LocalizedSetting()]
        static string lsMissingSection = "Contact support: missing section";

        [LocalizedSetting()]
        static string lsItemHeader = "Item";
        [LocalizedSetting()]
        static string lsBackupJob = "Backup job";
        [LocalizedSetting()]
        static string lsBackupSummary = "Backup summary";
        [LocalizedSetting()]
        static string lsSummary = "Summary";
        [LocalizedSetting()]
        static string lsPrineRexVersion = "PrineRex version";
        [LocalizedSetting()]
        static string lsComputerName = "Computer name";
        [LocalizedSetting()]
        static string lsBackupUser = "Backup user";
        [LocalizedSetting()]
        static string lsSnapshotManager = "Snapshot manager";
        [LocalizedSetting()]
        static string lsBackupDestination = "Backup destination";
        [LocalizedSetting()]
        static string lsEncryption = "Encryption";
        [LocalizedSetting()]
        static string lsEncryptionDriver = "Driver";
        [LocalizedSetting()]
        static string lsYes = "Yes";
        [LocalizedSetting()]
        static string lsNo = "No";
        [LocalizedSetting()]
        static string lsBackupLabel = "Backup label";
        [LocalizedSetting()]
        static string lsStartTime = "Start time";
        [LocalizedSetting()]
        static string lsEndTime = "End time";
        [LocalizedSetting()]
        static string lsDuration = "Duration";
        [LocalizedSetting()]
        static string lsBackupSize = "Backup size";
        [LocalizedSetting()]
        static string lsFilesBackedUp = "Files backed up";
        [LocalizedSetting()]
        static string lsDirectoriesBackedUp = "Directories backed up";
        [LocalizedSetting()]
        static string lsDetails = "Details";

        [LocalizedSetting()]
        static string lsResults = "Results";
        [LocalizedSetting()]
        static string lsUnlikelyDetection = "Unlikely ransomware detection";
        [LocalizedSetting()]
        static string lsPossibleDetection = "Possible ransomware detection";
        [LocalizedSetting()]
        static string lsDetection = "Ransomware detected";
        [LocalizedSetting()]
        static string lsBlocked = "Blocked due to ransomware detection";
        [LocalizedSetting()]
        static string lsClean = "No ransomware detected";
        [LocalizedSetting()]
        static string lsSkipped = "Skipped CryptoSafeGuard™ scan";
        [LocalizedSetting()]
        static string lsSkippedDueToParentJobScan = "Scan not required (image backup already protected)";
        [LocalizedSetting()]
        static string lsError = "Unexpected error during CryptoSafeGuard™ scan";
        [LocalizedSetting()]
        static string lsEnabled = "Enabled";
        [LocalizedSetting()]
        static string lsDisabled = "Disabled";
        [LocalizedSetting()]
        static string lsCryptoSafeGuard = "CryptoSafeGuard™";
        [LocalizedSetting()]
        static string lsStatus = "Status";
        [LocalizedSetting()]
        static string lsScanResult = "Scan result";
        [LocalizedSetting()]
        static string lsScanTime = "Scan time";
        [LocalizedSetting()]
        static string lsCryptoSafeGuardVersion = "Driver version";
        [LocalizedSetting()]
        static string lsNotApplicable = "Not applicable";
        [LocalizedSetting()]
        static string lsNotAvailable = "Not available";

        [LocalizedSetting()]
        static string lsErrorsWarningsTitle = "Errors / warnings";
        [LocalizedSetting()]
        static string lsNoErrors = "No errors or warnings to report.";
        [LocalizedSetting()]
        static string lsProcessColumn = "Process";
        [LocalizedSetting()]
        static string lsErrorColumn = "Error";
        [LocalizedSetting()]
        static string lsWarningColumn = "Warning";
        [LocalizedSetting()]
        static string lsHelp = "Help";
        [LocalizedSetting()]
        static string lsAdditionalInformation = "Additional information:";

        [LocalizedSetting()]
        static string lsSummaryTitle = "Process summary";
        [LocalizedSetting()]
        static string lsProcessHeader = "Process";
        [LocalizedSetting()]
        static string lsStatusHeader = "Status";
        [LocalizedSetting()]
        static string lsSummaryDetails = "Details";
        [LocalizedSetting()]
        static string lsTaskStatus1 = "The";
        [LocalizedSetting()]
        static string lsTaskStatus2 = "task has status:";

        [LocalizedSetting()]
        static string lsBackupType = "Backup type";
        [LocalizedSetting()]
        static string lsSolution = "Solution";
        [LocalizedSetting()]
        static string lsMore = "More";

        [LocalizedSetting()]
        static string lsOSDescription = "Operating system";
        [LocalizedSetting()]
        static string lsOSLangLocale = "Locale / language";
        [LocalizedSetting()]
        static string lsBackupMethod = "Backup method";

        [LocalizedSetting()]
        static string lsBackupSummary_TR = "Test restore summary";
        [LocalizedSetting()]
        static string lsBackupUser_TR = "User";
        [LocalizedSetting()]
        static string lsBackupType_TR = "Job type";
        [LocalizedSetting()]
        static string lsBackupDestination_TR = "Backup source";
        [LocalizedSetting()]
        static string lsBackupMethod_TR = "Method";
        [LocalizedSetting()]
        static string lsBackupLabel_TR = "Media label";
        [LocalizedSetting()]
        static string lsBackupSize_TR = "Tested size";
        [LocalizedSetting()]
        static string lsBackupJob_TR = "Test restore job";
        [LocalizedSetting()]
        static string lsDestinationElement1_TR = "Test restore";
        [LocalizedSetting()]
        static string lsShortName_TR = "Test restore";

        [LocalizedSetting()]
        static string lsSectionHeader_TR = "Test restore report";
        [LocalizedSetting()]
        static string lsHelpSection_TR = "How to read test restore reports";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsSectionHeader = "Backup Report";

        /// <summary>
        /// Used as an AppendFormat format string, so {0} receives the status and the trailing
        /// newline puts the next label on its own line.
        /// </summary>
        [SourceString(false)]
        [LocalizedSetting()]
        static string lsStatusFormat = "Status: {0}\n";

        [LocalizedSetting]
        static string lsSmallSummarySuccess_TR = "Test restore job {0} completed successfully.\n";

        [LocalizedSetting()]
        static string lsSmallSummaryWarnings_TR = "Test restore job {0} completed with warnings.\n";

        [LocalizedSetting()]
        static string lsSmallSummaryError_TR = "Test restore job {0} failed with errors.\n";

        [LocalizedSetting]
        static string lsSmallSummarySuccess = "Backup job {0} completed successfully.\n";

        [LocalizedSetting()]
        static string lsSmallSummaryWarnings = "Backup job {0} completed with warnings.\n";

        [LocalizedSetting()]
        static string lsSmallSummaryError = "Backup job {0} failed with errors.\n";

        #region Small Summary Labels (Rules)

        /// <summary>
        /// Every format in this group ends in a newline, so appending them one after another in
        /// ToPlainText and ToSmallSummary produces one label per line.
        /// </summary>
        [SourceString(false)]
        [LocalizedSetting()]
        static string lsJobNameFormat = "Job Name: {0}\n";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsJobDescFormat = "Job Description: {0}\n";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsDestination = "Destination: {0}\n";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsStartTimeFormat = "Start time: {0}\n";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsEndTimeFormat = "End time: {0}\n";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsDurationFormat = "Duration: {0}\n";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsBytesFormat = "Bytes: {0}\n";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsFilesFormat = "Files: {0}\n";

        [SourceString(false)]
        [LocalizedSetting()]
        static string lsDirectoriesFormat = "Directories: {0}\n";

        #endregion

        /// <summary>
        /// Caller-assigned metadata; WriteSectionElements writes these values as they stand, and
        /// Destination also feeds the text outputs and FinaliseReport.
        /// </summary>
        [SettingAttribute]
        public string Destination = "TODO";
        [SettingAttribute]
        public string SnapshotManager = "TODO";
        [SettingAttribute]
        public string BackupMedia = "TODO";
        [SettingAttribute]
        public string BackupLabel = "TODO";
        [SettingAttribute]
        public string BackupUser = "TODO";
        [SettingAttribute]
        public string ComputerName = "TODO";

        [SettingAttribute]
        string subject;
        [SettingAttribute]
        string jobName;
        [SettingAttribute]
        string jobDescription;

        /// <summary>
        /// Filled by FinaliseReport from the successful destination-check entries, or replaced
        /// outright by UpdateDestinationDetail, and written as the destinationDetail element.
        /// </summary>
        [SettingAttribute]
        private string DestinationDetail = string.Empty;
        /// <summary>
        /// Placed between Destination and the joined list of successful destinations when
        /// FinaliseReport builds DestinationDetail.
        /// </summary>
        [SettingAttribute]
        public string DestinationSeparateChar = "-";

        [SettingAttribute]
        public string BackupType = string.Empty;

        /// <summary>
        /// Both times are set to now by the public constructor, so Duration is near zero until
        /// Start, End or OverrideStartAndEndTimes change them.
        /// </summary>
        [SettingAttribute]
        DateTime startDateTime;
        [SettingAttribute]
        DateTime endDateTime;
        [SettingAttribute]
        public bool Encryption;

        [SettingAttribute]
        string key;
        [SettingAttribute]
        string versionNumber;

        /// <summary>
        /// Becomes true in the constructor when the custom build yields at least one main logo
        /// image; written to XML as "1" or "0".
        /// </summary>
        [SettingAttribute]
        bool ShowMainLogo;

        /// <summary>
        /// True only for instances made by CreateExecutionDictionaryInstance; it makes the three
        /// On...Changed methods publish fixed sample values instead of live figures.
        /// </summary>
        [NonSetting]
        bool isExecutionDictionaryInstance = false;

        /// <summary>
        /// Backing flag for IsTestRestoreReport; callers set it through the property.
        /// </summary>
        [NonSetting()]
        bool _isTestRestoreReport = false;

        #region Private Report Variables

        /// <summary>
        /// Fixed pixel widths for the item and detail columns, shared by the header row and every
        /// row GenerateTableRow builds so the columns line up.
        /// </summary>
        private readonly int itemWidthPrivateReportTable = 160;
        private readonly int detailWidthPrivateReportTable = 458;

        /// <summary>
        /// Row counter for alternating row colours in the HTML summary; it lives on the instance
        /// and is not reset between calls.
        /// </summary>
        private int rowNumber;

        #endregion

        #endregion

        #region Properties

        public string VersionNumber
        {
            // versionNumber is only assigned by the public constructor, so instances from the
            // other constructors report "<unknown>" here unless it was deserialized.
            get
            {
                if (!string.IsNullOrEmpty(versionNumber))
                    return versionNumber;
                else
                    return "<unknown>";
            }
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public bool IsTestRestoreReport
        {
            get { return _isTestRestoreReport; }
            set { _isTestRestoreReport = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The runtime runs this once, before the first instance is created or any static member is
        /// used, so StaticSettings.Load sees the type before any instance code reads the static
        /// strings.
        /// </summary>
        static BackupReport()
        {
            StaticSettings.Load(typeof(BackupReport));
        }

        #endregion

        [SettingAttribute]
        string osDescription;
        [SettingAttribute]
        string osLangLocale;

        [SettingAttribute]
        string backupMethod;

        /// <summary>
        /// Builds a live report: it sets both times to now, records the product version plus
        /// edition, and gathers OS name, architecture and language/locale text. WMI reads are
        /// wrapped separately so one failing property is only logged and the rest still fill in.
        /// </summary>
        public BackupReport(string key)
        {
            this.key = key;
            startDateTime = DateTimeEx.Now;
            endDateTime = DateTimeEx.Now;

            versionNumber = BasicPreferences.GetInstance().VersionNumber;

            var licenseManager = BALicenseManager.GetInstance();
            licenseManager.CheckEdition();

            // With a non-blank edition the version gains a suffix, e.g. version "V" and edition
            // "E" give "V E".
            if(!string.IsNullOrWhiteSpace(global::WelmeVio.Software.Software.Instance.Edition))
            {
                versionNumber += " " + global::WelmeVio.Software.Software.Instance.Edition;
            }
            
            // The loop body only sets a flag, so ShowMainLogo ends up true exactly when MainLogo
            // enumerates at least one image.
            foreach(Image mainLogoImage in Custom.CustomBuild.Instance.MainLogo)
            {
                ShowMainLogo = true;
            }

            IWindowsInfo wmi = WindowsInfo.Instance;

            osDescription = wmi.OSVersionInfo.OSName;
            // GetOSArchitecture gives the fallback value; it is used whenever the WMI object is
            // null or reading OSArchitecture throws.
            string osArchitecture = GetOSArchitecture();

            CultureInfo uiCultureInfo = Thread.CurrentThread.CurrentUICulture;
            CultureInfo instCultureInfo = uiCultureInfo;
            
            // When this WMI instance is null, the architecture keeps the fallback and both
            // cultures stay as the thread UI culture.
            var osMO = WMI.WMIDynamicObject<WMI.Win32_OperatingSystem>.Instance;
            if( osMO != null )
            {
                try 
                { 
                    osArchitecture = osMO.OSArchitecture;
                }
                catch(Exception e)
                {
                    LoggingHelper.LogError(e);
                }

                try
                {
                    // OSLanguage is converted to an LCID; any value other than the neutral one
                    // replaces the thread UI culture with the OS language.
                    int iLanguage = Convert.ToInt32(osMO.OSLanguage);
                    if (iLanguage != 4096 /* language-neutral uiCultureInfo */)
                        uiCultureInfo = new CultureInfo(iLanguage);
                }
                catch(Exception e)
                {
                    LoggingHelper.LogError(e);
                }

                try
                {
                    // Locale is read as hexadecimal, so "0409" parses to 1033 and becomes the
                    // installation culture; on failure the UI culture is reused.
                    instCultureInfo = new CultureInfo(Convert.ToInt32(osMO.Locale, 16 /* DecLocale like 0409 */));
                }
                catch(Exception e)
                {
                    instCultureInfo = uiCultureInfo;
                    LoggingHelper.LogError(e);
                }

            }
            osDescription = string.Format("{0} - {1}", osDescription, osArchitecture);
            // CultureInfo is compared by reference here, so the single-culture form appears only
            // when both variables hold the same object, which happens when the WMI object is null
            // or the locale read fails. Example of the two-culture form: "de-DE - Deutsch
            // (Deutschland) / en-US - English (United States)".
            if (instCultureInfo == uiCultureInfo)
                osLangLocale = string.Format("{0} - {1}", uiCultureInfo.Name, uiCultureInfo.NativeName);
            else
                osLangLocale = string.Format("{0} - {1} / {2} - {3}", 
                    instCultureInfo.Name, instCultureInfo.NativeName,
                    uiCultureInfo.Name, uiCultureInfo.NativeName);
            LogDebug($"osLangLocale: {osLangLocale}");
        }

        /// <summary>
        /// Deserialization path; base restores the state, and none of the constructor's time,
        /// version or OS capture runs here.
        /// </summary>
        public BackupReport(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The argument is not read; the flag is set to true every time, so every instance from
        /// this constructor publishes sample variable values.
        /// </summary>
        private BackupReport(bool isExecutionDictionaryInstance)
        {
            this.isExecutionDictionaryInstance = true;
        }

        /// <summary>
        /// Factory for a report with no live data, used to list the replaceable variables with
        /// sample values such as "1.2GB" and "4 hours".
        /// </summary>
        public static BackupReport CreateExecutionDictionaryInstance()
        {
            return new BackupReport(true);
        }

        public string BackupMethod
        {
            get { return backupMethod; }
            set { backupMethod = value; }
        }

        #region Properties

        public override string ShortName
        {
            get
            {
                return lsShortName;
            }
        }

        /// <summary>
        /// Plain subtraction of the two stored times, e.g. start 10:00 and end 10:45 give 45
        /// minutes; an end before the start yields a negative span.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return endDateTime - startDateTime;
            }
        }

        public string JobName
        {
            get { return jobName; }
            set { jobName = value; }
        }

        public string JobDescription
        {
            get { return jobDescription; }
            set { jobDescription = value; }
        }

        public DateTime StartDateTime
        {
            get { return startDateTime; }
        }

        public DateTime EndDateTime
        {
            get { return endDateTime; }
        }

        /// <summary>
        /// Sums DataSize over every section that implements IKnowsDataSize, whereas the DataSize
        /// property returns only the first one; two sections of 100 and 50 bytes give 150 here but
        /// 100 from DataSize.
        /// </summary>
        public ulong Bytes
        {
            get
            {
                ulong bytes = 0;

                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsDataSize dataSizeSection = section as IKnowsDataSize;
                    if (dataSizeSection != null)
                        bytes += (ulong)dataSizeSection.DataSize;
                }

                return bytes;
            }
        }

        /// <summary>
        /// Takes the file count from the first section implementing IKnowsNumberOfFiles in list
        /// order and ignores any later ones; 0 when none exist.
        /// </summary>
        public long Files
        {
            get
            {
                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsNumberOfFiles filesNumSection = section as IKnowsNumberOfFiles;
                    if (filesNumSection != null)
                        return filesNumSection.NumberOFFiles;
                }

                return 0;
            }
        }

        /// <summary>
        /// First matching section wins; -1 means no section knows the transferred amount, which
        /// keeps "unknown" apart from a real zero.
        /// </summary>
        public long DataTransferred
        {
            get
            {
                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsDataTransferred dataTransferredSection = section as IKnowsDataTransferred;
                    if (dataTransferredSection != null)
                        return dataTransferredSection.DataTransferred;
                }

                return -1;
            }
        }

        /// <summary>
        /// First IKnowsBytesChanged section in list order supplies the value; 0 when none exist.
        /// </summary>
        public long BytesChanged
        {
            get
            {
                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsBytesChanged bytesChangedSection = section as IKnowsBytesChanged;
                    if (bytesChangedSection != null)
                        return bytesChangedSection.BytesChanged;

                }
                return 0;
            }
        }

        /// <summary>
        /// Skips sections whose value is zero or negative and returns the first positive one, so a
        /// section reporting 0 does not hide a later section with a real size.
        /// </summary>
        public long AllBackupsSizeOnMedium
        {
            get
            {
                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsAllBackupsSizeOnMedium allBackupsSizeOnMediumSection = section as IKnowsAllBackupsSizeOnMedium;
                    if (allBackupsSizeOnMediumSection != null)
                    {
                        long allBackupsSizeOnMedium = allBackupsSizeOnMediumSection.AllBackupsSizeOnMedium;
                        if (allBackupsSizeOnMedium > 0)
                        {
                            return allBackupsSizeOnMedium;
                        }
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Same rule as AllBackupsSizeOnMedium: the first positive value from an
        /// IKnowsDestinationUsedSpace section, otherwise 0.
        /// </summary>
        public long DestinationUsedSpace {
            get
            {
                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsDestinationUsedSpace destinationUsedSpaceSection = section as IKnowsDestinationUsedSpace;
                    if (destinationUsedSpaceSection != null)
                    {
                        long destinationUsedSpace = destinationUsedSpaceSection.DestinationUsedSpace;
                        if (destinationUsedSpace > 0)
                        {
                            return destinationUsedSpace;
                        }
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns the first section value other than -1. If none has one, it falls back to
        /// DataSize, which may itself be -1, so -1 means neither source knows the size.
        /// </summary>
        public long ThisBackupSpaceOnMedium
        {
            get
            {
                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsThisBackupSpaceOnMedium dataSizeSection = section as IKnowsThisBackupSpaceOnMedium;
                    if (dataSizeSection != null)
                    {
                        long size = dataSizeSection.ThisBackupSpaceOnMedium;
                        if (size != -1)
                            return size;
                    }
                }
                // Since DataSize is returned whenever it differs from -1 and -1 is returned
                // otherwise, the result here always equals DataSize.
                if (DataSize != -1)
                    return DataSize;

                return -1;
            }
        }

        /// <summary>
        /// First IKnowsDataSize section only; -1 when no section implements the interface.
        /// </summary>
        public long DataSize
        {
            get
            {
                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsDataSize dataSizeSection = section as IKnowsDataSize;
                    if (dataSizeSection != null)
                        return dataSizeSection.DataSize; 
                }

                return -1;
            }
        }

        /// <summary>
        /// First IKnowsCapacityOfMedium section in list order; -1 when none exists.
        /// </summary>
        public long CapacityOfMedium
        {
            get
            {
                foreach (BackupReportSection section in reportSections)
                {
                    IKnowsCapacityOfMedium dataSizeSection = section as IKnowsCapacityOfMedium;
                    if (dataSizeSection != null)
                        return dataSizeSection.CapacityOfMedium;
                }

                return -1;
            }
        }

        /// <summary>
        /// Adds the directory counts of all DataSection instances, so a report with two data
        /// sections of 3 and 4 directories gives 7.
        /// </summary>
        public ulong Directories
        {
            get
            {
                ulong directories = 0;

                foreach (BackupReportSection section in reportSections)
                {
                    DataSection dataSection = section as DataSection;
                    if (dataSection != null)
                        directories += dataSection.Directories;
                }

                return directories;
            }
        }
        
        /// <summary>
        /// Builds a new list on every read by concatenating the skipped files of each DataSection
        /// in section order; changing the returned list does not affect the sections.
        /// </summary>
        public ArrayList SkippedFiles
        {
            get
            {
                ArrayList skippedFiles = new ArrayList();

                foreach (BackupReportSection section in reportSections)
                {
                    DataSection dataSection = section as DataSection;
                    if (dataSection != null)
                        skippedFiles.AddRange(dataSection.SkippedFiles);
                }

                return skippedFiles;
            }
        }

        /// <summary>
        /// True when any condition on this report carries the user-cancelled code; conditions held
        /// only by child sections are not checked here.
        /// </summary>
        public bool IsUserCancelled
        {
            get
            {
                return ContainsCondition(BackupConditionEnum.USER_CANCELLED_BACKUP);
            }
        }

        #endregion

        #region BackupReportSection Overrides

        /// <summary>
        /// Version number of this type's settings layout, fixed at 1.
        /// </summary>
        public override int CurrentSettingsVersion
        {
            get
            {
                return 1;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Linear scan of this report's own Conditions list; stops at the first condition whose
        /// code matches.
        /// </summary>
        public override bool ContainsCondition(BackupConditionEnum condition)
        {
            foreach (BackupCondition backupCondition in Conditions)
            {
                if (backupCondition.Code == condition)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// default(DateTime) acts as "now", so calling End() with no argument stamps the current
        /// time. RUN_LENGTH is republished afterwards so listeners see the new duration.
        /// </summary>
        public void End(DateTime endDateTime = default(DateTime))
        {
            this.endDateTime = endDateTime == default(DateTime) ? DateTimeEx.Now : endDateTime;
            OnRunLengthChanged();
        }

        /// <summary>
        /// Unlike End, neither Start overload republishes RUN_LENGTH; the duration is published on
        /// the next End or OverrideStartAndEndTimes call.
        /// </summary>
        public void Start()
        {
            startDateTime = DateTimeEx.Now;
        }

        public void Start(DateTime startDate)
        {
            startDateTime = startDate;
        }

        /// <summary>
        /// Sets both ends of the run window at once and publishes the resulting RUN_LENGTH.
        /// </summary>
        public void OverrideStartAndEndTimes(DateTime startTime, DateTime endTime)
        {
            startDateTime = startTime;
            endDateTime = endTime;
            OnRunLengthChanged();
        }

        #region FinaliseReport Methods

        /// <summary>
        /// Runs the base finalisation, then marks skipped files, then merges destination-check
        /// results into DestinationDetail. Destination-check sections are dropped when none of them
        /// is forced to show or ended in anything but success.
        /// </summary>
        public override void FinaliseReport()
        {
            base.FinaliseReport();
            
            UpdateOpenFileCopySection();
            
            // Starts true, so with no DestinationCheckSection at all the removal below runs and
            // has nothing to remove.
            bool showOnlyErrorsAndWarningsFromSection = true;
            foreach (DestinationCheckSection rSection in GetSections<DestinationCheckSection>())
            {
                // A single section with ForceShow set or a non-success status makes the flag
                // false, which keeps all destination-check sections in the report.
                showOnlyErrorsAndWarningsFromSection &= !rSection.ForceShow;
                showOnlyErrorsAndWarningsFromSection &= rSection.Status == BackupReportStatus.Success;

                // Joins successful destinations with ", " onto whatever DestinationDetail already
                // holds.
                foreach (string destination in rSection.SuccessfulList)
                {
                    DestinationDetail += (DestinationDetail.Length > 0 ? ", " : string.Empty) + destination;
                }

                // Example: Destination "D:" with separator "-" and successes "A" and "B" give "D:
                // - A, B"; with no successes and an empty detail, the detail becomes just "D:".
                if (DestinationDetail.Length > 0 && Destination.Length > 0)
                {
                    DestinationDetail = string.Format("{0} {1} {2}", Destination, DestinationSeparateChar, DestinationDetail);
                }
                else if (Destination.Length > 0)
                {
                    DestinationDetail = Destination;
                }
            }

            if (showOnlyErrorsAndWarningsFromSection)
                RemoveSections<DestinationCheckSection>();
        }
        #endregion

        /// <summary>
        /// Replaces DestinationDetail entirely; a later FinaliseReport call appends to this value
        /// rather than starting over.
        /// </summary>
        public void UpdateDestinationDetail(string detail)
        {
            this.DestinationDetail = detail;
        }

        /// <summary>
        /// Adds the skipped-file condition to sections that have no condition of MinorWarning
        /// severity or above. Open-file-copy sections take priority: data sections are only touched
        /// when the report holds no OpenFileCopySection.
        /// </summary>
        public void UpdateOpenFileCopySection()
        {
            ArrayList sections = GetSections(typeof(OpenFileCopySection));
            if (sections.Count > 0)
            {
                foreach (OpenFileCopySection section in sections)
                {
                    // Relies on the severity enum being ordered, so anything at or above
                    // MinorWarning counts as already flagged and is left alone.
                    if (!section.Conditions.Any(c => c.Severity >= BackupConditionSeverity.MinorWarning))
                        section.SetSkippedFileCondition();
                }
            }
            else
            {
                ArrayList rsections = GetSections(typeof(DataSection));
                foreach (DataSection section in rsections)
                {
                    if (!section.Conditions.Any(c => c.Severity >= BackupConditionSeverity.MinorWarning))
                        section.SetSkippedFileCondition();
                }
            }
        }

        /// <summary>
        /// Packs the computed figures into a statistics record; the -1 "unknown" values from
        /// DataSize, DataTransferred and ThisBackupSpaceOnMedium pass through unchanged.
        /// </summary>
        public ReportStats GenerateStatistics()
        {
            return new ReportStats(Files, (long)Directories, DataSize, DataTransferred, ThisBackupSpaceOnMedium, BytesChanged, AllBackupsSizeOnMedium, DestinationUsedSpace);
        }

        #region Text Report

        /// <summary>
        /// Writes the job header lines, then the positive counters, then this report's conditions,
        /// then each section's own plain text in list order.
        /// </summary>
        public override string ToPlainText()
        {
            StringBuilder report = new StringBuilder();
            // The header string from the base is passed to AppendFormat as its format, so it goes
            // through composite formatting rather than being appended verbatim.
            report.AppendFormat(base.TextMajorHeader(lsSectionHeader, Status));
            report.AppendFormat(lsStatusFormat, Status.ToString());
            report.AppendFormat(lsJobNameFormat, jobName);
            report.AppendFormat(lsJobDescFormat, jobDescription);
            report.AppendFormat(lsDestination, Destination);
            report.AppendFormat(lsStartTimeFormat, startDateTime);
            report.AppendFormat(lsEndTimeFormat, endDateTime);
            report.AppendFormat(lsDurationFormat, Duration);
            // Each of Bytes, Files and Directories rescans the sections on every read, and zero
            // totals are left out of the text.
            if (Bytes > 0)
                report.AppendFormat(lsBytesFormat, Bytes);
            if (Files > 0)
                report.AppendFormat(lsFilesFormat, Files);
            if (Directories > 0)
                report.AppendFormat(lsDirectoriesFormat, Directories);

            report.Append(base.TextConditions());
            report.Append(base.TextSmallBreak());

            foreach (BackupReportSection section in reportSections)
            {
                report.Append(section.ToPlainText());
            }

            return report.ToString();
        }

        /// <summary>
        /// Picks one headline by status: Errors and Cancelled use the failure line, Success the
        /// success line, and every other status the warnings line. Condition summaries and the job
        /// figures follow.
        /// </summary>
        public override string ToSmallSummary()
        {
            StringBuilder report = new StringBuilder();

            if (Status == BackupReportStatus.Errors || Status == BackupReportStatus.Cancelled)
                report.AppendFormat(lsSmallSummaryError, jobName);
            else if (Status == BackupReportStatus.Success)
                report.AppendFormat(lsSmallSummarySuccess, jobName);
            else
                report.AppendFormat(lsSmallSummaryWarnings, jobName);

            // Only this report's own conditions are summarised here, in list order.
            foreach (BackupCondition condition in Conditions)
            {
                report.Append(condition.ToSmallSummary());
            }

            report.AppendLine();
            report.AppendFormat(lsDestination, Destination);
            if (Bytes > 0)
                report.AppendFormat(lsBytesFormat, Bytes);
            if (Files > 0)
                report.AppendFormat(lsFilesFormat, Files);
            if (Directories > 0)
                report.AppendFormat(lsDirectoriesFormat, Directories);
            report.AppendFormat(lsStartTimeFormat, startDateTime);
            report.AppendFormat(lsEndTimeFormat, endDateTime);
            report.AppendFormat(lsDurationFormat, Duration);

            return report.ToString();
        }

        /// <summary>
        /// A null, empty or all-whitespace subject is replaced by the default report title, so
        /// ToSubject never returns a blank string once this has run.
        /// </summary>
        public void SetSubject(string subject)
        {
            this.subject = subject;

            if (this.subject == null || this.subject.Trim().Length == 0)
                this.subject = STR_PrineRexReport;
        }

        /// <summary>
        /// Returns null until SetSubject has been called.
        /// </summary>
        public override string ToSubject()
        {
            return subject;
        }

        #endregion

        #region New HTML methods


        /// <summary>
        /// Maps the ransomware conditions to one label, checked in a fixed priority order. Example:
        /// a report holding both the possible-detection and detection codes shows "Possible
        /// ransomware detection", because that check comes first.
        /// </summary>
        private string ScanResult
        {
            get
            {
                // A disabled scanner gives "Not applicable" no matter what conditions or sections
                // exist.
                if (!BasicPreferences.GetInstance().IsCryptoSafeGuardScannerEnabled)
                    return lsNotApplicable;

                if (Conditions.Any(cond => cond.Code == BackupConditionEnum.RANSOMWARE_UNLIKELY_DETECTION))
                    return lsUnlikelyDetection;

                if (Conditions.Any(cond => cond.Code == BackupConditionEnum.RANSOMWARE_POSSIBLE_DETECTION))
                    return lsPossibleDetection;

                if (Conditions.Any(cond => cond.Code == BackupConditionEnum.RANSOMWARE_DETECTION))
                    return lsDetection;

                if (Conditions.Any(cond => cond.Code == BackupConditionEnum.BLOCKED_BECAUSE_OF_RANSOMWARE))
                    return lsBlocked;

                if (Conditions.Any(cond => cond.Code == BackupConditionEnum.SKIPPED_RANSOMWARE_DETECTION))
                    return lsSkipped;

                if (Conditions.Any(cond => cond.Code == BackupConditionEnum.RANSOMWARE_DETECTION_UNEXPECTED_ERROR))
                    return lsError;

                // Reached only when no ransomware condition matched; a CryptoSafeGuard section
                // skipped because its parent job was scanned wins over the missing-section case
                // below.
                if (GetSections<CryptoSafeGuardSection>().Any(section => section.Result == CryptoSafeGuardResult.SkippedDueToParentJobScan))
                    return lsSkippedDueToParentJobScan;

                // With no CryptoSafeGuard section at all the scan is treated as skipped; only when
                // one exists and nothing above matched is the result "No ransomware detected".
                if (!GetSections<CryptoSafeGuardSection>().Any())
                    return lsSkipped;

                return lsClean;
            }
        }

        /// <summary>
        /// Section presence is checked first: without a CryptoSafeGuard section the answer is "Not
        /// available" even when the preference is on.
        /// </summary>
        private string CryptoSafeGuardEnabledAsString
        {
            get
            {
                CryptoSafeGuardSection section = GetSections<CryptoSafeGuardSection>().FirstOrDefault();
                if (section != null)
                {
                    if(!BasicPreferences.GetInstance().IsCryptoSafeGuardScannerEnabled)
                        return lsDisabled;

                    return lsEnabled;
                }
                else
                    return lsNotAvailable;
            }
        }

        /// <summary>
        /// Uses the first CryptoSafeGuard section in report order; "Not applicable" when there is
        /// none.
        /// </summary>
        private string ScanDurationAsString
        {
            get
            {
                CryptoSafeGuardSection section = null;

                foreach (var reportSection in reportSections)
                {
                    section = reportSection as CryptoSafeGuardSection;
                    if (section != null)
                        break;
                }

                if (section == null)
                    return lsNotApplicable;

                return Notification.GetDurationString(section.ScanDuration);
            }
        }

        /// <summary>
        /// "Not applicable" means no CryptoSafeGuard section exists, while "Not available" means
        /// the section exists but carries no version.
        /// </summary>
        private string CryptoSafeGuardVersionString
        {
            get
            {
                CryptoSafeGuardSection section = null;

                foreach (var reportSection in reportSections)
                {
                    section = reportSection as CryptoSafeGuardSection;
                    if (section != null)
                        break;
                }

                if (section == null)
                    return lsNotApplicable;

                if (String.IsNullOrEmpty(section.CryptoSafeGuardVersion))
                    return lsNotAvailable;

                return section.CryptoSafeGuardVersion;
            }
        }

        /// <summary>
        /// Returns null both when there is no ImageSection and when the first one has no driver
        /// version, so the caller treats the two cases the same.
        /// </summary>
        private string EncryptionDriverVersionFromSection
        {
            get
            {
                ImageSection section = null;
                foreach (var reportSection in reportSections)
                {
                    section = reportSection as ImageSection;
                    if (section != null)
                        break;
                }

                if (section == null)
                    return null;

                if (String.IsNullOrEmpty(section.EncryptionDriverVersion))
                    return null;

                return section.EncryptionDriverVersion;
            }
        }

        /// <summary>
        /// Starts with Yes/No from Encryption and adds the driver version only when encryption is
        /// on and a version is known, e.g. "Yes, Driver V"; unencrypted reports give just "No".
        /// </summary>
        private string EncryptionDriverVersionString
        {
            get
            {
                string encryptionAndVersion = this.Encryption ? lsYes : lsNo;
                if (this.Encryption)
                {
                    string sectionEncryptionVersion = EncryptionDriverVersionFromSection;
                    if (!String.IsNullOrEmpty(sectionEncryptionVersion))
                        encryptionAndVersion += String.Format(", {0} {1}", lsEncryptionDriver, sectionEncryptionVersion);
                }
                return encryptionAndVersion;

            }
        }

        #region XML Records

        /// <summary>
        /// Writes this report's fields as named property elements before the base writes its own,
        /// so each element name here is a key consumers of the record look up.
        /// </summary>
        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            WritePropertyElement(writer, "version", VersionNumber);
            WritePropertyElement(writer, "jobname", jobName);
            WritePropertyElement(writer, "destination", Destination);
            WritePropertyElement(writer, "finishdatetime", Notification.GetDateTimeString(endDateTime));
            
            // Null OS strings become empty elements; this only matters for instances that skipped
            // the public constructor.
            WritePropertyElement(writer, "osdescription", osDescription ?? "");
            WritePropertyElement(writer, "oslanglocale", osLangLocale ?? "");

            WritePropertyElement(writer, "computername", ComputerName);
            WritePropertyElement(writer, "backupuser", BackupUser);
            WritePropertyElement(writer, "snapshotmanager", SnapshotManager);
            // This element always carries the fixed placeholder text; the BackupMedia field is not
            // written.
            WritePropertyElement(writer, "backupmedia", "<do not use>");
            WritePropertyElement(writer, "backuplabel", BackupLabel);
            WritePropertyElement(writer, "startdatetime", Notification.GetDateTimeString(startDateTime));
            WritePropertyElement(writer, "duration", Notification.GetDurationString(Duration));
            WritePropertyElement(writer, "backupsize", SimpleByteSizeFormatter.FormatSize(Bytes));
            WritePropertyElement(writer, "files", Notification.GetIntegerString(Files));
            WritePropertyElement(writer, "directories", Notification.GetIntegerString(Directories));

            // Booleans go out as "1" or "0" strings.
            WritePropertyElement(writer, "showMainLogo", ShowMainLogo ? "1" : "0");

            WritePropertyElement(writer, "destinationDetail", this.DestinationDetail);
            WritePropertyElement(writer, "encryption", EncryptionDriverVersionString);
            WritePropertyElement(writer, "backupType", BackupType);

            // Marks a destination-check job by comparing the job name with the destination-check
            // section's name.
            WritePropertyElement(writer, "destinationcheck", jobName == DestinationCheckSection.lsName ? "1" : "0");
            WritePropertyElement(writer, "backupMethod", BackupMethod);

            WritePropertyElement(writer, "cryptoSafeGuardEnabled", CryptoSafeGuardEnabledAsString);
            WritePropertyElement(writer, "scanResult", ScanResult);
            WritePropertyElement(writer, "scanTime", ScanDurationAsString);
            WritePropertyElement(writer, "cryptoSafeGuardVersion", CryptoSafeGuardVersionString);

            base.WriteSectionElements(writer);
        }

        #endregion


        #region IExecutionDictionaryProvider Members

        /// <summary>
        /// Each replaceable variable has three parts: a static key name, a localized description,
        /// and a sample value shown only by the execution-dictionary instance.
        /// </summary>
        [StaticSetting]
        public static string nBackupSize = "BACKUP_SIZE";
        [LocalizedSetting()]
        static string dBackupSize = "Backup Size";
        [LocalizedSetting()]
        static string sBackupSize = "1.2GB";

        [StaticSetting]
        public static string nRunLength = "RUN_LENGTH";
        [LocalizedSetting()]
        static string dRunLength = "Run Length";
        [LocalizedSetting()]
        static string sRunLength = "4 hours";

        [StaticSetting]
        public static string nStatus = "STATUS";
        [LocalizedSetting()]
        static string dStatus = "Status";
        [LocalizedSetting()]
        static string sStatus = "Success";

        /// <summary>
        /// Each On...Changed method builds one variable, passes it through
        /// OnExecutionDictionaryChanged and returns that call's result, so the same method serves
        /// both for notifying and for listing.
        /// </summary>
        ReplaceableVariable OnBackupSizeChanged()
        {
            return OnExecutionDictionaryChanged(new ReplaceableVariable(
                nBackupSize,
                dBackupSize,
                isExecutionDictionaryInstance ? sBackupSize : SimpleByteSizeFormatter.FormatSize(Bytes)));
        }

        /// <summary>
        /// Live value is the formatted Duration, so it is only meaningful after Start and End have
        /// been set.
        /// </summary>
        ReplaceableVariable OnRunLengthChanged()
        {
            return OnExecutionDictionaryChanged(new ReplaceableVariable(
                nRunLength,
                dRunLength,
                isExecutionDictionaryInstance ? sRunLength : Notification.GetDurationString(Duration)));
        }

        ReplaceableVariable OnStatusChanged()
        {
            return OnExecutionDictionaryChanged(new ReplaceableVariable(
                nStatus,
                dStatus,
                isExecutionDictionaryInstance ? sStatus : LocalizedEnums.ToString(Status)));
        }

        /// <summary>
        /// Joins the base's variables with this report's three, appended last in size, run length,
        /// status order.
        /// </summary>
        public override ReplaceableVariable[] GetReplaceableVariables()
        {
            ReplaceableVariable[] sectionVariables = base.GetReplaceableVariables();
            ArrayList allVariables;

            // The base may return null; that is treated as an empty list so the three report
            // variables are still returned.
            if (sectionVariables == null)
            {
                allVariables = new ArrayList();
            }
            else
                allVariables = new ArrayList(sectionVariables);

            allVariables.Add(OnBackupSizeChanged());
            allVariables.Add(OnRunLengthChanged());
            allVariables.Add(OnStatusChanged());
            return (ReplaceableVariable[])allVariables.ToArray(typeof(ReplaceableVariable));
        }

        #endregion

        #endregion

        /// <summary>
        /// Builds a standalone HTML page: a dark title bar with the quoted job name, then a
        /// two-column table of job, times, status and the errors/warnings list. Only conditions of
        /// MinorWarning severity or above, or with ForceShow set, are listed, most severe first.
        /// </summary>
        public string ToSummaryReportHTML()
        {
            // This is a deferred LINQ query, so it is evaluated again each time it is enumerated
            // below.
            var conditions = Conditions
                .Cast<BackupCondition>()
                .Where(backupCondition => backupCondition.Severity >= BackupConditionSeverity.MinorWarning || backupCondition.ForceShow)
                .OrderByDescending(backupCondition => backupCondition.Severity);

            int numConditions = conditions.ToList().Count;

            var backupConditionsHtml = Html.ul(Html.group(from condition in conditions
                                                          select Html.li(GenerateBackupConditionHtml(condition))));

            // Example: job "Daily" gives the title "\"Daily\" Report".
            var reportTitle = $"\"{jobName}\" {lsHeadTemplateHeading}";
            var headTemplateHTML = (Html.table(Html.tr(Html.td(Html.text(reportTitle))))).Attr("style", "color:white; font: 14pt Arial; font-weight: bold;border:1px solid black").Attr("bgcolor", "#505d6c").Attr("width", "640").Attr("height", "70");

            // Header cells reuse the same column widths as the data rows so the table lines up.
            var tableHeaderHTMLRow = Html.tr(Html.group(
                                           Html.th(Html.text(lsItemHeader)).Attr("width", itemWidthPrivateReportTable.ToString()),
                                           Html.th(Html.text($"{lsDetails} / {lsResults}")).Attr("width", detailWidthPrivateReportTable.ToString())
                                       )).Attr("bgcolor", "#505d6c").Attr("style", "color:white;font: 8pt Arial;padding: 4px;text-align: left");

            // Rows are generated in the order written, and each GenerateTableRow call advances
            // rowNumber, so this order fixes the alternating colours.
            var html = Html.html(
                Html.head(Html.title(Html.text(STR_PrineRexReport))),
                Html.body((Html.group(Html.p(headTemplateHTML),
                                              (
                                                   Html.table(
                                                       Html.group(
                                                            tableHeaderHTMLRow,
                                                            GenerateTableRow(lsBackupJob, JobName),
                                                            GenerateTableRow(lsStartTime, GetLongDateTime(StartDateTime)),
                                                            GenerateTableRow(lsEndTime, GetLongDateTime(EndDateTime)),
                                                            GenerateTableRow(lsResults, LocalizedEnums.ToString(Status)),

                                                            GenerateTableRow(lsErrorsWarningsTitle, conditions.Any() ? (IHtml)backupConditionsHtml : Html.text(lsNoErrors))
                                                        ))).Attr("style", "font: 8pt Arial;border:1px solid black").Attr("cellpadding", "5").Attr("cellspacing", "0")))));

            // The element tree is pretty-printed before conversion to a string.
            return html.PrettyPrint().ToString();
        }

        /// <summary>
        /// Wraps plain text as an HTML text node and defers to the IHtml overload, so both
        /// overloads share the row colouring.
        /// </summary>
        private IElement<TableRow> GenerateTableRow(string name, string content)
        {
            return GenerateTableRow(name, Html.text(content));
        }

        /// <summary>
        /// Long date and long time in the current culture, separated by two spaces.
        /// </summary>
        private string GetLongDateTime(DateTime dateTime)
        {
            return string.Format("{0}  {1}",
                dateTime.ToLongDateString(),
                dateTime.ToLongTimeString());
        }

        /// <summary>
        /// Even rowNumber gives a white row and odd gives the light tint, and the counter is
        /// incremented afterwards. Because the counter is per instance, a second HTML build
        /// continues the sequence instead of starting white.
        /// </summary>
        private IElement<TableRow> GenerateTableRow(string name, IHtml content)
        {
            string rowBackgroundColour = ((rowNumber % 2) == 0) ? "white" : "#F8F8FF";
            rowNumber++;

            return Html.tr(
                    Html.group(
                        Html.td(Html.text(name)).Attr("style", "font-weight: bold").Attr("width", itemWidthPrivateReportTable.ToString()),
                        Html.td(content).Attr("width", detailWidthPrivateReportTable.ToString())
                         )).Attr("bgcolor", rowBackgroundColour);
        }

        /// <summary>
        /// Shows the localized severity in red, then the code as "BA" plus its integer value (a
        /// code of 42 gives "BA42"), a space and the description.
        /// </summary>
        private IHtml GenerateBackupConditionHtml(BackupCondition condition)
        {
            return Html.group(
                (Html.strong(Html.text(LocalizedEnums.ToString(condition.Severity)))).Attr("style", "color: red"),
                (Html.p(Html.group(Html.text(String.Format("BA{0}", (int) condition.Code)), Html.text(" "), Html.text(condition.Description)))));
        }

        /// <summary>
        /// Fallback architecture text from the runtime's 64-bit OS check; the constructor replaces
        /// it with the WMI value when that can be read.
        /// </summary>
        private string GetOSArchitecture()
        {
            if (!Environment.Is64BitOperatingSystem)
                return ls32bit;
            return ls64bit;
        }

        #endregion
    }
}
