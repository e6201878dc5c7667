/*
 * Answers ransomware-scan queries from the combined result of the job result files, which is
 * fetched from IResultService on every call. The suspicious files in that result are flattened
 * into one list of distinct paths and optionally filtered through the whitelist service. The list
 * is then either counted into a summary with a threat rating, or narrowed to one directory and
 * turned into sorted entries. Each entry carries a relative path and a Guest, Network or Local
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
using WelmeVio.IO;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.Services;

namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
    public class CryptoSafeGuardInfectionInfoProvider : ICryptoSafeGuardInfectionInfoProvider
    {
        private readonly IResultService resultService;

        private readonly IWhitelistService whitelistService;

        public CryptoSafeGuardInfectionInfoProvider(IResultService resultService, IWhitelistService whitelistService)
        {
            this.resultService = resultService;
            this.whitelistService = whitelistService;
        }

        /// <summary>
        /// Applying the whitelist before counting means whitelisted files lower the count and can
        /// turn the rating to NoThreat when no warnings remain.
        /// </summary>
        public CryptoSafeGuardInfectionSummary GetInfectionSummary(bool applyWhitelist)
        {
            IOverallResult result = resultService.GetCombinedResultFromJobResultFiles(CancellationToken.None);

            List<string> suspiciousFiles = GetSuspiciousFiles(result, applyWhitelist);
            List<string> warningMessages = GetWarningMessages(result);

            // The overall rating is reported only when there is a suspicious file or a warning;
            // with neither, the summary says NoThreat even if the combined result rates otherwise.
            ThreatRating threatRating = suspiciousFiles.Any() || warningMessages.Any() ? result.OverallThreatRating : ThreatRating.NoThreat;
            return new CryptoSafeGuardInfectionSummary
                   {
                       NumberOfSuspiciousFiles = suspiciousFiles.Count,
                       ThreatRating = threatRating
                   };
        }

        /// <summary>
        /// Keeps the files whose path starts with the converted directory, ignoring case, and sorts
        /// them with the default string comparer. Each file becomes an entry. When the converted
        /// directory is empty, every file passes the filter.
        /// </summary>
        public CryptoSafeGuardInfectionEntryCollection GetInfectionInfo(string directory, bool applyWhitelist)
        {
            List<string> suspiciousFiles = GetSuspiciousFiles(applyWhitelist);

            directory = directory.ToLocalPath();
            return new CryptoSafeGuardInfectionEntryCollection(
                    suspiciousFiles.Where(f => f.StartsWith(directory, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f)
                        .Select(f => CreateInfectionEntryInfo(f, directory)));
        }

        private List<string> GetSuspiciousFiles(bool applyWhitelist)
        {
            IOverallResult result = resultService.GetCombinedResultFromJobResultFiles(CancellationToken.None);

            return GetSuspiciousFiles(result, applyWhitelist);
        }

        private List<string> GetSuspiciousFiles(IOverallResult result, bool applyWhitelist)
        {
            // SuspiciousFiles maps keys to groups of file entries. The groups are flattened, each
            // path is converted with ToWindowsGuidPath, and Distinct drops repeats using a
            // case-sensitive comparison, so a file listed in several groups is counted once.
            List<string> suspiciousFiles =
                result.SuspiciousFiles.Values.SelectMany(f => f).Select(f => f.TraverserPath.ToWindowsGuidPath()).Distinct().ToList();

            if (applyWhitelist)
            {
                // The whitelist is applied after de-duplication, so it sees each path only once.
                suspiciousFiles = whitelistService.ApplyWhitelist(suspiciousFiles);
            }

            return suspiciousFiles;
        }

        private List<string> GetWarningMessages(IOverallResult result)
        {
            return result.WarningMessages.Values.SelectMany(w => w).ToList();
        }

        private CryptoSafeGuardInfectionEntryInfo CreateInfectionEntryInfo(string filePath, string directory)
        {
            CryptoSafeGuardInfectionEntryInfoPathType pathType = GetPathType(filePath);

            // With a directory, the relative path is whatever follows the prefix. Directory
            // C:\Data\ and file C:\Data\a\b.txt give a\b.txt, while directory C:\Data gives
            // \a\b.txt. With an empty directory, the network and guest prefixes are stripped
            // instead.
            string relativePath = string.IsNullOrEmpty(directory) ? filePath.RemoveNetworkAndGuestPrefixes() : filePath.Substring(directory.Length);
            return new CryptoSafeGuardInfectionEntryInfo(filePath, relativePath, pathType);
        }

        private CryptoSafeGuardInfectionEntryInfoPathType GetPathType(string filePath)
        {
            CryptoSafeGuardInfectionEntryInfoPathType pathType;
            // Volume GUID paths are tested before UNC paths, so a path that matches both is typed
            // Guest.
            if (PathHandler.IsVolumeGuidPath(filePath))
            {
                pathType = CryptoSafeGuardInfectionEntryInfoPathType.Guest;
            }
            else if (PathHandler.IsUNCPath(filePath))
            {
                pathType = CryptoSafeGuardInfectionEntryInfoPathType.Network;
            }
            else
            {
                // Default to local. This is default behavior of our API when its not UNC or \\?\*
                pathType = CryptoSafeGuardInfectionEntryInfoPathType.Local;
            }

            return pathType;
        }
    }
}
