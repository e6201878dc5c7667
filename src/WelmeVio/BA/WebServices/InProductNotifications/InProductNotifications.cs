/*
 * Enums name the operators, metrics, job selection kinds, license types, patch states, scope match
 * states and features that in-product notifications refer to. INotificationHistorySource gives
 * access to job history: the execution summaries for a job key and the Version recorded for one
 * execution key.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    public enum ComparisonOperator { Eq, Ne, Lt, Lte, Gt, Gte, In, Before, After, WithinDays, Exists, NotExists }

    public enum LogicalOperator { And, Or }

    public enum MetricType { LastRunDate, LastSuccessDate, LastSuccessVersion, ConsecutiveFailures }

    public enum SelectionKind { Files, System, Image, HyperV, Sql, Exchange, Vss }

    public enum NotificationLicenseType { Unknown, Trial, Subscription, Perpetual }

    public enum PatchState { Applied, Absent, Enabled, Disabled }

    public enum ScopeMatchState { NoMatchingJob, ConfiguredNeverSucceeded, HasSuccess }

    public enum FeatureKind { Immutability, Encryption, BitLocker, Csg, DataContainer, Shield }

    public interface INotificationHistorySource
    {
        IList<WelmeVio.BA.BackupJobs.BackupJobExecutionSummary> GetSummaries(string jobKey);

        Version GetRunVersion(string executionKey);
    }
}
