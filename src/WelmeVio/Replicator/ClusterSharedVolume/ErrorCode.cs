/*
 * Lists cluster shared volume result codes as enum members, each carrying a Description text, and
 * the enum is marked with the localization attribute from the Globalization namespace. The numeric
 * values are set by hand, not by position, so members can be reordered but must keep their
 * numbers.
 */
using WelmeVio.Globalization;

namespace WelmeVio.Replicator.ClusterSharedVolume
{
    [LocalizedSetting]
    public enum ErrorCode
    {
        /// <summary>
        /// Zero is the success value, so default(ErrorCode) reads as SUCCESS.
        /// </summary>
        [Description("Success")]
        SUCCESS = 0,

        /// <summary>
        /// Values are not contiguous (5944, 5945, then 5947, 5949), so an integer cast to ErrorCode
        /// that falls in a gap, or outside the range, yields a value with no member name and no
        /// Description.
        /// </summary>
        [Description("The cluster group is busy")]
        CLUSTER_GROUP_BUSY = 5944,

        [Description("The directory or file is not located on a cluster shared volume")]
        CLUSTER_NOT_SHARED_VOLUME = 5945,

        [Description("There is one or more shared volumes resources configured in the cluster. Those resources must be moved to available storage in order for the opration to succeed")]
        CLUSTER_SHARED_VOLUMES_IN_USE = 5947,

        [Description("A backup is currently running on another cluster node. A cluster shared volume cannot be backed up simultaneously on more than one node")]
        CLUSTER_BACKUP_IN_PROGRESS = 5949,

        [Description("The path does not belong to a cluster shared volume")]
        NON_CSV_PATH = 5950,

        [Description("The cluster shared volume is not locally mounted on this node")]
        CSV_VOLUME_NOT_LOCAL = 5951,

        [Description("The cluster resource vetoed the call")]
        CLUSTER_RESOURCE_VETOED_CALL = 5955,

        [Description("Cluster resource could not start or run because it could not reserve sufficient system resources")]
        RESMON_SYSTEM_RESOURCES_LACKING = 5956,


        [Description("The requested operation cannot be completed because the cluster group is queued for an operation")]
        CLUSTER_GROUP_QUEUED = 5959,

        [Description("The request operation cannot be completed because a resource has locked status")]
        CLUSTER_RESOURCE_LOCKED_STATUS = 5960,

        [Description("A clustered disk does not have a connection on that node")]
        CLUSTER_DISK_NOT_CONNECTED = 5963,
    }
}
