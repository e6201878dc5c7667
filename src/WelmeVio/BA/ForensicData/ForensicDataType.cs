
/*
 * Declares two enums: one names a serialisation grouping for forensic data, the other lists
 * forensic data kinds.
 */
namespace WelmeVio.BA.ForensicData
{
    public enum ForensicDataSerializationGroup
    {
        None = 0,
        /// <summary>
        /// Groups the VSS and wbadmin data for serialisation.
        /// </summary>
        VssAndWbadmin
    }

    public enum ForensicDataType
    {
        CriticalVolumes = 0,
        /// <summary>
        /// Members from here take implicit values counting up from CriticalVolumes = 0, so
        /// inserting one renumbers every member after it.
        /// </summary>
        NetstatConnections,
        NetstatStatisticsAndRoutingTable,
        Partitions,
        Processes,
        Storage,
        SystemInfo,
        VolumeMountPoints,
        VssProviders,
        VssShadowStorage,
        VssVolumes,
        VssWriters,
        VssWriterStates,
        WMI
    }
}
