using System.Collections.Generic;
using WelmeVio.Ransomware.Rules;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.Common.FileSystem;

namespace WelmeVio.Ransomware.Extensions
{
    /// <summary>
    /// Wraps files or warning messages in a rule result.
    /// </summary>
    public static class RuleResultExtensions
    {
        public static IRuleResult ToRuleResult(this IEnumerable<IFileInfoAdapter> fileInfo)
        {
            return new RuleResult(fileInfo);
        }

        public static IRuleResult ToRuleResult(this IEnumerable<string> warningMessages)
        {
            return new RuleResult(warningMessages);
        }
    }
}
