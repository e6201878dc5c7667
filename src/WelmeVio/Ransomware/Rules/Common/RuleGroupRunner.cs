/*
 * Runs a chain of rule levels. Each level runs its rules over one shared file list and merges
 * their results. When a next level exists and its condition is met, the level passes on the
 * distinct suspicious files it found, and the deeper results are added onto its own. A single
 * status object flows through every level and carries the group number, the current level and a
 * rule number that keeps counting. Progress and log messages mark the start and end of the group
 * and of each rule. Cancellation is checked after every rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.Events;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Facades.Logging;

namespace WelmeVio.Ransomware.Rules.Common
{
    public class RuleGroupRunner : IRuleGroupRunner
    {
        /// <summary>
        /// Levels and rule numbers are 1-based, and the rule number is not reset when a deeper
        /// level starts.
        /// </summary>
        private const int InitialRuleLevel = 1;
        private const int InitialRuleNumber = 1;

        private readonly List<IRuleRunner> ruleRunners;

        public RuleGroupRunner()
        {
            this.ruleRunners = new List<IRuleRunner>();
        }

        public IEnumerable<IRuleRunner> RuleRunners
        {
            get
            {
                return this.ruleRunners;
            }
        }

        /// <summary>
        /// Null marks this runner as the last level. RuleGroupRunnerFactory links the levels
        /// through this property.
        /// </summary>
        public IRuleGroupRunner NextLevel { get; set; }

        public string GroupName { get; set; }

        /// <summary>
        /// These are flags that some result of the previous level must carry before this level
        /// runs. None means the level runs without a condition.
        /// </summary>
        public RuleResultFlags Condition { get; set; }

        private bool IsFinalLevel => this.NextLevel == null;

        public void AddRuleRunner(IRuleRunner ruleRunner)
        {
            this.ruleRunners.Add(ruleRunner);
        }

        /// <summary>
        /// This is the entry point for a whole group. ruleGroupNumber and totalRuleGroups are used
        /// only for progress and log output.
        /// </summary>
        public IRuleGroupResult RunRules(IEnumerable<IFileInfoAdapter> inputFiles, RansomwareDetectorOptions options, int ruleGroupNumber, int totalRuleGroups, ILoggingFacade loggingFacade)
        {
            RansomwareDetectorProgressNotifier.Notify(RansomwareDetectorAction.StartRuleGroup, ruleGroupNumber, totalRuleGroups);

            // PERFORM SETUP

            var runnerStatus = new RuleGroupRunnerStatus
            {
                RuleGroupNumber = ruleGroupNumber,
                RuleLevel = InitialRuleLevel,
                RuleNumber = InitialRuleNumber,
                TotalRulesInGroup = this.GetTotalRulesInGroup()
            };

            // TotalRulesInGroup counts the rules at every level, including levels that are later
            // skipped, so it can be higher than the number of rules that actually run.
            loggingFacade.Log(string.Format("*** Start of rule group {0}/{1} (rule count = {2})", ruleGroupNumber, totalRuleGroups, runnerStatus.TotalRulesInGroup));

            // EXECUTE THE RULES IN THE 1-BASED RULE GROUP

            IRuleGroupResult mainRuleGroupResult = this.RunRules(inputFiles, options, runnerStatus, loggingFacade);

            RansomwareDetectorProgressNotifier.Notify(RansomwareDetectorAction.FinishRuleGroup, ruleGroupNumber, totalRuleGroups);

            loggingFacade.Log(string.Format("*** End of rule group {0}/{1} (rule count = {2})", ruleGroupNumber, totalRuleGroups, runnerStatus.TotalRulesInGroup));

            return mainRuleGroupResult;
        }

        /// <summary>
        /// Recursive worker. It runs this level's rules, then hands off to the next level and
        /// combines the results, changing the shared runnerStatus as it goes.
        /// </summary>
        private IRuleGroupResult RunRules(IEnumerable<IFileInfoAdapter> inputFiles, RansomwareDetectorOptions options, RuleGroupRunnerStatus runnerStatus, ILoggingFacade loggingFacade)
        {
            // PERFORM SETUP

            var currentRuleGroupResult = new RuleGroupResult
            {
                GroupName = this.GroupName
            };
            // Materialized once so every rule gets the same list and the count can be logged
            // without enumerating again.
            var files = inputFiles.ToList();

            // RUN THIS RULE GROUP AND MERGE THE RESULTS OF EACH RULE

            foreach (IRuleRunner ruleRunner in this.ruleRunners)
            {
                RuleType ruleType = ruleRunner.RuleDefinition.RuleType;

                loggingFacade.Log(string.Format("*** Start of rule '{0} [{1}]' ({2} input files)", ruleType, ruleRunner.RuleCommand, files.Count));
                IRuleResult ruleResult = this.RunRule(ruleRunner, files, options, runnerStatus);
                // This step runs before the merge, so files discarded for falling below the
                // minimum neither count at this level nor pass to the next.
                this.FilterRuleResultIfRequired(ruleResult, ruleRunner, loggingFacade);

                loggingFacade.Log(string.Format("*** End of rule '{0} [{1}]' ({2} output files)", ruleType, ruleRunner.RuleCommand, ruleResult.SuspiciousFiles.Count));

                currentRuleGroupResult.AddResult(ruleResult);
                // Incremented after each rule, so the progress numbers run from 1 to
                // TotalRulesInGroup across all levels.
                runnerStatus.RuleNumber++;

                // If cancellation was requested, this throws OperationCanceledException and
                // abandons the whole group.
                options.CancellationToken.ThrowIfCancellationRequested();
            }

            // STOP RUNNING RULES IF THERE ARE NO MORE RULE GROUPS TO RUN

            if (this.IsFinalLevel)
            {
                return currentRuleGroupResult;
            }

            // RUN ANY REMAINING RULE GROUPS

            RuleGroupResult nextRuleGroupResult = this.RunNextLevelRuleGroup(currentRuleGroupResult, options, runnerStatus, loggingFacade);
            if (nextRuleGroupResult == null)
            {
                // Assume the try clause condition was not met, so we did not run the remaining rule groups.
                return currentRuleGroupResult;
            }

            // Deeper results are merged bottom-up. With three levels, level 3 is added into level
            // 2 before level 2 is added into level 1.
            currentRuleGroupResult += nextRuleGroupResult;
            return currentRuleGroupResult;
        }

        /// <summary>
        /// Example: with MinSuspiciousFiles 3 and two flagged files, both are logged and dropped;
        /// with three flagged files they are kept. A minimum of 0 or 1 never discards anything.
        /// </summary>
        private void FilterRuleResultIfRequired(IRuleResult ruleResult, IRuleRunner ruleRunner, ILoggingFacade loggingFacade)
        {
            int numSuspiciousFiles = ruleResult.SuspiciousFiles.Count;
            int minSuspiciousFiles = ruleRunner.MinSuspiciousFiles;

            if (numSuspiciousFiles < minSuspiciousFiles)
            {
                loggingFacade.Log($"Discarding suspicious files from {ruleRunner.RuleDefinition.RuleType} as" 
                    + $" {nameof(numSuspiciousFiles)} ({numSuspiciousFiles}) < {nameof(minSuspiciousFiles)} ({minSuspiciousFiles}):");

                foreach (string file in ruleResult.SuspiciousFiles.Select(f => f.FullName))
                {
                    loggingFacade.Log($"Discarded suspicious file: {file}");
                }

                // Clears the list in place, so the caller's result object is changed as well.
                ruleResult.SuspiciousFiles.Clear();
            }
        }

        private IRuleResult RunRule(IRuleRunner ruleRunner, List<IFileInfoAdapter> files, RansomwareDetectorOptions options, RuleGroupRunnerStatus runnerStatus)
        {
            // PROVIDE UPDATES FOR THE PROGRESS NOTIFIER

            RansomwareDetectorProgressNotifier.UpdatePeriodicData(string.Empty, 0, 0);
            RansomwareDetectorProgressNotifier.Notify(RansomwareDetectorAction.StartRule, runnerStatus.RuleNumber, runnerStatus.TotalRulesInGroup, ruleRunner.RuleDefinition.RuleType.ToString());

            // EXECUTE THE RULE

            IRuleResult ruleResult = ruleRunner.RunRule(files, options);
            // The runner, not the rule, stamps the level and the final-level flag.
            ruleResult.RuleLevel = runnerStatus.RuleLevel;
            ruleResult.IsFinalLevel = this.IsFinalLevel;

            RansomwareDetectorProgressNotifier.Notify(RansomwareDetectorAction.FinishRule, runnerStatus.RuleNumber, runnerStatus.TotalRulesInGroup, ruleRunner.RuleDefinition.RuleType.ToString());

            return ruleResult;
        }

        /// <summary>
        /// Returns null when the next level's condition is not met. Otherwise it raises the shared
        /// level and recurses.
        /// </summary>
        private RuleGroupResult RunNextLevelRuleGroup(IRuleGroupResult ruleGroupResult, RansomwareDetectorOptions options, RuleGroupRunnerStatus runnerStatus, ILoggingFacade loggingFacade)
        {
            // PERFORM SETUP

            List<IFileInfoAdapter> filesNotDeleted = ruleGroupResult.RuleResults.SelectMany(r => r.SuspiciousFiles).Distinct().ToList();
            // Distinct above removes files flagged by several rules, using the adapter's equality.
            // The cast reaches the private RunRules overload; the factory always links
            // RuleGroupRunner instances here.
            var nextRuleGroupRunner = (RuleGroupRunner)this.NextLevel;

            // DON'T RUN RULE GROUPS IF THE TRY CLAUSE CONDITION HAS NOT BEEN MET

            RuleResultFlags condition = nextRuleGroupRunner.Condition;
            // One result carrying the condition is enough to continue. A combined condition must
            // be fully present on a single result, because HasFlag needs every bit set. If this
            // level produced no results, All returns true and the conditional level is skipped.
            if (condition != RuleResultFlags.None
                && ruleGroupResult.RuleResults.All(r => !r.RuleResultFlags.HasFlag(condition)))
            {
                loggingFacade.Log($"*** Skipping remainder of rule group {runnerStatus.RuleGroupNumber}" +
                                  $" as condition {condition} has not been met");
                return null;
            }

            // RUN THE NEXT RULE GROUP

            runnerStatus.RuleLevel++;

            // RuleLevel was raised first, so the results of the next level carry the deeper level
            // number.
            return (RuleGroupResult)nextRuleGroupRunner.RunRules(filesNotDeleted, options, runnerStatus, loggingFacade);
        }

        /// <summary>
        /// Counts the rules on this level and on every level below it. Example: levels with 2, 3
        /// and 1 rules give 6.
        /// </summary>
        private int GetTotalRulesInGroup()
        {
            int totalRulesInGroup = this.RuleRunners.Count();

            IRuleGroupRunner ruleGroup = this.NextLevel;

            while (ruleGroup != null)
            {
                totalRulesInGroup += ruleGroup.RuleRunners.Count();
                ruleGroup = ruleGroup.NextLevel;
            }

            return totalRulesInGroup;
        }
    }
}
