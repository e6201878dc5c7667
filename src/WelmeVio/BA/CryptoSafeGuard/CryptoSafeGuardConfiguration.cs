/*
 * Persisted settings for the ransomware guard's grace period. New instances start in the grace
 * period, with a zeroed counter and an incremental-scan epoch three months before now. Writing the
 * consecutive-safe-scan counter ends the grace period once it reaches the product threshold. The
 * epoch is kept as a string and parsed back on every read.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Logging;

namespace WelmeVio.BA.CryptoSafeGuard
{
	[ClassSetting(ClassSectionType.ClassSection)]
	[Serializable]
	public class CryptoSafeGuardConfiguration : SettingsBase
	{
		public CryptoSafeGuardConfiguration()
		{
			RestartGracePeriod();
			CryptoSafeGuardIncrementalScanEpoch = GenerateEpoch();
		}

		public CryptoSafeGuardConfiguration(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public static DateTime GenerateEpoch()
		{
			// Local time, not UTC, because DateTime.Now is used.
			return DateTime.Now.AddMonths(-3);
		}

		public void RestartGracePeriod()
		{
			cryptoSafeGuardNumberOfConsecutiveSafeScans = 0;
			cryptoSafeGuardInGracePeriod = true;
		}

		public int CryptoSafeGuardNumberOfConsecutiveSafeScans
		{
			get { return cryptoSafeGuardNumberOfConsecutiveSafeScans; }
			// Reaching the threshold only ever clears the flag. Only RestartGracePeriod or the
			// flag's own setter turns the grace period back on.
			set { cryptoSafeGuardNumberOfConsecutiveSafeScans = value; if (cryptoSafeGuardNumberOfConsecutiveSafeScans >= WelmeVio.Config.ProductConfig.CryptoSafeGuardGracePeriodNumberOfConsecutiveSafeScans) { cryptoSafeGuardInGracePeriod = false; } }
		}

		public bool CryptoSafeGuardInGracePeriod
		{
			get { return cryptoSafeGuardInGracePeriod; }
			set { cryptoSafeGuardInGracePeriod = value; }
		}

		public DateTime? CryptoSafeGuardIncrementalScanEpoch
		{
			get
			{
				var epochIsDeserializedSuccessfully = DateTime.TryParse(cryptoSafeGuardIncrementalScanEpoch, out DateTime epoch);

				if (epochIsDeserializedSuccessfully)
				{
					// A value that parses to DateTime.MinValue is treated as missing.
					if (epoch != default(DateTime))
					{
						return epoch;
					}
				}
				// Reached for a null, empty, unparsable or MinValue string. Callers get null
				// rather than an exception.
				EventLog.LogError(ErrorLevel.Error, "RansomwareScan", string.Empty, $"Deserialized epoch is null or malformed - {cryptoSafeGuardIncrementalScanEpoch}");
				return null;
			}
			// The round trip relies on ToString and TryParse using the same culture; null clears
			// the stored value.
			set { cryptoSafeGuardIncrementalScanEpoch = value == null ? null : value.ToString(); }
		}

		public string CryptoSafeGuardVersion
		{
			get { return cryptoSafeGuardVersion; }
			set { cryptoSafeGuardVersion = value; }
		}

		#region SettingsBase member
		public override int CurrentSettingsVersion
		{
			get
			{
				return 1;
			}
		}

		protected override bool SaveOnSettingsUpgrade
		{
			get
			{
				return true;
			}
		}

		protected override bool HandleSettingsUpgrade()
		{
			return base.HandleSettingsUpgrade();
		}
		#endregion

		[Setting]
		private int cryptoSafeGuardNumberOfConsecutiveSafeScans;

		[Setting]
		private bool cryptoSafeGuardInGracePeriod;

		[EncryptedHiddenSetting]
		private string cryptoSafeGuardIncrementalScanEpoch;

		[Setting]
		private string cryptoSafeGuardVersion;
	}
}
