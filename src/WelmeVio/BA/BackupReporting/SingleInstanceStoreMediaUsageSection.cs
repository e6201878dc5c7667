/*
 * Reports how space on a single-instance-store backup destination is used. AddContent wraps each
 * entry as an SISContent whose compressed size is its space on the medium. The first entry in
 * contents is counted as this backup and all later ones as previous backups, so the current backup
 * has to be added first. Those two totals, the space saved by SIS and, when capacity is known,
 * their share of the capacity are written as section attributes. Each content then writes its own
 * element, with percentages measured against the largest known content size.
 */
using System;
using System.Xml;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.Serialization;

using WelmeVio.Data;
using WelmeVio.Data.Legacy;
using WelmeVio.Globalization;
using WelmeVio.Text;


using WelmeVio.Settings;


namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
	[ClassSetting( ClassSectionType.OnlyClassesInUse )]
	[SettingContext( "Information that may appear in the report, html or plaintext",
		"MC_tm_rep_plain_useage.jpg"
		)]
	public class SingleInstanceStoreMediaUsageSection : MediaUsageSection
	{
		[LocalizedSetting]
		private static string lsUsageStatsHeading = "Data usage for ";
		[LocalizedSetting]
		private static string lsUsageStatsBackup = "This Backup";
		[LocalizedSetting]
		private static string lsUsageStatsPrevBackup = "Previous Backups";
		[LocalizedSetting]
		private static string lsUsageStatsOtherData = "Other Data";
		[LocalizedSetting]
		private static string lsUsageStatsFreeSpace = "Free Space";
		[LocalizedSetting]
		private static string lsUsageStatsUnknown = "Unknown";
		[LocalizedSetting]
		private static string lsCapacityWarningElement1 = "Warning: you have exceeded ";
		[LocalizedSetting]
		private static string lsCapacityWarningElement2 = "% of the total capacity of your backup destination.";
		[LocalizedSetting]
		private static string lsFailureWarning = "PrineRex was unable to determine the overall capacity of your backup destination.";
		[LocalizedSetting]
		private static string lsUsageStatsTotalCapacity = "Total Capacity ";
		[LocalizedSetting]
		private static string lsUsageStatsDataUsed = "Data Used ";
		[LocalizedSetting]
		private static string lsBackupLocation = "Backup files residing on ";

		[LocalizedSetting]
		private static string lsKey = "Key";
		[LocalizedSetting]
		private static string lsDateBackupedUp = "Data Backed Up";
		[LocalizedSetting]
		private static string lsSizeOnMedia = "Size on Medium ";

		[LocalizedSetting]
		private static string lsSingleInstanceStats = "Single instance storage statistics";
		[LocalizedSetting]
		private static string lsSingleInstanceTotal = "Total amount of data backed up";
		[LocalizedSetting]
		private static string lsSingleInstanceTotalInStore = "Total size in single instance store";
		[LocalizedSetting]
		private static string lsSingleInstanceDuplicateData = "Space saved by SIS (duplicate data)";
		[LocalizedSetting]
		private static string lsWhatIsThis = "What is Single-Instance Storage (SIS)?";
		
		/// <summary>
		/// Content that writes its XML using figures from the enclosing
		/// SingleInstanceStoreMediaUsageSection, such as the largest backup size.
		/// </summary>
		[Serializable]
		private class SISContent : Content
		{
			public SISContent( string name, ulong size, ulong compressedSize ) : base( name, size, compressedSize )
			{
			}

			public override void WriteSectionElements(XmlTextWriter writer, MediaUsageSection mediaUsageSection)
			{
				SingleInstanceStoreMediaUsageSection sisMediaUsageSection = mediaUsageSection as SingleInstanceStoreMediaUsageSection;
				// With any other section type, nothing at all is written for this content.
				if( sisMediaUsageSection == null )
				{
					return;
				}
			
				writer.WriteStartElement( "content" );

				writer.WriteAttributeString( "name", this.Name );
				// A 25-character name becomes its first 9 characters, "..." and its last 10, which
				// is 22 characters. Names of 20 characters or fewer are used whole.
				if( this.Name.Length > 20 )
				{
					writer.WriteAttributeString( "shortname", this.Name.Substring( 0, 9) + "..." + Name.Substring(Name.Length - 10) );
				}
				else
				{
					writer.WriteAttributeString( "shortname", this.Name );
				}

				if( this.IsSizeKnown )
				{
					writer.WriteAttributeString( "size", this.Size.ToString() );
					writer.WriteAttributeString( "sizedesc", SimpleByteSizeFormatter.FormatSize(this.Size) );
					// Percentages are relative to the largest known content size, not to capacity.
					// With sizes 400 and 200, the contents get 100 and 50.
					if( sisMediaUsageSection.IsBackupsMaxSizeKnown && sisMediaUsageSection.BackupsMaxSize != 0 )
					{
						double sizePercent = 100.0 * this.Size / sisMediaUsageSection.BackupsMaxSize;
						writer.WriteAttributeString( "sizepercent", string.Format( lsPercentFormat, sizePercent ) );
						writer.WriteAttributeString( "sizepercentrounded", string.Format( lsPercentRoundedFormat, sizePercent ) );
					}

					if( this.IsCompressedSizeKnown )
					{
						writer.WriteAttributeString( "compressedsize", this.CompressedSize.ToString() );
						writer.WriteAttributeString( "compressedsizedesc", SimpleByteSizeFormatter.FormatSize(this.CompressedSize) );

						// The zero checks prevent division by zero. For example, Size 300 and
						// CompressedSize 100 give a ratio of 3 and a compressed share of about
						// 33.3 percent.
						if( CompressedSize != 0)
						{
							double compressionRatio = (double) this.Size / (double) this.CompressedSize;
							writer.WriteAttributeString( "compressionratio", string.Format( lsCompressionRatioFormat, compressionRatio ) );
							if( Size != 0 )
							{
								double sizePercent = 100.0 * this.CompressedSize / this.Size;
								writer.WriteAttributeString( "compressedsizepercent", string.Format( lsPercentFormat, sizePercent ) );
								writer.WriteAttributeString( "compressedsizepercentrounded", string.Format( lsPercentRoundedFormat, sizePercent ) );
							}
						}
					}
				}


				writer.WriteEndElement(); // content
			}
		}

		public override void AddContent(string name, ulong size, ulong spaceOnMedium )
		{
			// The space on the medium is stored as the content's compressed size, which is the
			// figure the size-on-medium properties read.
			this.contents.Add( new SISContent( name, size, spaceOnMedium ));
		}

		public ulong ThisBackupSizeOnMedium 
		{
			get 
			{
				// With no contents, this backup's size on medium is zero.
				if( this.contents.Count > 0 )
				{
					Content content = (Content) this.contents[0];
					return content.CompressedSize;
				}

				return 0;
			}
		}

		public ulong OldBackupsSizeOnMedium
		{
			get 
			{
				ulong oldBackupsSize = 0;
				// Starting at index 1 skips the entry counted as this backup.
				for( int i = 1; i < this.contents.Count; i++ )
				{
					oldBackupsSize += ((Content) this.contents[i]).CompressedSize;
				}

				return oldBackupsSize;
			}
		}

		public ulong SpaceSavedBySIS
		{
			get
			{
				// Both values are unsigned, so subtracting a larger size on medium would wrap
				// around to a huge number. For example, 500 and 300 give 200, while 300 and 500
				// give 0.
				if( BackupsDataSize < BackupsSizeOnMedium )
				{
					return 0;
				}
				return BackupsDataSize - BackupsSizeOnMedium;
			}
		}

		protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
		{
			base.WriteSectionAttributes(writer, type, isGroup, status);
			writer.WriteAttributeString( "spacesavedbysis", SpaceSavedBySIS.ToString());
			writer.WriteAttributeString( "spacesavedbysisdesc", SimpleByteSizeFormatter.FormatSize(SpaceSavedBySIS));
			writer.WriteAttributeString( "thisbackupsizeonmedium", ThisBackupSizeOnMedium.ToString());
			writer.WriteAttributeString( "thisbackupsizeonmediumdesc", SimpleByteSizeFormatter.FormatSize(ThisBackupSizeOnMedium));
			writer.WriteAttributeString( "oldbackupssizeonmedium", OldBackupsSizeOnMedium.ToString());
			writer.WriteAttributeString( "oldbackupssizeonmediumdesc", SimpleByteSizeFormatter.FormatSize(OldBackupsSizeOnMedium));
			writer.WriteAttributeString( "oldbackupsbool", OldBackupsSizeOnMedium > 0 ? "1" : "0");

			// With this backup at 25 and a capacity of 200, lastbackuppercent is 12.5. The
			// unrounded values use the invariant culture, while the rounded ones go through
			// FormatRoundedPercentForWidth.
			if( IsCapacityKnown && Capacity != 0)
			{
				double percent = 100.0 * ThisBackupSizeOnMedium / Capacity;
				writer.WriteAttributeString( "lastbackuppercent", string.Format( CultureInfo.InvariantCulture, lsPercentFormat, percent ) );
				writer.WriteAttributeString( "lastbackuppercentrounded", FormatRoundedPercentForWidth( percent ) );

				percent = 100.0 * OldBackupsSizeOnMedium / Capacity;
				writer.WriteAttributeString( "oldbackupspercent", string.Format( CultureInfo.InvariantCulture, lsPercentFormat, percent ) );
				writer.WriteAttributeString( "oldbackupspercentrounded", FormatRoundedPercentForWidth( percent ) );
			}
		}

		private ulong BackupsMaxSize
		{
			get 
			{
				ulong max = 0;
				foreach( Content content in this.contents )
				{
					if( content.IsSizeKnown && content.Size > max )
					{
						max = content.Size;
					}
				}

				// A maximum of zero, meaning no content has a known nonzero size, is reported as
				// UNKNOWN, which IsBackupsMaxSizeKnown then tests for.
				if( max == 0 )
				{
					return UNKNOWN;
				}

				return max;
			}
		}

		private bool IsBackupsMaxSizeKnown
		{
			get 
			{
				return (BackupsMaxSize != UNKNOWN);
			}
		}

		public SingleInstanceStoreMediaUsageSection()
		{
		}

		public SingleInstanceStoreMediaUsageSection( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		/// <summary>
		/// Loads the localized strings declared above once, before the class is first used.
		/// </summary>
		static SingleInstanceStoreMediaUsageSection()
		{
			LocalizedSettings.Load( typeof( SingleInstanceStoreMediaUsageSection ) );
		}
	}
}
