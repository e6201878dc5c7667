namespace WelmeVio.Chunking
{
    /// <summary>
    /// Where one chunk lies in its file: its number, its offset and its size before compression.
    /// </summary>
    public struct ChunkInfo
    {
        public int ChunkNumber { get; private set; }
        public long Offset { get; private set; }
        public int ChunkSize { get; private set; }

        public ChunkInfo(int chunkNumber, long offset, int chunkSize)
            : this()
        {
            ChunkNumber = chunkNumber;
            Offset = offset;
            ChunkSize = chunkSize;
        }
    }
}
