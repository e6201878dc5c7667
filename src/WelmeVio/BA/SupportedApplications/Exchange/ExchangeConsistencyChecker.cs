/*
 * Runs a consistency check over the files of the Exchange writers listed in VSS writer metadata
 * and turns the outcome into an ExchangeCheckSection for the backup report. ExchangeUtils creates
 * the checker, binds its OnStart and OnEnd events to an Activity, hands CheckConsistency to the
 * copy manager's snapshot verification, and then reads Report. Each check raises OnStart and then
 * OnEnd with its result. An EseutilException, a missing volume or any other exception is caught,
 * kept as a MajorWarning condition and reported as a failure rather than rethrown.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Functional;
using WelmeVio.Replicator;
using WelmeVio.SupportedApplications.Exchange;
using WelmeVio.BA.BackupReporting;
using WelmeVio.VSSInterop;
using WelmeVio.Diagnostics;
using WelmeVio.Activities;

namespace WelmeVio.BA.SupportedApplications.Exchange
{
    [Serializable]
    public class ExchangeConsistencyChecker
    {
        private ConsistencyChecker checker = new ConsistencyChecker();

        /// <summary>
        /// Holds at most one condition; each Add...Error call replaces it, so only the latest
        /// failure reaches the report.
        /// </summary>
        private Maybe<BackupCondition> mErrorCondition = Maybe<BackupCondition>.Nothing;
        
        /// <summary>
        /// Rebuilt on every read from the checker's current lists. Status starts as Success, and
        /// successful and unsuccessful files are copied with the value recorded for each. The
        /// stored error condition is added only when present, since iterating an empty Maybe yields
        /// nothing.
        /// </summary>
        public ExchangeCheckSection Report
        {
            get
            {
                ExchangeCheckSection report = new ExchangeCheckSection();
                report.Status = BackupReportStatus.Success;

                foreach (string file in checker.CheckedFilesSuccessful)
                    report.AddSuccessful(file);

                foreach (string file in checker.CheckedFilesUnsuccessful.Keys)
                    report.AddUnsuccessful(file, checker.CheckedFilesUnsuccessful[file]);

                report.AddDetailedLog(checker.DetailedLog);
                report.SetExchangeConsistencyFailCondition();

                foreach (BackupCondition condition in mErrorCondition)
                    report.AddCondition(condition);

                return report;
            }
        }

        /// <summary>
        /// The start call sits outside the try, so an exception from an OnStart handler reaches the
        /// caller instead of being recorded; every caught path calls end(false) and returns false.
        /// </summary>
        public bool CheckConsistencyWSB(string xmlMetadata, string[] volumes, string[] snapshots)
        {

            start();
            try
            {
                bool result = checker.CheckConsistencyWSB(xmlMetadata, volumes, snapshots);
                end(result);
                return result;
            }
            catch (WelmeVio.SupportedApplications.Exchange.Eseutil.EseutilException e)
            {
                AddEseutilError(e);
                end(false);
                return false;
            }
            catch (ConsistencyChecker.MissingVolumeException e)
            {
                AddMissingVolumeError(e);
                end(false);
                return false;
            }
            catch (Exception e)
            {
                AddGeneralError(e);
                end(false);
                return false;
            }
        }

        public void CheckConsistency(WriterMetadataCollection wmc, Func<WelmeVio.Traverser.Path, WelmeVio.Traverser.Path> translate, IVssFailureManager failureManager)
        {
            try
            {
                start();

                // The two lists are filled in step, so entry i of the shadow list is the snapshot
                // copy of entry i of the original list, and the checker receives them in that
                // pairing.
                List<string> shadowVersionMDBPaths = new List<string>();
                List<string> equivalentOriginalPaths = new List<string>();

                // Go through every Exchange writer metadata
                foreach (WriterMetadata wm in wmc[VssFactory.VssApplicationSupport.WriterGuids.Exchange].Values)
                {
                    // Go through every component for each writer
                    foreach (WriterMetadata.Component component in wm.Components)
                    {
                        // Go through every file in the component
                        foreach (WriterMetadata.FileDesc fileDesc in component.AllFiles)
                        {
                            // Get the path of the file
                            WelmeVio.Traverser.Path filePath = WelmeVio.Traverser.Path.FromString(fileDesc.Path)
                                .Construct(new WelmeVio.Traverser.Path.Component(fileDesc.FileSpec));

                            // Get the path to the actually shadowed file
                            WelmeVio.Traverser.Path shadowFilePath = translate(filePath);

                            equivalentOriginalPaths.Add(filePath.LogicalPath);
                            shadowVersionMDBPaths.Add(shadowFilePath.LogicalPath);
                        }
                    }
                }

                // OnEnd fires before failed files are marked, so handlers get the result even if
                // marking then throws.
                end(checker.CheckConsistency(shadowVersionMDBPaths.ToArray(), equivalentOriginalPaths.ToArray()));

                // Marks each file the checker listed as unsuccessful as failed. The failure
                // manager must also implement IVssBackupFailureManager; otherwise the cast throws
                // and the general handler records an error.
                foreach (string filename in checker.CheckedFilesUnsuccessful.Keys)
                {
                    ((IVssBackupFailureManager)failureManager).SetFileFailed(WelmeVio.Traverser.Path.FromString(filename));
                }
            }
            catch (WelmeVio.SupportedApplications.Exchange.Eseutil.EseutilException e)
            {
                AddEseutilError(e);
                end(false);
            }
            catch (ConsistencyChecker.MissingVolumeException e)
            {
                AddMissingVolumeError(e);
                end(false);
            }
            catch (Exception e)
            {
                AddGeneralError(e);
                end(false);
            }
        }

        private void AddEseutilError(WelmeVio.SupportedApplications.Exchange.Eseutil.EseutilException e)
        {
            // All three error kinds use MajorWarning severity and differ only in the condition
            // code and the exception text.
            mErrorCondition = new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.EXCHANGE_CONSISTENCY_CHECK_ERROR_ESEUTIL, e.Message, "ExchangeConsistencyChecker");
        }

        private void AddMissingVolumeError(ConsistencyChecker.MissingVolumeException e)
        {
            mErrorCondition = new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.EXCHANGE_CONSISTENCY_CHECK_ERROR_MISSING_VOLUME, e.Message, "ExchangeConsistencyChecker");
        }

        public void AddGeneralError(Exception e)
        {
            mErrorCondition = new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.EXCHANGE_CONSISTENCY_CHECK_ERROR_GENERAL, e.Message, "ExchangeConsistencyChecker");
        }

        #region OnStart, OnEnd events
        /// <summary>
        /// OnEnd receives true only when the checker reported success, and every caught exception
        /// is passed on as false.
        /// </summary>
        public event Action OnStart;

        public event Action<bool> OnEnd;

        private void start()
        {
            if (OnStart != null)
                OnStart();
        }

        private void end(bool success)
        {
            if (OnEnd != null)
                OnEnd(success);
        }
        #endregion
    }

    public static class ExchangeUtils
    {
        /// <summary>
        /// Needs a non-null activity, whose Start and End are bound to the checker's events, so the
        /// activity ends as Success or Error to match the check result; exchangeSection is filled
        /// after VerifySnapshots returns.
        /// </summary>
        public static void CheckExchangeConsistency(Activity exchangeActivity, CopyManager copyManager, out ExchangeCheckSection exchangeSection, OperationWatchdog watchdog)
        {
            if (exchangeActivity == null)
                throw new ArgumentNullException("exchangeActivity");

            if (watchdog != null)
                watchdog.Heartbeat("CheckExchangeConsistency", 17);

            ExchangeConsistencyChecker ec = new ExchangeConsistencyChecker();
            ec.OnStart += exchangeActivity.Start;
            ec.OnEnd += (success) => exchangeActivity.End(success ? ActivityStatus.Success : ActivityStatus.Error);
            copyManager.VerifySnapshots(ec.CheckConsistency);
            exchangeSection = ec.Report;
        }
    }
}
