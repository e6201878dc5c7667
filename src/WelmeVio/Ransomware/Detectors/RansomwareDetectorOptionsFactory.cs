using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Configuration;
using WelmeVio.Ransomware.Deserializers;
using WelmeVio.Ransomware.Facades.Job;
using WelmeVio.Ransomware.Facades.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace WelmeVio.Ransomware.Detectors
{
    /// <summary>
    /// Builds options for job-driven scans; these are never rescans.
    /// </summary>
    public class RansomwareDetectorOptionsFactory : IRansomwareDetectorOptionsFactory
    {
        private readonly IResultDeserializer resultDeserializer;
        private readonly IConfigurationProvider configurationProvider;
        private readonly IJobFacade jobFacade;
        private readonly ILoggingFacade loggingFacade;

        public RansomwareDetectorOptionsFactory(
            IResultDeserializer resultDeserializer,
            IConfigurationProvider configurationProvider,
            IJobFacade jobFacade,
            ILoggingFacade loggingFacade)
        {
            this.resultDeserializer = resultDeserializer;
            this.configurationProvider = configurationProvider;
            this.jobFacade = jobFacade;
            this.loggingFacade = loggingFacade;
        }

        public RansomwareDetectorOptions CreateRansomwareDetectorOptions(IEnumerable<RansomwareDetectorPath> paths, int? jobId, int? sequenceNumber, DateTime incrementalScanEpoch, CancellationToken cancellationToken)
        {
            return new RansomwareDetectorOptions(
                playlist: configurationProvider.DetectorPlaylist,
                paths: paths?.ToList(),
                rescan: false,
                jobId: jobId,
                sequenceNumber: sequenceNumber,
                modifiedSince: GetModifiedSince(jobId, incrementalScanEpoch),
                outputXmlFile: GetOutputXmlFile(jobId, sequenceNumber),
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Incremental scans start from the last safe result. They fall back to the epoch, and
        /// restart the grace period, whenever that result is missing or stale.
        /// </summary>
        private DateTime GetModifiedSince(int? jobId, DateTime incrementalScanEpoch)
        {
            if (!jobId.HasValue)
            {
                loggingFacade.Log($"GetLastSafeScanDateTime - Job ID is null so performing scan since epoch '{incrementalScanEpoch}'");
                return incrementalScanEpoch;
            }

            // Always reads the last safe result in full; the caller's cancellation token does not
            // reach this read.
            CryptoSafeGuardResultFileInfo resultFileInfo = resultDeserializer.DeserializeLastSavedSafeResult(jobId.Value, CancellationToken.None);

            if (resultFileInfo == null)
            {
                loggingFacade.Log(
                    $"GetLastSafeScanDateTime - No safe scan result found for job {jobId}, so restarting grace period and performing scan since epoch '{incrementalScanEpoch}'");
                jobFacade.RestartJobGracePeriod(jobId.Value);
                return incrementalScanEpoch;
            }

            DateTime scanDateTime = resultFileInfo.CreationTime;

            DateTime? lastConfigurationModifiedDateTime = jobFacade.GetJobModifiedDateTime(jobId.Value);
            // If the job has no modified time, this comparison is false and the last safe scan
            // time is kept.
            if (lastConfigurationModifiedDateTime > scanDateTime)
            {
                loggingFacade.Log(
                    $"GetLastSafeScanDateTime - Job {jobId} configuration has been modified on '{lastConfigurationModifiedDateTime}' which is after last safe scan time '{scanDateTime}', so restarting grace period and performing scan since epoch '{incrementalScanEpoch}'");
                jobFacade.RestartJobGracePeriod(jobId.Value);
                return incrementalScanEpoch;
            }

            loggingFacade.Log($"GetLastSafeScanDateTime - Last safe result date/time found - '{scanDateTime}'");

            // Files changed since this moment are scanned, so a scan builds on the last safe run.
            return scanDateTime;
        }

        /// <summary>
        /// Results go to "&lt;jobId&gt;.&lt;sequenceNumber&gt;.xml", for example 12.3.xml, and are
        /// written only when both numbers are known.
        /// </summary>
        private string GetOutputXmlFile(int? jobId, int? sequenceNumber)
        {
            if (!jobId.HasValue || !sequenceNumber.HasValue)
            {
                return null;
            }

            return Path.Combine(configurationProvider.DetectorResultsDirectory,
                $"{jobId}.{sequenceNumber}.xml");
        }
    }
}
