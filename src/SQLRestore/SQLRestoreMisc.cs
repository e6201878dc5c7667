/*
 * Declares two enumerations, one naming kinds of restore and one naming restore outcomes.
 */
namespace SQLRestore
{
    #region Enums

    public enum RestoreType
    {
        None,
        MasterDatabaseRecovery,
        PointInTimeRestore
    }

    public enum RestoreResult
    {
        Success,
        Failure,
        InUse,
    }
    #endregion
}
