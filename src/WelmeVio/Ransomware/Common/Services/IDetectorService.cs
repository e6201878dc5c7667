/*
 * Runs detection over a set of paths for a job key, sequence number and incremental epoch,
 * honoring cancellation, and returns a nullable ThreatRating.
 */
using System.Collections.Generic;
using System.Threading;

using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.FileSystem;

using System;

namespace WelmeVio.Ransomware.Common.Services
{
    public interface IDetectorService
    {
        ThreatRating? Detect(IEnumerable<RansomwareDetectorPath> paths, string jobKey, int sequenceNumber, DateTime incrementalScanEpoch, CancellationToken cancellationToken);
    }
}
