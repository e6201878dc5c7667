/*
 * Compresses bytes written to it into innerStream through native ZLibWin32 deflate calls, or
 * copies them unchanged when compressionLevel is 0. The constructor sets up the native state for
 * threadNumber, each Write compresses one block, and Close emits the final block and releases that
 * state, so Close must come last. The first two bytes of the first output and the last four of the
 * final output are never written, and Length counts only bytes passed to innerStream.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace WelmeVio.Zip
{
	public class DeflateStream : Stream
	{
		private Stream innerStream;
	    private int compressionLevel;
		private long length;

		private byte[] sourceBuf;
		private byte[] compressedBuf;
		/// <summary>
		/// Key given to every ZLibWin32 call to pick the native deflate state this stream uses.
		/// </summary>
		private int threadNumber;

		private static int sourceBufSize = DefaultConstants.DeflateBlockSize;
        private static int compressedBufSize = DefaultConstants.DeflateDestBlockSize;
		private bool firstRun = true;
		private bool closed;

		private DeflateStream(Stream innerStream)
		{
			this.innerStream = innerStream;
			length = 0;

			sourceBuf = new byte[sourceBufSize];
            compressedBuf = new byte[compressedBufSize];
		}

		public DeflateStream(Stream innerStream, int threadNumber, int compressionLevel):this(innerStream) 
		{
			this.threadNumber = threadNumber;
            this.compressionLevel = compressionLevel;

            if (compressionLevel != 0)
            {
                ZLibWin32.InitDeflateState(this.threadNumber, this.compressionLevel);
            }
		}

		public override bool CanRead => false;
	    public override bool CanWrite => true;
		public override bool CanSeek => false;
		public override long Length => length;

		public override long Position
		{
			get => length;
            set => throw new Exception("The method or operation is not implemented.");
        }
		public override void Flush() => innerStream.Flush();
		public override long Seek(long offset, SeekOrigin origin) => throw new Exception("The method or operation is not implemented.");
        public override void SetLength(long value) => throw new Exception("The method or operation is not implemented.");
        public override int Read(byte[] buffer, int offset, int count) => throw new Exception("The method or operation is not implemented.");
        public override void Write(byte[] buffer, int offset, int count)
		{
            byte[] source = null;
		    // Starts at the buffer's capacity, and DeflateBlock sets it to the number of bytes it
		    // produced.
		    uint destLen = (uint)compressedBufSize;

		    // A nonzero offset is copied into a new array starting at 0, because both the native
		    // call and the raw write read from index 0.
		    bool changeLength = offset > 0;

		    if (changeLength)
		    {
                source = new byte[count];
                Array.Copy(buffer, offset, source, 0, count);
            }

            if (compressionLevel == 0)
            {
                innerStream.Write(changeLength? source: buffer, 0, count);
                length += count;
            }
            else
            {
                ZLibWin32.DeflateBlock(compressedBuf, ref destLen, changeLength ? source : buffer, (uint)count, 0, threadNumber);
                // For example, if the first block yields destLen 10, bytes 2 through 9 are written
                // and length grows by 8.
                if (firstRun)
                {
                    innerStream.Write(compressedBuf, 2, (int)destLen-2);
                }
                else
                {
                    innerStream.Write(compressedBuf, 0, (int)destLen);
                }
                length += firstRun ? destLen-2: destLen;
            }

            firstRun = false;
		}

		public override void Close()
        {
            // The closed flag turns a second Close into a no-op, and innerStream is not closed
            // here in either case.
            if (compressionLevel != 0 && !closed)
            {
                closed = true;
                uint destLen = (uint)compressedBufSize;
                ZLibWin32.DeflateBlock(compressedBuf, ref destLen, sourceBuf, 0, 4, threadNumber);
                // If Close comes before any Write, the two leading bytes are skipped here instead,
                // so destLen 8 writes only bytes 2 and 3.
                int skip = firstRun ? 2 : 0;
                innerStream.Write(compressedBuf, skip, (int)destLen - 4 - skip);
                length += destLen - 4 - (uint)skip;
                firstRun = false;
                ZLibWin32.DeflateEnd(threadNumber);
            }

        }
	}
}
