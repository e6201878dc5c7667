/*
 * Holds the rule results that feed an overall calculation, split into non-conjunctive results,
 * conjunctive results used and conjunctive results left out; the constructor starts all three
 * lists empty.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Facades.Configuration;
using WelmeVio.Ransomware.Facades.Job;

namespace WelmeVio.Ransomware.Rules.Common
{
    public class OverallResultOperands
    {
        public OverallResultOperands()
        {
            NonConjunctiveRuleResults = new List<IRuleResult>();
            ConjunctiveRuleResultsUsedInCalculation = new List<IRuleResult>();
            ConjunctiveRuleResultsNotUsedInCalculation = new List<IRuleResult>();
        }

        /// <summary>
        /// Builds a new list on each read, non-conjunctive results first, so adding to it does not
        /// change the stored lists.
        /// </summary>
        public List<IRuleResult> RuleResultsUsedInCalculation =>
            NonConjunctiveRuleResults.Concat(ConjunctiveRuleResultsUsedInCalculation).ToList();

        public bool HasIgnoredConjunctiveRuleResults =>
            ConjunctiveRuleResultsNotUsedInCalculation.Any();

        public List<IRuleResult> NonConjunctiveRuleResults { get; set; }

        public List<IRuleResult> ConjunctiveRuleResultsUsedInCalculation { get; set; }

        public List<IRuleResult> ConjunctiveRuleResultsNotUsedInCalculation { get; set; }
    }
}
