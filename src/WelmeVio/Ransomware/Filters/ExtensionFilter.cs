/*
 * Keeps or drops files according to the extension part of a rule's filters. A non-empty include
 * list keeps only matching files, while a non-empty exclude list drops matching files. Having both
 * lists non-empty is rejected with an exception. Progress goes to the shared notifier: first the
 * total file count, then the running index and path of each file as it is tested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.Ransomware.Common.Events;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.RuleDefinitions.Common;

namespace WelmeVio.Ransomware.Filters
{
    /// <summary>
    /// Filters by file extension.<br />
    /// Can either include or exclude the given extensions.
    /// </summary>
    public class ExtensionFilter : IRuleFilter
    {
        /// <summary>
        /// Applies filter to the input files.
        /// </summary>
        /// <param name="files">Input files</param>
        /// <param name="ruleDefinition">Rule definition</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Filtered files</returns>
        /// <exception cref="InvalidDataException"></exception>
        public IEnumerable<IFileInfoAdapter> Apply(IEnumerable<IFileInfoAdapter> files, IRuleDefinition ruleDefinition, CancellationToken cancellationToken)
        {
            var filters = ruleDefinition.Filters;
            // With no filters or no extension filter, the input is returned untouched and no
            // progress is reported.
            if (filters?.Extension == null)
            {
                return files;
            }

            // Reports the total before testing starts. Count() enumerates the input here, and the
            // Where below enumerates it again.
            RansomwareDetectorProgressNotifier.UpdatePeriodicData(null, null, files.Count());

            var extensionFilter = filters.Extension;

            var anyIncludes = extensionFilter.IncludeExtensions.Any();
            var anyExcludes = extensionFilter.ExcludeExtensions.Any();

            // The include and exclude lists are mutually exclusive, so a rule that sets both fails
            // here instead of picking one.
            if (anyIncludes && anyExcludes)
            {
                throw new InvalidDataException("The extension filter has both include and exclude extensions (they are mutually exclusive)");
            }

            // If both lists are empty, anyIncludes is false, so the empty exclude list is chosen.
            // Nothing matches it, so every file passes.
            var extensions = anyIncludes ? extensionFilter.IncludeExtensions : extensionFilter.ExcludeExtensions;

            // ToList runs the predicate immediately, so cancellation checks and progress updates
            // happen during this call rather than when a later caller enumerates the result.
            return files.Where(MatchesAnyExtension(extensions, anyIncludes, cancellationToken)).ToList();
        }

        private Func<IFileInfoAdapter, bool> MatchesAnyExtension(IEnumerable<string> extensions, bool include, CancellationToken cancellationToken)
        {
            // Captured by the returned lambda and advanced once per tested file. Because the
            // result is materialized once, progress reads 1, 2, 3 and so on up to the total.
            var current = 0;
            return include
                ? f =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        RansomwareDetectorProgressNotifier.UpdatePeriodicData(f.FullName, ++current, null);
                        // Include mode: a file stays if its name has at least one of the listed
                        // extensions.
                        return extensions.Any(e => f.Name.HasExtension(e));
                    }
                : f =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        RansomwareDetectorProgressNotifier.UpdatePeriodicData(f.FullName, ++current, null);
                        // Exclude mode: a file stays only if its name has none of the listed
                        // extensions.
                        return !extensions.Any(e => f.Name.HasExtension(e));
                    };
        }
    }
}
