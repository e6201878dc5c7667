/*
 * Small contracts for backup reporting: a section that produces engine statistics, and e-mail
 * settings that decide from a report status whether to send. There are also single-figure getters,
 * report lookup by key with a change event, and SQL server and database fields. Each IKnows
 * interface exposes one long, so callers can read that figure from any object that implements it.
 */
using System;
using System.Collections.Generic;
using WelmeVio.BA.Statistics;

namespace WelmeVio.BA.BackupReporting
{
    public interface IBackupEngineSection
    {
        BackupEngineStats GenerateStatistics();
    }

    public interface IEmailManager
    {
        bool ShouldSendEmail(BackupReportStatus reportStatus);
        void SaveSettings(IEnumerable<string> addresses, EmailSendPolicy policy);
        List<string> EmailAddresses { get; set; }
        EmailSendPolicy EmailSendPolicy { get; set; }
    }

    public interface IFinaliseReport
    {
        void FinaliseReport();
    }

    public interface IKnowsAllBackupsSizeOnMedium
    {
        long AllBackupsSizeOnMedium { get; }
    }

    public interface IKnowsBytesChanged
    {
        long BytesChanged { get; }
    }

    /// <summary>
    /// Internal, like IKnowsThisBackupSpaceOnMedium, so only this assembly can see it.
    /// </summary>
    internal interface IKnowsCapacityOfMedium
    {
        long CapacityOfMedium { get; }
    }

    public interface IKnowsDataSize
    {
        long DataSize { get; }
    }

    public interface IKnowsDataTransferred
    {
        long DataTransferred { get; }
    }

    public interface IKnowsDestinationUsedSpace
    {
        long DestinationUsedSpace { get; }
    }

    public interface IKnowsNumberOfFiles
    {
        long NumberOFFiles { get; }
    }

    internal interface IKnowsThisBackupSpaceOnMedium
    {
        long ThisBackupSpaceOnMedium { get; }
    }

    public interface IReportsProvider
    {
        BackupReport FetchReportByKey(string reportKey);
    }

    public interface IReportsSequenceController
    {
        event EventHandler ReportsChangedNotification;
        BackupReport GetBackupReportByKey(string key);
    }

    public interface ISQLServerSection
    {
        string DatabaseType { get; set; }
        string Instance { get; set; }
    }

    /// <summary>
    /// Adds a database name to the server section, so code that takes ISQLServerSection also
    /// accepts database sections.
    /// </summary>
    public interface ISQLDatabaseSection : ISQLServerSection
    {
        string Database { get; set; }
    }
}
