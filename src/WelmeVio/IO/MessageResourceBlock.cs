/*
 * Message resource block with an ID range and an offset to its entries.
 */
namespace WelmeVio.IO
{
    public struct MessageResourceBlock
    {
        public uint LowId;
        public uint HighId;
        public uint OffsetToEntries;
    }
}
