/*
 * Holds the rule results of one named or unnamed group in a set, so adding an equal result again
 * has no effect. FinalLevelRuleResults is a filtered view that is re-evaluated on each
 * enumeration. The + operator merges two groups into a new one.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Ransomware.Enums;
using Newtonsoft.Json;

namespace WelmeVio.Ransomware.Rules.Common
{
    [DataContract (Namespace = "")]
    [DebuggerDisplay ("Rules = {Rules}; FinalLevelRules = {FinalLevelRules}; Group = {GroupName}")]
    public class RuleGroupResult : IRuleGroupResult
    {
        [JsonProperty ("ruleResults")]
        [DataMember (Name = "RuleResults")]
        private readonly HashSet<RuleResult> ruleResults;

        public RuleGroupResult()
        {
            ruleResults = new HashSet<RuleResult>();
        }

        public IEnumerable<IRuleResult> RuleResults => ruleResults;

        public IEnumerable<IRuleResult> FinalLevelRuleResults => RuleResults.Where(r => r.IsFinalLevel);
        
        [JsonProperty ("group")]
        [DataMember (Name = "Group", EmitDefaultValue = false)]
        public string GroupName { get; set; }

        // Debug Info
        public string Rules => string.Join (", ", RuleResults.Select (r => r.RuleType));
        public string FinalLevelRules => string.Join (", ", FinalLevelRuleResults.Select (r => r.RuleType));

        /// <summary>
        /// The result takes the left operand's GroupName and ignores the right one's. Neither
        /// operand is changed. Results present in both end up once because of the set.
        /// </summary>
        public static RuleGroupResult operator + (RuleGroupResult ruleGroupResult1, RuleGroupResult ruleGroupResult2)
        {
            var newResult = new RuleGroupResult
            {
                GroupName = ruleGroupResult1.GroupName
            };

            foreach (var ruleResult in ruleGroupResult1.RuleResults.Concat(ruleGroupResult2.RuleResults))
            {
                newResult.AddResult(ruleResult);
            }

            return newResult;
        }

        public void AddResult(IRuleResult ruleResult)
        {
            // The cast means any IRuleResult that is not a RuleResult throws InvalidCastException.
            ruleResults.Add ((RuleResult)ruleResult);
        }
    }
}
