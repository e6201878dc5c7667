namespace WelmeVio.Tape
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Reads back the files the zip engine writes to tape: each is its data in whole blocks, then
    /// one descriptor block (signature "DBLK", catalogue serial, data length, name length, UTF-16
    /// name), then a filemark. Every call reads from where the tape stands and leaves it after the
    /// filemark of the file read.
    /// </summary>
    public static class TapeUtil
    {
        private const string Signature = "DBLK";

        /// <summary>
        /// Reads the next file on the tape into outputDir under its own file name and returns that
        /// path. Throws an EndOfStreamException at the end of the data.
        /// </summary>
        public static string ExtractFileFromTape(Tape tape, string outputDir)
        {
            string tempPath = Path.Combine(outputDir, Guid.NewGuid().ToString("N") + ".part");
            Descriptor descriptor = ReadFile(tape, tempPath);
            string target = Path.Combine(outputDir, Path.GetFileName(descriptor.FullPath));
            if (File.Exists(target))
                File.Delete(target);
            File.Move(tempPath, target);
            return target;
        }

        /// <summary>
        /// Reads the next file on the tape into path.
        /// </summary>
        public static void ExtractToFile(string path, Tape tape)
        {
            ReadFile(tape, path);
        }

        /// <summary>
        /// Reads the tape's files in turn until one named fileName (its file name, any case) of the
        /// catalogue with the given serial comes, and writes it to path. Returns its place on the
        /// tape from where the search began (1 for the first file), or 0 where the data ends first.
        /// </summary>
        public static long ExtractSpecificFile(string fileName, uint serial, string path, Tape tape)
        {
            long position = 0;
            while (true)
            {
                position++;
                Descriptor descriptor;
                try
                {
                    descriptor = ReadFile(tape, path);
                }
                catch (EndOfStreamException)
                {
                    if (File.Exists(path))
                        File.Delete(path);
                    return 0;
                }
                if (descriptor.Serial == serial && string.Equals(Path.GetFileName(descriptor.FullPath), fileName, StringComparison.OrdinalIgnoreCase))
                    return position;
            }
        }

        /// <summary>
        /// Reads over the tape's files in turn, writing nothing, until one named fileName of the
        /// catalogue with the given serial comes: its place from where the search began (1 for the
        /// first file) and its data length; 0 where the data ends first.
        /// </summary>
        public static long FindSpecificFile(string fileName, uint serial, Tape tape, out ulong length)
        {
            length = 0;
            for (long position = 1; ; position++)
            {
                byte[] last = tape.ReadBlock();
                if (last.Length == 0)
                    return 0;
                byte[] block;
                while ((block = tape.ReadBlock()).Length > 0)
                    last = block;
                Descriptor descriptor = Parse(last, tape.SymbolicName);
                if (descriptor.Serial == serial && string.Equals(Path.GetFileName(descriptor.FullPath), fileName, StringComparison.OrdinalIgnoreCase))
                {
                    length = descriptor.Length;
                    return position;
                }
            }
        }

        private class Descriptor
        {
            public string FullPath;
            public uint Serial;
            public ulong Length;
        }

        /// <summary>
        /// Reads the blocks up to the next filemark: the last is the descriptor, the others the
        /// data, of which the descriptor's length is written to path.
        /// </summary>
        private static Descriptor ReadFile(Tape tape, string path)
        {
            byte[] previous = tape.ReadBlock();
            if (previous.Length == 0)
                throw new EndOfStreamException("No more files on tape " + tape.SymbolicName);
            ulong written = 0;
            using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                byte[] block;
                while ((block = tape.ReadBlock()).Length > 0)
                {
                    output.Write(previous, 0, previous.Length);
                    written += (ulong)previous.Length;
                    previous = block;
                }
                Descriptor descriptor = Parse(previous, tape.SymbolicName);
                if (written < descriptor.Length)
                    throw new InvalidDataException(string.Format("The file {0} on tape {1} holds {2} bytes, not {3}", descriptor.FullPath, tape.SymbolicName, written, descriptor.Length));
                // The last data block is zero-padded to the block size.
                output.SetLength((long)descriptor.Length);
                return descriptor;
            }
        }

        private static Descriptor Parse(byte[] block, string tapeName)
        {
            if (block.Length < 20 || Encoding.ASCII.GetString(block, 0, 4) != Signature)
                throw new InvalidDataException("The tape file on " + tapeName + " ends without a descriptor block");
            int nameLength = BitConverter.ToInt32(block, 16);
            if (nameLength < 0 || 20 + nameLength > block.Length)
                throw new InvalidDataException("The descriptor block on " + tapeName + " is damaged");
            return new Descriptor
            {
                Serial = BitConverter.ToUInt32(block, 4),
                Length = BitConverter.ToUInt64(block, 8),
                FullPath = Encoding.Unicode.GetString(block, 20, nameLength)
            };
        }
    }
}
