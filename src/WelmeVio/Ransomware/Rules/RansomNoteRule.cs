/*
 * Finds files whose names match any ransom-note pattern from the rule definition; RunRule passes
 * this class as the filter to the file system filter and turns the filtered files into the rule
 * result.
 */
using System.Collections.Generic;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.Filters;
using WelmeVio.Ransomware.Matchers;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using WelmeVio.Ransomware.RuleDefinitions.RansomNote;

namespace WelmeVio.Ransomware.Rules
{
    public class RansomNoteRule : IRule, IRuleFilter
    {
        private readonly IFileSystemFilter fileSystemFilter;
        private readonly IFileNamePatternMatcher fileNamePatternMatcher;

        public RansomNoteRule(IFileSystemFilter fileSystemFilter, IFileNamePatternMatcher fileNamePatternMatcher)
        {
            this.fileSystemFilter = fileSystemFilter;
            this.fileNamePatternMatcher = fileNamePatternMatcher;
        }

        public IRuleResult RunRule(IRuleRunner ruleRunner)
        {
            return fileSystemFilter.FilterFiles(ruleRunner, this).ToRuleResult();
        }

        public IEnumerable<IFileInfoAdapter> Apply(
            IEnumerable<IFileInfoAdapter> files, IRuleDefinition ruleDefinition, CancellationToken cancellationToken)
        {
            // The cast requires the runner's definition to be a ransom-note definition; any other
            // type throws InvalidCastException.
            RansomNoteRuleDefinition ransomNote = (RansomNoteRuleDefinition)ruleDefinition;
            // Pattern matching and cancellation handling are left to the matcher, which receives
            // the token.
            return fileNamePatternMatcher.GetFilesMatchingAnyPattern(files, ransomNote.FileNamePatterns, cancellationToken);
        }
    }
}
