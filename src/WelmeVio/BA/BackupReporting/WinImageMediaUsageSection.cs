/*
 * Builds the media-usage part of a backup report for image backups and renders it as plain text or
 * as XML attributes and elements. It holds this backup's on-medium and source sizes, plus
 * shadow-copy (VSS) storage figures. Those figures are summed from the diff areas a volume keeps
 * on itself, or set by hand, and every "previous backups" value reads the allocated amount. Other
 * data, the capped history maximum and the free-space split are recomputed from Capacity, Used and
 * FreeSizeOnMedium on each call, so those base values must be set before rendering or logging.
 * Transfer and change counters fall back to the on-medium size when unset, and static factories
 * build sample sections with fixed sizes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using WelmeVio.VSSInterop;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable]
    [ClassSetting(ClassSectionType.LocationsInBackup)]
    [SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_useage.jpg")]
    public class WinImageMediaUsageSection : MediaUsageSection, IKnowsDataSize, IKnowsDataTransferred, IKnowsBytesChanged
    {
        /// <summary>
        /// Sentinel for the previous-backups size: when PreviousBackupsSizeOnMedium is exactly 1,
        /// the plain-text and XML output print lsUnder10Meg instead of a number, so storing 1 means
        /// "present but too small to show".
        /// </summary>
        public const ulong TOO_SMALL_TO_TELL = 1UL;

        #region Constructors
        /// <summary>
        /// The deserialization constructor below does not set the machine name itself; only this
        /// parameterless constructor reads it from the environment.
        /// </summary>
        public WinImageMediaUsageSection ()
        {
            currentMachineName = Environment.MachineName;
        }

        public WinImageMediaUsageSection (SerializationInfo info, StreamingContext context)
            : base (info, context)
        {
        }

        #endregion

        #region Globalization

        /// <summary>
        /// Each of these four formats takes one argument and ends in a newline, so ToPlainText
        /// appends them in sequence as separate report lines; the compression format prints two
        /// decimals, e.g. a ratio of 4 prints "4.00:1".
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1, "This backup size on medium: {0}\n")]
        static string lsThisBackupSizeFormat = "This backup size on medium: {0}\n";

        [LocalizedSetting]
        [LocalizedSettingVerification(1, "Old backups size on medium: {0}\n")]
        static string lsOldBackupSizeFormat = "Old backups size on medium: {0}\n";

        [LocalizedSetting]
        [LocalizedSettingVerification(1, "Size of volumes backed up: {0}\n")]
        static string lsVolumeSizeFormat = "Size of volumes backed up: {0}\n";

        [LocalizedSetting]
        [LocalizedSettingVerification(1, "Compression ratio: {0:F2}:1\n")]
        static string lsBackupCompressionRatioFormat = "Compression ratio: {0:F2}:1\n";

        /// <summary>
        /// Printed in place of the previous-backups size when that size equals TOO_SMALL_TO_TELL.
        /// </summary>
        [LocalizedSetting]
        static string lsUnder10Meg = "< 10MB";

        /// <summary>
        /// Filled with the number of content entries when the XML attributes are written.
        /// </summary>
        [LocalizedSetting]
        static string lsNumBackupsAvailableMessageFormat = "{0} backups available on this medium.";

        /// <summary>
        /// Filled with the rounded share of the history maximum already taken by previous backups.
        /// </summary>
        [LocalizedSetting]
        static string lsPercentUsedByPreviousBackupsMessageFormat = "{0}% used by previous backups";

        [LocalizedSetting]
        static string lsMissingKB2871085Desc = "To protect your backup history, it is recommended you install Microsoft's hotfix KB2871085.";

        [LocalizedSetting]
        static string lsShortName_Contents = "Backups (Restore Points)";

        [LocalizedSetting]
        static string lsUsageStatsHeading = "Data usage for ";

        [LocalizedSetting]
        static string lsUsageStatsThisBackup = "This Backup";

        [LocalizedSetting]
        static string lsUsageStatsPrevBackup = "Previous Backups";

        [LocalizedSetting]
        static string lsUsageStatsOtherData = "Other Data";

        [LocalizedSetting]
        static string lsUsageStatsFreeSpace = "Total Space Free";

        [LocalizedSetting]
        static string lsUsageStatsTotalUsed = "Total Space Used";

        [LocalizedSetting]
        static string lsUsageStatsUnknown = "Unknown";

        [LocalizedSetting]
        static string lsCapacityWarningElement1 = "Warning: you have exceeded ";

        [LocalizedSetting]
        static string lsCapacityWarningElement2 = "% of the total capacity of your backup destination.";

        [LocalizedSetting]
        static string lsFailureWarning = "PrineRex was unable to determine the overall capacity of your backup destination.";

        [LocalizedSetting]
        static string lsUsageStatsTotalCapacity = "Total Capacity";

        [LocalizedSetting]
        static string lsUsageStatsVSSShadowStorage = "Total Shadow Storage for Previous Backups";

        [LocalizedSetting]
        static string lsUsageStatsUsableVSSShadowStorage = "Total configured";

        [LocalizedSetting]
        static string lsBackupLocation = "Backups residing on ";

        [LocalizedSetting]
        static string lsUsageStatsFreeSpaceHist = "Free Shadow Storage for Previous Backups";

        [LocalizedSetting]
        static string lsUsageStatsFreeSpaceNotHist = "Free space";

        [LocalizedSetting]
        static string lsUsageStatsFreeSpaceEither = "Free Shadow Storage for Previous Backups and Full Backup growth";

        [LocalizedSetting]
        static string lsUsableShadowStorage = "Usable Shadow Storage";

        [LocalizedSetting]
        static string lsOldBackupsExplanation = "";

        [LocalizedSetting]
        static string lsUsageStatsLegend = "LEGEND";

        [LocalizedSetting]
        static string lsUsageStatsDataAmount = "Data Amount";

        [LocalizedSetting]
        static string lsBackupsNewestBackup = "Newest backup";

        [LocalizedSetting]
        static string lsBackupsOldestBackup = "Oldest backup";

        [LocalizedSetting]
        static string lsShowHideAll = "Show/hide all";

        [LocalizedSetting]
        static string lsShowHideDetails = "Show/hide details";

        /// <summary>
        /// Static Constructor:<br/>
        /// This is necessary because you can't inherit LocalizedSettings. Calling it once per type is required.
        /// </summary>
        static WinImageMediaUsageSection ()
        {
            LocalizedSettings.Load (typeof (WinImageMediaUsageSection));
        }

        #endregion

        #region Members
        /// <summary>
        /// Starts as the base UNKNOWN sentinel, which BackupsDataSize checks so that the total is
        /// reported as unknown too.
        /// </summary>
        [Setting]
        protected ulong thisBackupSizeOnMedium = UNKNOWN;
        /// <summary>
        /// Uncompressed source size; read through VolumesBackedUpSize and used as the numerator of
        /// the compression ratio.
        /// </summary>
        [Setting]
        protected ulong thisBackupDataSize = UNKNOWN;

        /// <summary>
        /// Shadow storage used on the destination volume, as summed by GetVSSStorageSpace; it is
        /// only logged, while the report shows the allocated figure.
        /// </summary>
        [Setting]
        protected ulong oldBackupsSizeOnMedium;

        /// <summary>
        /// Configured shadow storage maximum, clamped to Capacity when read from VSS; zero
        /// suppresses the whole history-limit group of XML attributes.
        /// </summary>
        [Setting]
        protected ulong maxOldBackupsSizeOnMedium;

        /// <summary>
        /// Allocated shadow storage; every "previous backups" figure in the class reads this value,
        /// and SetOldBackupsUsageManually overwrites only this one.
        /// </summary>
        [Setting]
        protected ulong allocatedOldBackupsSizeOnMedium;

        [Setting()]
        protected string currentMachineName;

        /// <summary>
        /// When true, BackupsDataSize returns this backup's uncompressed size alone and a real
        /// ratio is computed; when false, the ratio is 1.0 and totals are on-medium sums.
        /// </summary>
        [Setting]
        protected bool hasCompression;

        /// <summary>
        /// Emitted to the XML as "1"/"0" flags; ToPlainText does not consult either flag.
        /// </summary>
        [Setting]
        protected bool showOtherDataSize = true;
        [Setting]
        protected bool showFreeSpaceSize = true;

        /// <summary>
        /// When set, WriteSectionAttributes folds a small amount of non-history free space into the
        /// history figures.
        /// </summary>
        [Setting]
        protected bool useAllAvailableSpaceActive;

        #endregion

        #region Properties
        public bool UseAllAvailableSpaceActive
        {
            get { return this.useAllAvailableSpaceActive; }
            set { this.useAllAvailableSpaceActive = value; }
        }



        /// <summary>
        /// Example: 40 GB on medium and 10 GB previous without compression gives 50 GB; with
        /// compression and 160 GB of source data it gives 160 GB, ignoring previous backups.
        /// </summary>
        public override ulong BackupsDataSize
        {
            get
            {
                if (this.ThisBackupSizeOnMedium == UNKNOWN)
                {
                    return UNKNOWN;
                }
                else if (this.hasCompression)
                {
                    return this.thisBackupDataSize;
                }
                else
                {
                    return this.ThisBackupSizeOnMedium + this.PreviousBackupsSizeOnMedium;
                }
            }
        }
        /// <summary>
        /// Sum of this backup and the allocated shadow storage; unlike BackupsDataSize it does not
        /// check for UNKNOWN.
        /// </summary>
        public override ulong BackupsSizeOnMedium
        {
            get
            {
                return this.ThisBackupSizeOnMedium + this.PreviousBackupsSizeOnMedium;
            }
        }

        /// <summary>
        /// Source bytes per byte stored: 200 GB of data stored in 50 GB gives 4.0. A zero on-medium
        /// size yields 1.0 instead of dividing by zero.
        /// </summary>
        public override double AverageCompressionRatio
        {
            get
            {
                if (!this.hasCompression || this.thisBackupSizeOnMedium == 0)
                {
                    return 1.0;
                }
                else
                {
                    return (double) this.thisBackupDataSize / (double) this.thisBackupSizeOnMedium;
                }
            }
        }

        /// <summary>
        /// The part of Used that is neither this backup nor previous backups, e.g. Used 80 GB, this
        /// 30 and previous 10 give 40 GB. The subtraction is unsigned, so it requires Used to be at
        /// least the sum of the other two.
        /// </summary>
        public override ulong OtherDataSizeOnMedium
        {
            get
            {
                return this.Used - this.ThisBackupSizeOnMedium - this.PreviousBackupsSizeOnMedium;
            }
        }

        public bool HasCompression
        {
            get
            {
                return this.hasCompression;
            }
            set
            {
                this.hasCompression = value;
            }
        }

        /// <summary>
        /// Size of the files on the disk(compressed) for the volumes backed up.
        ///
        /// Zero if this section is not applicable.
        /// </summary>
        public ulong ThisBackupSizeOnMedium
        {
            get
            {
                return this.thisBackupSizeOnMedium;
            }
            set
            {
                this.thisBackupSizeOnMedium = value;
            }
        }

        /// <summary>
        /// Size in bytes of the source(uncompressed) volumes backed up.
        /// Zero if this section is not applicable or the size cannot be determined.
        /// Zero if this volume does not require compression (typically incr/diff archives).
        ///
        /// If the volume size could not be determined, attach a user log item.
        /// </summary>
        public ulong VolumesBackedUpSize
        {
            get
            {
                return this.thisBackupDataSize;
            }
            set
            {
                this.thisBackupDataSize = value;
            }
        }

        public ulong OldBackupsSizeOnMedium
        {
            get
            {
                return this.oldBackupsSizeOnMedium;
            }
        }

        public ulong MaxOldBackupsSizeOnMedium
        {
            get
            {
                return this.maxOldBackupsSizeOnMedium;
            }
        }

        public ulong AllocatedOldBackupsSizeOnMedium
        {
            get
            {
                return this.allocatedOldBackupsSizeOnMedium;
            }
        }

        /// <summary>
        /// Reports the allocated shadow storage rather than the used figure, so the report's
        /// previous-backups numbers reflect space VSS has reserved.
        /// </summary>
        public ulong PreviousBackupsSizeOnMedium
        {
            get
            {
                return this.AllocatedOldBackupsSizeOnMedium;
            }
        }


        public bool ShowOtherDataSize
        {
            get
            {
                return this.showOtherDataSize;
            }
            set
            {
                this.showOtherDataSize = value;
            }
        }

        public bool ShowFreeSpaceSize
        {
            get
            {
                return this.showFreeSpaceSize;
            }
            set
            {
                this.showFreeSpaceSize = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Fills the three shadow storage fields for the volume holding forPath and clamps the
        /// maximum to Capacity, so Capacity should be set first. Any exception is discarded, and
        /// the fields keep whatever values were written before the failure.
        /// </summary>
        public void SetOldBackupsUsageFromVSS (string forPath)
        {
            try
            {
                GetVSSStorageSpace (forPath, this.Capacity, out this.oldBackupsSizeOnMedium, out this.maxOldBackupsSizeOnMedium, out this.allocatedOldBackupsSizeOnMedium);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets only the allocated figure, which drives the report; used and maximum keep their
        /// values, so a zero maximum still leaves out the history attributes.
        /// </summary>
        public void SetOldBackupsUsageManually (ulong oldBackupsSize)
        {
            this.allocatedOldBackupsSizeOnMedium = oldBackupsSize;

        }

        /// <summary>
        /// Gets the shadow storage space used, maximum and allocated for a volume, limited to the given capacity.
        /// </summary>
        /// <param name="forPath">use a normal length place on the volume, not the symbolic link
        /// (because of the slashes in the middle)</param>
        public static void GetVSSStorageSpace (string forPath, ulong capacity, out ulong usedDiffSpace, out ulong maxDiffSpace, out ulong allocatedDiffSpace)
        {
            bool foundDiffAreaOnAnotherVolume;
            // The management object is disposed when this block exits, including when the query
            // throws.
            using (IVssSnapshotMgmt api = VssFactory.SnapshotMgmt.Create ())
            {
                GetVSSStorageSpace (api, forPath, out usedDiffSpace, out maxDiffSpace, out allocatedDiffSpace, out foundDiffAreaOnAnotherVolume);
                // encountered a fat backup destination drive, and found this showing up as the max (4.2 GB).
                // either way it's nonsensical if it is > capacity.
                if (maxDiffSpace > capacity)
                {
                    maxDiffSpace = capacity;
                }
            }
        }

        /// <summary>
        /// Resets all outputs to zero, then sums used, maximum and allocated space over the diff
        /// areas stored on the queried volume itself. Areas stored elsewhere add nothing and only
        /// set hasDiffAreaOnAnotherVolume; an empty query result leaves every output at zero.
        /// </summary>
        public static void GetVSSStorageSpace (IVssSnapshotMgmt snapshotMgmt, string forPath,
                out ulong usedDiffSpace, out ulong maxDiffSpace, out ulong allocatedDiffSpace, out bool hasDiffAreaOnAnotherVolume)
        {
            usedDiffSpace = 0;
            maxDiffSpace = 0;
            allocatedDiffSpace = 0;
            hasDiffAreaOnAnotherVolume = false;
            foreach (IVssDiffAreaProperties area in snapshotMgmt.QueryDiffAreasForVolume (forPath))
            {
                // Matching names select areas whose shadow storage lives on the same volume as the
                // snapshots: one local area with 5 GB used plus one area on another disk reports 5
                // GB and true.
                if (area.DiffAreaVolumeName == area.VolumeName)
                {
                    usedDiffSpace += (ulong) area.UsedDiffSpace;
                    maxDiffSpace += (ulong) area.MaximumDiffSpace;
                    allocatedDiffSpace += (ulong) area.AllocatedDiffSpace;
                }
                else
                {
                    hasDiffAreaOnAnotherVolume = true;
                }
            }
        }

        /// <summary>
        /// Writes one diagnostic line holding capacity, usage, the raw VSS figures and the derived
        /// history maximum and free splits from GetVSSStats, all as raw byte counts.
        /// </summary>
        public void LogMediaUsage ()
        {
            GetVSSStats (
                    out ulong histMax,
                    out ulong freeHist,
                    out ulong freeNotHist
            );

            EventLog.AlternateLog ("WinImageMediaUsageSection.LogMediaUsage",
                string.Format (
                    "Capacity: {0}, Used: {1}, Free: {2}, Other Data: {3}, Last Full: {4}, VSS Used: {5}, VSS Allocated: {6}, VSS Max: {7}, Actual VSS Max: {8}, Free for history: {9}, Free NOT for history: {10}",
                    Capacity,
                    Used,
                    FreeSizeOnMedium,
                    OtherDataSizeOnMedium,
                    ThisBackupSizeOnMedium,
                    this.oldBackupsSizeOnMedium,
                    this.allocatedOldBackupsSizeOnMedium,
                    this.maxOldBackupsSizeOnMedium,
                    histMax, freeHist, freeNotHist
                ));
        }

        /// <summary>
        /// Output order is header, capacity and usage lines, the size lines, the compression ratio,
        /// then each content entry's own text, ending with a small break.
        /// </summary>
        public override string ToPlainText ()
        {
            StringBuilder stringBuilder = new StringBuilder ();

            stringBuilder.AppendFormat (TextMajorHeader (lsSectionHeader, Status));
            if (IsCapacityKnown)
            {
                stringBuilder.AppendFormat (lsCapacityFormat, Capacity);
                // The percentage needs a nonzero capacity: Used 30 GB of 100 GB passes 30.0. With
                // capacity unknown, only the used line appears, with no percentage.
                if (IsUsedSizeKnown && Capacity != 0U)
                {
                    stringBuilder.AppendFormat (lsBytesUsedWithPercentFormat, Used, 100.0 * Used / Capacity);
                }
            }
            else if (IsUsedSizeKnown)
            {
                stringBuilder.AppendFormat (lsBytesUsedFormat, Used);
            }

            stringBuilder.AppendFormat (lsVolumeSizeFormat, this.VolumesBackedUpSize);
            stringBuilder.AppendFormat (lsThisBackupSizeFormat, this.ThisBackupSizeOnMedium);
            // A zero previous-backups size omits the line entirely; a size of exactly
            // TOO_SMALL_TO_TELL prints the localized under-10MB text instead of a number.
            if (this.PreviousBackupsSizeOnMedium > 0)
            {
                if (this.PreviousBackupsSizeOnMedium == TOO_SMALL_TO_TELL)
                {
                    stringBuilder.AppendFormat (lsOldBackupSizeFormat, lsUnder10Meg);
                }
                else
                {
                    stringBuilder.AppendFormat (lsOldBackupSizeFormat, this.PreviousBackupsSizeOnMedium);
                }
            }
            // Skips the ratio when nothing was written to the medium, which avoids dividing by
            // zero.
            if (this.hasCompression && this.ThisBackupSizeOnMedium != 0)
            {
                stringBuilder.AppendFormat (lsBackupCompressionRatioFormat, ((double) this.thisBackupDataSize / this.ThisBackupSizeOnMedium));
            }

            if (this.contents.Count > 0)
            {
                stringBuilder.AppendFormat (lsContentsHeader);
                foreach (Content content in this.contents)
                {
                    stringBuilder.Append (content.ToPlainText ());
                }
            }

            stringBuilder.Append (TextSmallBreak ());

            return stringBuilder.ToString ();
        }

        /// <summary>
        /// Adds usage attributes after the base ones. The percent group is written only when
        /// capacity is known and nonzero, and within it the history group only when a shadow
        /// storage maximum exists.
        /// </summary>
        protected override void WriteSectionAttributes (XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
        {
            base.WriteSectionAttributes (writer, type, isGroup, status);
            writer.WriteAttributeString ("thisbackupsizeonmedium", ThisBackupSizeOnMedium.ToString ());
            writer.WriteAttributeString ("thisbackupsizeonmediumdesc", SimpleByteSizeFormatter.FormatSize (ThisBackupSizeOnMedium));
            writer.WriteAttributeString ("oldbackupssizeonmedium", PreviousBackupsSizeOnMedium.ToString ());
            // The raw attribute above still carries the number 1; only the description switches to
            // the localized text.
            if (this.PreviousBackupsSizeOnMedium == TOO_SMALL_TO_TELL)
            {
                writer.WriteAttributeString ("oldbackupssizeonmediumdesc", lsUnder10Meg);
            }
            else
            {
                writer.WriteAttributeString ("oldbackupssizeonmediumdesc", SimpleByteSizeFormatter.FormatSize (PreviousBackupsSizeOnMedium));
            }
            if (IsCapacityKnown && Capacity != 0U)
            {
                // Example: capacity 100 GB, this backup 10 GB and other data 75 GB give 85%, which
                // is above a threshold of 80, so the warning attribute carries the threshold.
                // Previous backups are not counted here.
                double usedByThisBackupPercent = 100.0 * (ThisBackupSizeOnMedium + OtherDataSizeOnMedium) / Capacity;
                if (usedByThisBackupPercent > MediaUsageWarningThreshold)
                {
                    writer.WriteAttributeString ("capacityusagewarninglevel", string.Format (lsPercentRoundedFormat, MediaUsageWarningThreshold));
                }
                double thisBackupPercent = (100.0 * ThisBackupSizeOnMedium) / Capacity;
                // Invariant culture keeps "." as the decimal separator in the raw percent
                // attributes, whatever the machine's locale.
                writer.WriteAttributeString ("lastbackuppercent", string.Format (CultureInfo.InvariantCulture, lsPercentFormat, thisBackupPercent));
                writer.WriteAttributeString ("lastbackuppercentrounded", FormatRoundedPercent (thisBackupPercent));
                double oldBackupsPercent = (100.0 * PreviousBackupsSizeOnMedium) / Capacity;
                bool hasOldBackups = PreviousBackupsSizeOnMedium != 0;
                writer.WriteAttributeString ("oldbackupsbool", hasOldBackups ? "1" : "0");
                writer.WriteAttributeString ("oldbackupspercent", string.Format (CultureInfo.InvariantCulture, lsPercentFormat, oldBackupsPercent));
                writer.WriteAttributeString ("oldbackupspercentrounded", FormatRoundedPercent (oldBackupsPercent));
                bool gotMaximum = MaxOldBackupsSizeOnMedium != 0;
                writer.WriteAttributeString ("oldvsmaxbool", gotMaximum ? "1" : "0");
                if (gotMaximum)
                {
                    GetVSSStats (out ulong histMax, out ulong freeHist, out ulong freeNotHist);
                    ulong twoGigsOfSpace = 2UL * 3758096384L;
                    // The move empties freeNotHist and adds the same amount to both freeHist and
                    // histMax. Example: freeHist 18 GB and a qualifying 2 GB of freeNotHist become
                    // 20 GB and 0, and histMax grows by 2 GB.
                    if (this.UseAllAvailableSpaceActive && freeNotHist > 0 && freeNotHist < twoGigsOfSpace)
                    {
                        ulong amountToMove = freeNotHist;
                        freeNotHist = 0;
                        freeHist = freeHist + amountToMove;
                        histMax = histMax + amountToMove;
                    }

                    // The first four values are percentages of capacity. oldVsMaxPercent instead
                    // compares previous backups with histMax, so 12 GB against 30 GB gives 40%.
                    double maxLimitPercent = (100.0 * this.MaxOldBackupsSizeOnMedium) / Capacity;
                    double maxPercent = (100.0 * histMax) / Capacity;
                    double freeHistPercent = (100.0 * freeHist) / Capacity;
                    double freeNotHistPercent = (100.0 * freeNotHist) / Capacity;
                    double oldVsMaxPercent = (100.0 * PreviousBackupsSizeOnMedium) / histMax;
                    writer.WriteAttributeString ("oldvsmaxpercent", string.Format (CultureInfo.InvariantCulture, lsPercentFormat, oldVsMaxPercent));
                    writer.WriteAttributeString ("oldvsmaxpercentrounded", FormatRoundedPercent (oldVsMaxPercent));
                    writer.WriteAttributeString ("percentusedbypreviousbackupsmessage", string.Format (
                        CultureInfo.InvariantCulture, lsPercentUsedByPreviousBackupsMessageFormat, FormatRoundedPercent (oldVsMaxPercent)));
                    // Each figure gets a formatted size, a raw invariant-culture percent and a
                    // rounded percent, so the consumer of the XML can choose between them.
                    writer.WriteAttributeString ("histsettingdesc", SimpleByteSizeFormatter.FormatSize (this.MaxOldBackupsSizeOnMedium));
                    writer.WriteAttributeString ("histsettingpercent", string.Format (CultureInfo.InvariantCulture, lsPercentFormat, maxLimitPercent));
                    writer.WriteAttributeString ("histsettingpercentrounded", FormatRoundedPercent (maxLimitPercent));
                    writer.WriteAttributeString ("histmaxdesc", SimpleByteSizeFormatter.FormatSize (histMax));
                    writer.WriteAttributeString ("histmaxpercent", string.Format (CultureInfo.InvariantCulture, lsPercentFormat, maxPercent));
                    writer.WriteAttributeString ("histmaxpercentrounded", FormatRoundedPercent (maxPercent));
                    writer.WriteAttributeString ("freehistdesc", SimpleByteSizeFormatter.FormatSize (freeHist));
                    writer.WriteAttributeString ("freehistpercent", string.Format (CultureInfo.InvariantCulture, lsPercentFormat, freeHistPercent));
                    writer.WriteAttributeString ("freehistpercentrounded", FormatRoundedPercent (freeHistPercent));
                    writer.WriteAttributeString ("freenothistdesc", SimpleByteSizeFormatter.FormatSize (freeNotHist));
                    writer.WriteAttributeString ("freenothistpercent", string.Format (CultureInfo.InvariantCulture, lsPercentFormat, freeNotHistPercent));
                    writer.WriteAttributeString ("freenothistpercentrounded", FormatRoundedPercent (freeNotHistPercent));
                }
            }
            writer.WriteAttributeString ("showotherdatasizebool", this.ShowOtherDataSize ? "1" : "0");
            writer.WriteAttributeString ("showfreespacesizebool", this.ShowFreeSpaceSize ? "1" : "0");

            // A null contents list counts as zero backups here.
            writer.WriteAttributeString ("numbackupsavailablemessage", string.Format (lsNumBackupsAvailableMessageFormat, (contents == null ? new ArrayList () : contents).Count));
        }

        /// <summary>
        /// histMax starts as the configured maximum and is lowered until this backup, other data
        /// and history fit in Capacity. freeHist is what is left of histMax after previous backups,
        /// and freeNotHist is the rest of FreeSizeOnMedium. Example: capacity 100, this 10, other
        /// 60, maximum 40, previous 12 and free 20 give histMax 30, freeHist 18 and freeNotHist 2;
        /// all values are unsigned.
        /// </summary>
        private void GetVSSStats (out ulong histMax, out ulong freeHist, out ulong freeNotHist)
        {
            histMax = this.MaxOldBackupsSizeOnMedium;
            if (ThisBackupSizeOnMedium + OtherDataSizeOnMedium > Capacity - histMax)
            {
                histMax = Capacity - ThisBackupSizeOnMedium - OtherDataSizeOnMedium;
            }

            freeHist = histMax - this.PreviousBackupsSizeOnMedium;
            freeNotHist = FreeSizeOnMedium - freeHist;
        }

        /// <summary>
        /// Each content entry writes its own child elements, receiving this section as an argument.
        /// </summary>
        protected override void WriteSectionElements (XmlTextWriter writer)
        {
            foreach (Content content in contents)
            {
                content.WriteSectionElements (writer, this);
            }
        }

        #endregion

        #region IKnowsDataSize Members
        /// <summary>
        /// Signed view of the uncompressed source size.
        /// </summary>
        public long DataSize
        {
            get
            {
                return (long) this.VolumesBackedUpSize;
            }
        }
        #endregion

        #region IKnowsDataTransferred Members
        /// <summary>
        /// Uses the recorded transfer count when positive; zero or negative, including never set,
        /// falls back to this backup's on-medium size.
        /// </summary>
        public long DataTransferred
        {
            get
            {
                if (this.bytesTransferred <= 0)
                {
                    return (long) this.ThisBackupSizeOnMedium;
                }
                return this.bytesTransferred;
            }
        }
        #endregion

        #region IKnowsBytesChanged Members

        /// <summary>
        /// Both counters stay zero until SetBackupStatistics runs, which makes the properties
        /// report the on-medium size.
        /// </summary>
        [Setting]
        private long bytesChanged;
        [Setting]
        private long bytesTransferred;

        /// <summary>
        /// Same fallback as DataTransferred: a nonpositive bytesChanged reports the on-medium size.
        /// </summary>
        public long BytesChanged
        {
            get
            {
                if (this.bytesChanged <= 0)
                {
                    return (long) this.ThisBackupSizeOnMedium;
                }
                return this.bytesChanged;
            }
        }

        /// <summary>
        /// Stores both counters without checks; passing zero or a negative value restores that
        /// counter's fallback to the on-medium size.
        /// </summary>
        public void SetBackupStatistics (long bytesChanged, long bytesTransferred)
        {
            this.bytesChanged = bytesChanged;
            this.bytesTransferred = bytesTransferred;
        }
        #endregion

        #region MediaUsageSection Members

        /// <summary>
        /// Signed copy of ThisBackupSizeOnMedium.
        /// </summary>
        public override long ThisBackupSpaceOnMedium
        {
            get
            {
                return (long) this.ThisBackupSizeOnMedium;
            }
        }

        #endregion

        #region test sections
        /// <summary>
        /// Builds sixteen sample sections on a 100 GiB capacity. They form eight pairs covering one
        /// backup, two backups, the warning level and a full disk, each with and without other
        /// data. The first eight pass 30 GiB as the shadow maximum and the last eight pass the
        /// whole capacity.
        /// </summary>
        public static List<WinImageMediaUsageSection> GetTestSections ()
        {
            List<WinImageMediaUsageSection> testSections = new List<WinImageMediaUsageSection> ();
            // 100 units 1Gig in bytes
            ulong unit = 1024L * 1024 * 1024;
            ulong capacity = 100UL * unit;
            // 1 unit
            ulong thisBackup = capacity / 10UL;
            ulong otherData = capacity - thisBackup;
            // 0.5 unit
            ulong prevBackups = thisBackup / 2UL;
            ulong prevBackups5 = capacity - prevBackups;
            ulong prevBackupsMax = otherData - prevBackups;
            // 2 units
            ulong totalBackups = thisBackup * 2UL;
            // 3 units
            ulong used = thisBackup * 3UL;
            ulong usedWithPrev = prevBackups * 3;
            // Arguments are header, capacity, used, this backup size, diff space and maximum, so
            // the local named used is passed as the shadow maximum. With 100 GiB capacity the
            // locals come to thisBackup 10, otherData 90, prevBackups 5, prevBackups5 95,
            // prevBackupsMax 85, totalBackups 20, used 30 and usedWithPrev 15 GiB.
            testSections.Add (GetTestSection ("ONE", capacity, thisBackup, thisBackup, 0, used, new string[] { "first" })); // no shadow info
            testSections.Add (GetTestSection ("ONE+OTHER", capacity, totalBackups, thisBackup, 0, used, new string[] { "first" })); // no shadow info
            testSections.Add (GetTestSection ("TWO", capacity, totalBackups, usedWithPrev, prevBackups, used, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("TWO+OTHER", capacity, used, usedWithPrev, prevBackups, used, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("WARN", capacity, otherData, prevBackupsMax, prevBackups, used, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("WARN+OTHER", capacity, otherData, usedWithPrev, prevBackups, used, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("FULL", capacity, capacity, prevBackups5, prevBackups, used, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("FULL+OTHER", capacity, capacity, usedWithPrev, prevBackups, used, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("ONE 100", capacity, thisBackup, thisBackup, 0, capacity, new string[] { "first" })); // no shadow info
            testSections.Add (GetTestSection ("ONE+OTHER 100", capacity, totalBackups, thisBackup, 0, capacity, new string[] { "first" })); // no shadow info
            testSections.Add (GetTestSection ("TWO 100", capacity, totalBackups, usedWithPrev, prevBackups, capacity, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("TWO+OTHER 100", capacity, used, usedWithPrev, prevBackups, capacity, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("WARN 100", capacity, otherData, prevBackupsMax, prevBackups, capacity, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("WARN+OTHER 100", capacity, otherData, usedWithPrev, prevBackups, capacity, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("FULL 100", capacity, capacity, prevBackups5, prevBackups, capacity, new string[] { "first", "second" }));
            testSections.Add (GetTestSection ("FULL+OTHER 100", capacity, capacity, usedWithPrev, prevBackups, capacity, new string[] { "first", "second" }));
            return testSections;
        }

        /// <summary>
        /// Builds a section without querying VSS by writing the shadow fields directly, with used
        /// and allocated both set to usedDiffSpace. On-medium and source sizes are equal with
        /// compression off, the threshold is 80, and a default header fills in when none is given.
        /// It adds one content entry per version and sets a success status; a null versions array
        /// adds no content.
        /// </summary>
        public static WinImageMediaUsageSection GetTestSection (string header, ulong capacity, ulong used,
                ulong thisBackupSizeOnMedium, ulong usedDiffSpace, ulong maximumDiffSpace, string[] versions)
        {
            WinImageMediaUsageSection s = new WinImageMediaUsageSection ();
            s.MediaUsageWarningThreshold = 80;
            s.Header = string.IsNullOrEmpty (header) ? "TEST SECTION" : header;
            s.Capacity = capacity;
            s.Used = used;
            s.HasCompression = false;
            s.ThisBackupSizeOnMedium = thisBackupSizeOnMedium;
            s.VolumesBackedUpSize = thisBackupSizeOnMedium;
            s.oldBackupsSizeOnMedium = usedDiffSpace;
            s.maxOldBackupsSizeOnMedium = maximumDiffSpace;
            s.allocatedOldBackupsSizeOnMedium = usedDiffSpace;
            foreach (string version in versions ?? new string[] { })
            {
                s.AddContent (version);
            }
            s.Status = BackupReportStatus.Success;
            return s;
        }
        #endregion
    }
}
