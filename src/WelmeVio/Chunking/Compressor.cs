/*
 * Wraps a caller's stream in GZip compression or decompression, leaving that stream open when the
 * wrapper is disposed.
 */
using System.IO;
using System.IO.Compression;

namespace WelmeVio.Chunking
{
    internal class Compressor
    {
        public Stream CompressStream(Stream outStream)
        {
            return new GZipStream(outStream, CompressionMode.Compress, true);
        }

        public Stream Decompress(Stream inputStream)
        {
            return new GZipStream(inputStream, CompressionMode.Decompress, true);
        }
    }

}
