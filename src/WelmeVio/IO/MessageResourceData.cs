/*
 * Message resource header holding only the block count.
 */
namespace WelmeVio.IO
{
    public struct MessageResourceData
    {
        public int NumberOfBlocks;
    }
}
