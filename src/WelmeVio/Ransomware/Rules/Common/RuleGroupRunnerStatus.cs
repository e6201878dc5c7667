/*
 * Position counters for stepping through a rule group: group number, level, rule number and the
 * rule total.
 */
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Facades.Logging;

namespace WelmeVio.Ransomware.Rules.Common
{
    public class RuleGroupRunnerStatus
    {
        public int RuleGroupNumber { get; set; }

        public int RuleLevel { get; set; }

        public int RuleNumber { get; set; }

        public int TotalRulesInGroup { get; set; }
    }
}
