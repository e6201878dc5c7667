/*
 * Binds one rule to its definition, command and minimum suspicious file count, and runs it.
 * RunRule stores the input files and options on the runner, passes the runner itself to the rule,
 * then stamps the returned result with the type, command, inputs and effectiveness rating taken
 * from this runner.
 */
using System.Collections.Generic;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.Rules.Common
{
    public class RuleRunner : IRuleRunner
    {
        public RuleRunner(IRule rule, IRuleDefinition ruleDefinition, RuleCommand ruleCommand, int minSuspiciousFiles)
        {
            Rule = rule;
            RuleDefinition = ruleDefinition;
            RuleCommand = ruleCommand;
            MinSuspiciousFiles = minSuspiciousFiles;
        }

        public IRule Rule { get; }

        public IRuleDefinition RuleDefinition { get; }

        public RuleCommand RuleCommand { get; }

        public int MinSuspiciousFiles { get; }

        public IEnumerable<IFileInfoAdapter> InputFiles { get; private set; }

        public RansomwareDetectorOptions Options { get; private set; }

        /// <summary>
        /// Falls back to CancellationToken.None while no options are set, so reading it before
        /// RunRule does not fail.
        /// </summary>
        public CancellationToken CancellationToken => (Options?.CancellationToken).GetValueOrDefault(CancellationToken.None);

        public IRuleResult RunRule(List<IFileInfoAdapter> inputFiles, RansomwareDetectorOptions options)
        {
            InputFiles = inputFiles;
            // Both are set before Rule.RunRule because the rule receives this runner and can read
            // them from it.
            Options = options;

            IRuleResult ruleResult = Rule.RunRule(this);
            ruleResult.RuleType = RuleDefinition.RuleType;
            ruleResult.RuleCommand = RuleCommand;
            ruleResult.InputFiles = inputFiles;
            ruleResult.EffectivenessRating = RuleDefinition.EffectivenessRating;

            return ruleResult;
        }
    }
}
