/*
 * Builds the media-usage section of a backup report for a volume whose earlier backups live in VSS
 * shadow storage. It holds sizes for the current backup, previous backups and the shadow-storage
 * limits, and renders them as plain text or as XML attributes. VSS figures come in through
 * SetOldBackupsUsageFromVSS, which sums the diff areas returned for a path and stores used,
 * maximum and allocated space in fields; capacity, used and free sizes come from the base section.
 * GetVSSStats turns those stored numbers into a shadow-storage maximum and two kinds of free space
 * for LogMediaUsage and WriteSectionAttributes. All sizes must be set before any output method
 * runs, since each reads the current field values.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using WelmeVio.VSSInterop;
using WelmeVio.Replicator;
using WelmeVio.Text;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
    /// <summary>
    /// Information that may appear in the report, html or plaintext
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Report)]
    [SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_useage.jpg")]
    public class LazarusMediaUsageSection : MediaUsageSection, IKnowsDataSize, IKnowsDataTransferred, IKnowsBytesChanged
    {
        #region Localizable Data

        /// <summary>
        /// Format strings for ToPlainText; each takes one argument in {0} and ends with its own
        /// newline, so successive AppendFormat calls produce separate lines.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification((LocalizedSettings.LocalizedSettingVerificationTypes.ContainsSpecificKeys), new string[] { })]
        private static string lsThisBackupSizeFormat = "This backup size on medium: {0}\n";

        [LocalizedSetting]
        [LocalizedSettingVerification((LocalizedSettings.LocalizedSettingVerificationTypes.ContainsSpecificKeys), new string[] { })]
        private static string lsOldBackupSizeFormat = "Old backups size on medium: {0}\n";

        [LocalizedSetting]
        [LocalizedSettingVerification((LocalizedSettings.LocalizedSettingVerificationTypes.ContainsSpecificKeys), new string[] { })]
        private static string lsVolumeSizeFormat = "Size of volumes backed up: {0}\n";

        /// <summary>
        /// The F2 specifier prints the ratio with two decimals, so a ratio of 2 appears as
        /// "2.00:1".
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification((LocalizedSettings.LocalizedSettingVerificationTypes.ContainsSpecificKeys), new string[] { })]
        private static string lsBackupCompressionRatioFormat = "Compression ratio: {0:F2}:1\n";

        /// <summary>
        /// Printed in place of a number when PreviousBackupsSizeOnMedium equals TOO_SMALL_TO_TELL,
        /// in both the text and the XML output.
        /// </summary>
        [LocalizedSetting]
        private static string lsUnder10Meg = "< 10MB";

        /// <summary>
        /// Filled with the number of entries in contents when the XML attributes are written.
        /// </summary>
        [LocalizedSetting]
        private static string lsNumBackupsAvailableMessageFormat = "{0} backups available on this medium.";

        /// <summary>
        /// Filled with the already rounded percentage string from FormatRoundedPercent, not with a
        /// raw double.
        /// </summary>
        [LocalizedSetting]
        private static string lsPercentUsedByPreviousBackupsMessageFormat = "{0}% used by previous backups";

        [LocalizedSetting]
        private static string lsMissingKB2871085Desc = "To protect your backup history, it is recommended you install Microsoft's hotfix KB2871085.";

        [LocalizedSetting]
        private static string lsShortName_Contents = "Backups (Restore Points)";

        [LocalizedSetting]
        private static string lsUsageStatsHeading = "Data usage for ";

        [LocalizedSetting]
        private static string lsUsageStatsThisBackup = "This Backup";

        [LocalizedSetting]
        private static string lsUsageStatsPrevBackup = "DELETE ME NOW! URK!";

        [LocalizedSetting]
        private static string lsUsageStatsOtherData = "Other Data";

        [LocalizedSetting]
        private static string lsUsageStatsFreeSpace = "Total Space Free";

        [LocalizedSetting]
        private static string lsUsageStatsTotalUsed = "Total Space Used";

        [LocalizedSetting]
        private static string lsUsageStatsUnknown = "Unknown";

        [LocalizedSetting]
        private static string lsCapacityWarningElement1 = "Warning: you have exceeded ";

        [LocalizedSetting]
        private static string lsCapacityWarningElement2 = "% of the total capacity of your backup destination.";

        [LocalizedSetting]
        private static string lsFailureWarning = "PrineRex was unable to determine the overall capacity of your backup destination.";

        [LocalizedSetting]
        private static string lsUsageStatsTotalCapacity = "Total Capacity";

        [LocalizedSetting]
        private static string lsUsageStatsVSSShadowStorage = "Total Shadow Storage for Previous Backups";

        [LocalizedSetting]
        private static string lsUsageStatsUsableVSSShadowStorage = "Total configured";

        [LocalizedSetting]
        private static string lsBackupLocation = "Backups residing on ";

        [LocalizedSetting]
        private static string lsUsageStatsFreeSpaceHist = "Free Shadow Storage for Previous Backups";

        [LocalizedSetting]
        private static string lsUsageStatsFreeSpaceNotHist = "Free space";

        [LocalizedSetting]
        private static string lsUsageStatsFreeSpaceEither = "Free Shadow Storage for Previous Backups and Full Backup growth";

        [LocalizedSetting]
        private static string lsUsableShadowStorage = "Usable Shadow Storage";

        [LocalizedSetting]
        private static string lsOldBackupsExplanation = @"Previous Backups are stored as VSS snapshots, which use up hidden diskspace allocated as VSS Shadow Storage. Only a certain percentage of the volume is allocated to Shadow Storage, which limits the number of Previous Backups. The latest full backup visible on the disk can extend to use up all free diskspace, even unused Shadow Storage.";

        [LocalizedSetting]
        private static string lsUsageStatsLegend = "LEGEND";

        [LocalizedSetting]
        private static string lsUsageStatsDataAmount = "Data Amount";

        [LocalizedSetting]
        private static string lsBackupsNewestBackup = "Newest backup";

        [LocalizedSetting]
        private static string lsBackupsOldestBackup = "Oldest backup";

        [LocalizedSetting]
        private static string lsShowHideAll = "Show/hide all";

        [LocalizedSetting]
        private static string lsShowHideDetails = "Show/hide details";

        #endregion

        /// <summary>
        /// Sentinel size: a previous-backups size of exactly this value is shown with the
        /// lsUnder10Meg label instead of a byte count.
        /// </summary>
        public const ulong TOO_SMALL_TO_TELL = 1UL;

        /// <summary>
        /// Records usage that referred to data on backup. Obselete in REALVSS, whence new members were added.
        /// </summary>
        [Setting]
        protected ulong thisBackupSizeOnMedium = UNKNOWN;

        /// <summary>
        /// Used VSS diff space, summed over all diff areas by GetVSSStorageSpace; it is only logged
        /// here, while the report shows the allocated figure.
        /// </summary>
        [Setting]
        protected ulong oldBackupsSizeOnMedium = 0;

        /// <summary>
        /// Maximum VSS diff space, clamped to Capacity when read through the path-based
        /// GetVSSStorageSpace; nonzero turns on the shadow-storage bars in the XML attributes.
        /// </summary>
        [Setting]
        protected ulong maxOldBackupsSizeOnMedium = 0;

        /// <summary>
        /// Allocated VSS diff space; PreviousBackupsSizeOnMedium returns this value, so it drives
        /// every previous-backups figure in the output.
        /// </summary>
        [Setting]
        protected ulong allocatedOldBackupsSizeOnMedium = 0;


        /// <summary>
        /// Records the size of data being backed up, sometimes measured in-line while data is read from
        /// source and written to destination. Sometimes simulated with a full read pass first.
        /// Sometimes recorded in advance using file system catalogs.
        /// Obselete in REALVSS, whence new members were added.
        /// </summary>
        [Setting]
        protected ulong thisBackupDataSize = UNKNOWN;

        /// <summary>
        /// Filled by the parameterless constructor from the environment; the serialization
        /// constructor leaves it to the base.
        /// </summary>
        [Setting]
        protected string currentMachineName;

        /// <summary>
        /// When true, the compression ratio line is printed, AverageCompressionRatio divides data
        /// size by size on medium, and BackupsDataSize reports the source data size.
        /// </summary>
        [Setting]
        protected bool hasCompression = false;

        /// <summary>
        /// Backing field for UseAllAvailableSpaceActive, which lets WriteSectionAttributes fold a
        /// small amount of plain free space into the free shadow-storage figure.
        /// </summary>
        [Setting]
        protected bool useAllAvailableSpaceActive;

        #region Control whether displayed elements are shown as bars (if yes, show) or numbers (neither)
        /// <summary>
        /// Control whether displayed elements are TRULY shown as bars (if yes, show) or as NUMBERS (no)
        /// </summary>
        [Setting]
        protected bool showOtherDataSize = true;

        /// <summary>
        /// Both display flags default to true and are written to the XML as "1" or "0".
        /// </summary>
        [Setting]
        protected bool showFreeSpaceSize = true;
        #endregion

        public LazarusMediaUsageSection()
        {
            // Records the name of the machine that creates the section.
            currentMachineName = System.Environment.MachineName;
        }

        /// <summary>
        /// Serialization constructor; it only forwards to the base and does not read the machine
        /// name.
        /// </summary>
        public LazarusMediaUsageSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        static LazarusMediaUsageSection()
        {
            // A static constructor runs once, before the first instance is created or any static
            // member is used, so this Load call comes before any localized string is formatted.
            LocalizedSettings.Load(typeof(LazarusMediaUsageSection));
        }

        public bool UseAllAvailableSpaceActive
        {
            get { return this.useAllAvailableSpaceActive; }
            set { this.useAllAvailableSpaceActive = value; }
        }

        #region Add some REALVSS specific stuff
        /// <summary>
        /// A BackupReport section can store various data about media usage as well.
        /// It can be instructed to show how much of the total medium capacity is used
        /// for previous backups. (In REAL VSS, previous backups do not occupy regular
        /// diskspace.)
        /// </summary>
        public void SetOldBackupsUsageFromVSS(string forPath)
        {
            // The out arguments below are the fields themselves, so results are written straight
            // into this section.
            try
            {
                // Capacity is passed so the maximum shadow storage can be capped at the volume
                // size. If the query throws after the inner method has zeroed the outputs, the
                // fields can be left zeroed or partly summed; if creating the management object
                // throws, they keep their previous values.
                GetVSSStorageSpace(forPath, this.Capacity,
                    out this.oldBackupsSizeOnMedium, out this.maxOldBackupsSizeOnMedium, out this.allocatedOldBackupsSizeOnMedium);
            }
            catch (Exception)
            {
                // Not VSS, probably a network location, we don't care
            }
        }
        /// <summary>
        /// A BackupReport section can store various data about media usage as well.
        /// It can be instructed to show how much of the total medium capacity is used
        /// for previous backups. (In REAL VSS, previous backups do not occupy regular
        /// diskspace.)
        /// </summary>
        public static void GetVSSStorageSpace(string forPath, ulong capacity, out ulong usedDiffSpace, out ulong maxDiffSpace, out ulong allocatedDiffSpace)
        {
            // The using block disposes the snapshot management object even when the query throws.
            using (IVssSnapshotMgmt snapshotMgmt = VssFactory.SnapshotMgmt.Create())
            {
                // Whether a diff area lives on another volume is not needed by this overload, so
                // it is discarded.
                bool dud;
                GetVSSStorageSpace(snapshotMgmt, forPath, out usedDiffSpace, out maxDiffSpace, out allocatedDiffSpace, out dud);

                // Hmm, this can happen on some machines
                if (maxDiffSpace > capacity)
                {
                    // Clamp: diff areas reporting a combined maximum of 120 GB on a 100 GB volume
                    // end up as 100 GB.
                    maxDiffSpace = capacity;
                }
            }
        }

        /// <summary>
        /// A BackupReport section can store various data about media usage as well.
        /// It can be instructed to show how much of the total medium capacity is used
        /// for previous backups. (In REAL VSS, previous backups do not occupy regular
        /// diskspace.)
        /// </summary>
        public static void GetVSSStorageSpace(IVssSnapshotMgmt snapshotMgmt, string forPath, out ulong usedDiffSpace, out ulong maxDiffSpace, out ulong allocatedDiffSpace, out bool hasDiffAreaOnAnotherVolume)
        {
            // Outputs start at zero so an empty diff-area list yields zeros and false.
            usedDiffSpace = 0;
            maxDiffSpace = 0;
            allocatedDiffSpace = 0;
            hasDiffAreaOnAnotherVolume = false;
            var diffAreas = snapshotMgmt.QueryDiffAreasForVolume(forPath);
            foreach (IVssDiffAreaProperties diffArea in diffAreas)
            {
                // One diff area stored on a different volume is enough to set the flag for the
                // whole path.
                if (diffArea.DiffAreaVolumeName != diffArea.VolumeName)
                {
                    hasDiffAreaOnAnotherVolume = true;
                }

                // Each diff area's sizes are cast to ulong and added, so the outputs are totals
                // across every diff area of the volume.
                usedDiffSpace += (ulong)diffArea.UsedDiffSpace;
                maxDiffSpace += (ulong)diffArea.MaximumDiffSpace;
                allocatedDiffSpace += (ulong)diffArea.AllocatedDiffSpace;
            }
        }
        #endregion

        public void LogMediaUsage()
        {
            ulong histMax, freeHist, freeNotHist;
            // Derived figures are computed the same way as for the XML output, so the log matches
            // what the report would show.
            GetVSSStats(out histMax, out freeHist, out freeNotHist);

            // VSS Used is the raw used diff space, while Last Full and the derived values use the
            // stored sizes; VSS Allocated is what the report treats as previous-backup size.
            EventLog.AlternateLog("LazarusMediaUsageSection.LogMediaUsage",
                string.Format("Capacity: {0}, Used: {1}, Free: {2}, Other Data: {3}, Last Full: {4}, VSS Used: {5}, VSS Allocated: {6}, VSS Max: {7}, Actual VSS Max: {8}, Free for history: {9}, Free NOT for history: {10}",
                    Capacity,
                    Used,
                    FreeSizeOnMedium,
                    OtherDataSizeOnMedium,
                    ThisBackupSizeOnMedium,
                    oldBackupsSizeOnMedium,
                    allocatedOldBackupsSizeOnMedium,
                    maxOldBackupsSizeOnMedium,
                    histMax,
                    freeHist,
                    freeNotHist
                    ));
        }

        override public string ToPlainText()
        {
            System.Text.StringBuilder txtB = new System.Text.StringBuilder();
            // The header carries the section status; the remaining lines follow in a fixed order.
            txtB.AppendFormat(TextMajorHeader(lsSectionHeader, Status));

            // With a known capacity, the used percentage is printed only when used size is known
            // and capacity is nonzero; without capacity, only the used byte count is printed.
            if (IsCapacityKnown)
            {
                txtB.AppendFormat(lsCapacityFormat, Capacity);
                if (IsUsedSizeKnown && Capacity != 0)
                {
                    // 100.0 comes first so the arithmetic is done in double and not as integer
                    // division: 25 GB used of 100 GB gives 25.0.
                    txtB.AppendFormat(lsBytesUsedWithPercentFormat, Used, 100.0 * Used / Capacity);
                }
            }
            else if (IsUsedSizeKnown)
            {
                txtB.AppendFormat(lsBytesUsedFormat, Used);
            }
            // The volume size and this backup's size are always printed, even when unknown.
            txtB.AppendFormat(lsVolumeSizeFormat, VolumesBackedUpSize);
            txtB.AppendFormat(lsThisBackupSizeFormat, ThisBackupSizeOnMedium);
            // The previous-backups line is omitted when that size is zero.
            if (PreviousBackupsSizeOnMedium > 0)
            {
                if (PreviousBackupsSizeOnMedium == TOO_SMALL_TO_TELL)
                {
                    txtB.AppendFormat(lsOldBackupSizeFormat, lsUnder10Meg);
                }
                else
                {
                    txtB.AppendFormat(lsOldBackupSizeFormat, PreviousBackupsSizeOnMedium);
                }
            }
            // The zero check keeps the ratio from dividing by zero; 20 GB of data stored in 10 GB
            // prints as 2.00:1.
            if (hasCompression && ThisBackupSizeOnMedium != 0)
            {
                txtB.AppendFormat(lsBackupCompressionRatioFormat, ((double)thisBackupDataSize / (double)ThisBackupSizeOnMedium));
            }

            // Each content entry renders its own text under the contents header; with no entries
            // the header is skipped too.
            if (contents.Count > 0)
            {
                txtB.AppendFormat(lsContentsHeader);
                foreach (Content content in contents)
                {
                    txtB.Append(content.ToPlainText());
                }
            }
            txtB.Append(TextSmallBreak());
            return txtB.ToString();
        }

        protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
        {
            // Base attributes are written first; each size below goes out both as a raw number and
            // as a formatted description.
            base.WriteSectionAttributes(writer, type, isGroup, status);

            writer.WriteAttributeString("thisbackupsizeonmedium", this.ThisBackupSizeOnMedium.ToString());
            writer.WriteAttributeString("thisbackupsizeonmediumdesc", SimpleByteSizeFormatter.FormatSize(this.ThisBackupSizeOnMedium));

            writer.WriteAttributeString("oldbackupssizeonmedium", this.PreviousBackupsSizeOnMedium.ToString());
            if (this.PreviousBackupsSizeOnMedium == TOO_SMALL_TO_TELL)
            {
                writer.WriteAttributeString("oldbackupssizeonmediumdesc", lsUnder10Meg);
            }
            else
            {
                writer.WriteAttributeString("oldbackupssizeonmediumdesc", SimpleByteSizeFormatter.FormatSize(this.PreviousBackupsSizeOnMedium));
            }

            // The percentage and shadow-storage attributes are written only when capacity is known
            // and nonzero, which keeps every division by Capacity below valid.
            if (this.IsCapacityKnown && Capacity != 0)
            {
                // Previous backups are not counted toward the warning: with 85 GB for this backup,
                // no other data and 100 GB capacity, 85% exceeds a threshold of 80 and the
                // attribute carries the threshold.
                double percentUsed = 100.0 * (this.ThisBackupSizeOnMedium + this.OtherDataSizeOnMedium) / this.Capacity;
                if (percentUsed > this.MediaUsageWarningThreshold)
                {
                    writer.WriteAttributeString("capacityusagewarninglevel", string.Format(lsPercentRoundedFormat, this.MediaUsageWarningThreshold));
                }

                double percent = 100.0 * this.ThisBackupSizeOnMedium / this.Capacity;
                // Invariant culture keeps the decimal separator the same whatever the current
                // culture, unlike the rounded variants.
                writer.WriteAttributeString("lastbackuppercent", string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, percent));
                writer.WriteAttributeString("lastbackuppercentrounded", FormatRoundedPercent(percent));

                double oldBackupsPercent = 100.0 * this.PreviousBackupsSizeOnMedium / this.Capacity;
                bool oldBackupsBool = this.PreviousBackupsSizeOnMedium != 0;
                writer.WriteAttributeString("oldbackupsbool", oldBackupsBool ? "1" : "0");
                writer.WriteAttributeString("oldbackupspercent", string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, oldBackupsPercent));
                writer.WriteAttributeString("oldbackupspercentrounded", FormatRoundedPercent(oldBackupsPercent));

                // If there are restore points and we know how much space they take and how much space is allocated for them
                bool oldVsMaxBool = this.MaxOldBackupsSizeOnMedium != 0;
                writer.WriteAttributeString("oldvsmaxbool", oldVsMaxBool ? "1" : "0");

                if (oldVsMaxBool)
                {
                    // The stored maximum is kept as histSetting, while GetVSSStats may shrink its
                    // own histMax to the space the current backup leaves over.
                    ulong histSetting = this.MaxOldBackupsSizeOnMedium;
                    ulong histMax, freeHist, freeNotHist;
                    GetVSSStats(out histMax, out freeHist, out freeNotHist);

                    const ulong HALF_A_GIG = 7516192768;
                    // When folding is on and the free space outside shadow storage is positive but
                    // under the constant, that space is moved into both the free and maximum
                    // shadow-storage figures: 3 GB plain free with 10 GB free and 15 GB maximum
                    // becomes 0, 13 GB and 18 GB.
                    if (UseAllAvailableSpaceActive && freeNotHist > 0 && freeNotHist < HALF_A_GIG)
                    {
                        // Skip the painful bit where there's a tiny green bar
                        ulong new_free_hist = freeNotHist;
                        freeNotHist = 0;
                        freeHist += new_free_hist;   // pretend shadow storage space is being used to the max :)
                        histMax += new_free_hist;
                    }

                    // histMaxVolume uses the stored maximum and histMaxReal the possibly reduced
                    // or enlarged histMax, so the two bars can differ.
                    double histMaxVolume = 100.0 * histSetting / Capacity;     // reserved by user
                    double histMaxReal = 100.0 * histMax / Capacity;

                    double freeHistMaxRealPercentStart = 100.0 * freeHist / Capacity;   // free
                    double freeNotHistPercentStart = 100.0 * freeNotHist / Capacity;   // free

                    // The bar denoting the portion of real max diff area that are used by the user
                    double oldVsMaxPercent = 100.0 * PreviousBackupsSizeOnMedium / histMax;

                    writer.WriteAttributeString("oldvsmaxpercent", string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, oldVsMaxPercent));      // The size of the bar denoting size used from histMax
                    writer.WriteAttributeString("oldvsmaxpercentrounded", FormatRoundedPercent(oldVsMaxPercent));
                    writer.WriteAttributeString("percentusedbypreviousbackupsmessage", string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentUsedByPreviousBackupsMessageFormat, FormatRoundedPercent(oldVsMaxPercent)));

                    writer.WriteAttributeString("histsettingdesc", SimpleByteSizeFormatter.FormatSize(histSetting));
                    writer.WriteAttributeString("histsettingpercent", string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, histMaxVolume));  // Size of the bright green bar
                    writer.WriteAttributeString("histsettingpercentrounded", FormatRoundedPercent(histMaxVolume));

                    writer.WriteAttributeString("histmaxdesc", SimpleByteSizeFormatter.FormatSize(histMax));
                    writer.WriteAttributeString("histmaxpercent", string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, histMaxReal));      // Size of the bright green bar
                    writer.WriteAttributeString("histmaxpercentrounded", FormatRoundedPercent(histMaxReal));

                    writer.WriteAttributeString("freehistdesc", SimpleByteSizeFormatter.FormatSize(freeHist));
                    writer.WriteAttributeString("freehistpercent", string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, freeHistMaxRealPercentStart));      // Size of dark green bar / available shadow storage
                    writer.WriteAttributeString("freehistpercentrounded", FormatRoundedPercent(freeHistMaxRealPercentStart));

                    writer.WriteAttributeString("freenothistdesc", SimpleByteSizeFormatter.FormatSize(freeNotHist));
                    writer.WriteAttributeString("freenothistpercent", string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, freeNotHistPercentStart));      // Size of yellow bar (free space not used by shadow storage, available duringbackup)
                    writer.WriteAttributeString("freenothistpercentrounded", FormatRoundedPercent(freeNotHistPercentStart));
                }
            }

            writer.WriteAttributeString("showotherdatasizebool", this.ShowOtherDataSize ? "1" : "0");
            writer.WriteAttributeString("showfreespacesizebool", this.ShowFreeSpaceSize? "1" : "0");

            // A null contents list counts as zero backups.
            writer.WriteAttributeString("numbackupsavailablemessage", string.Format(lsNumBackupsAvailableMessageFormat, (contents ?? new ArrayList()).Count));
        }

        private void GetVSSStats(out ulong histMax, out ulong freeHist, out ulong freeNotHist)
        {
            // Starts from the stored maximum shadow storage.
            histMax = MaxOldBackupsSizeOnMedium;

            // When this backup plus other data take more than the space left outside the maximum,
            // the maximum is reduced to what they leave. Example: capacity 100 GB, maximum 30 GB,
            // this backup 85 GB, other data 0 gives 85 > 70, so histMax becomes 15 GB.
            if ((ThisBackupSizeOnMedium + this.OtherDataSizeOnMedium) > (Capacity - histMax))
            {
                // There is only so much diskspace available. If this backup grows sufficiently,
                // then diskspace should be used above what is allocated for shadow storage, making
                // hist data in shadow storage free (potentially taken over)
                histMax = Capacity - ThisBackupSizeOnMedium - this.OtherDataSizeOnMedium;
            }
            // Free shadow storage is the effective maximum minus previous backups: with 15 GB and
            // 5 GB in use, 10 GB.
            freeHist = (histMax - PreviousBackupsSizeOnMedium);
            // Free space not reserved for previous backups is the medium's free size minus the
            // free shadow storage.
            freeNotHist = FreeSizeOnMedium - freeHist;
        }

        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            // Each content entry writes its own XML elements and receives this section.
            foreach (Content content in contents)
            {
                content.WriteSectionElements(writer, this);
            }
        }

        #region Overrides
        public override UInt64 BackupsDataSize
        {
            get
            {
                // An unknown size for this backup makes the total unknown too.
                if (this.ThisBackupSizeOnMedium == UNKNOWN)
                    return UNKNOWN;

                // With compression, the source data size is reported, not the on-medium sizes.
                if (this.hasCompression)
                    return this.thisBackupDataSize;

                // Without compression, the total is this backup plus previous backups as stored on
                // the medium.
                return this.ThisBackupSizeOnMedium + this.PreviousBackupsSizeOnMedium;
            }
        }

        public override UInt64 BackupsSizeOnMedium
        {
            get
            {
                return this.ThisBackupSizeOnMedium + this.PreviousBackupsSizeOnMedium;
            }
        }
        #endregion

        /// <summary>
        /// Provides back the compression ratio calculated by the application in cases
        /// where backup data is compressed on media.
        /// </summary>
        public override double AverageCompressionRatio
        {
            get
            {
                // Returns 1.0 without compression or when the on-medium size is zero; 30 GB of
                // data in 10 GB gives 3.0.
                return hasCompression ?
                    ((thisBackupSizeOnMedium == 0) ?
                        1.0 :
                        (((double)thisBackupDataSize) / ((double)thisBackupSizeOnMedium)))
                    : 1.0;
            }
        }

        /// <summary>
        /// Space used on the medium by data other than this backup and previous backups.
        /// </summary>
        public override ulong OtherDataSizeOnMedium
        {
            get
            {
                // Whatever is used beyond this backup and previous backups counts as other data:
                // 30 GB used, 15 GB this backup and 5 GB previous leave 10 GB.
                return this.Used - this.ThisBackupSizeOnMedium - this.PreviousBackupsSizeOnMedium;
            }
        }

        #region IKnowsBackupStatistics implementation

        /// <summary>
        /// Set to true if the client did their own compression.
        /// </summary>
        public bool HasCompression
        {
            get { return this.hasCompression; }
            set { this.hasCompression = value; }
        }

        /// <summary>
        /// Set to the size of the backup files on backup medium
        /// </summary>
        public UInt64 ThisBackupSizeOnMedium
        {
            get { return this.thisBackupSizeOnMedium; }
            set { this.thisBackupSizeOnMedium = value; }
        }

        /// <summary>
        /// Set to the number of bytes on target volumes/folders to backup (total, not changed)
        /// </summary>
        public UInt64 VolumesBackedUpSize
        {
            // Shares its field with thisBackupDataSize, which also feeds DataSize and the
            // compression ratio.
            get { return this.thisBackupDataSize; }
            set { this.thisBackupDataSize = value; }
        }

        /// <summary>
        /// Set to the size of the previous backups on the backup medium
        /// </summary>
        public UInt64 OldBackupsSizeOnMedium
        {
            get { return this.oldBackupsSizeOnMedium; }
        }

        /// <summary>
        /// No setter exists; SetOldBackupsUsageFromVSS or the test builder fill this value.
        /// </summary>
        public UInt64 MaxOldBackupsSizeOnMedium
        {
            get { return this.maxOldBackupsSizeOnMedium; }
        }

        public UInt64 AllocatedOldBackupsSizeOnMedium
        {
            get { return this.allocatedOldBackupsSizeOnMedium; }
        }

        public UInt64 PreviousBackupsSizeOnMedium
        {
            get
            {
                // The allocated diff space, not the used diff space, is what the rest of the
                // section treats as the previous-backups size.
                return AllocatedOldBackupsSizeOnMedium;
            }
        }

        /// <summary>
        /// Control whether displayed elements are TRULY shown as bars (if yes, show) or as NUMBERS (no)
        /// </summary>
        public bool ShowOtherDataSize
        {
            get { return this.showOtherDataSize; }
            set { this.showOtherDataSize = value; }
        }

        /// <summary>
        /// Control whether displayed elements are TRULY shown as bars (if yes, show) or as NUMBERS (no)
        /// </summary>
        public bool ShowFreeSpaceSize
        {
            get { return this.showFreeSpaceSize; }
            set { this.showFreeSpaceSize = value; }
        }
        #endregion

        public long DataSize
        {
            get
            {
                // Signed view of the volume size for IKnowsDataSize.
                return (long)this.VolumesBackedUpSize;
            }
        }

        [Setting]
        private long bytesTransferred = 0;
        public long DataTransferred
        {
            get
            {
                // A value of zero or less falls back to this backup's size on medium, so before
                // SetBackupStatistics runs the on-medium size is reported.
                return (bytesTransferred <= 0) ? ((long)(this.ThisBackupSizeOnMedium)) : bytesTransferred;
            }
        }

        [Setting]
        private long bytesChanged = 0;
        public long BytesChanged
        {
            get
            {
                // Same fallback as DataTransferred: a non-positive count reports this backup's
                // size on medium.
                return (bytesChanged <= 0) ? ((long)(this.ThisBackupSizeOnMedium)) : bytesChanged;
            }
        }

        /// <summary>
        /// Parameters share the field names, so this. is needed to assign the fields; the order is
        /// changed bytes first, then transferred.
        /// </summary>
        public void SetBackupStatistics(long bytesChanged, long bytesTransferred)
        {
            this.bytesChanged = bytesChanged;
            this.bytesTransferred = bytesTransferred;
        }

        public override long ThisBackupSpaceOnMedium
        {
            get
            {
                // Signed view of ThisBackupSizeOnMedium for the base property.
                return (long)ThisBackupSizeOnMedium;
            }
        }

        #region Test Data
        /// <summary>
        /// Builds a set of test sections that share the same overall capacity.
        /// </summary>
        public static List<LazarusMediaUsageSection> GetTestSections()
        {
            // Sixteen sections on a 100 GB capacity: the first eight cap shadow storage at 30 GB,
            // the second eight at the full capacity, with used space rising from 10 GB to all of
            // it.
            List<LazarusMediaUsageSection> testSections = new List<LazarusMediaUsageSection>();
            // 1024 * 1024 * 1024 fits in an int before being stored as a ulong; SIZE is then 100
            // GB and ONE_TENTH 10 GB.
            const UInt64 GIG = 1024 * 1024 * 1024;
            const UInt64 SIZE = 100 * GIG;
            const UInt64 ONE_TENTH = SIZE / 10;

            testSections.Add(GetTestSection("ONE", SIZE, ONE_TENTH, ONE_TENTH, 0, 3 * ONE_TENTH, new string[] { "first" }));
            testSections.Add(GetTestSection("ONE+OTHER", SIZE, 2 * ONE_TENTH, ONE_TENTH, 0, 3 * ONE_TENTH, new string[] { "first" }));
            testSections.Add(GetTestSection("TWO", SIZE, 2 * ONE_TENTH, (3 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 3 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("TWO+OTHER", SIZE, 3 * ONE_TENTH, (3 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 3 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("WARN", SIZE, 9 * ONE_TENTH, (9 * ONE_TENTH) - (1 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 3 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("WARN+OTHER", SIZE, 9 * ONE_TENTH, (3 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 3 * ONE_TENTH, new string[] { "first", "second" }));
            // FULL case: used 100 GB, this backup 95 GB, 5 GB used diff space; GetVSSStats cuts
            // the 30 GB maximum to 5 GB, leaving no free shadow storage.
            testSections.Add(GetTestSection("FULL", SIZE, 10 * ONE_TENTH, SIZE - (1 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 3 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("FULL+OTHER", SIZE, 10 * ONE_TENTH, (3 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 3 * ONE_TENTH, new string[] { "first", "second" }));

            testSections.Add(GetTestSection("ONE 100", SIZE, ONE_TENTH, ONE_TENTH, 0, 10 * ONE_TENTH, new string[] { "first" }));
            testSections.Add(GetTestSection("ONE+OTHER 100", SIZE, 2 * ONE_TENTH, ONE_TENTH, 0, 10 * ONE_TENTH, new string[] { "first" }));
            testSections.Add(GetTestSection("TWO 100", SIZE, 2 * ONE_TENTH, (3 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 10 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("TWO+OTHER 100", SIZE, 3 * ONE_TENTH, (3 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 10 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("WARN 100", SIZE, 9 * ONE_TENTH, (9 * ONE_TENTH) - (1 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 10 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("WARN+OTHER 100", SIZE, 9 * ONE_TENTH, (3 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 10 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("FULL 100", SIZE, 10 * ONE_TENTH, SIZE - (1 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 10 * ONE_TENTH, new string[] { "first", "second" }));
            testSections.Add(GetTestSection("FULL+OTHER 100", SIZE, 10 * ONE_TENTH, (3 * ONE_TENTH) / 2, (1 * ONE_TENTH) / 2, 10 * ONE_TENTH, new string[] { "first", "second" }));

            return testSections;
        }

        /// <summary>
        /// One can make a quick test object instance by calling this method
        /// repeatedly, giving each section a new unique header and the same
        /// overall capacity.
        /// </summary>
        public static LazarusMediaUsageSection GetTestSection(string header, ulong capacity, ulong used, ulong thisBackupSizeOnMedium, ulong usedDiffSpace, ulong maximumDiffSpace, string[] versions)
        {
            LazarusMediaUsageSection response = new LazarusMediaUsageSection();

            // A threshold of 80 makes the WARN and FULL cases exceed it, since this backup plus
            // other data pass 80% of capacity.
            response.MediaUsageWarningThreshold = 80;
            response.Header = string.IsNullOrEmpty(header) ? "TEST SECTION" : header;
            response.Capacity = capacity;
            response.Used = used;
            response.HasCompression = false;
            response.ThisBackupSizeOnMedium = thisBackupSizeOnMedium;
            // Volume size equals on-medium size and compression is off, so no ratio line appears
            // and BackupsDataSize is the plain sum.
            response.VolumesBackedUpSize = thisBackupSizeOnMedium;
            // The VSS fields have no setters, so they are assigned directly; used and allocated
            // diff space get the same value.
            response.oldBackupsSizeOnMedium = usedDiffSpace;  // detailed
            response.maxOldBackupsSizeOnMedium = maximumDiffSpace;
            response.allocatedOldBackupsSizeOnMedium = usedDiffSpace;

            // A null versions array adds no content entries.
            foreach (string v in (versions ?? new string[0]))
            {
                response.AddContent(v);
            }

            response.Status = BackupReportStatus.Success;

            return response;
        }
        #endregion
    }
}
