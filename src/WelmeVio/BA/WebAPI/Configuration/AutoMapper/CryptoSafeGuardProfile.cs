/*
 * AutoMapper profile that turns CryptoSafeGuard domain objects (preferences, status facades, scan
 * result containers and infection entry collections) into Web API models, and maps settings back
 * onto preferences. Simple maps rely on AutoMapper's name matching. The scan result, run status,
 * tree and preferences maps build their targets in private methods. Those methods read objects the
 * caller passes with the mapping call: a UrlHelper, the infection query parameters or the
 * preferences construction context. A static table translates backup condition codes to API
 * condition codes, both for the public lookup and inside scan results.
 */
using AutoMapper;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
using WelmeVio.Config;
using WelmeVio.Preferences;
using WelmeVio.Ransomware.Deserializers;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Text;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Routing;
using CryptoSafeGuardSettings = WelmeVio.BA.WebAPI.Models.CryptoSafeGuard.CryptoSafeGuardSettings;
using BACondition = WelmeVio.BA.BackupReporting.BackupConditionEnum;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class CryptoSafeGuardProfile : Profile
    {
        /// <summary>
        /// Used when no query parameters come with the mapping. It caps the files listed per folder
        /// and is also passed on in folder links.
        /// </summary>
        public const int DefaultMaxFilesPerFolder = 500;
        /// <summary>
        /// Only the ransomware-related backup conditions are listed. Any other code gives null from
        /// GetCryptoSafeGuardConditionCode and BackupConditionNotFound in MapBackupCondition.
        /// </summary>
        static readonly Dictionary<BACondition, CryptoSafeGuardConditionCode> conditionDict =
            new Dictionary<BACondition, CryptoSafeGuardConditionCode>
            {
                { BACondition.RANSOMWARE_UNLICENSED, CryptoSafeGuardConditionCode.RansomwareUnlicensed },
                { BACondition.BLOCKED_BECAUSE_OF_RANSOMWARE, CryptoSafeGuardConditionCode.BlockedBecauseOfRansomware },
                { BACondition.RANSOMWARE_DETECTION, CryptoSafeGuardConditionCode.RansomwareDetection },
                { BACondition.RANSOMWARE_POSSIBLE_DETECTION, CryptoSafeGuardConditionCode.RansomwarePossibleDetection },
                { BACondition.RANSOMWARE_UNLIKELY_DETECTION, CryptoSafeGuardConditionCode.RansomwareUnlikelyDetection },
                { BACondition.SKIPPED_RANSOMWARE_DETECTION, CryptoSafeGuardConditionCode.SkippedRansomwareDetection },
                { BACondition.RANSOMWARE_SKIPPED_BECAUSE_MULTIPLE_INSTANCES, CryptoSafeGuardConditionCode.RansomwareSkippedBecauseMultipleInstances },
                { BACondition.RANSOMWARE_DETECTION_UNEXPECTED_ERROR, CryptoSafeGuardConditionCode.RansomwareDetectionUnexpectedError },
                { BACondition.RANSOMWARE_PROTECTION_UNEXPECTED_ERROR, CryptoSafeGuardConditionCode.RansomwareProtectionUnexpectedError },
                { BACondition.RANSOMWARE_EXPIRY_WARNING, CryptoSafeGuardConditionCode.RansomwareExpiryWarning },
                { BACondition.RANSOMWARE_GUEST_CHECKPOINT_NOT_DELETED, CryptoSafeGuardConditionCode.RansomwareGuestCheckpointNotDeleted },
                { BACondition.RANSOMWARE_GUEST_CHECKPOINT_TIMEOUT, CryptoSafeGuardConditionCode.RansomwareGuestCheckpointTimeout },
            };

        public CryptoSafeGuardProfile()
        {
            // Members other than the two renamed flags are matched by name.
            CreateMap<IBasicPreferences, CryptoSafeGuardSettings>()
                .ForMember(dest => dest.CryptoSafeGuardEnabled, m => m.MapFrom(src => src.EnableCryptoSafeGuard))
                .ForMember(dest => dest.ShieldEnabled, m => m.MapFrom(src => src.EnableCryptoSafeGuardShield));

            // The settings object is written onto an existing preferences instance taken from the
            // mapping context, so only the two flags and the SMS number and text change; mapping without a
            // BasicPreferencesConstructionContext fails in GetBasicPreferences.
            CreateMap<CryptoSafeGuardSettings, IBasicPreferences>()
                .ConstructUsing(GetBasicPreferences)
                .ForMember(dest => dest.EnableCryptoSafeGuard, m => m.MapFrom(src => src.CryptoSafeGuardEnabled))
                .ForMember(dest => dest.EnableCryptoSafeGuardShield, m => m.MapFrom(src => src.ShieldEnabled));

            CreateMap<ICryptoSafeGuardStatusFacade, CryptoSafeGuardJobStatusInfo>();
            // ConstructUsing only replaces how the object is created. AutoMapper still maps
            // matching facade members onto the instance built from the job's runtime info.
            CreateMap<ICryptoSafeGuardStatusFacade, CryptoSafeGuardRunStatusInfo>()
                .ConstructUsing(src => GetCryptoSafeGuardRunStatusInfo(src));
            CreateMap<CryptoSafeGuardJobStatusChangedEventArgs, CryptoSafeGuardJobStatusInfo>()
                .ForMember(dest => dest.JobStatus, m => m.MapFrom(src => src.NewJobStatus));
            CreateMap<ICryptoSafeGuardResourceProvider, CryptoSafeGuardResources>();

            // Both result maps share one generic builder. The type constraint makes the job-info
            // variant a CryptoSafeGuardScanResult.
            CreateMap<CryptoSafeGuardResultContainer, CryptoSafeGuardScanResult>()
                .ConstructUsing(GetCryptoSafeGuardScanResult<CryptoSafeGuardScanResult>);
            CreateMap<CryptoSafeGuardResultContainer, CryptoSafeGuardScanResultWithJobInfo>()
                .ConstructUsing(GetCryptoSafeGuardScanResult<CryptoSafeGuardScanResultWithJobInfo>);
            // The base map the one below includes.
            CreateMap<CryptoSafeGuardResultFileInfo, CryptoSafeGuardScanResult>();
            // IncludeBase reuses the base map's member settings for the derived result type.
            CreateMap<CryptoSafeGuardResultFileInfo, CryptoSafeGuardScanResultWithJobInfo>()
                .IncludeBase<CryptoSafeGuardResultFileInfo, CryptoSafeGuardScanResult>();

            // Builds one folder level: capped files, all subfolders and totals. Each subfolder
            // carries a link that fetches its own level.
            CreateMap<CryptoSafeGuardInfectionEntryCollection, TreeNodes>()
                .ConstructUsing(GetCryptoSafeGuardInfectionTreeNodes);
        }

        /// <summary>
        /// Public lookup over the same table. It returns null, not BackupConditionNotFound, when
        /// the code is not listed.
        /// </summary>
        public static CryptoSafeGuardConditionCode? GetCryptoSafeGuardConditionCode(BACondition backupCondition)
        {
            if (conditionDict.TryGetValue(backupCondition, out CryptoSafeGuardConditionCode conditionCode))
            {
                return conditionCode;
            }
            return null;
        }

        private TreeNodes GetCryptoSafeGuardInfectionTreeNodes(CryptoSafeGuardInfectionEntryCollection infectionEntryCollection, ResolutionContext context)
        {
            // The collection is enumerated as key/value pairs, and only the values are kept.
            List<CryptoSafeGuardInfectionEntry> infectedFileEntries = infectionEntryCollection.Where(e => e.Value.EntryType == CryptoSafeGuardInfectionEntryType.File).Select(e => e.Value).ToList();

            // Without a parameter object the cap is 500. A parameter object with MaxFilesPerFolder
            // 0 shows no files, because Take(0) returns nothing.
            int maxFilesPerFolder = context.GetContextObject<CryptoSafeGuardInfectionFilesQueryParameters>()?.MaxFilesPerFolder ?? DefaultMaxFilesPerFolder;
            // Take keeps the first entries in the collection's enumeration order.
            List<TreeNode> files = infectedFileEntries.Take(maxFilesPerFolder).Select(CreateFileTreeNode).ToList();

            var fileEntries = infectionEntryCollection.Where(e => e.Value.EntryType == CryptoSafeGuardInfectionEntryType.Directory)
                .Select(e => e.Value).ToList();
            // Subfolders are never capped. Each one gets a link for loading its children later.
            List<TreeNode> children = fileEntries.Select(e => CreateDirectoryTreeNode(e, context)).ToList();

            var totalInfectedFiles = infectedFileEntries.Count;
            var visibleFiles = files.Count;
            // For example, 730 infected files with a cap of 500 give 500 visible and 230 hidden.
            var hiddenFiles = totalInfectedFiles - visibleFiles;

            // DetailType holds the detail class's name, which tells this summary detail apart from
            // the per-folder CryptoSafeGuardInfectionDetail.
            return new TreeNodes { Files = files, Children = children, Detail = new CryptoSafeGuardInfectionDetailTreeNodes { DetailType = nameof(CryptoSafeGuardInfectionDetailTreeNodes), TotalInfectedFiles = totalInfectedFiles, TotalVisibleFiles = visibleFiles, TotalHiddenFiles = hiddenFiles } };
        }

        private TreeNode CreateFileTreeNode(CryptoSafeGuardInfectionEntry entry)
        {
            var pathInfo = entry.PathInfo;
            // The absolute path is the key and the relative path is the display name. Files get no
            // link and no detail.
            return new TreeNode { Key = pathInfo.AbsolutePath, Name = pathInfo.RelativePath, IsDirectory = false };
        }

        private TreeNode CreateDirectoryTreeNode(CryptoSafeGuardInfectionEntry entry, ResolutionContext context)
        {
            var pathInfo = entry.PathInfo;
            // TotalFileDescendents is copied unchanged, so a folder's count can exceed the files
            // shown once it is expanded.
            return new TreeNode { Key = pathInfo.AbsolutePath, Name = pathInfo.RelativePath, Url = ConstructUrl(entry, context), IsDirectory = true, Detail = new CryptoSafeGuardInfectionDetail { DetailType = nameof(CryptoSafeGuardInfectionDetail), TotalInfectedFileDescendents = entry.TotalFileDescendents } };
        }

        [ExcludeFromCodeCoverage]
        private string ConstructUrl(CryptoSafeGuardInfectionEntry entry, ResolutionContext context)
        {
            // The link repeats the current whitelist flag and cap, so following it keeps the same
            // query options. Without a UrlHelper the result is null.
            return context.GetContextObject<UrlHelper>()?.Link("CryptoSafeGuardInfectionFilesRoute", new
            {
                path = entry.PathInfo.AbsolutePathApiUrl,
                applyWhitelist = context.GetContextObject<CryptoSafeGuardInfectionFilesQueryParameters>()?.ApplyWhitelist ?? false,
                maxFilesPerFolder = context.GetContextObject<CryptoSafeGuardInfectionFilesQueryParameters>()?.MaxFilesPerFolder ?? DefaultMaxFilesPerFolder
            });
        }

        [ExcludeFromCodeCoverage]
        private T GetCryptoSafeGuardScanResult<T>(CryptoSafeGuardResultContainer resultContainer, ResolutionContext context)
            where T : CryptoSafeGuardScanResult, new()  
        {
            var execSummary = resultContainer.ExecutionSummary;
            var scanResult = resultContainer.ScanResult;
            
            // Conditions are translated first, then sorted by API code, so unknown codes sort as
            // BackupConditionNotFound.
            var result = new T
            {
                ReportUri = ActivityProfile.GetReportUrl(resultContainer.ExecutionKey, context.GetContextObject<UrlHelper>()),
                SequenceNumber = resultContainer.SequenceNumber,
                BackupConditions = resultContainer.CryptoSafeGuardConditions
                     .Select(MapBackupCondition)
                     .OrderBy(c => c.Code)
            };

            // The header is null when the scan result or its overall result value is missing.
            var scanSummary = scanResult?.OverallResult.Value?.Header;
            result.ScanCompleted = scanSummary != null;
            result.HasExecutionSummary = execSummary != null;

            // Times from the scan header take precedence over those from the execution summary.
            // Both are converted to UTC, and the header's times may still be null.
            if(scanSummary != null)
            {
                result.StartDateTime = scanSummary.ScanStartDateTime?.ToUniversalTime();
                result.EndDateTime = scanSummary.ScanEndDateTime?.ToUniversalTime();
            }
            else if (execSummary != null)
            {
                result.StartDateTime = execSummary.StartDateTime.ToUniversalTime();
                result.EndDateTime = execSummary.EndDateTime.ToUniversalTime();
            }

            // Duration comes only from the execution summary. A completed scan without a summary
            // leaves Duration unset.
            if (execSummary != null)
            {
                result.Duration = TimeSpanFormatter.FormatTimeSpanLong(execSummary.Duration);

            }

            return result;
        }

        [ExcludeFromCodeCoverage]
        private CryptoSafeGuardCondition MapBackupCondition(BackupReporting.BackupCondition condition)
        {
            // Codes not found in the table fall back to BackupConditionNotFound, but the original
            // description is kept.
            if (!conditionDict.TryGetValue(condition.Code, out CryptoSafeGuardConditionCode conditionCode))
            {
                 conditionCode = CryptoSafeGuardConditionCode.BackupConditionNotFound;
            }

            return new CryptoSafeGuardCondition
            {
                Code = conditionCode,
                Description = condition.Description
            };
        }

        private CryptoSafeGuardRunStatusInfo GetCryptoSafeGuardRunStatusInfo(ICryptoSafeGuardStatusFacade facade)
        {
            // Only the runtime info is passed to the constructor. AutoMapper's member mapping then
            // fills the rest from the facade.
            return new CryptoSafeGuardRunStatusInfo(facade.GetRuntimeInfoForJob());
        }

        /// <summary>
        /// The settings argument is not read. The returned preferences object is the instance the
        /// map writes into.
        /// </summary>
        private IBasicPreferences GetBasicPreferences(CryptoSafeGuardSettings settings, ResolutionContext context)
        {
            return context.GetContextObject<BasicPreferencesConstructionContext>().BasicPreferences;
        }
    }
}
