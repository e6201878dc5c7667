/*
 * Transfer stats enums: the kind (Other 0 to Total 4), cumulative or transient aggregation, and
 * whether a delta adds or subtracts.
 */
namespace WelmeVio.BA.Core
{
    public enum TransferStatsKind
    {
        Other = 0,
        File,
        Folder,
        Volume,
        Total
    }

    public enum TransferStatsAggregationType
    {
        Cumulative,
        Transient
    }

    public enum TransferStatsDeltaOperation
    {
        Addition,
        Subtraction
    }
}
