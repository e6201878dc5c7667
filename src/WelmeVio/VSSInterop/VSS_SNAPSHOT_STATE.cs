/*
 * Snapshot life-cycle states with explicit values, so each value stays fixed however the members
 * are declared.
 */
namespace WelmeVio.VSSInterop
{
    public enum VSS_SNAPSHOT_STATE
    {
        VSS_SS_UNKNOWN = 0,
        VSS_SS_PREPARING = 1,
        VSS_SS_PROCESSING_PREPARE = 2,
        VSS_SS_PREPARED = 3,
        VSS_SS_PROCESSING_PRECOMMIT = 4,
        VSS_SS_PRECOMMITTED = 5,
        VSS_SS_PROCESSING_COMMIT = 6,
        VSS_SS_COMMITTED = 7,
        VSS_SS_PROCESSING_POSTCOMMIT = 8,
        VSS_SS_PROCESSING_PREFINALCOMMIT = 9,
        VSS_SS_PREFINALCOMMITTED = 10,
        VSS_SS_PROCESSING_POSTFINALCOMMIT = 11,
        VSS_SS_CREATED = 12,
        VSS_SS_ABORTED = 13,
        VSS_SS_DELETED = 14,
        /// <summary>
        /// Declared after DELETED but valued 15; COUNT, at 16, is one past the highest state.
        /// </summary>
        VSS_SS_POSTCOMMITTED = 15,
        VSS_SS_COUNT = 16
    }
}
