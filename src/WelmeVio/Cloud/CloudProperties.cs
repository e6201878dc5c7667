/*
 * Collects static helpers and registry-backed switches for cloud containers. These map chunk
 * hashes to object names under a fixed prefix, pick and combine retain-until dates for object
 * lock, and size the extra retention days. Registry values are read once and kept for the process:
 * ContainerVersion through a nullable field, and the other switches through Lazy instances. A
 * default DateTime means "no date" throughout, and "{D}" is the text shown for a missing version
 * id or date.
 */
using System;
using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Traverser;

namespace WelmeVio.Cloud
{
	public class CloudProperties
	{
		public const int Version0 = 0;
        public const int Version1 = 1;
        public const int Version2 = 2;
        const int CurrentVersion = Version2;

        static int? _containerVersionCached;
		/// <summary>
		/// Read from the registry on first access, defaulting to Version2. The value is logged once
		/// and then served from the cache, so a registry change is seen only in a new process.
		/// </summary>
		public static int ContainerVersion
		{
			get
			{
				if (_containerVersionCached == null)
				{
					_containerVersionCached = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCCurrentContainerVersionForTroubleshooting", CurrentVersion);
					EventLog.LogDebug(nameof(CloudProperties), string.Format("{0}: {1}", nameof(ContainerVersion), _containerVersionCached));
				}
				return _containerVersionCached.Value;
			}
		}

		public const string BackupLabelKey = "BackupLabel";

		public static readonly string ChunksFolderName = "chunks";
		public static readonly string ChunksPrefix = ChunksFolderName + "/";

		/// <summary>
		/// Prepends the chunks prefix, so hash "ab12" becomes object name "chunks/ab12".
		/// </summary>
		public static string HashToObjectName(string hash)
		{
			return ChunksPrefix + hash;
		}

		/// <summary>
		/// Reverses HashToObjectName: "chunks/ab12" gives "ab12", and "chunks/" gives an empty
		/// string. Null, blank or differently prefixed names give null.
		/// </summary>
		public static string ObjectNameToHash(string objectName)
		{
			if (!string.IsNullOrWhiteSpace(objectName) && objectName.Length >= ChunksPrefix.Length && objectName.StartsWith(ChunksPrefix))
			{
				return objectName.Substring(ChunksPrefix.Length);
			}
			return null;
		}

		public static readonly string TempObjectName = "BATEMP";


		#region ObjectLock
		/// <summary>
		/// The RetainUntilDates per chunk (for cleanup+otherOperations) are saved under this key.
		/// </summary>
		public static readonly string RetainUntilDateArrayString = "RetainUntilDateArray";

		/// <summary>
		/// Azure (and possibly Google) fix.
		/// </summary>
		public static uint ObjectLockMaxOverProtectionRetentionDaysCap { get { return _objectLockMaxOverProtectionRetentionDaysCap.Value; } }
		/// <summary>
		/// Reads the cap once per process, defaulting to 10 days. Negative registry values are
		/// clamped to 0 before the cast to uint, and a cap of 0 turns over-protection off.
		/// </summary>
		private static readonly Lazy<uint> _objectLockMaxOverProtectionRetentionDaysCap = new Lazy<uint>(() =>
		{
			var objectLockMaxOverProtectionRetentionDaysCap = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "CCObjectLockMaxOverProtectionRetentionDays", 10);
			if (objectLockMaxOverProtectionRetentionDaysCap < 0)
			{
				objectLockMaxOverProtectionRetentionDaysCap = 0;
			}
			return (uint)objectLockMaxOverProtectionRetentionDaysCap;
		});
		/// <summary>
		/// Azure (and possibly Google) fix.
		/// </summary>
		private const uint ObjectLockOverProtectionRetentionDaysDivisor = 3;

		/// <summary>
		/// Azure (and possibly Google) fix.
		/// </summary>
		/// <returns>Values: 0 - no over-protection needed; >0 - needs over-protection.</returns>
		public static uint GetObjectLockMaxOverProtectionRetentionDays(uint? immutabilityRetentionDays)
		{
			var objectLockMaxOverProtectionRetentionDaysCap = ObjectLockMaxOverProtectionRetentionDaysCap;
			if (objectLockMaxOverProtectionRetentionDaysCap == 0)
			{
				return 0;
			}
			// With no known retention (null or 0) the full cap applies. A 1-day retention gets no
			// over-protection.
			if (immutabilityRetentionDays == null || immutabilityRetentionDays.Value == 0)
			{
				return objectLockMaxOverProtectionRetentionDaysCap;
			}
			if (immutabilityRetentionDays.Value == 1)
			{
				return 0;
			}
			// Otherwise the result is a third of the retention, rounded up and limited by the cap.
			// With a cap of 10, 7 days gives ceil(2.33) = 3, 30 days gives 10, and 45 days gives
			// min(15, 10) = 10.
			return Math.Min((uint)Math.Ceiling(immutabilityRetentionDays.Value / (double)ObjectLockOverProtectionRetentionDaysDivisor), objectLockMaxOverProtectionRetentionDaysCap);
		}

		/// <summary>
		/// Returns the earliest date from startIndex to the end. It returns default(DateTime) when
		/// the array is null or startIndex is at or past its end. A negative startIndex throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static DateTime GetMinRetainUntilDate(DateTime[] retainUntilDateArray, int startIndex)
		{
			DateTime minRetainUntilDateUtc = default(DateTime);
			if (retainUntilDateArray != null)
			{
				for (int i = startIndex; i < retainUntilDateArray.Length; i++)
				{
					// default(DateTime) also means "nothing found yet", so a default entry in the
					// array is replaced by the entry that follows it.
					if (minRetainUntilDateUtc == default(DateTime) || retainUntilDateArray[i] < minRetainUntilDateUtc)
					{
						minRetainUntilDateUtc = retainUntilDateArray[i];
					}
				}
			}
			return minRetainUntilDateUtc;
		}

		/// <summary>
		/// Returns the latest date in the whole array. Default entries never beat a real date, so
		/// the result is default(DateTime) only for a null, empty or all-default array.
		/// </summary>
		public static DateTime GetMaxRetainUntilDate(DateTime[] retainUntilDateArray)
		{
			DateTime maxRetainUntilDateUtc = default(DateTime);
			if (retainUntilDateArray != null)
			{
				foreach (var retainUntilDate in retainUntilDateArray)
				{
					if (maxRetainUntilDateUtc == default(DateTime) || retainUntilDate > maxRetainUntilDateUtc)
					{
						maxRetainUntilDateUtc = retainUntilDate;
					}
				}
			}
			return maxRetainUntilDateUtc;
		}

		/// <summary>
		/// Slot 0 serves default file ids and single-date arrays. Other file ids are spread over
		/// slots 1 to Length-1 by FileIndex modulo (Length - 1). For example, Length 4 and
		/// FileIndex 7 give 7 % 3 = 1, which selects slot 2.
		/// </summary>
		public static DateTime GetRetainUntilDate(DateTime[] retainUntilDateArray, FileIdentifier fileId)
		{
			if (retainUntilDateArray == null || retainUntilDateArray.Length == 0)
			{
				return default(DateTime);
			}
			else if (fileId.IsDefault() || retainUntilDateArray.Length == 1)
			{
				return retainUntilDateArray[0];
			}
			else
			{
				return retainUntilDateArray[1 + (fileId.FileIndex % (uint)(retainUntilDateArray.Length - 1))]; // (uint)(..) because `fileId.FileIndex % (retainUntilDateArray.Length - 1))` returns ulong for retainUntilDateArray.Length
			}
		}

		private static readonly Lazy<bool> _testingConsiderDaysAsHours = new Lazy<bool>(() => {
			return ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCTestingConsiderDaysAsHours", false);
		});

		public static bool TestingConsiderDaysAsHours { get { return _testingConsiderDaysAsHours.Value; } }

		/// <summary>
		/// Under the CCTestingConsiderDaysAsHours registry switch each day counts as an hour, so 3
		/// days adds 3 hours. The switch is read once per process.
		/// </summary>
		public static DateTime AddDaysToRetainUntilDate(DateTime dateTime, uint days)
		{
			var result = dateTime;
			if (TestingConsiderDaysAsHours)
			{
				result = result.AddHours(days);
			}
			else
			{
				result = result.AddDays(days);
			}
			return result;
		}

		static readonly Lazy<bool> _testingCleanupRetainUntilDatesOnRead = new Lazy<bool>(() =>
		{
			return ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCTestingCleanupRetainUntilDatesOnRead", false);
		});
		public static bool TestingCleanupRetainUntilDatesOnRead { get { return _testingCleanupRetainUntilDatesOnRead.Value; } }

		static readonly Lazy<bool> _testingMetadataOnlyOnTestRestore = new Lazy<bool>(() =>
		{
			return ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCTestingMetadataOnlyOnTestRestore", false);
		});
		public static bool TestingMetadataOnlyOnTestRestore { get { return _testingMetadataOnlyOnTestRestore.Value; } }
		#endregion

		static readonly int VersionIdLengthForToString = 64;

		/// <summary>
		/// 0 is reserved for a null or empty id, so a real id whose hash is 0 is mapped to -1 to
		/// keep the two cases apart.
		/// </summary>
		public static int GetVersionIdHashCode(string versionId)
		{
			if (string.IsNullOrEmpty(versionId))
            {
				return 0;
            }
			var hashCode = versionId.GetHashCode();
			if (0 == hashCode)
			{
				hashCode = -1;
			}
			return hashCode;
		}

		/// <summary>
		/// Shortens ids to at most 64 characters for display. Shorter ids are returned whole.
		/// </summary>
		public static string VersionIdToString(string versionId)
		{
			if (string.IsNullOrEmpty(versionId))
            {
				return "{D}";
			}
			return versionId.Substring(0, Math.Min(versionId.Length, VersionIdLengthForToString));
		}

		/// <summary>
		/// Formats with DateTime.ToString, so the text follows the current culture.
		/// </summary>
		public static string RetainUntilDateToString(DateTime retainUntilDate)
		{
			if (retainUntilDate == default(DateTime))
            {
				return "{D}";
            }
			return retainUntilDate.ToString();
        }
	}
}
