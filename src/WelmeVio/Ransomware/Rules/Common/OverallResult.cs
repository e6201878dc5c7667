/*
 * Combines rule group results into one threat rating, plus merged per-rule views of suspicious
 * files, warnings and errors, serialized both as JSON and as a data contract. The rating is
 * recomputed on every read. Groups named in PlaylistOptions.ConjunctiveGroups count only when all
 * their final-level results agree. The counted results are then averaged, weighted by
 * effectiveness, into a 1 to 10 score that two thresholds map to a rating. PlaylistOptions must be
 * set before the rating is read, or no group is treated as conjunctive.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.Playlists.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using RuleGroupResults = System.Collections.Generic.List<WelmeVio.Ransomware.Rules.Common.RuleGroupResult>;

namespace WelmeVio.Ransomware.Rules.Common
{
    [DataContract (Name = "CryptoDetectorResult", Namespace = "")]
    [DebuggerDisplay ("Rating = {OverallThreatRating}; NumberOfRuleGroups = {NumberOfRuleGroups}, Version = {version}")]
    public class OverallResult : IOverallResult
    {
        /// <summary>
        /// Thresholds on the 1 to 10 score from GetThreatRating: 7.5 and above is ConfirmedThreat,
        /// 2 up to 7.5 is SuspectedThreat, and below 2 is NoThreat or ScanIncomplete.
        /// </summary>
        private const double LowerThreshold = 2;
        private const double UpperThreshold = 7.5;

        /// <summary>
        /// Written as the first member in both JSON and data contract output, so readers can tell
        /// which result layout they have.
        /// </summary>
        [JsonProperty (PropertyName = "version", Order = 0)]
        [DataMember (Order = 0, Name = "Version")]
        private readonly int version = 2;

        /// <summary>
        /// The getter recomputes the rating on each access. The empty private setter gives
        /// deserializers a setter they can call, but the incoming value is discarded and the rating
        /// is rebuilt from the deserialized groups.
        /// </summary>
        [JsonProperty ("overallThreatRating", Order = 1), JsonConverter (typeof (StringEnumConverter))]
        [DataMember (Order = 1)]
        public virtual ThreatRating OverallThreatRating
        {
            get => CalculateOverallRating();
            private set { }
        }

        [JsonProperty ("header", Order = 2)]
        [DataMember (Order = 2, EmitDefaultValue = false)]
        public OverallResultHeader Header { get; set; }

        [JsonProperty ("options", Order = 3)]
        [DataMember (Order = 3, Name = "Options", EmitDefaultValue = false)]
        public PlaylistOptions PlaylistOptions { get; set; }

        /// <summary>
        /// The concrete list is the serialized member, while RuleGroupResults exposes it only
        /// through the interface.
        /// </summary>
        [JsonProperty ("ruleGroupResults", Order = 4)]
        [DataMember (Order = 4, Name = "RuleGroupResults")]
        private readonly RuleGroupResults ruleGroupResults = new RuleGroupResults();

        public IEnumerable<IRuleGroupResult> RuleGroupResults => ruleGroupResults;

        /// <summary>
        /// Only final-level results that report files are used. Results are grouped by RuleType,
        /// and within each type files are de-duplicated by FullName, keeping the first seen. For
        /// example, two final-level results of one type that both report the same path give one
        /// entry. A new dictionary is built on every read.
        /// </summary>
        public Dictionary<RuleType, List<IFileInfoAdapter>> SuspiciousFiles
        {
            get
            {
                var dict = new Dictionary<RuleType, List<IFileInfoAdapter>>();
                    foreach (var ruleResultGroup in ruleGroupResults
                                                    .SelectMany(r => r.FinalLevelRuleResults)
                                                    .Where(r => r.SuspiciousFiles.Any())
                                                    .GroupBy(r => r.RuleType))
                    {
                        var files = ruleResultGroup.SelectMany(g => g.SuspiciousFiles)
                                                   .GroupBy(f => f.FullName)
                                                   .Select(g => g.First())
                                                   .ToList();

                        dict.Add(ruleResultGroup.Key, files);
                    }

                return dict;
            }
        }

        public Dictionary<RuleType, List<string>> WarningMessages => GetMessages(true);

        public Dictionary<RuleType, List<string>> ErrorMessages => GetMessages(false);

        public int NumberOfRuleGroups => RuleGroupResults.Count();

        public void AddResult(IRuleGroupResult ruleGroupResult)
        {
            // The cast means only RuleGroupResult instances can be added; any other
            // IRuleGroupResult throws InvalidCastException.
            ruleGroupResults.Add((RuleGroupResult)ruleGroupResult);
        }

        /// <summary>
        /// Unlike SuspiciousFiles, this reads every rule result, not just final-level ones.
        /// Identical message strings within a RuleType collapse to one, in order of first
        /// appearance.
        /// </summary>
        private Dictionary<RuleType, List<string>> GetMessages(bool getWarnings)
        {
            var dict = new Dictionary<RuleType, List<string>>();

            foreach (var ruleResultGroup in ruleGroupResults.SelectMany(r => r.RuleResults)
                                                            .Where(r => getWarnings ? r.WarningMessages.Any() : r.ErrorMessages.Any())
                                                            .GroupBy(r => r.RuleType))
            {
                var warnings = ruleResultGroup.SelectMany(g => getWarnings ? g.WarningMessages : g.ErrorMessages)
                                               .GroupBy(w => w)
                                               .Select(g => g.First())
                                               .ToList();

                dict.Add(ruleResultGroup.Key, warnings);
            }

            return dict;
        }

        private ThreatRating CalculateOverallRating()
        {
            var overallResultOperands = GetOverallResultOperands();

            var totalWeight = overallResultOperands.RuleResultsUsedInCalculation.Sum(r => r.EffectivenessRating);

            // With no total weight there is nothing to average, and GetThreatRating would divide
            // by zero. The score is taken as 0, which also skips the error check below.
            if (totalWeight == 0)
                return ConvertScoreToRating(0, overallResultOperands);

            var rating = GetThreatRating(overallResultOperands, totalWeight);

            if (rating == ThreatRating.NoThreat)
            {
                // An error message from any rule result, final-level or not, turns an apparent
                // NoThreat into ScanIncomplete, since the rules that failed could not vote.
                if (ruleGroupResults.SelectMany(r => r.RuleResults).Any(r => r.ErrorMessages.Any()))
                    rating = ThreatRating.ScanIncomplete;
            }

            return rating;
        }

        private OverallResultOperands GetOverallResultOperands()
        {
            // Without conjunctive groups, every final-level result counts directly.
            var conjunctiveGroups = PlaylistOptions?.ConjunctiveGroups;

            if (conjunctiveGroups is null)
            {
                return new OverallResultOperands
                {
                    NonConjunctiveRuleResults = ruleGroupResults.SelectMany (r => r.FinalLevelRuleResults).ToList()
                };
            }

            // An unnamed group can never be conjunctive. Groups whose name is not listed are also
            // treated as plain groups.
            var nonConjunctiveGroupResults = ruleGroupResults.Where(r => r.GroupName is null || !conjunctiveGroups.Contains (r.GroupName)).ToList();

            // Except compares group objects by reference, since RuleGroupResult does not override
            // equality, so this is exactly the named, listed groups.
            var conjunctiveGroupResults = ruleGroupResults.Except(nonConjunctiveGroupResults).ToList();

            return GetOverallResultOperands (nonConjunctiveGroupResults, conjunctiveGroupResults);
        }

        private OverallResultOperands GetOverallResultOperands(IEnumerable<RuleGroupResult> nonConjunctiveRuleGroupResults, IEnumerable<RuleGroupResult> conjunctiveRuleGroupResults)
        {
            var overallResultOperands = new OverallResultOperands
            {
                NonConjunctiveRuleResults = nonConjunctiveRuleGroupResults.SelectMany (r => r.FinalLevelRuleResults).ToList()
            };

            // Several group results with the same name are merged here, so the agreement test
            // below covers all their final-level results together.
            var ruleResultsPerGroup = conjunctiveRuleGroupResults
                                            .GroupBy(r => r.GroupName)
                                            .ToDictionary(r => r.Key, r => r.SelectMany(rr => rr.FinalLevelRuleResults).ToList());

            foreach (var ruleResultsInGroup in ruleResultsPerGroup.Values)
            {
                // A conjunctive group counts only when its members agree. For example, ratings
                // NoThreat and SuspectedThreat in one group send the whole group to the not-used
                // list. A group with no final-level results passes, since All is true on an empty
                // list, but it adds nothing.
                if (ruleResultsInGroup.All(r => r.ThreatRating == ThreatRating.NoThreat) ||
                    ruleResultsInGroup.All(r => r.ThreatRating == ThreatRating.ConfirmedThreat))
                {
                    overallResultOperands.ConjunctiveRuleResultsUsedInCalculation.AddRange(ruleResultsInGroup);
                }
                else
                {
                    overallResultOperands.ConjunctiveRuleResultsNotUsedInCalculation.AddRange(ruleResultsInGroup);
                }
            }

            return overallResultOperands;
        }

        private ThreatRating GetThreatRating(OverallResultOperands overallResultOperands, int totalWeight)
        {
            // Convert threat-ratings into a score, such that the lowest rating == lowerRange and the highest rating == upperRange
            EnumExtensions.GetRange(typeof(ThreatRating), out var minRating, out var maxRating);
            const int lowerRange = 1;
            const int upperRange = 10;
            double score = 0;

            foreach (var ruleResult in overallResultOperands.RuleResultsUsedInCalculation)
            {
                // The weights are divided by the sum over this same set, so the fractions add up
                // to 1 and the score is a weighted average.
                double percentBasedOnEffectiveness = ruleResult.EffectivenessRating / (double)totalWeight;

                // Apply the range of the threat ratings to the range of lowerRange and upperRange.
                double convertThreatRatingToScore = 
                    (((int)ruleResult.ThreatRating - minRating) / (double)(maxRating - minRating)) * (upperRange - lowerRange) + lowerRange;

                // Example: weights 3 and 1, with one result at the highest rating (10) and one at
                // the lowest (1), give 10 × 0.75 + 1 × 0.25 = 7.75, which is ConfirmedThreat.
                score += convertThreatRatingToScore * percentBasedOnEffectiveness;
            }

            return ConvertScoreToRating(score, overallResultOperands);
        }

        private ThreatRating ConvertScoreToRating(double score, OverallResultOperands overallResultOperands)
        {
            ThreatRating rating;

            if (score >= UpperThreshold) // Ransomware
            {
                rating = ThreatRating.ConfirmedThreat;
            }
            else if (score >= LowerThreshold) // Suspicious
            {
                rating = ThreatRating.SuspectedThreat;
            }
            else if (overallResultOperands.HasIgnoredConjunctiveRuleResults) // Probably not a ransomware app
            {
                rating = ThreatRating.ScanIncomplete;
            }
            else  // Not ransomware
            {
                rating = ThreatRating.NoThreat;
            }

            return rating;
        }
    }
}
