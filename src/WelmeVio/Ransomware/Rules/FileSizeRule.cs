/*
 * Keeps files whose length is a non-zero exact multiple of any byte multiple in the size rule
 * definition, reporting progress per file, and passes this class to the file system filter to form
 * the rule result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.Ransomware.Common.Events;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.Filters;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using WelmeVio.Ransomware.RuleDefinitions.FileSize;

namespace WelmeVio.Ransomware.Rules
{
    public class FileSizeRule : IRule, IRuleFilter
    {
        private readonly IFileSystemFilter fileSystemFilter;

        public FileSizeRule(IFileSystemFilter fileSystemFilter)
        {
            this.fileSystemFilter = fileSystemFilter;
        }

        public IRuleResult RunRule(IRuleRunner ruleRunner)
        {
            return fileSystemFilter.FilterFiles(ruleRunner, this).ToRuleResult();
        }

        public IEnumerable<IFileInfoAdapter> Apply(
            IEnumerable<IFileInfoAdapter> files, IRuleDefinition ruleDefinition, CancellationToken cancellationToken)
        {
            FileSizeRuleDefinition fileSize = (FileSizeRuleDefinition)ruleDefinition;

            // ByteMultiples shouldn't ever be 0, but if someone creates a ransomware definition file with a value of 0 as a byte multiple...
            if (fileSize.ByteMultiples.Any(b => b == 0))
            {
                throw new InvalidDataException("All byte multiple values must be greater than 0");
            }

            // Count enumerates the input here; the Where below is lazy, so cancellation checks and
            // progress updates run only when the caller enumerates.
            int total = files.Count();
            int current = 0;

            return files.Where(f =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                string directory = f.FullName;
                RansomwareDetectorProgressNotifier.UpdatePeriodicData(directory, ++current, total);

                return
                    f.Exists &&
                    fileSize.ByteMultiples.Any(bytes => f.Length != 0 && f.Length % bytes == 0);
            });
        }
    }
}
