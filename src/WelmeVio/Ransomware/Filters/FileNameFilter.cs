using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.Filters
{
    /// <summary>
    /// Filters files having certain file name
    /// </summary>
    public class FileNameFilter : IRuleFilter
    {
        /// <summary>
        /// Applies filter to the input files.
        /// </summary>
        /// <param name="files">Input files</param>
        /// <param name="ruleDefinition">Rule definition</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Filtered files</returns>
        public IEnumerable<IFileInfoAdapter> Apply(IEnumerable<IFileInfoAdapter> files, IRuleDefinition ruleDefinition, CancellationToken cancellationToken)
        {
            // A null Filters or a null FileName section means no name rule, so the input is
            // returned unchanged.
            var filters = ruleDefinition.Filters;

            if (filters?.FileName == null)
            {
                return files;
            }

            // The exclusion list is copied once, so it is not enumerated again for each file.
            var fileNames = filters.FileName.ExcludeFileNames.ToList();

            // ToList runs the filter now, so cancellation is checked and any
            // OperationCanceledException is thrown inside Apply, not later by the caller.
            return files.Where(file =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Matches the whole file name, ignoring case. For example, "Desktop.INI" is
                // excluded by "desktop.ini". A partial name never matches.
                return !fileNames.Contains(file.Name, StringComparer.OrdinalIgnoreCase);
            }).ToList();
        }
    }
}
