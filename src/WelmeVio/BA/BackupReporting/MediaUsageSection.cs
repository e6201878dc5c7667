/*
 * Builds the media usage section of a backup report from the medium's capacity, its used bytes and
 * a list of backup entries, and resolves report stylesheets kept as embedded resources.
 * MediaUsageSection stores capacity and used bytes, with ulong.MaxValue meaning unknown, plus one
 * Content per backup added through AddContent. Derived figures such as free space, other data and
 * average compression ratio are recomputed from those values on every read. ToPlainText renders
 * them as text, while WriteSectionAttributes and WriteSectionElements render them as XML, handing
 * each Content the section so it can work out its share of the totals. XmlResourceResolver lets
 * XSLT loading fetch "resource:" URIs from resource managers, inserts a shared DOCTYPE with
 * entities when a stylesheet has none, and caches the resulting bytes by name.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
    [ClassSetting(ClassSectionType.All)]
    [SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_useage.jpg")]
    [Serializable()]
    public class MediaUsageSection : BackupReportSection, IKnowsCapacityOfMedium, IKnowsThisBackupSpaceOnMedium, IKnowsAllBackupsSizeOnMedium, IKnowsDestinationUsedSpace
    {
        /// <summary>
        /// Sentinel for any unknown byte count. Every Is...Known property compares against it, so a
        /// real size of ulong.MaxValue cannot be told apart from unknown.
        /// </summary>
        public static readonly ulong UNKNOWN = ulong.MaxValue;
        /// <summary>
        /// Lowest accepted result, in bytes, when one reported size is subtracted from another.
        /// Results from -10,000,000 upward count as usable; anything lower makes the derived size
        /// unknown.
        /// </summary>
        private static readonly long TOLERANCE_LOW_POINT_IN_BYTES = -10000000L;
        
        [Setting]
        private ulong capacity; 
        [Setting]
        private ulong used;
        [Setting]
        protected ArrayList contents;
        [Setting]
        private bool showFiles;
        [Setting]
        private string location;
        
        [LocalizedSetting()]
        protected static string lsSectionHeader = "Media Usage Report";
        [LocalizedSetting()]
        [LocalizedSettingVerification(1)]
        protected static string lsCapacityFormat = "Media capacity: {0}\n";
        [LocalizedSetting()]
        [LocalizedSettingVerification(1)]
        protected static string lsBytesUsedFormat = "Bytes used: {0}\n";
        [LocalizedSetting()]
        [LocalizedSettingVerification(2)]
        protected static string lsBytesUsedWithPercentFormat = "Bytes used: {0} ({1:F1}% full)\n";
        [LocalizedSetting()]
        protected static string lsContentsHeader = "Contents:\n";
        [LocalizedSetting()]
        [LocalizedSettingVerification(1)] 
        protected static string lsSizelessContentFormat = " {0}\n";
        [LocalizedSetting()]
        [LocalizedSettingVerification(2)]
        protected static string lsUncompressedContentFormat = " {0}   {1} bytes\n";
        [LocalizedSetting()]
        [LocalizedSettingVerification(4)]
        protected static string lsCompressedContentFormat = " {0}   {1} bytes (compressed to {2}, compression ratio {3:F2}:1)\n";
        [LocalizedSetting()]
        [LocalizedSettingVerification(2)]
        protected static string lsLinkedContentFormat = " {0}   {1} bytes (hard linked)\n";
        [LocalizedSetting()]
        [LocalizedSettingVerification(1)]
        protected static string lsCompressionRatioFormat = "{0:F2}:1";
        [LocalizedSetting()]
        [LocalizedSettingVerification(1)]
        protected static string lsPercentFormat = "{0:F1}";
        [LocalizedSetting()]
        [LocalizedSettingVerification(1)]
        protected static string lsPercentRoundedFormat = "{0:F0}";
        [LocalizedSetting()]
        protected static string lsShortName = "Media Usage";

        [LocalizedSetting()]
        public static string lsDefaultHeaderFormat = "Contents of {0}";
        [LocalizedSetting()]
        private static string lsUsageStatsHeading = "Data usage for ";
        [LocalizedSetting()]
        private static string lsUsageStatsOtherData = "Other Data";
        [LocalizedSetting()]
        private static string lsUsageStatsBackup = "Backup Data";
        [LocalizedSetting()]
        private static string lsUsageStatsFreeSpace = "Free Space";
        [LocalizedSetting()]
        private static string lsUsageStatsUnknown = "Unknown";
        [LocalizedSetting()]
        private static string lsCapacityWarningElement1 = "Warning: you have exceeded ";
        [LocalizedSetting()]
        private static string lsCapacityWarningElement2 = "% of the total capacity of your backup destination.";
        [LocalizedSetting()]
        private static string lsFailureWarning = "PrineRex was unable to determine the capacity of your backup destination. This problem can occur when a destination, such as an Rsync server or NAS, cannot report the amount of free space available.";
        [LocalizedSetting()]
        private static string lsMoreInformationLink = "More information";
        [LocalizedSetting()]
        private static string lsUsageStatsTotalCapacity = "Total Capacity ";
        [LocalizedSetting()]
        private static string lsUsageStatsDataUsed = "Data Used ";
        [LocalizedSetting()]
        private static string lsBackupLocation = "Backup files residing on ";
        [LocalizedSetting()]
        private static string lsCompressionHeader = "Data Backed Up / Size on Medium ";
        [LocalizedSetting()]
        private static string lsCompressionRatio = "Compression Ratio";
        [LocalizedSetting()]
        private static string lsFreeSpaceUnCompressed = "Free Space (uncompressed)";
        [LocalizedSetting()]
        private static string lsFreeSpaceCompressed = "Free Space (compressed)";
        [LocalizedSetting()]
        private static string lsFooterNote1 = "This value indicates the amount of native capacity the data has used on the medium after the data has been compressed.";
        [LocalizedSetting()]
        private static string lsFooterNote2 = "This value  is an estimate of how much more data the medium could accommodate if the same compression ratio was maintained.";
        [LocalizedSetting()]
        private static string lsFooterNote3 = "This value is an estimate only. The uncompressed free space values indicates how much more RAW data the medium could accommodate.";
        [Serializable()]
        protected class Content
        {
            public string Name;
            public ulong Size;
            public ulong CompressedSize;
            /// <summary>
            /// Only the (name, warning) constructor sets this flag.
            /// </summary>
            public bool Warning;

            public bool IsSizeKnown
            {
                get { return (Size != UNKNOWN); }
            }

            public bool IsCompressedSizeKnown
            {
                get { return (CompressedSize != UNKNOWN); }
            }
            
            public bool HasWarning
            {
                get { return Warning; }
            }

            public Content( string name, ulong size, ulong compressedSize )
            {
                Name = name;
                Size = size;
                CompressedSize = compressedSize;
            }
            
            public Content( string name, ulong size ) : this( name, size, UNKNOWN ) { }
            
            public Content( string name ) : this( name, UNKNOWN, UNKNOWN ) { }
            
            /// <summary>
            /// Both sizes are left unknown, so this entry renders with the sizeless format and
            /// makes the section's data total unknown.
            /// </summary>
            public Content( string name, bool warning ) : this( name, UNKNOWN, UNKNOWN )
            {
                Warning = warning;
            }
            
            public string ToPlainText()
            {
                if (IsSizeKnown)
                {
	                // A compressed size that is not smaller than Size is shown as plain size. A
	                // compressed size of zero is shown as hard linked, which also keeps the ratio
	                // branch from dividing by zero. Example: Size 1000 and CompressedSize 250 give
	                // the compressed format with ratio 4.00:1.
	                if (!IsCompressedSizeKnown || CompressedSize >= Size)
		                return string.Format( lsUncompressedContentFormat, Name, Size );
	                else if (CompressedSize == 0)
		                return string.Format( lsLinkedContentFormat, Name, Size, CompressedSize );
	                else
		                return string.Format( lsCompressedContentFormat, Name, Size, CompressedSize, (double)Size / (double)CompressedSize );
                }
                else
                {
                    return string.Format( lsSizelessContentFormat, Name );
                }
	        }

	        public virtual void WriteSectionElements( XmlTextWriter writer, MediaUsageSection mediaUsageSection )
	        {
		        // content
		        writer.WriteStartElement( "content" );
		        writer.WriteAttributeString( "name", Name );
		        // Long names are shortened to their first 9 and last 10 characters joined by
		        // "...". A 30-character name becomes 22 characters, while names of up to 20
		        // characters are written unchanged.
		        if (Name.Length > 20)
			        writer.WriteAttributeString( "shortname", Name.Substring( 0, 9 ) + "..." + Name.Substring( Name.Length - 10 ) );
		        else
			        writer.WriteAttributeString( "shortname", Name );

		        if (IsSizeKnown)
		        {
			        writer.WriteAttributeString( "size", Size.ToString() );
			        writer.WriteAttributeString( "sizedesc", SimpleByteSizeFormatter.FormatSize( Size ) );

                    // size percent of total data
			        if (mediaUsageSection.IsBackupsDataSizeKnown && (mediaUsageSection.BackupsDataSize != 0))
			        {
				        // This is the entry's share of all backups' data, skipped when that total
				        // is unknown or zero. Example: Size 250 of a 1,000-byte total gives 25.0.
				        double sizePercentOfBackupsSize = 100.0 * Size / mediaUsageSection.BackupsDataSize;
				        writer.WriteAttributeString( "sizepercent", string.Format( lsPercentFormat, sizePercentOfBackupsSize ) );
				        // The rounded form uses plain rounding, so shares below 0.5 appear as "0"
				        // here rather than "<1".
				        writer.WriteAttributeString( "sizepercentrounded", FormatRoundedPercentForWidth( sizePercentOfBackupsSize ) );
			        }
			        // Compressed attributes appear only when compression actually shrank the
			        // entry, matching the rule used by ToPlainText.
			        if (IsCompressedSizeKnown && CompressedSize < Size)
			        {
				        writer.WriteAttributeString( "compressedsize", CompressedSize.ToString() );
				        writer.WriteAttributeString( "compressedsizedesc", SimpleByteSizeFormatter.FormatSize( CompressedSize ) );
				
                        // Size is already known at this point; the zero check protects the
                        // division for hard-linked entries.
                        if (IsSizeKnown && CompressedSize != 0)
				        {
					        double compressionRatio = (double) Size / CompressedSize;
					        writer.WriteAttributeString( "compressionratio", string.Format( lsCompressionRatioFormat, compressionRatio ) );

                            // compressed size percent of total
					        if (mediaUsageSection.IsBackupsSizeOnMediumKnown && mediaUsageSection.BackupsSizeOnMedium != 0)
					        {
						        // This is the share of the backups' space on the medium. That
						        // total uses Size for entries whose compressed size is unknown.
						        double compressedSizePercentOfBackupsSize = 100.0 * CompressedSize / mediaUsageSection.BackupsSizeOnMedium;
						        writer.WriteAttributeString( "compressedsizepercent", string.Format( lsPercentFormat, compressedSizePercentOfBackupsSize ) );
						        writer.WriteAttributeString( "compressedsizepercentrounded", FormatRoundedPercentForWidth( compressedSizePercentOfBackupsSize ) );
					        }
				        }
			        }
		        }
		        writer.WriteEndElement();
	        }
        }
        [Serializable()]
        public class CannotCompileMediaUsageException : Exception { public CannotCompileMediaUsageException() { } };

        /// <summary>
        /// Starts with no entries and with capacity and used unknown. Free space and other data
        /// therefore read as unknown, while both backup totals read as 0 for the empty list.
        /// </summary>
        public MediaUsageSection() : base()
        {
            this.contents = new ArrayList();
            this.capacity = UNKNOWN;
            this.used = UNKNOWN;
            this.ShowFiles = true;
            this.location = "medium";
            this.MediaUsageWarningThreshold = BackupDestinations.BackupDestination.DefaultMediaUsageWarningThreshold;
        }

        /// <summary>
        /// The base constructor restores the settings. A stored threshold of 0 is treated as never
        /// set and replaced with the default.
        /// </summary>
        public MediaUsageSection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            if (MediaUsageWarningThreshold == 0)
            {
                MediaUsageWarningThreshold = BackupDestinations.BackupDestination.DefaultMediaUsageWarningThreshold;
            }
        }

        /// <summary>
        /// Loads the localized replacements for the ls strings once for this type, before any
        /// instance renders text.
        /// </summary>
        static MediaUsageSection()
        {
            LocalizedSettings.Load(typeof(MediaUsageSection));
        }

        public override string ShortName
        {
            get { return lsShortName; }
        }

        public bool ShowFiles
        {
            get { return showFiles; }
            set { showFiles = value; }
        }

        /// <summary>
        /// Header text is query in the static html report.
        /// </summary>
        public string Header
        {
            get { return location; }
            set { location = value; }
        }

	    public ulong Capacity
	    {
		    get { return capacity; }
		    set { capacity = value; }
	    }

	    public bool IsCapacityKnown
	    {
		    get { return Capacity != UNKNOWN; }
	    }

	    public ulong Used
	    {
		    get { return used; }
		    set { used = value; }
	    }

	    public bool IsUsedSizeKnown
	    {
		    get { return Used != UNKNOWN; }
	    }

        public uint MediaUsageWarningThreshold { get; set;}

	    public bool IsFreeSizeOnMediumKnown
	    {
		    get { return FreeSizeOnMedium != UNKNOWN; }
	    }
	
	    public virtual ulong FreeSizeOnMedium
	    {
		    get
		    {
			    // The subtraction is done in double, so a used size above capacity gives a
			    // negative number instead of wrapping. Example: capacity 100,000,000 and used
			    // 105,000,000 give -5,000,000, which is within tolerance and returns 0. Used
			    // 120,000,000 gives -20,000,000, which returns UNKNOWN.
			    double freeBytesOnMedium = (double) capacity - used;
			
			    if (!IsCapacityKnown || !IsUsedSizeKnown || !WithinTolerance( freeBytesOnMedium )) // can be off by 10MB
				    return UNKNOWN;
			    else if (freeBytesOnMedium < 0 && WithinTolerance(freeBytesOnMedium)) // small negative values converted to 0
				    return 0;
			    else
				    return (ulong) freeBytesOnMedium;
		    }
	    }
	    /// <summary>
	    /// Scales the free bytes on the medium by the average compression ratio to estimate how
	    /// much data would still fit. Example: 1,000,000 free bytes at a ratio of 4.0 give
	    /// 4,000,000.
	    /// </summary>
	    public ulong FreeDataSizeEstimate
	    {
		    get
		    {
			    ulong freeSizeOnMedium = FreeSizeOnMedium;
			    if (!IsFreeSizeOnMediumKnown)
				    return UNKNOWN;

			    double freeSizeOnMediumEstimateUnCompr = AverageCompressionRatio * freeSizeOnMedium;

			    return (ulong) Math.Round( freeSizeOnMediumEstimateUnCompr );
		    }
	    }
	
	    /// <summary>
	    /// Applies the same compression-ratio scaling to the non-backup data on the medium,
	    /// rounding to whole bytes.
	    /// </summary>
	    public ulong OtherDataSizeEstimate
	    {
		    get
		    {
			    ulong otherSizeOnMedium = OtherDataSizeOnMedium;
			    if (!IsOtherDataSizeOnMediumKnown)
				    return UNKNOWN;

			    double otherSizeOnMediumEstimated = Math.Round(otherSizeOnMedium * AverageCompressionRatio);

			    return (ulong) otherSizeOnMediumEstimated;
		    }
	    }

	    public bool IsOtherDataSizeOnMediumKnown
	    {
		    get { return OtherDataSizeOnMedium != UNKNOWN; }
	    }
	
	    public virtual ulong OtherDataSizeOnMedium
	    {
		    get
		    {
			    // Used bytes minus the space backups take on the medium, with the same tolerance
			    // as FreeSizeOnMedium. Differences down to -10,000,000 become 0, and lower ones
			    // make the result unknown.
			    double otherDataSize = (double) used - BackupsSizeOnMedium;
			
			    if (!IsUsedSizeKnown || !IsBackupsSizeOnMediumKnown || !WithinTolerance(otherDataSize) )
				    return UNKNOWN;
			    else if (otherDataSize < 0 && WithinTolerance(otherDataSize)) // case when compression ratio is > 1:1
				    return 0;
			    else
				    return (ulong) otherDataSize;
		    }
	    }

	    /// <summary>
	    /// Divides data backed up by the space it takes on the medium; for example, 800 data bytes
	    /// stored in 200 give 4.0. It falls back to 1 when either total is unknown or nothing is
	    /// stored, which also avoids dividing by zero.
	    /// </summary>
	    public virtual double AverageCompressionRatio
	    {
		    get
		    {
			    ulong backupsSizeOnMedium = BackupsSizeOnMedium;
			    ulong backupsDataSize = BackupsDataSize;
                
			    if (!IsBackupsSizeOnMediumKnown || backupsSizeOnMedium == 0 || !IsBackupsDataSizeKnown)
				    return 1;
			    else
				    return (double)backupsDataSize / backupsSizeOnMedium;
		    }
	    }

	    public bool IsBackupsDataSizeKnown
	    {
		    get { return BackupsDataSize != UNKNOWN; }
	    }

	    /// <summary>
	    /// Adds up every entry's Size. A single unknown size makes the whole total unknown, and an
	    /// empty list gives 0.
	    /// </summary>
	    public virtual ulong BackupsDataSize
	    {
		    get
		    {
			    ulong size = 0;
			    foreach(Content content in contents)
			    {
				    if (!content.IsSizeKnown)
					    return UNKNOWN;
				    else
					    size += content.Size;
			    }
			    return size;
		    }
	    }

	    public bool IsBackupsSizeOnMediumKnown
	    {
		    get { return BackupsSizeOnMedium != UNKNOWN; }
	    }
	
	    /// <summary>
	    /// Adds up each entry's space on the medium, using CompressedSize when known and Size
	    /// otherwise. Only an entry with neither size makes the total unknown. Example: entries
	    /// (1,000 data, 250 compressed) and (500 data, compressed unknown) sum to 750.
	    /// </summary>
	    public virtual ulong BackupsSizeOnMedium
	    {
		    get
		    {
			    ulong size = 0;
			    foreach(Content content in contents)
			    {
				    if (content.IsCompressedSizeKnown)
					    size += content.CompressedSize;
				    else if (content.IsSizeKnown)
					    size += content.Size;
				    else
					    return UNKNOWN;
			    }
			    return size;
		    }
	    }

	    /// <summary>
	    /// Counts every entry, including entries whose sizes are unknown.
	    /// </summary>
	    public int NumberOfBackups
	    {
		    get { return contents.Count; }
	    }

	    /// <summary>
	    /// Entries keep their call order. ThisBackupSpaceOnMedium treats the first entry as the
	    /// current backup, so it relies on the current backup being added first.
	    /// </summary>
	    public virtual void AddContent( string name, ulong size, ulong spaceOnMedium )
	    {
            contents.Add( new Content( name, size, spaceOnMedium ) );
	    }
	
	    public virtual void AddContent( string name )
	    {
		    contents.Add( new Content( name ) );
	    }

	    public virtual void AddContent( string name, bool warning )
	    {
		    contents.Add( new Content( name, warning ) );
	    }

	    /// <summary>
	    /// The capacity line appears only when capacity is known. The used line appears with a
	    /// percentage when capacity is known and non-zero, without one when capacity is unknown,
	    /// and not at all when capacity is known but zero.
	    /// </summary>
	    public override string ToPlainText()
	    {
		    StringBuilder text = new StringBuilder();
		
		    text.AppendFormat( TextMajorHeader( lsSectionHeader, Status ) );

		    if (IsCapacityKnown)
		    {
			    // bytes capacity
			    text.AppendFormat( lsCapacityFormat, Capacity );

			    if (IsUsedSizeKnown && Capacity != 0)
			    {
				    // This is the percentage of capacity in use; for example, 60 used of 200 gives
				    // 30.0.
				    double freePercent = 100.0 * Used / Capacity;
				    text.AppendFormat( lsBytesUsedWithPercentFormat, Used, freePercent );
			    }
		    }
		    else if (IsUsedSizeKnown)
			    text.AppendFormat( lsBytesUsedFormat, Used );

		    // contents
		    if (contents.Count > 0)
		    {
			    // The contents header is printed only when at least one entry exists.
			    text.AppendFormat( lsContentsHeader );

			    foreach(Content content in contents)
			    {
				    text.Append( content.ToPlainText() );
			    }
		    }
		
		    text.Append( TextSmallBreak() );

		    return text.ToString();
	    }

        /// <summary>
        /// Writes the section's figures as attributes. The ...bool attributes carry "1" or "0",
        /// while most value attributes are left out when the figures they depend on are unknown.
        /// </summary>
        protected override void WriteSectionAttributes( XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status )
        {
	        base.WriteSectionAttributes (writer, type, isGroup, status);

            double usageWarningThreshold = this.MediaUsageWarningThreshold;
            writer.WriteAttributeString( "usagewarningthresholdpercent", string.Format( System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, usageWarningThreshold.ToString()) );
            writer.WriteAttributeString( "usagewarningthresholdpercentrounded", string.Format( System.Globalization.CultureInfo.InvariantCulture, lsPercentRoundedFormat, Math.Round(usageWarningThreshold) ) );

            writer.WriteAttributeString( "showfilesbool", ShowFiles ? "1" : "0" );
	        writer.WriteAttributeString( "mediausageheader", Header );

	        // capacitybool is "0" both for unknown and for zero capacity, yet the capacity values
	        // below are still written for a known zero.
	        writer.WriteAttributeString( "capacitybool", IsCapacityKnown && (Capacity > 0) ? "1" : "0" );
	        if (IsCapacityKnown )
	        {
		        writer.WriteAttributeString( "capacity", Capacity.ToString() );
		        writer.WriteAttributeString( "capacitydesc", SimpleByteSizeFormatter.FormatSize( Capacity ) );

		        // Percentages need a known, non-zero capacity. Example: 60 used of 200 gives
		        // usedpercent 30.0 and freepercent 70.0.
		        if (IsUsedSizeKnown && Capacity != 0)
		        {
			        double usedPercent = 100.0 * Used / Capacity;
			        writer.WriteAttributeString( "usedpercent", string.Format( System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, usedPercent) );
			        writer.WriteAttributeString( "usedpercentrounded", FormatRoundedPercent( usedPercent ) );

			        double freePercent = 100.0 - usedPercent;
			        writer.WriteAttributeString( "freepercent", string.Format( System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, freePercent) );
			        // Kept as a whole number for the subtraction in the below-threshold branch.
			        ulong freePercentRounded = (ulong) Math.Round(freePercent);
			        writer.WriteAttributeString( "freepercentrounded", FormatRoundedPercent( freePercent ) );
                    writer.WriteAttributeString("freeknownbool", IsFreeSizeOnMediumKnown ? "1" : "0");
                    // freebool is also "0" when free space is known but exactly 0, for instance
                    // when used exceeds capacity by less than the tolerance.
                    writer.WriteAttributeString("freebool", IsFreeSizeOnMediumKnown && (FreeSizeOnMedium > 0) ? "1" : "0");

			        if (IsFreeSizeOnMediumKnown)
			        {
				        // actual free space
				        writer.WriteAttributeString( "free", FreeSizeOnMedium.ToString() );
				        writer.WriteAttributeString( "freedesc", SimpleByteSizeFormatter.FormatSize( FreeSizeOnMedium ) );

				        // estimated data size that could be written to free space
				        writer.WriteAttributeString( "estimatedfreedata", FreeDataSizeEstimate.ToString() );
				        writer.WriteAttributeString( "estimatedfreedatadesc", SimpleByteSizeFormatter.FormatSize( FreeDataSizeEstimate ) );
			        }

			        ulong warningThreshold = MediaUsageWarningThreshold;
			        writer.WriteAttributeString( "warningthresholdpercentrounded", string.Format( lsPercentRoundedFormat, warningThreshold ) );

			        // Above the threshold, freelesswarning is switched off. warningbool stays on
			        // and carries the remaining free percent until usage reaches 100%, where it is
			        // switched off. Example: threshold 80 and 90% used give overbool 1,
			        // warningbool 1 and warningpercentrounded "10".
			        if (usedPercent > MediaUsageWarningThreshold)
			        {
				        // exceeded warning threshold
				        writer.WriteAttributeString( "overbool", "1" );
				        writer.WriteAttributeString( "freelesswarningbool", "0" );
				        writer.WriteAttributeString( "freelesswarningpercentrounded", "0" );
				        if (usedPercent >= 100)
				        {
					        writer.WriteAttributeString( "warningbool", "0" );
					        writer.WriteAttributeString( "warningpercentrounded", "0" );
				        }
				        else
				        {
					        writer.WriteAttributeString( "warningbool", "1" );
					        writer.WriteAttributeString( "warningpercentrounded", FormatRoundedPercentForWidth( freePercent ) );
				        }
			        }
			        else
			        {
				        // have not exceeded warning threshold
				        writer.WriteAttributeString( "overbool", "0" );
				        writer.WriteAttributeString( "warningbool", "1" );

				        // the amount of free space remaining before the warning threshold is exceeded
				        ulong freePercentAtWarning = (100 - MediaUsageWarningThreshold);
				        writer.WriteAttributeString( "warningpercentrounded", string.Format( lsPercentRoundedFormat, freePercentAtWarning) );
				        writer.WriteAttributeString( "freelesswarningbool", "1" );
				        writer.WriteAttributeString( "freelesswarningpercentrounded", string.Format( lsPercentRoundedFormat, freePercentRounded - freePercentAtWarning) );
			        }
		        }
	        }
            // usedbool is "0" both for unknown and for zero used bytes.
            writer.WriteAttributeString("usedbool", IsUsedSizeKnown && (Used > 0) ? "1" : "0");
	        if (IsUsedSizeKnown)
	        {
		        writer.WriteAttributeString( "used", Used.ToString() );
		        writer.WriteAttributeString( "useddesc", SimpleByteSizeFormatter.FormatSize( Used ) );
		        // The ratio is written with the one-decimal percent format, so 4.0 appears as
		        // "4.0".
		        writer.WriteAttributeString( "averagecompressionratio", string.Format( lsPercentFormat, AverageCompressionRatio ) );
	        }
            // backupsbool depends only on the space on the medium, but the values below also need
            // the data total to be known.
            writer.WriteAttributeString("backupsbool", IsBackupsSizeOnMediumKnown && (BackupsSizeOnMedium > 0) ? "1" : "0");
	        if (IsBackupsSizeOnMediumKnown && IsBackupsDataSizeKnown )
	        {
		        writer.WriteAttributeString( "backups", BackupsSizeOnMedium.ToString() );
		        writer.WriteAttributeString( "backupsdesc", SimpleByteSizeFormatter.FormatSize( BackupsSizeOnMedium ) );
		        writer.WriteAttributeString( "backupsdata", BackupsDataSize.ToString() );
		        writer.WriteAttributeString( "backupsdatadesc", SimpleByteSizeFormatter.FormatSize( BackupsDataSize ) );
		
		        if (IsCapacityKnown && Capacity != 0)
		        {
			        double backupsPercent = 100.0 * BackupsSizeOnMedium / Capacity;
			        writer.WriteAttributeString( "backupspercent", string.Format( System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, backupsPercent ) );
			        writer.WriteAttributeString( "backupspercentrounded", FormatRoundedPercentForWidth( backupsPercent ) );
		        }
	        }
	
            // otherbool is "0" when other data is unknown and when it is known but zero.
            writer.WriteAttributeString("otherbool", IsOtherDataSizeOnMediumKnown && (OtherDataSizeOnMedium > 0) ? "1" : "0");
	        if (IsOtherDataSizeOnMediumKnown)
	        {
		        writer.WriteAttributeString( "other", OtherDataSizeOnMedium.ToString() );
		        writer.WriteAttributeString( "otherdesc", SimpleByteSizeFormatter.FormatSize( OtherDataSizeOnMedium ) );
		
		        if (IsCapacityKnown && Capacity != 0)
		        {
			        double otherPercent = 100.0 * OtherDataSizeOnMedium / Capacity;
			        writer.WriteAttributeString( "otherpercent", string.Format( System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, otherPercent ) );
			        writer.WriteAttributeString( "otherpercentrounded", FormatRoundedPercent( otherPercent ) );
			
			        if (IsUsedSizeKnown)
			        {
				        // This is the share of used bytes that is not backup data. Example: used
				        // 1,000 and backups taking 750 give other 250, which is 25.0.
				        double otherPercentOfUsed = 100.0 * OtherDataSizeOnMedium / Used;
				        writer.WriteAttributeString( "othervsusedpercent", string.Format( System.Globalization.CultureInfo.InvariantCulture, lsPercentFormat, otherPercentOfUsed ) );
				        writer.WriteAttributeString( "othervsusedpercentrounded", FormatRoundedPercent( otherPercentOfUsed ) );
			        }
		        }
	        }
        }

        /// <summary>
        /// Writes one content element per entry, in list order, passing this section so each entry
        /// can compute its share of the totals.
        /// </summary>
        protected override void WriteSectionElements( XmlTextWriter writer )
        {
	        foreach(Content content in contents)
	        {
		        content.WriteSectionElements( writer, this );
	        }
        }

        /// <summary>
        /// Rounds to a whole percent but returns "&lt;1" for positive values that round to 0, so a
        /// small non-zero share does not show as 0. Examples: 0.3 gives "&lt;1", 0 gives "0", and
        /// 12.6 gives "13".
        /// </summary>
        protected static string FormatRoundedPercent( double percent )
        {
            double percentInteger = Math.Round(percent);
            if (percentInteger == 0 && percent > 0)
                return "<1";
            else
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, lsPercentRoundedFormat, percentInteger);
        }
        /// <summary>
        /// Plain rounding with no "&lt;1" case, so 0.3 gives "0".
        /// </summary>
        protected static string FormatRoundedPercentForWidth( double percent )
        {
            return string.Format( System.Globalization.CultureInfo.InvariantCulture, lsPercentRoundedFormat, Math.Round(percent) );
        }

        /// <summary>
        /// Returns true for any value at or above -10,000,000, including every positive value.
        /// Callers use it only to reject differences that are too negative.
        /// </summary>
        private bool WithinTolerance( double value )
        {
            if (value >= TOLERANCE_LOW_POINT_IN_BYTES)
                return true;
            else
                return false;
        }

	    #region IKnowsCapacityOfMedium Members

	    /// <summary>
	    /// Reports -1 for unknown capacity; otherwise it returns the capacity as a long.
	    /// </summary>
	    public long CapacityOfMedium
	    {
		    get 
		    {
			    if (capacity == UNKNOWN)
				    return -1;
			    else
				    return (long) capacity;
		    }
	    }

	    #endregion

	    #region IKnowsThisBackupSpaceOnMedium Members

	    /// <summary>
	    /// Treats the first entry as the current backup and prefers its compressed size over its
	    /// data size; -1 means unknown.
	    /// </summary>
	    public virtual long ThisBackupSpaceOnMedium
	    {
		    get 
		    {
			    if (contents.Count > 0)
			    {
				    Content content = (Content) contents[0];
				
				    if (content.IsCompressedSizeKnown)
					    return (long) content.CompressedSize;
				    else if (content.IsSizeKnown)
					    return (long) content.Size;
			    }
			    // Reached only when the first entry has neither size known or there are no
			    // entries. With exactly one entry it falls back to the total of all backups.
			    if (contents.Count == 1)
			    {
				    // last resort, assume the only item in the list is the current backup
				    return (long) BackupsSizeOnMedium;
			    }
			
			    return -1; // unknown
		    }
	    }

	    #endregion

	    #region IKnowsAllBackupsSizeOnMedium Members

	    /// <summary>
	    /// An unknown total is reported as 0 here, not as -1 as in CapacityOfMedium.
	    /// </summary>
	    public long AllBackupsSizeOnMedium
	    {
		    get 
		    {
			    if (!IsBackupsSizeOnMediumKnown)
				    return 0;
			    else
				    return (long) BackupsSizeOnMedium;
		    }
	    }

	    #endregion

	    #region IKnowsDestinationUsedSpace Members

	    /// <summary>
	    /// Unknown used bytes are reported as 0.
	    /// </summary>
	    public long DestinationUsedSpace
	    {
		    get 
		    {
			    if (!IsUsedSizeKnown)
				    return 0;
			    else
				    return (long) Used;
		    }
	    }

	    #endregion
    }

    /// <summary>
    /// Maps "resource:" URIs to stylesheet text held in resource managers and passes every other
    /// URI to XmlUrlResolver.
    /// </summary>
    [Serializable()]
    public class XmlResourceResolver : XmlUrlResolver
    {
        /// <summary>
        /// Shared by all instances, this cache maps a resource name to the UTF-8 bytes built by
        /// GetResourceStreamForBackupReportingXSLT.
        /// </summary>
        static Collections.Cache xsltCache = new Collections.Cache(50, 0, TimeSpan.FromMinutes(1));
        /// <summary>
        /// DOCTYPE text inserted into stylesheets that lack their own. It stays null if loading
        /// fails, which switches insertion off.
        /// </summary>
        static string docTypeWithEntitiesFragment;

        static XmlResourceResolver() { LoadDocTypeWithEntitiesFragment(); }

        /// <summary>
        /// Any error while loading the fragment is swallowed, leaving the fragment null.
        /// </summary>
        static void LoadDocTypeWithEntitiesFragment()
        {
            try
            {
                docTypeWithEntitiesFragment = GetResourceStringForBackupReportingXSLT("DocTypeWithEntities_Fragment");
            }
            catch { }
        }

        public XmlResourceResolver() : base() { }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            // "resource:" URIs are returned as given rather than combined with the base URI, so
            // GetEntity later sees the resource scheme.
            if (relativeUri.StartsWith("resource:"))
            {
                return new Uri(relativeUri);
            }
            else
            {
                return base.ResolveUri(baseUri, relativeUri);
            }
        }

        /// <summary>
        /// Only a setter is overridden, and it forwards the credentials to the base resolver.
        /// </summary>
        public override System.Net.ICredentials Credentials
        {
            set
            {
                base.Credentials = value;
            }
        }
        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            if (absoluteUri.Scheme == "resource")
            {
                // Only the default return type is supported; any requested type is rejected.
                if (ofObjectToReturn != null)
                    throw new NotSupportedException();

                // The URI's path serves as the resource name passed on to the stream builder.
                string resourceName = absoluteUri.AbsolutePath;

                return GetResourceStreamForBackupReportingXSLT(resourceName);
            }
            else
                return base.GetEntity(absoluteUri, role, ofObjectToReturn);
        }


        /// <summary>
        /// Chooses the resource-owning type from the name. "Section_X.xslt" is stripped to
        /// "Section_X" and looked up under WelmeVio.BA.BackupReporting.X, and any other name under
        /// WelmeVio.BA.BackupReporting.BackupReport; the value is then read by the stripped name
        /// and cast to string.
        /// </summary>
        static string GetResourceStringForBackupReportingXSLT(string resourceName)
        {
            string resourceType = "WelmeVio.BA.BackupReporting.";
            string resourceBase = "BackupReport";

            // for sub report sections strip of the trailling '.xslt'
            if (resourceName.EndsWith(".xslt"))
                resourceName = resourceName.Substring(0, resourceName.LastIndexOf(".xslt"));

            // for sub report sections ens support!
            if (resourceName.StartsWith("Section_"))
                resourceBase = resourceName.Substring("Section_".Length);

            // Called before the lookup because GetObject without a culture argument uses the
            // current thread's UI culture to pick localized resources.
            WelmeVio.Globalization.LocalizationMode.EnsureCorrectCultureOnCurrentThread();

            System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager(Type.GetType(resourceType + resourceBase));
            return (string)resourceManager.GetObject(resourceName);
        }

        /// <summary>
        /// Returns a new stream over the stylesheet bytes on every call, building and caching those
        /// bytes on the first request for a name.
        /// </summary>
        public Stream GetResourceStreamForBackupReportingXSLT(string resourceName)
        {
            // Each cache hit gets its own MemoryStream over the cached bytes, so callers never
            // share a stream position.
            if (xsltCache.Contains(resourceName))
                return new MemoryStream((byte[])xsltCache[resourceName]);
            
            try
            {
                string resourceString = GetResourceStringForBackupReportingXSLT(resourceName).Trim();

                string docTypeWithEntitiesFragment = XmlResourceResolver.docTypeWithEntitiesFragment;
                string remainder = resourceString;
                
                // The first node decides the layout: an XML declaration, a DOCTYPE, or anything
                // else.
                XmlTextReader reader = new XmlTextReader(new StringReader(resourceString));
                reader.Read();

                string xmlDecl = "";
                bool hasDocType = false;
                // The declaration is rebuilt as text so it can be placed ahead of the inserted
                // DOCTYPE. The remainder is first set to everything after the declaration.
                if (reader.NodeType == XmlNodeType.XmlDeclaration)
                {
                    XmlDocument doc = new XmlDocument();
                    string version = reader.GetAttribute("version");
                    string encoding = reader.GetAttribute("encoding");
                    string standalone = reader.GetAttribute("standalone");

                    xmlDecl = doc.CreateXmlDeclaration(version, encoding, standalone).OuterXml;

                    // we need to skip defs here
                    remainder = reader.GetRemainder().ReadToEnd();

                    // A second reader restarts from the beginning so it can step past the
                    // declaration and any whitespace to check whether a DOCTYPE follows. If one
                    // does, the remainder then skips it too.
                    reader = new XmlTextReader(new StringReader(resourceString));
                    reader.Read();
                    reader.Read();

                    while (reader.NodeType == XmlNodeType.Whitespace)
                        reader.Read();

                    hasDocType = reader.NodeType == XmlNodeType.DocumentType;
                    if (hasDocType)
                        remainder = reader.GetRemainder().ReadToEnd();
                    
                }
                else if (reader.NodeType == XmlNodeType.DocumentType)
                {
                    hasDocType = true;
                    remainder = reader.GetRemainder().ReadToEnd();
                }
                else
                    hasDocType = false;

                reader.Close();

                // Joins the declaration, the shared DOCTYPE and the rest so the fragment's
                // entities are defined. A stylesheet with its own DOCTYPE keeps it, and content
                // that starts with neither node gets the fragment in front of all of it.
                if (!hasDocType && docTypeWithEntitiesFragment != null)
                {
                    resourceString = "";
                    resourceString += xmlDecl;
                    resourceString += docTypeWithEntitiesFragment;
                    resourceString += remainder;
                }

                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(resourceString);
                // Only successful builds are cached, so a failed name is tried again on the next
                // call.
                xsltCache.Add(resourceName, buffer);
                return new MemoryStream(buffer);
            }
            catch (Exception e)
            {
                // The failure is logged, then a file with the same name under a relative
                // BackupReporting folder is tried; that stream is not cached.
                WelmeVio.Logging.EventLog.UnsavedLog(e.ToString());
                try
                {
                    string path = "BackupReporting/" + resourceName;
                    return new FileStream(path, FileMode.Open);
                }
                catch (Exception fallbackException)
                {
                    WelmeVio.Logging.EventLog.UnsavedLog(fallbackException.ToString());
                    // Returns null when both the resource and the file fail, after logging the
                    // second error.
                    return null;
                }
            }
        }
    }
}
