using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.Filters
{
    /// <summary>
    /// Filters files which are larger than given maximum file size. Files are measured in kilobytes.
    /// </summary>
    public class MaxFileSizeKilobytesFilter : IRuleFilter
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
            var filters = ruleDefinition.Filters;
            // If the limit is unset (null), no size rule applies and the input is returned
            // unchanged.
            if (!(filters?.MaxFileSizeKilobytes is {} maxFileSizeKb)) {
                return files;
            }

            // The limit is given in kilobytes of 1024 bytes. For example, 4 becomes 4096 bytes.
            var maxFileSizeBytes = maxFileSizeKb * 1024;
            return files.Where(f =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Files that no longer exist are dropped. A file exactly at the limit (Length
                    // equal to the byte limit) is kept.
                    return f.Exists && !(f.Length > maxFileSizeBytes);
                }).ToList();
        }
    }
}
