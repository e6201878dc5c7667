/*
 * Merges several overall results into one: each added result's rule-group results are copied into
 * the inherited collection, and the result itself is kept so that the combined threat rating is
 * the highest rating among all added results.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WelmeVio.Ransomware.Common.Enums;

namespace WelmeVio.Ransomware.Rules.Common
{
    [DebuggerDisplay("Rating = {OverallThreatRating}; NumberOfRuleGroups = {NumberOfRuleGroups}")]
    public class CombinedOverallResult : OverallResult
    {
        private readonly List<IOverallResult> overallResults = new List<IOverallResult>();

        public override ThreatRating OverallThreatRating
        {
            get
            {
                // Max throws on an empty sequence, so an empty combination reports NoThreat.
                if (!overallResults.Any())
                {
                    return ThreatRating.NoThreat;
                }

                return overallResults.Max(r => r.OverallThreatRating);
            }
        }

        /// <summary>
        /// Copies the rule groups through the base AddResult before recording the result, so the
        /// group list and the rating source grow together.
        /// </summary>
        public void AddResult(IOverallResult overallResult)
        {
            foreach(IRuleGroupResult ruleGroupResult in overallResult.RuleGroupResults)
            {
                base.AddResult(ruleGroupResult);
            }

            overallResults.Add(overallResult);
        }
    }
}
