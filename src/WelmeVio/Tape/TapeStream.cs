namespace WelmeVio.Tape
{
    using System;
    using System.IO;

    /// <summary>
    /// A file on tape seen as a stream: the drive it is on (TapeID, the drive's device name) and
    /// its descriptor.
    /// </summary>
    public abstract class TapeStream : Stream
    {
        protected TapeStream(Tape tape, DBlockTapeFile descriptorBlock)
        {
            Tape = tape;
            DescriptorBlock = descriptorBlock;
        }

        protected Tape Tape { get; private set; }

        public DBlockTapeFile DescriptorBlock { get; private set; }

        public string TapeID
        {
            get { return Tape.SymbolicName; }
        }

        public override bool CanSeek { get { return false; } }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException("A tape file can not seek."); }
        public override void SetLength(long value) { throw new NotSupportedException("A tape file can not change its length."); }
    }

    /// <summary>
    /// Writes a file to tape in whole blocks of the tape's block size as data comes; Close writes
    /// the last block (zero-padded), the descriptor block with the true length, and a filemark.
    /// </summary>
    public class TapeStreamWriteAuto : TapeStream
    {
        private readonly byte[] block;
        private int used;
        private long length;
        private bool closed;

        public TapeStreamWriteAuto(Tape tape, DBlockTapeFile descriptorBlock)
            : base(tape, descriptorBlock)
        {
            uint blockSize = tape.TapeBlockSize;
            block = new byte[blockSize == 0 ? 64 * 1024 : blockSize];
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int part = Math.Min(count, block.Length - used);
                Array.Copy(buffer, offset, block, used, part);
                used += part;
                offset += part;
                count -= part;
                length += part;
                if (used == block.Length)
                {
                    Tape.WriteBlock(block, block.Length);
                    used = 0;
                }
            }
        }

        public override void Close()
        {
            if (!closed)
            {
                closed = true;
                if (used > 0)
                {
                    Array.Clear(block, used, block.Length - used);
                    Tape.WriteBlock(block, block.Length);
                }
                DescriptorBlock.Length = (ulong)length;
                byte[] descriptor = DescriptorBlock.ToBlock(block.Length);
                Tape.WriteBlock(descriptor, descriptor.Length);
                Tape.WriteFilemark();
            }
            base.Close();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanWrite { get { return !closed; } }
        public override long Length { get { return length; } }
        public override long Position { get { return length; } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
