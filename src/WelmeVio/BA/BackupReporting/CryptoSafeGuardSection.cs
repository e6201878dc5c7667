/*
 * Holds the outcome of one CryptoSafeGuard scan (duration, number of files, result and version) as
 * persisted settings that callers set through the properties. GenerateStats packages the duration,
 * count and result, but not the version. The section adds no plain text and reports no detail
 * section.
 */
using System;

using WelmeVio.Logging;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.Statistics;

namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
	[ClassSetting(ClassSectionType.Internal)]
	public class CryptoSafeGuardSection : BackupReportSection
	{
		[LocalizedSetting]
		private static string lsShortName;

		[Setting]
		private TimeSpan scanDuration;

		[Setting]
		private int fileCount;

		[Setting]
		private CryptoSafeGuardResult result;

		[Setting]
		private string cryptoSafeGuardVersion;

		/// <summary>
		/// Settings version of this section's stored layout; it is 1 here.
		/// </summary>
		public override int CurrentSettingsVersion { get { return 1; } }

		public override string ShortName
		{
			get
			{
				return lsShortName;
			}
		}

		public TimeSpan ScanDuration
		{
			get
			{
				return scanDuration;
			}

			set
			{
				scanDuration = value;
			}
		}

		public int FileCount
		{
			get
			{
				return fileCount;
			}

			set
			{
				fileCount = value;
			}
		}

		public CryptoSafeGuardResult Result
		{
			get
			{
				return result;
			}

			set
			{
				result = value;
			}
		}

		public string CryptoSafeGuardVersion
		{
			get
			{
				return cryptoSafeGuardVersion;
			}

			set
			{
				cryptoSafeGuardVersion = value;
			}
		}

		/// <summary>
		/// Builds the stats from the current property values; the version string is not included.
		/// </summary>
		public CryptoSafeGuardStats GenerateStats()
		{
			return new CryptoSafeGuardStats(ScanDuration, FileCount, Result);
		}

		public override string ToPlainText()
		{
			return string.Empty;
		}

		public override bool HasDetailSection
		{
			get
			{
				return false;
			}
		}

		public CryptoSafeGuardSection()
		{
		}

		/// <summary>
		/// The default short name is assigned before LocalizedSettings.Load runs for the type.
		/// </summary>
		static CryptoSafeGuardSection()
		{
			lsShortName = "CryptoSafeGuard™";
			LocalizedSettings.Load(typeof(CryptoSafeGuardSection));
		}

		public CryptoSafeGuardSection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			
		}
	}
}
