/*
 * Flags files whose byte-level Shannon entropy, in bits per byte, is above a configured maximum.
 * RunRule spreads the runner's input files over Parallel.ForEach, limited by the definition's
 * MaxConcurrentFiles and the runner's cancellation token. It calls CalculateEntropy for each file
 * and collects and logs those over the limit. CalculateEntropy opens the file, reads its bytes
 * through the injected IFileReader under the definition's chunk and per-file limits, and folds the
 * byte counts into the entropy sum.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Ransomware.Common.Events;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.RuleDefinitions.FileEntropy;

namespace WelmeVio.Ransomware.Rules
{
    public class FileEntropyRule : IRule
    {
        private readonly IFileReader fileReader;
        private readonly ILoggingFacade loggingFacade;

        public FileEntropyRule(IFileReader fileReader, ILoggingFacade loggingFacade)
        {
            this.fileReader = fileReader;
            this.loggingFacade = loggingFacade;
        }

        /// <summary>
        /// Run the entropy rule on each file.
        /// </summary>
        /// <param name="ruleRunner">Processes the files based on the configuration specified and returns a result indicating a list of files of interest.</param>
        /// <returns>Result of the rule including any suspicious files.</returns>
        public IRuleResult RunRule(IRuleRunner ruleRunner)
        {
            var ruleDefinition = (FileEntropyRuleDefinition)ruleRunner.RuleDefinition;

            // ConcurrentBag because several ForEach bodies add to it at the same time.
            var suspiciousFiles = new ConcurrentBag<IFileInfoAdapter>();

            // Materialised once so the total used for progress reporting matches the files
            // actually iterated.
            var filesList = ruleRunner.InputFiles.ToList();

            var totalFileCount = filesList.Count;
            var currentFileCount = 0;

            Parallel.ForEach(filesList, new ParallelOptions()
                {
                    MaxDegreeOfParallelism = ruleDefinition.MaxConcurrentFiles,
                    CancellationToken = ruleRunner.CancellationToken
                },
                (file) =>
                {
                    // Bodies run concurrently, so the counter is bumped with Interlocked; each
                    // file gets a distinct number from 1 to totalFileCount, though progress
                    // updates may arrive out of order.
                    RansomwareDetectorProgressNotifier.UpdatePeriodicData(file.FullName, Interlocked.Increment(ref currentFileCount), totalFileCount);

                    var entropy = CalculateEntropy(file, ruleDefinition, ruleRunner.CancellationToken);
                    // Strictly greater, so a file exactly at MaxEntropy is not flagged; files that
                    // could not be read score 0.0 and are never flagged here.
                    if (entropy > ruleDefinition.MaxEntropy)
                    {
                        suspiciousFiles.Add(file);

                        loggingFacade.Log($"File '{file.FullName}' has entropy {entropy} which exceeds threshold of {ruleDefinition.MaxEntropy}");
                    }
                }
            );

            return new RuleResult(suspiciousFiles);
        }

        /// <summary>
        /// Calculate the file entropy.
        /// </summary>
        /// <param name="file">File to calculate the entropy.</param>
        /// <param name="ruleDefinition">A rule definition.</param>
        /// <param name="cancellationToken">Cancellation token to abort the scan.</param>
        /// <returns>The entropy value of the file.</returns>
        private double CalculateEntropy(IFileInfoAdapter file, FileEntropyRuleDefinition ruleDefinition, CancellationToken cancellationToken)
        {
            try
            {
                using (var stream = file.GetStreamOrNull(loggingFacade))
                {
                    // A file that cannot be opened scores 0.0 instead of failing the whole scan.
                    if (stream == null)
                        return 0.0;

                    // Size of stream
                    var size = stream.Length;
                    var entropy = 0.0;

                    // Groups the bytes read by value and yields how often each distinct byte
                    // occurs, so at most 256 counts are summed.
                    foreach(int frequency in fileReader
                        .GetFileBytes(
                            stream,
                            ruleDefinition.MaxDataChunkSizeInBytes,
                            ruleDefinition.MaxDataProcessedPerFileInBytes,
                            cancellationToken
                         )
                        .GroupBy(b => b) // Group by byte value
                        .Select(g => g.Count()) // Count each group
                        )
                    {
                        // Checked once per distinct byte value, so a cancel during summing
                        // surfaces as OperationCanceledException, which the catch below rethrows.
                        cancellationToken.ThrowIfCancellationRequested();

                        var frequencyPercentage = (double)(frequency) / size;

                        // Adds -p*log2(p) for each byte value; for the 4-byte content AABB, if all
                        // four bytes are read, two counts of 2 give p = 0.5 each and entropy 0.5 +
                        // 0.5 = 1.0, while 256 equally common byte values give 8.0.
                        entropy -= frequencyPercentage * (Math.Log(frequencyPercentage) / Math.Log(2));
                    }

                    return entropy;
                }
            }
            catch (Exception ex)
            {
                // Cancellation is rethrown so Parallel.ForEach can stop the scan; any other
                // failure is logged and scored 0.0, which leaves the file unflagged.
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                loggingFacade.Log($"Unexpected exception when calculating entropy for file '{file.FullName}' - {ex}");

                return 0.0;
            }
        }
    }
}
