/*
 * Serializable snapshot of a cloud request limiter's GET and PUT counters, taken once from an
 * ICloudLimiterRequestsStats and exposed only through read-only properties. The stats constructor
 * copies totals, failures, per-second peaks and averages, and derives failure percentages rounded
 * to two decimals. The parameterless and serialization constructors set no fields themselves.
 */
using WelmeVio.Settings;
using System;

namespace WelmeVio.Statistics
{
  [Serializable]
  [ClassSetting( ClassSectionType.NoSection )]
  public class CloudLimiterRequestsStatsSettings : SettingsBase
  {
    [Setting]
    private int maxGetPerSec;

    [Setting]
    private int maxPutPerSec;

    [Setting]
    private int totalGetAvg;

    [Setting]
    private int totalPutAvg;

    [Setting]
    private long totalGetMax;

    [Setting]
    private long totalPutMax;

    [Setting]
    private long totalGetReqs;

    [Setting]
    private long totalPutReqs;

    [Setting]
    private long totalGetFailed;

    [Setting]
    private long totalPutFailed;

    [Setting]
    private double totalGetFailedPrc;

    [Setting]
    private double totalPutFailedPrc;

    public CloudLimiterRequestsStatsSettings( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) { }

    public CloudLimiterRequestsStatsSettings() { }

    public CloudLimiterRequestsStatsSettings( ICloudLimiterRequestsStats stats )
    {
      // The interface's int counters are widened to long when stored here.
      totalGetReqs = stats.TotalGet;
      totalPutReqs = stats.TotalPut;
      totalGetFailed = stats.FailedGet;
      totalPutFailed = stats.FailedPut;

      // The percentage is computed only when there were requests, so with zero GETs it stays 0
      // instead of dividing by zero. Example: 3 failed out of 400 gives 0.75.
      if ( totalGetReqs > 0 ) totalGetFailedPrc = Math.Round( ( ( double ) totalGetFailed ) / ( ( double ) totalGetReqs ) * 100.0, 2 );
      // The same guard applies for PUT. Example: 1 failed out of 3 gives 33.333…, which rounds to
      // 33.33.
      if ( totalPutReqs > 0 ) totalPutFailedPrc = Math.Round( ( ( double ) totalPutFailed ) / ( ( double ) totalPutReqs ) * 100.0, 2 );

      maxGetPerSec = stats.MaxGetPerSec;
      maxPutPerSec = stats.MaxPutPerSec;
      totalGetAvg = stats.TotalGetAvg;
      totalPutAvg = stats.TotalPutAvg;
      // TotalGetMax and TotalPutMax take the BeforeGetMax2 and BeforePutMax2 values.
      totalGetMax = stats.BeforeGetMax2;
      totalPutMax = stats.BeforePutMax2;
    }

    public int MaxGetPerSec { get { return maxGetPerSec; } }

    public int MaxPutPerSec { get { return maxPutPerSec; } }

    public int TotalGetAvg { get { return totalGetAvg; } }

    public int TotalPutAvg { get { return totalPutAvg; } }

    public long TotalGetMax { get { return totalGetMax; } }

    public long TotalPutMax { get { return totalPutMax; } }

    public long TotalGetReqs { get { return totalGetReqs; } }

    public long TotalPutReqs { get { return totalPutReqs; } }

    public long TotalGetFailed { get { return totalGetFailed; } }

    public long TotalPutFailed { get { return totalPutFailed; } }

    public double TotalGetFailedPrc { get { return totalGetFailedPrc; } }

    public double TotalPutFailedPrc { get { return totalPutFailedPrc; } }
  }
}
