namespace WelmeVio.BA.OpenFileManagers
{
    /// <summary>
    /// The error numbers the snapshot manager (BALib's BSM) returns that BASnapshotManager
    /// tells apart; 0 is success.
    /// </summary>
    public enum SNAPMAN_ERROR
    {
        ERROR_SNAP_SUCCESS = 0,
        ERROR_SNAP_ACCESS_DENIED,
        ERROR_SNAP_BACKUP_IN_PROGRESS,
        ERROR_SNAP_REBOOT_REQUIRED
    }

    /// <summary>
    /// Where in the snapshot the snapshot manager failed (BSMErrorLocation): the waits that a
    /// snapshot still held by another backup times out in.
    /// </summary>
    public enum SNAPMAN_LOCATION
    {
        LOCATION_UNKNOWN = 0,
        LOCATION_WAIT_FOR_SNAPSHOT_APPLICATION,
        LOCATION_WAIT_FOR_SNAPSHOT_CREATION
    }
}
