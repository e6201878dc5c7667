using System;
using System.IO;
using System.Text;

namespace eswrapper.LZFU
{
    /// <summary>
    /// Compressed RTF as Exchange keeps it in property 0x1009 (PR_RTF_COMPRESSED): a 16-byte
    /// header (compressed size, raw size, "LZFu" or "MELA", CRC) and LZ77 tokens over a 4096-byte
    /// dictionary that starts with a fixed RTF preamble.
    /// </summary>
    public static class LZFu
    {
        private const uint CompressedMagic = 0x75465A4C;   // "LZFu"
        private const uint UncompressedMagic = 0x414C454D; // "MELA"
        private const int DictionarySize = 4096;

        private static readonly byte[] Preamble = Encoding.ASCII.GetBytes(
            "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript \\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\r\n\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx");

        private static readonly uint[] CrcTable = BuildCrcTable();

        /// <summary>
        /// Gives back the RTF held in a compressed RTF stream.
        /// </summary>
        public static byte[] decode(byte[] data)
        {
            if (data == null || data.Length < 16)
                throw new InvalidDataException("Compressed RTF is shorter than its header.");
            int compSize = BitConverter.ToInt32(data, 0);
            int rawSize = BitConverter.ToInt32(data, 4);
            uint compType = BitConverter.ToUInt32(data, 8);
            uint crc = BitConverter.ToUInt32(data, 12);
            int end = Math.Min(data.Length, compSize + 4);

            if (compType == UncompressedMagic)
            {
                byte[] raw = new byte[Math.Min(rawSize, end - 16)];
                Array.Copy(data, 16, raw, 0, raw.Length);
                return raw;
            }
            if (compType != CompressedMagic)
                throw new InvalidDataException("Unknown compressed RTF type.");
            if (Crc(data, 16, end - 16) != crc)
                throw new InvalidDataException("Compressed RTF fails its CRC check.");

            byte[] dictionary = NewDictionary();
            int writePos = Preamble.Length;
            MemoryStream output = new MemoryStream(rawSize);
            int pos = 16;
            while (pos < end)
            {
                int control = data[pos++];
                for (int bit = 0; bit < 8 && pos < end; bit++)
                {
                    if ((control & (1 << bit)) == 0)
                    {
                        byte b = data[pos++];
                        output.WriteByte(b);
                        dictionary[writePos] = b;
                        writePos = (writePos + 1) % DictionarySize;
                        continue;
                    }
                    if (pos + 1 >= end)
                        return Truncate(output, rawSize);
                    int token = (data[pos] << 8) | data[pos + 1];
                    pos += 2;
                    int offset = token >> 4;
                    int length = (token & 0xF) + 2;
                    if (offset == writePos)
                        return Truncate(output, rawSize);
                    for (int i = 0; i < length; i++)
                    {
                        byte b = dictionary[(offset + i) % DictionarySize];
                        output.WriteByte(b);
                        dictionary[writePos] = b;
                        writePos = (writePos + 1) % DictionarySize;
                    }
                }
            }
            return Truncate(output, rawSize);
        }

        /// <summary>
        /// Compresses RTF into the form Exchange stores: each run of 2 to 17 bytes already in the
        /// dictionary becomes a reference, the rest stay literal, and a reference to the write
        /// position ends the stream.
        /// </summary>
        public static byte[] encode(byte[] rtf)
        {
            byte[] dictionary = NewDictionary();
            int writePos = Preamble.Length;
            MemoryStream body = new MemoryStream();
            byte[] group = new byte[16];
            int groupLength = 0;
            int control = 0;
            int tokens = 0;
            int i = 0;
            bool ended = false;

            while (!ended)
            {
                if (i >= rtf.Length)
                {
                    int marker = writePos << 4;
                    group[groupLength++] = (byte)(marker >> 8);
                    group[groupLength++] = (byte)marker;
                    control |= 1 << tokens;
                    ended = true;
                }
                else
                {
                    int bestOffset, bestLength;
                    FindMatch(dictionary, writePos, rtf, i, out bestOffset, out bestLength);
                    if (bestLength >= 2)
                    {
                        int token = (bestOffset << 4) | (bestLength - 2);
                        group[groupLength++] = (byte)(token >> 8);
                        group[groupLength++] = (byte)token;
                        control |= 1 << tokens;
                    }
                    else
                    {
                        bestLength = 1;
                        group[groupLength++] = rtf[i];
                    }
                    for (int k = 0; k < bestLength; k++)
                    {
                        dictionary[writePos] = rtf[i + k];
                        writePos = (writePos + 1) % DictionarySize;
                    }
                    i += bestLength;
                }
                tokens++;
                if (tokens == 8 || ended)
                {
                    body.WriteByte((byte)control);
                    body.Write(group, 0, groupLength);
                    control = 0;
                    tokens = 0;
                    groupLength = 0;
                }
            }

            byte[] compressed = body.ToArray();
            MemoryStream result = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(result);
            writer.Write(compressed.Length + 12);
            writer.Write(rtf.Length);
            writer.Write(CompressedMagic);
            writer.Write(Crc(compressed, 0, compressed.Length));
            writer.Write(compressed);
            writer.Flush();
            return result.ToArray();
        }

        /// <summary>
        /// The longest dictionary run equal to the input at start; a run may reach into the bytes
        /// the same reference writes, as the decoder copies one byte at a time.
        /// </summary>
        private static void FindMatch(byte[] dictionary, int writePos, byte[] input, int start, out int bestOffset, out int bestLength)
        {
            bestOffset = 0;
            bestLength = 0;
            int maxLength = Math.Min(17, input.Length - start);
            for (int offset = 0; offset < DictionarySize; offset++)
            {
                if (offset == writePos)
                    continue;
                int length = 0;
                while (length < maxLength)
                {
                    int readPos = (offset + length) % DictionarySize;
                    int ahead = (readPos - writePos + DictionarySize) % DictionarySize;
                    byte b = ahead < length ? input[start + ahead] : dictionary[readPos];
                    if (b != input[start + length])
                        break;
                    length++;
                }
                if (length > bestLength)
                {
                    bestLength = length;
                    bestOffset = offset;
                    if (length == maxLength)
                        break;
                }
            }
        }

        private static byte[] NewDictionary()
        {
            byte[] dictionary = new byte[DictionarySize];
            Array.Copy(Preamble, dictionary, Preamble.Length);
            return dictionary;
        }

        private static byte[] Truncate(MemoryStream output, int rawSize)
        {
            byte[] raw = output.ToArray();
            if (raw.Length <= rawSize)
                return raw;
            byte[] cut = new byte[rawSize];
            Array.Copy(raw, cut, rawSize);
            return cut;
        }

        /// <summary>
        /// CRC-32 (polynomial 0xEDB88320) as the format uses it: starting at 0, no final inversion.
        /// </summary>
        private static uint Crc(byte[] data, int start, int count)
        {
            uint crc = 0;
            for (int i = start; i < start + count; i++)
                crc = CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
