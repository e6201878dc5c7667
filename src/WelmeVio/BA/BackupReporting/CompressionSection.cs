/*
 * Report section for a compression step. It holds the original and compressed byte counts, a
 * compression type and start and end times. From these it derives a ratio and a duration for
 * plain-text and XML output. Start and End stamp the current time; both default to construction
 * time, so the duration stays zero unless they are called.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WelmeVio.BA.Notifications;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
	[ClassSetting(ClassSectionType.CS_SECTION)]
	[SettingContext("not currently in use", "")]
	[Serializable]
	public class CompressionSection : GenericLogSection
	{
		#region member variables

		[LocalizedSetting] private static string lsSectionHeader = "Compression Report";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsOriginalSizeFormat = "Original size: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsCompressedSizeFormat = "Compressed size: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsCompressionRatioFormat = "Compression ratio: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsDurationFormat = "Duration: {0}\n";
		[LocalizedSetting] private static string lsShortName = "Compression";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsDetailedLog = "Detailed Log:\n---{0}\n---\n";

		[LocalizedSetting] private static string lsCompressionTableHeading1 = "Compression";
		[LocalizedSetting] private static string lsCompressionTableHeading2 = "Data";
		[LocalizedSetting] private static string lsCompressionTableRow1 = "Original Size";
		[LocalizedSetting] private static string lsCompressionTableRow2 = "Compressed Size";
		[LocalizedSetting] private static string lsCompressionTableRow3 = "Compression Ratio";
		[LocalizedSetting] private static string lsCompressionTableRow4 = "Duration";
		[LocalizedSetting] private static string lsCompressionTableRow5 = "Compression Log";

		[Setting] private ulong originalSize;
		[Setting] private ulong compressedSize;
		[Setting] string compressionType;

		[Setting] private DateTime startDateTime;
		[Setting] private DateTime endDateTime;

		#endregion

		// constructors

		public CompressionSection()
		{
			// Both stamps take the same moment, so Duration starts at zero.
			startDateTime = DateTimeEx.Now;
			endDateTime = DateTimeEx.Now;
		}

		public CompressionSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		// properties

		public override string ShortName
		{
			get { return lsShortName; }
		}

		public ulong OriginalSize
		{
			get
			{
				return originalSize;
			}
			set
			{
				originalSize = value;
			}
		}

		public ulong CompressedSize
		{
			get
			{
				return compressedSize;
			}
			set
			{
				compressedSize = value;
			}
		}

		public string CompressionType
		{
			get
			{
				return compressionType;
			}
			set
			{
				compressionType = value;
			}
		}

		public string CompressionRatio
		{
			get
			{
				// For example, 1000 original bytes and 250 compressed bytes give 4, shown as
				// "4:1"; the float is formatted with the current culture.
				return CalculateCompressionRatio() + ":1";
			}
		}

        public float CalculateCompressionRatio()
        {
            // When the compressed size is zero, the method returns 0 rather than dividing, which
            // shows as "0:1".
            if (compressedSize > 0UL)
            {
                // The float cast comes before the division; a ulong division would truncate,
                // turning 1000/300 into 3 instead of about 3.33.
                return (float)originalSize / compressedSize;
            }

            return 0.0f;
        }

		public TimeSpan Duration
		{
			get
			{
				// Negative if End was stamped earlier than Start, or if Start was called again
				// after End.
				return endDateTime - startDateTime;
			}
		}

		// public members

		public void Start()
		{
			startDateTime = DateTimeEx.Now;
		}

		public void End()
		{
			endDateTime = DateTimeEx.Now;
		}

		//
		// ToPlainText methods and supporting member methods
		//

		public override string ToPlainText()
		{
			StringBuilder sb = new StringBuilder();

			// The header is passed as a format string, so any braces in it are read as
			// placeholders.
			sb.AppendFormat(TextMajorHeader(lsSectionHeader, Status));

			sb.AppendFormat(lsOriginalSizeFormat, originalSize);
			sb.AppendFormat(lsCompressedSizeFormat, compressedSize);
			sb.AppendFormat(lsCompressionRatioFormat, CompressionRatio);
			// The plain-text output uses TimeSpan's default format, such as 00:01:05, while the
			// XML uses the notification duration string.
			sb.AppendFormat(lsDurationFormat, Duration);

			// The detailed log block is added only when the log contains more than whitespace.
			if (Log != null && Log.Trim().Length > 0)
				sb.AppendFormat(lsDetailedLog, Log);

			sb.Append(TextSmallBreak());

			return sb.ToString();
		}

		public override string ToSmallSummary()
		{
			return string.Empty;
		}

		//
		// Xml generation for plain text and high res bitmaps
		//

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			// The XML shows sizes through the byte-size formatter, while plain text shows the raw
			// byte counts.
			WritePropertyElement(writer, "originalSize", SimpleByteSizeFormatter.FormatSize(originalSize));
			WritePropertyElement(writer, "compressedSize", SimpleByteSizeFormatter.FormatSize(compressedSize));
			WritePropertyElement(writer, "compressionRatio", CompressionRatio.ToString());

			WritePropertyElement(writer, "duration", Notification.GetDurationString(Duration));
			// Normalises line endings in three passes: CRLF becomes LF, lone CR becomes LF, then
			// every LF becomes CRLF. For example, "a\rb\r\nc" becomes "a\r\nb\r\nc".
			WritePropertyElement(writer, "log", Log.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n").Trim());
		}
	}
}
