namespace WelmeVio.Tape
{
    /// <summary>
    /// The descriptor of a file on tape: its name and the serial of the file catalogue it
    /// belongs to; written in the block after the file's data.
    /// </summary>
    public class DBlockTapeFile
    {
        public const string Signature = "DBLK";

        public string FullPath = string.Empty;
        public uint Serial;
        public ulong Length;

        /// <summary>
        /// The descriptor in one tape block: signature, serial, data length, name length and the
        /// name (UTF-16), zero-padded to the block size.
        /// </summary>
        public byte[] ToBlock(int blockSize)
        {
            byte[] name = System.Text.Encoding.Unicode.GetBytes(FullPath);
            byte[] block = new byte[System.Math.Max(blockSize, 20 + name.Length)];
            System.Text.Encoding.ASCII.GetBytes(Signature).CopyTo(block, 0);
            System.BitConverter.GetBytes(Serial).CopyTo(block, 4);
            System.BitConverter.GetBytes(Length).CopyTo(block, 8);
            System.BitConverter.GetBytes(name.Length).CopyTo(block, 16);
            name.CopyTo(block, 20);
            return block;
        }
    }
}
