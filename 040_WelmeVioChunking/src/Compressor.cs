using System.IO;
using System.IO.Compression;

namespace WelmeVio.Chunking
{
    internal class Compressor
    {
        public Stream CompressStream(Stream outStream)
        {
            // leaveOpen is true, so disposing the gzip stream writes its trailer but leaves
            // outStream open.
            var compressorOut = new GZipStream(outStream, CompressionMode.Compress, true);
            return compressorOut;
        }

        public Stream Decompress(Stream inputStream)
        {
            var decompressStream = new GZipStream(inputStream, CompressionMode.Decompress, true);
            return decompressStream;
        }
    }

}
