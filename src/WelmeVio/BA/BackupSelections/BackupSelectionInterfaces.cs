/*
 * Contracts for backup selections. A selection can report whether it has active selections and can
 * test itself at run time, returning BackupCondition results. Each collection interface exposes
 * one typed selection set: files, volumes, Exchange, mailboxes, SQL, system, VSS, exclusions or
 * backup jobs. Items can add themselves to or remove themselves from a BackupSelectionsBase, and
 * some can render themselves as an NTBackup string.
 */
using System.Collections;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupSelections
{
    public interface IBackupSelection
    {
        bool HasActiveSelections();
        /// <summary>
        /// Returns its conditions through the out array; callerCanBlock defaults to false when it
        /// is left out.
        /// </summary>
        bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock = false);
    }

    public interface IBackupJobSelection : IBackupSelection
    {
        string BackupJobKey { get; set; }
        BackupJob BackupJob { get; }
    }

    public interface IBackupJobSelectionCollection
    {
        BackupJobSelections BackupJobSelections { get; set; }
    }

    public interface IExchangeSelectionsCollection
    {
        ExchangeServerSelections ExchangeSelections { get; set; }
    }

    public interface IExmergeSelectionsCollection
    {
        ExchangeMailboxSelections ExchangeMailboxSelections { get; }
    }

    public interface IFileSelectionsCollection
    {
        FileSelections FileSelections { get; set; }
    }

    public interface IVolumeSelectionsCollection
    {
        VolumeSelections VolumeSelections { get; }
    }

    /// <summary>
    /// Joins the file and volume collections, with a sync in each direction between the two.
    /// </summary>
    public interface IFileAndVolumeSelectionsCollection : IFileSelectionsCollection, IVolumeSelectionsCollection
    {
        void SynchVolumeSelectionsToFileSelections();
        void SynchFileSelectionsToVolumeSelections();
    }

    public interface IFileExclusionsSelectionsCollection
    {
        FileExclusionSelections FileExclusionSelections { get; set; }
    }

    public interface IHandleSelectionsBase
    {
        void AddMeToSelections(BackupSelectionsBase selections);
        void RemoveMeFromSelection(BackupSelectionsBase selections);
    }

    public interface INTBackupSelection
    {
        string ToNTBackupString();
    }

    public interface ISQLSelectionsCollection
    {
        SQLServerSelections SQLSelections { get; }
    }

    /// <summary>
    /// Runtime selections are split into valid and invalid untyped ArrayLists, and the test method
    /// returns its conditions through an out array.
    /// </summary>
    public interface ISelectionsBase
    {
        bool HasActiveSelections { get; }
        ArrayList InvalidRuntimeSelections { get; }
        ArrayList ValidRuntimeSelections { get; }
        void TestRuntimeSelections(out BackupCondition[] conditions, bool callerCanBlock = false);
    }

    public interface ISystemSelectionsCollection
    {
        SystemSelections SystemSelections { get; set; }
    }

    /// <summary>
    /// Internal, so only this assembly sees the IncludeFiles flag.
    /// </summary>
    internal interface IVssSelection
    {
        bool IncludeFiles { get; set; }
    }

    public interface IVssSelectionsCollection
    {
        VssSelections VssSelections { get; set; }
    }
}
