/*
 * Holds request counters and rates reported for the cloud limiter as plain serializable property
 * bags. Nothing here computes the values: every property starts at zero and is set from outside.
 * The base class carries a summary set, and the full class adds further counters and a longer text
 * form.
 */
using System;
using WelmeVio.Statistics;

namespace WelmeVio.Cloud
{
    [Serializable]
    internal class CloudLimiterRequestsStats : ICloudLimiterRequestsStats
    {
        public long TotalGet { get; set; } = 0L;
        public long TotalPut { get; set; } = 0L;
        public long FailedGet { get; set; } = 0L;
        public long FailedPut { get; set; } = 0L;
        public int MaxGetPerSec { get; set; } = 0;
        public int MaxPutPerSec { get; set; } = 0;
        public int TotalGetAvg { get; set; } = 0;
        public int TotalPutAvg { get; set; } = 0;
        public long BeforeGet { get; set; } = 0L;
        public long BeforePut { get; set; } = 0L;
        public long BeforeGetMax2 { get; set; } = 0L;
        public long BeforePutMax2 { get; set; } = 0L;

        /// <summary>
        /// Prints only the per-second, max and average values; the total and failed counts are kept
        /// but not shown here.
        /// </summary>
        public override string ToString()
        {
            return $"R/W PerSec: {BeforeGet}/{BeforePut} (Max: {BeforeGetMax2}/{BeforePutMax2}); TotalAvg: {TotalGetAvg}/{TotalPutAvg}";
        }
    }
    [Serializable]
    internal class CloudLimiterRequestsStatsFull : CloudLimiterRequestsStats, ICloudLimiterRequestsStats
    {
        public long ElapsedMs { get; set; } = 0L;
        public long SlowDownGet { get; set; } = 0L;
        public long SlowDownPut { get; set; } = 0L;
        public long CurrentGet { get; set; } = 0L;
        public long CurrentPut { get; set; } = 0L;
        public long CurrentGetMax { get; set; } = 0L;
        public long CurrentPutMax { get; set; } = 0L;
        public long BeforeGetMax { get; set; } = 0L;
        public long BeforePutMax { get; set; } = 0L;
        public int BeforeGetAvg { get; set; } = 0;
        public int BeforePutAvg { get; set; } = 0;
        public int RateIdxGet { get; set; } = 0;
        public int RateIdxPut { get; set; } = 0;

        /// <summary>
        /// Lists every property of both classes, each GET/PUT pair written as get/put. This is the
        /// detailed counterpart of the base summary.
        /// </summary>
        public override string ToString()
        {
            return $"R/W ({ElapsedMs}) PerSec: {BeforeGet}/{BeforePut} (Avg60s: {BeforeGetAvg}/{BeforePutAvg}, Max: {BeforeGetMax}/{BeforePutMax}, Max2: {BeforeGetMax2}/{BeforePutMax2}); Waiting: {CurrentGet}/{CurrentPut} (Max: {CurrentGetMax}/{CurrentPutMax}); Total: {TotalGet}/{TotalPut} (Avg: {TotalGetAvg}/{TotalPutAvg}); Failed: {FailedGet}/{FailedPut}; SD: {SlowDownGet}/{SlowDownPut}; RX: {RateIdxGet}/{RateIdxPut}";
        }
    }
}
