/*
 * Read-only view of a cloud request limiter's GET and PUT counters: per-second peaks, averages,
 * totals, failures and delay values, read when building the stats snapshot.
 */
using System.Collections.Concurrent;

namespace WelmeVio.Statistics
{
	public interface ICloudLimiterRequestsStats
	{
		int MaxGetPerSec { get; }
		int MaxPutPerSec { get; }
		int TotalGetAvg { get; }
		int TotalPutAvg { get; }
		long BeforeGetMax2 { get; }
		long BeforePutMax2 { get; }
		int TotalGet { get; }
		int TotalPut { get; }
		int FailedGet { get; }
		int FailedPut { get; }
		int PossibleGetDelay { get; }
		int PossiblePutDelay { get; }
	}
}
