/*
 * Runs every rule group over one shared list of input files and gathers the results into a single
 * overall result. It logs the options, checks for cancellation, creates the result, lists the
 * files and records the start time and input count in the result header. Each group then runs in
 * turn with its position and the total number of groups. The end time and the total count of
 * suspicious files are recorded last. If an XML output path is set, the result is written there
 * before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Common.Events;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.Serializers;

namespace WelmeVio.Ransomware.Engines
{
    public class RuleEngine : IRuleEngine
    {
        private readonly IFileProvider fileProvider;
        private readonly IOverallResultFactory overallResultFactory;
        private readonly IResultSerializer resultSerializer;
        private readonly ILoggingFacade loggingFacade;

        public RuleEngine(IFileProvider fileProvider, IOverallResultFactory overallResultFactory, IResultSerializer resultSerializer, ILoggingFacade loggingFacade)
        {
            this.fileProvider = fileProvider;
            this.overallResultFactory = overallResultFactory;
            this.resultSerializer = resultSerializer;
            this.loggingFacade = loggingFacade;
        }

        #region IRuleEngine Members

        /// <summary>
        /// Cancellation is checked before any work starts, and the file list is built only once and
        /// reused by every rule group.
        /// </summary>
        public IOverallResult RunRules(IEnumerable<IRuleGroupRunner> ruleGroupRunners, RansomwareDetectorOptions options)
        {
            LogRansomwareDetectorOptions(options);

            options.CancellationToken.ThrowIfCancellationRequested();

            IOverallResult overallResult = overallResultFactory.CreateOverallResult(options);

            // Record the start time and get all the files to analyse.
            overallResult.Header.ScanStartDateTime = DateTime.Now;
            List<IFileInfoAdapter> files = GetInputFiles(options);
            overallResult.Header.NumberOfInputFiles = files.Count;

            // Group positions start at 1, so with three groups the runners receive 1 of 3, 2 of 3
            // and 3 of 3.
            int ruleNumber = 1;
            // Turning the groups into a list first means that Count() and the foreach below
            // enumerate the same items without running the caller's sequence twice.
            ruleGroupRunners = ruleGroupRunners.ToList();
            var numberOfRuleGroups = ruleGroupRunners.Count();

            // For each rule group, run its rules over the input files.
            foreach (IRuleGroupRunner ruleGroupRunner in ruleGroupRunners)
            {
                IRuleGroupResult ruleGroupResult = ruleGroupRunner.RunRules(files, options, ruleNumber, numberOfRuleGroups, loggingFacade);
                overallResult.AddResult(ruleGroupResult);
                ruleNumber++;
            }

            // Record end time and number of output files.
            overallResult.Header.ScanEndDateTime = DateTime.Now;
            // The output count adds up the Count of every value in SuspiciousFiles, so entries
            // holding 3 and 5 files give 8. A file listed under two entries counts twice.
            overallResult.Header.NumberOfOutputFiles = overallResult.SuspiciousFiles.Sum(f => f.Value.Count);

            // If the user wants the results to a XML file we do that.
            if (options.OutputXmlFile != null) SaveResult(overallResult, options);

            // Return the overall results to the caller.
            return overallResult;
        }

        /// <summary>
        /// Options.Paths must not be null, because Any() throws on null. When the list is empty a
        /// single "(empty)" line is logged; otherwise each path's five fields are logged under its
        /// zero-based index.
        /// </summary>
        private void LogRansomwareDetectorOptions(RansomwareDetectorOptions options)
        {
            loggingFacade.Log($"RansomwareDetectorOptions.Playlist = {options.Playlist}");
            loggingFacade.Log($"RansomwareDetectorOptions.Rescan = {options.Rescan}");
            loggingFacade.Log($"RansomwareDetectorOptions.JobId = {options.JobId}");
            loggingFacade.Log($"RansomwareDetectorOptions.ModifiedSince = {options.ModifiedSince}");
            loggingFacade.Log($"RansomwareDetectorOptions.OutputXmlFile = {options.OutputXmlFile}");
            loggingFacade.Log($"RansomwareDetectorOptions.SynchronisationGuid = {options.SynchronisationGuid}");

            if (!options.Paths.Any())
            {
                loggingFacade.Log("RansomwareDetectorOptions.Paths = (empty)");
                return;
            }

            loggingFacade.Log("RansomwareDetectorOptions.Paths:");
            for (var pathNumber = 0; pathNumber < options.Paths.Count; pathNumber++)
            {
                RansomwareDetectorPath path = options.Paths[pathNumber];
                loggingFacade.Log($"    [{pathNumber}]: TraverserPath = {path.TraverserPath}");
                loggingFacade.Log($"    [{pathNumber}]: ScannerPath = {path.ScannerPath}");
                loggingFacade.Log($"    [{pathNumber}]: GuestName = {path.GuestName}");
                loggingFacade.Log($"    [{pathNumber}]: VhdName = {path.VhdName}");
                loggingFacade.Log($"    [{pathNumber}]: PartitionNumber = {path.PartitionNumber}");
            }
        }

        /// <summary>
        /// Progress notifications of 1 of 1 bracket the traversal. Checking cancellation after the
        /// listing stops the run before any rule group starts.
        /// </summary>
        private List<IFileInfoAdapter> GetInputFiles(RansomwareDetectorOptions options)
        {
            RansomwareDetectorProgressNotifier.Notify(RansomwareDetectorAction.TraversePathSet, 1, 1);
            List<IFileInfoAdapter> files = fileProvider.GetInputFiles(options);
            loggingFacade.Log($"Number of input files: {files.Count}");
            options.CancellationToken.ThrowIfCancellationRequested();
            RansomwareDetectorProgressNotifier.Notify(RansomwareDetectorAction.TraversePathSetComplete, 1, 1);
            return files;
        }

        /// <summary>
        /// If Serialize throws, the completion notification is not sent and the exception leaves
        /// RunRules.
        /// </summary>
        private void SaveResult(IOverallResult overallResult, RansomwareDetectorOptions options)
        {
            RansomwareDetectorProgressNotifier.Notify(RansomwareDetectorAction.SaveResultsFile, 1, 1);
            resultSerializer.Serialize(overallResult, options.OutputXmlFile);
            RansomwareDetectorProgressNotifier.Notify(RansomwareDetectorAction.SaveResultsFileComplete, 1, 1);
        }

        #endregion
    }
}
