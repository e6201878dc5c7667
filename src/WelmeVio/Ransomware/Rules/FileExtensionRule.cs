/*
 * Filters files for an extension rule by dropping any file whose extension has listed byte
 * sequences and whose content, up to the read limit, contains one of them. RunRule passes this
 * class as the filter to the file system filter and turns its output into the rule result. Files
 * with unlisted extensions are kept. Files that cannot be opened, or that raise an unexpected
 * error while being checked, are dropped, while cancellation propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.Filters;
using WelmeVio.Ransomware.Matchers;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using WelmeVio.Ransomware.RuleDefinitions.FileExtension;

namespace WelmeVio.Ransomware.Rules
{
    public class FileExtensionRule : IRule, IRuleFilter
    {
        /// <summary>
        /// Upper bound on bytes the matcher is given for each file, keeping the check of large
        /// files bounded.
        /// </summary>
        private const int MaximumBytesToRead = 5000;
        
        /// <summary>
        /// Keys compare case-insensitively, so an upper-case extension finds the same entry.
        /// </summary>
        private static readonly Dictionary<string, IEnumerable<IEnumerable<byte>>> ByteSequencesToExcludeByExtension =
            new Dictionary<string, IEnumerable<IEnumerable<byte>>>(StringComparer.OrdinalIgnoreCase)
            {
                {
                    ".adr", new List<byte[]>
                    {
                        // "SAP SE" in ASCII
                        new byte[] { 0x53, 0x41, 0x50, 0x20, 0x53, 0x45 },

                        // "Copyright" in ASCII
                        new byte[] { 0x43, 0x6f, 0x70, 0x79, 0x72, 0x69, 0x67, 0x68, 0x74 },

                        // "windows-1252" in ASCII
                        new byte[] { 0x77, 0x69, 0x6E, 0x64, 0x6F, 0x77, 0x73, 0x2D, 0x31, 0x32, 0x35, 0x32 },

                        // "UTF-8" in ASCII
                        new byte[] { 0x55, 0x54, 0x46, 0x2D, 0x38 }
                    }
                }
            };

        private readonly IFileSystemFilter fileSystemFilter;
        private readonly IFileBytesMatcher fileBytesMatcher;
        private readonly ILoggingFacade loggingFacade;

        public FileExtensionRule(
            IFileSystemFilter fileSystemFilter,
            IFileBytesMatcher fileBytesMatcher,
            ILoggingFacade loggingFacade)
        {
            this.fileSystemFilter = fileSystemFilter;
            this.fileBytesMatcher = fileBytesMatcher;
            this.loggingFacade = loggingFacade;
        }

        public IRuleResult RunRule(IRuleRunner ruleRunner)
        {
            return fileSystemFilter.FilterFiles(ruleRunner, this).ToRuleResult();
        }

        public IEnumerable<IFileInfoAdapter> Apply(
            IEnumerable<IFileInfoAdapter> files, IRuleDefinition ruleDefinition, CancellationToken cancellationToken)
        {
            // ToList runs the check once per file right away rather than on each enumeration of
            // the result.
            return files.Where(file => !HasByteSequenceToExclude(file, cancellationToken)).ToList();
        }

        private bool HasByteSequenceToExclude(IFileInfoAdapter file, CancellationToken cancellationToken)
        {
            try
            {
                IEnumerable<IEnumerable<byte>> byteSequencesToExclude;
                if (!ByteSequencesToExcludeByExtension.TryGetValue(file.Extension, out byteSequencesToExclude))
                {
                    // No entry for the extension means nothing to exclude, so the file stays
                    // without being opened.
                    return false;
                }

                using (Stream fs = FileRuleHelper.GetStreamOrNull(file, loggingFacade))
                {
                    if (fs == null)
                    {
                        // A file that cannot be opened counts as excluded, so it is removed from
                        // the results.
                        return true;
                    }

                    return fileBytesMatcher.ContainsBytes(fs, byteSequencesToExclude, MaximumBytesToRead, cancellationToken);
                }
            }
            catch (Exception exception)
            {
                if (exception is OperationCanceledException)
                {
                    // Cancellation is rethrown so the whole scan stops instead of just this file
                    // being dropped.
                    throw;
                }
                
                loggingFacade.Log($"Unexpected exception when checking for excluded byte sequence in file '{file.FullName}' - {exception}");
                // Any other failure is logged and the file is likewise excluded.
                return true;
            }
        }
    }
}
