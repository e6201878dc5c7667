/*
 * Read-only request statistics as paired Get and Put properties: long totals, failures and Before
 * counts, and int per-second maxima and averages.
 */
using WelmeVio.Functional;


namespace WelmeVio.Statistics {
public interface ICloudLimiterRequestsStats {
	long TotalGet { get; }
	long TotalPut { get; }
	long FailedGet { get; }
	long FailedPut { get; }
	int MaxGetPerSec { get; }
	int MaxPutPerSec { get; }
	int TotalGetAvg { get; }
	int TotalPutAvg { get; }
	long BeforeGet { get; }
	long BeforePut { get; }
	long BeforeGetMax2 { get; }
	long BeforePutMax2 { get; }
}
}
