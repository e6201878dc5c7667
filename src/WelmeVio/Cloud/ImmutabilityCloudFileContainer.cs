/*
 * Tracks a container's object-lock state in three integer fields, each read and written through
 * Interlocked so that threads always see whole values. The retention field packs three cases into
 * one long: -1 means the lock configuration has not been checked yet, 0 means no lock, and any
 * other value is a retain-until time stored with DateTime.ToBinary. Subclasses set this state
 * through the protected setters. The public members report the live values, while the Cached
 * properties take a one-time snapshot on first read.
 */
using System;
using System.Threading;
using WelmeVio.Logging;
using WelmeVio.Statistics;

namespace WelmeVio.Cloud
{
	internal abstract class ImmutabilityCloudFileContainer : VersioningCloudFileContainer
	{
		/// <summary>
		/// Each Lazy runs its factory once, on the first read of the matching Cached property.
		/// Those properties must therefore be read only after the subclass has stored its final
		/// lock state. A factory exception, such as the one IsObjectLockEnabled throws while the
		/// state is still -1, is also kept and rethrown on every later read.
		/// </summary>
		readonly Lazy<bool> _cachedIsObjectLockEnabled;
		readonly Lazy<ObjectLockMode> _cachedObjectLockMode;
		readonly Lazy<bool> _cachedIsObjectLockDefaultRetentionConfigured;
		readonly Lazy<DateTime> _cachedRetainUntilDateBase;
		protected readonly ExtendLockStats _extendLockStats = new ExtendLockStats();
		
		protected abstract string ContainerName { get; }

		public ImmutabilityCloudFileContainer()
		{
			// Starts in the unchecked state (-1), in Compliance mode and with no default
			// retention, so IsObjectLockChecked reports false until a subclass sets the retention.
			SetObjectLockRetentionDays(-1);
            SetObjectLockMode(ObjectLockMode.Compliance);
			SetObjectLockDefaultRetentionConfigured(false);
		
			EventLog.LogDebug(GetType().Name, string.Format("{0}: {1}", nameof(CloudProperties.ObjectLockMaxOverProtectionRetentionDaysCap), CloudProperties.ObjectLockMaxOverProtectionRetentionDaysCap));
			if (CloudProperties.TestingConsiderDaysAsHours)
			{
				EventLog.LogDebug(GetType().Name, string.Format("{0}: {1}", nameof(CloudProperties.TestingConsiderDaysAsHours), CloudProperties.TestingConsiderDaysAsHours));
			}

			_cachedIsObjectLockEnabled = new Lazy<bool>(() => { return IsObjectLockEnabled; });
			_cachedObjectLockMode = new Lazy<ObjectLockMode>(() => { return GetObjectLockMode(); });
			_cachedIsObjectLockDefaultRetentionConfigured = new Lazy<bool>(() => { return IsObjectLockDefaultRetentionConfigured(); });
			_cachedRetainUntilDateBase = new Lazy<DateTime>(() => { return GetRetainUntilDateBase(); });
		}

		#region ImmutabilityCloudFileContainer
		public override bool IsObjectLockChecked
		{
			get
			{
				// CompareExchange with equal value and comparand never changes the field. Here it
				// serves as an atomic read of the 64-bit value.
				if (Interlocked.CompareExchange(ref _objectLockRetainUntilDateFromNow, 0, 0) == -1)
                {
					return false;
				}
				return true;
			}
		}

		public override bool IsObjectLockEnabled
		{
			get
			{
				long objectLockRetainUntilDateFromNow = Interlocked.CompareExchange(ref _objectLockRetainUntilDateFromNow, 0, 0);
				if (objectLockRetainUntilDateFromNow == -1)
				{
					throw new InvalidOperationException(string.Format("{0}() should be called first!", nameof(CheckObjectLockConfiguration)));
				}

				// Any stored retain-until time counts as enabled; only 0 means no lock.
				return objectLockRetainUntilDateFromNow != 0;
			}
		}

		protected bool IsObjectLockEnabledCached
		{
			get
			{
				return _cachedIsObjectLockEnabled.Value;
            }
        }

		public override ICloudObjectLockStats ObjectLockStats
		{
			get
			{
				// Reads the live, uncached state on every call, so it throws
				// InvalidOperationException if the lock configuration has not been checked yet.
				// Mode and expiry are filled in only when the lock is enabled.
				var cloudObjectLockStats = new CloudObjectLockStats
				{
					ContainerName = ContainerName,
					IsImmutabilityEnabled = IsObjectLockEnabled,
				};

				cloudObjectLockStats.ImmutabilityType = IsObjectLockEnabled ? GetObjectLockMode().ToString() : "";
				cloudObjectLockStats.RetentionPeriodExpiresOn = IsObjectLockEnabled ? GetRetainUntilDateBase() : default(DateTime?);

				return cloudObjectLockStats;
			}
		}

		public override void LogStatistics()
		{
			EventLog.LogDebug(nameof(LogStatistics), string.Format(
				"ExtendLockAsync Stats - ({0}:{1}:{2})",
				_extendLockStats?.GetTotalCount(),
				_extendLockStats?.GetErrorCount(),
				_extendLockStats?.GetLockedCount()
				)
			);
		}
		#endregion

		#region RetentionInDays
		long _objectLockRetainUntilDateFromNow;

		/// <summary>
		/// NOTE: days = -1, => don't set - will be considered
		/// NOTE: days = 0, => set to current time - will be considered
		/// </summary>
		protected void SetObjectLockRetentionDays(int days)
		{
			if (days < -1)
			{
				throw new InvalidOperationException(string.Format("{0}-days({1}) unexpected", nameof(SetObjectLockRetentionDays), days));
			}

			if (days > 0) // NOTE:needed for TestingConsiderDaysAsHours
			{
				var dateTimeNow = DateTime.UtcNow; // NOTE: IMPORTANT - ADLS & AWS S3 does not save time < minute 
				// Drops the seconds and smaller ticks before adding the days (or hours under
				// TestingConsiderDaysAsHours). For example, 10:17:42.5 becomes 10:17:00, and a
				// 7-day retention set then yields 10:17:00 seven days later.
				dateTimeNow = dateTimeNow.AddTicks(-(dateTimeNow.Ticks % TimeSpan.FromMinutes(1).Ticks));

				var retainUntilDateFromNow = CloudProperties.AddDaysToRetainUntilDate(dateTimeNow, (uint)days);
				EventLog.LogDebug(GetType().Name, string.Format("{0}: {1}", nameof(SetRetainUntilDate), retainUntilDateFromNow));
				SetRetainUntilDate(retainUntilDateFromNow);
            }
			else
			{
				// -1 and 0 are stored as they are. -1 puts the container back in the unchecked
				// state, and IsObjectLockEnabled reads 0 as no lock.
				Interlocked.Exchange(ref _objectLockRetainUntilDateFromNow, days);
			}
		}

		protected void SetRetainUntilDate(DateTime dateTime)
		{
			Interlocked.Exchange(ref _objectLockRetainUntilDateFromNow, dateTime.ToBinary());
		}

		/// <summary>
		/// Decodes the stored long with FromBinary. The result is meaningful only when the lock is
		/// enabled, since -1 and 0 are state markers rather than encoded times.
		/// </summary>
		protected DateTime GetRetainUntilDateBase()
		{
			return DateTime.FromBinary(Interlocked.CompareExchange(ref _objectLockRetainUntilDateFromNow, 0, 0));
		}

		protected DateTime RetainUntilDateBaseCached
		{
			get
			{
				return _cachedRetainUntilDateBase.Value;
			}
		}

		/// <summary>
		/// Both values come from the one-time snapshots, so later calls to
		/// SetObjectLockRetentionDays or SetRetainUntilDate do not change what this returns.
		/// Without a lock it returns default(DateTime).
		/// </summary>
		public override DateTime GetRetainUntilDate()
		{
			if (IsObjectLockEnabledCached)
			{
				return RetainUntilDateBaseCached;
			}
			else
			{
				return default(DateTime);
			}
		}
		#endregion

		#region IsObjectLockDefaultRetentionConfigured
		int _objectLockDefaultRetentionConfigured;

		protected bool IsObjectLockDefaultRetentionConfigured()
		{
			// The testing switch that turns days into hours also forces this to report no default
			// retention, whatever value is stored.
			if (CloudProperties.TestingConsiderDaysAsHours)
			{
				return false;
			}

			return Interlocked.CompareExchange(ref _objectLockDefaultRetentionConfigured, 0, 0) != 0;
		}

		protected bool IsObjectLockDefaultRetentionConfiguredCached
		{
			get
			{
				return _cachedIsObjectLockDefaultRetentionConfigured.Value;
			}
		}

		protected void SetObjectLockDefaultRetentionConfigured(bool configured)
		{
			Interlocked.Exchange(ref _objectLockDefaultRetentionConfigured, configured ? 1 : 0);
		}
		#endregion

		#region ObjectLockMode
		/// <summary>
		/// Holds the ObjectLockMode as an int so it can go through Interlocked. The constructor
		/// sets it to Compliance before any read.
		/// </summary>
		int _objectLockMode = 0;
	
		public override ObjectLockMode GetObjectLockMode()
		{
			return (ObjectLockMode)Interlocked.CompareExchange(ref _objectLockMode, 0, 0);
        }
		
		protected ObjectLockMode ObjectLockModeCached
		{
            get
            {
                return _cachedObjectLockMode.Value;
            }
        }

		protected void SetObjectLockMode(ObjectLockMode lockMode)
		{
			Interlocked.Exchange(ref _objectLockMode, (int)lockMode);
		}
		#endregion
	}
}
