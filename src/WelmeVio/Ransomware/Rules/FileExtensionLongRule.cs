using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.Filters;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using WelmeVio.Ransomware.RuleDefinitions.FileExtensionLong;
using WelmeVio.Ransomware.Rules.Common;

namespace WelmeVio.Ransomware.Rules
{
    /// <summary>
    /// Flags files whose extension has at least the configured minimum number of characters.
    /// </summary>
    public class FileExtensionLongRule : IRule, IRuleFilter
    {
        private readonly IFileSystemFilter fileSystemFilter;

        #region Constructors

        public FileExtensionLongRule(IFileSystemFilter fileSystemFilter)
        {
            this.fileSystemFilter = fileSystemFilter;
        }

        #endregion

        #region IRule Members

        /// <summary>
        ///     Run the file extension rule for suspiciously long extensions and produce a result.
        /// </summary>
        /// <param name="ruleRunner">The rule runner allows the rule to set its own start and end times in the rule result object.</param>
        /// <returns>The result of filtering the files with this rule.</returns>
        public IRuleResult RunRule(IRuleRunner ruleRunner)
        {
            // The file system filter class will call the Apply method on *this* class with lists of files it thinks are suspicious.
            return fileSystemFilter.FilterFiles(ruleRunner, this).ToRuleResult();
        }

        public IEnumerable<IFileInfoAdapter> Apply(IEnumerable<IFileInfoAdapter> files, IRuleDefinition ruleDefinition, CancellationToken cancellationToken)
        {
            // Cast to a file extension long rule definition to access the minimum suspicious extension length.
            var fileExtensionLongRuleDefinition = (FileExtensionLongRuleDefinition) ruleDefinition;
            int minSuspiciousExtensionLength = fileExtensionLongRuleDefinition.MinSuspiciousExtensionLength;

            // Lazy: the cancellation check and filtering run only when the result is enumerated.
            return files.Where(f =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                // GetExtension includes the dot, so "x.locked" gives 7 - 1 = 6.
                int extensionLength = Path.GetExtension(f.FullName).Length - 1;
                // A file with no extension gives -1, which is clamped to 0.
                extensionLength = extensionLength < 0 ? 0 : extensionLength;
                return extensionLength >= minSuspiciousExtensionLength;
            });
        }

        #endregion
    }
}
