namespace WelmeVio.Tape
{
    using System;
    using System.IO;

    /// <summary>
    /// Reads a file the zip engine wrote to tape (TapeStreamWriteAuto) as a stream: the file named
    /// fileName of the catalogue with the given serial is looked for from the start of the tape,
    /// then its data blocks are read up to the length its descriptor block gives. IsValid is
    /// false where the tape holds no such file (or, asked to, the constructor throws).
    /// </summary>
    public class TapeStreamReadAuto : TapeStream
    {
        private byte[] block = new byte[0];
        private int used;
        private ulong remaining;
        private ulong position;

        public TapeStreamReadAuto(Tape tape, string fileName, uint serial, bool throwIfNotFound)
            : base(tape, new DBlockTapeFile { FullPath = fileName, Serial = serial })
        {
            tape.Rewind();
            long place = TapeUtil.FindSpecificFile(fileName, serial, tape, out remaining);
            IsValid = place > 0;
            if (!IsValid)
            {
                if (throwIfNotFound)
                    throw new FileNotFoundException(string.Format("The tape in {0} holds no file {1} of the backup {2}", tape.SymbolicName, fileName, serial), fileName);
                return;
            }
            DescriptorBlock.Length = remaining;
            tape.Rewind();
            if (place > 1)
                tape.MoveToFilemarksRelative(place - 1);
        }

        public bool IsValid { get; private set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!IsValid || remaining == 0 || count == 0)
                return 0;
            if (used == block.Length)
            {
                block = Tape.ReadBlock();
                used = 0;
                if (block.Length == 0)
                    throw new EndOfStreamException(string.Format("The file {0} on tape {1} ends before its length", DescriptorBlock.FullPath, TapeID));
            }
            int part = (int)Math.Min((ulong)Math.Min(count, block.Length - used), remaining);
            Array.Copy(block, used, buffer, offset, part);
            used += part;
            remaining -= (ulong)part;
            position += (ulong)part;
            return part;
        }

        public override bool CanRead { get { return IsValid; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return (long)DescriptorBlock.Length; } }
        public override long Position { get { return (long)position; } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
