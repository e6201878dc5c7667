namespace RealimgTiny
{
    /// <summary>
    /// GetVHDSize uses only PartitionSize of the first entry.
    /// </summary>
    public struct RealimgTinyPartition
    {
        //! Partition index -- note it is not possible to find a partition without knowing it's index
        public int PartitionIndex;
        //! Desired starting offset of the partition
        public long StartingOffset;
        //! Size of the partition
        public long PartitionSize;
    };
}
