/*
 * Holds read-only backup engine statistics that are filled through one of two constructors. One
 * constructor sets only the two index re-creation flags. The other sets only the immutability
 * settings and the cloud limiter request stats. Whatever the chosen constructor does not set stays
 * null.
 */
using System;
using WelmeVio.Statistics;

namespace WelmeVio.BA.Statistics
{
	[Serializable]
	public class BackupEngineStats
	{
		private readonly bool? _reCreateIndexQuickOneTime;
        private readonly bool? _reCreateIndexOneTime;
        private readonly bool? _isImmutabilityEnabled;
        private readonly string _immutabilityType;
        private readonly int? _daysToLockExpiry;
        private readonly CloudLimiterRequestsStatsSettings _requestsStats;

		/// <summary>
		/// Sets only the index re-creation flags, so IsImmutabilityEnabled, ImmutabilityType,
		/// DaysToLockExpiry and RequestsStats read as null.
		/// </summary>
		public BackupEngineStats(bool? reCreateIndexQuickOneTime, bool? reCreateIndexOneTime)
		{
			_reCreateIndexQuickOneTime = reCreateIndexQuickOneTime;
			_reCreateIndexOneTime = reCreateIndexOneTime;
		}

        /// <summary>
        /// Sets only the immutability and request-stats values, so both index re-creation
        /// properties read as null.
        /// </summary>
        public BackupEngineStats(bool? isImmutabilityEnabled, string immutabilityType, int? daysToLockExpiry, CloudLimiterRequestsStatsSettings requestsStats)
        {
            _isImmutabilityEnabled = isImmutabilityEnabled;
            _immutabilityType = immutabilityType;
            _daysToLockExpiry = daysToLockExpiry;
            _requestsStats = requestsStats;
        }

		public bool? ReCreateIndexQuickOneTime
		{
			get { return _reCreateIndexQuickOneTime; }
		}

		public bool? ReCreateIndexOneTime
		{
			get { return _reCreateIndexOneTime; }
		}

        public bool? IsImmutabilityEnabled
        {
            get { return _isImmutabilityEnabled; }
        }

        public string ImmutabilityType
        {
            get { return _immutabilityType; }
        }

        public int? DaysToLockExpiry
        {
            get { return _daysToLockExpiry; }
        }

        public CloudLimiterRequestsStatsSettings RequestsStats
        {
            get { return _requestsStats; }
        }
	}
}
