using System.IO;

namespace WelmeVio.Chunking
{
    internal static class ChunkUtils
    {
        /// <summary>
        /// A chunk's or a chunk object's size as the int the chunk records hold (a chunk is never
        /// larger than Chunker.MaxChunkSize, and its stored form only a little larger).
        /// </summary>
        public static int Get(this long size)
        {
            return checked((int)size);
        }

        public static int Get(MemoryStream stream)
        {
            return stream.Length.Get();
        }

        public static uint SwapEndianness(uint x)
        {
            return ((x & 0x000000ffu) << 24) | ((x & 0x0000ff00u) << 8) | ((x & 0x00ff0000u) >> 8) | ((x & 0xff000000u) >> 24);
        }
    }
}
