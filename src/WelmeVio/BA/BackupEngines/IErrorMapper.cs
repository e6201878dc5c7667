namespace WelmeVio.BA.BackupEngines
{
    using WelmeVio.BA.BackupReporting;
    using System;

    /// <summary>
    /// Interface for enabling different backup engines the ability to map
    /// exceptions to conditions and therefore another layer of error handling
    /// </summary>
    public interface IErrorMapper
    {
        /// <summary>
        /// Maps an exception raised by an engine to the backup condition that gets reported for it.
        /// </summary>
        BackupCondition GetConditionForError(Exception e);
    }
}
