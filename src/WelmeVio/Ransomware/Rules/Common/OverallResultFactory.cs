/*
 * Builds the starting overall result for a scan from the detector options. A header records the
 * job id, sequence number, playlist, scanned paths and the job status read from product
 * configuration. Per-job values from the settings and job facades are added only when a job id is
 * present. Dates taken from the options and facades are converted to local time before they are
 * stored.
 */
using System;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Facades.Configuration;
using WelmeVio.Ransomware.Facades.Job;

namespace WelmeVio.Ransomware.Rules.Common
{
    public class OverallResultFactory : IOverallResultFactory
    {
        private readonly ICryptoSafeGuardSettingsFacade cryptoSafeGuardSettingsFacade;
        private readonly IProductConfigFacade productConfigFacade;
        private readonly IJobFacade jobFacade;

        public OverallResultFactory(
            ICryptoSafeGuardSettingsFacade cryptoSafeGuardSettingsFacade,
            IProductConfigFacade productConfigFacade,
            IJobFacade jobFacade)
        {
            this.cryptoSafeGuardSettingsFacade = cryptoSafeGuardSettingsFacade;
            this.productConfigFacade = productConfigFacade;
            this.jobFacade = jobFacade;
        }

        public IOverallResult CreateOverallResult(RansomwareDetectorOptions options)
        {
            // Create the overall result based on the header built from options, and the extra values
            // for playlist options.
            int? jobNumber = options.JobId;
            OverallResultHeader overallResultHeader = new OverallResultHeader
            {
                JobId = jobNumber,
                SequenceNumber = options.SequenceNumber,
                PreviousGlobalJobStatus = productConfigFacade.GetCryptoSafeGuardJobStatus(),
                Playlist = options.Playlist,
                ScannedPaths = options.Paths,
            };

            // The earliest modification date is set only when the options give one; otherwise the
            // header keeps its default.
            if (options.ModifiedSince != null)
            {
                overallResultHeader.EarliestModificationDateForScan = options.ModifiedSince.Value.ToLocalTime();
            }

            // Scans without a job id skip the per-job lookups entirely.
            if (jobNumber != null)
            {
                PopulateHeaderJobValues(overallResultHeader, jobNumber.Value);
            }

            // Playlist options go on the result itself, not on the header.
            return new OverallResult
            {
                Header = overallResultHeader,
                PlaylistOptions = options.PlaylistOptions
            };
        }

        private void PopulateHeaderJobValues(OverallResultHeader header, int jobId)
        {
            header.PreviousNumberOfConsecutiveSafeScans = cryptoSafeGuardSettingsFacade.GetNumberOfConsecutiveSafeScans(jobId);
            header.PreviousJobGracePeriodStatus = cryptoSafeGuardSettingsFacade.IsInGracePeriod(jobId);
            // The incremental scan epoch is always converted, whereas the job modification time
            // may be absent and is then left unset.
            header.JobIncrementalScanEpoch = cryptoSafeGuardSettingsFacade.GetCryptoSafeGuardIncrementalScanEpoch(jobId).ToLocalTime();

            DateTime? jobModificationDateTime = jobFacade.GetJobModifiedDateTime(jobId);
            if (jobModificationDateTime != null)
            {
                header.JobModificationDateTime = jobModificationDateTime.Value.ToLocalTime();
            }
        }
    }
}
