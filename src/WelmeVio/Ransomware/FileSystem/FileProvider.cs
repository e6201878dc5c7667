/*
 * Builds the list of files to scan for one detection run. The whitelist is loaded from every
 * source, then one of two paths is taken. On a rescan, previously saved results are read back and
 * only the files they recorded as suspicious are returned, after the whitelist is applied.
 * Otherwise the traverser manager walks the paths in the options, with the whitelist passed along.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Ransomware.Common.Extensions;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Deserializers;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Whitelists;

namespace WelmeVio.Ransomware.FileSystem
{
    public class FileProvider : IFileProvider
    {
        private readonly IFileSystemTraverserManager fileSystemTraverserManager;
        private readonly IWhitelistLoader whitelistLoader;
        private readonly IResultDeserializer resultDeserializer;

        public FileProvider(IFileSystemTraverserManager fileSystemTraverserManager, IWhitelistLoader whitelistLoader, IResultDeserializer resultDeserializer)
        {
            this.fileSystemTraverserManager = fileSystemTraverserManager;
            this.whitelistLoader = whitelistLoader;
            this.resultDeserializer = resultDeserializer;
        }

        /// <summary>
        /// Gets input files for detection by the given scanning options.
        /// </summary>
        /// <param name="options">Scanning options</param>
        /// <returns>Input files</returns>
        public List<IFileInfoAdapter> GetInputFiles(RansomwareDetectorOptions options)
        {
            // Loaded before branching so both the rescan path and the traversal path use the same
            // whitelist.
            var whitelist = whitelistLoader.LoadWhitelist(WhitelistSource.All);

            if (options.Rescan)
            {
                // SuspiciousFiles holds groups of files, which SelectMany flattens. Distinct keeps
                // a path flagged in several groups only once, comparing strings case-sensitively.
                var loaded = resultDeserializer
                    .DeserializeAllSavedResultsToOverallResult(options.CancellationToken)
                    .SuspiciousFiles
                    .SelectMany(f => f.Value)
                    .Select(f => f.FullName)
                    .Distinct();

                // The whitelist filters plain paths before they are wrapped as file adapters.
                // ToList materializes the result, so the caller gets a finished list.
                return whitelist.Apply(loaded).ToFileInfoAdapter().ToList();
            }

            // Normal scan: the whitelist is handed to the traversal rather than applied
            // afterwards.
            return fileSystemTraverserManager.TraversePaths(options, whitelist).ToList();
        }
    }
}
