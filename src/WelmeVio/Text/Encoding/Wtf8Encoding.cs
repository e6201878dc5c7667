using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WelmeVio.Text.Encoding
{
    /// <summary>
    /// The byte format is a 7-bit-encoded byte count followed by UTF-8-style sequences. A lone
    /// surrogate is written as its own 3-byte sequence instead of being replaced, so GetBytes then
    /// GetString returns the exact original string.
    /// </summary>
    public static class Wtf8Encoding
    {

        /// <summary>
        /// Returns string safe for serizalizing with UTF8 
        /// i.e creates string where invalid surrogare pairs are fixed.
        /// The problem is when you have C# string that contains high surrogate (as separate surrogate without pair for low surrogate)
        /// it can be serialized with UTF-8 codes 0xED 0xA0 0xBC. 
        /// However the correct encoding of UTF-16 surrogate pairs would have been 0xF0 0x9D 0x90 0x80 0xF0 0x9D 0x90 0x8B. 
        /// When decoded according to the standard, you'll get two surrogate code points.
        /// The encoding of surrogates is actually ill-defined in the Unicode standard. If you look close, the standard only ensures UTF-16 to work, not UTF-8.
        /// You can view more at wiki https://en.wikipedia.org/wiki/UTF-8#Invalid_code_points
        /// When you say "I want to pass UTF-8", in practice you actually want to pass encoded Unicode code points, so the surrogates should
        /// not be passed as individual code points.If you encode the string you received correctly, you should get the code points U+1F40B and U+D41B (as far as I can tell). 
        /// These are entirely distict from 0xED 0xA0 0xBC, which is the "encoding" of a surrogate as defined by the UTF-8. 
        /// If you need to pass these high-valued code points through the UTF-8 encoding you have to encode them separately.
        /// You need to look at WTF-8 or CESU-8 instead.However, the W3C explicitly says
        /// you should encode surrogate pairs as 4 bytes instead of 3 without distinctly explaining the rationale.So to actually encode it correctly, you want
        /// 0xF0 0x9D 0x90 0x80,
        /// which represents U+1F40B, then 
        /// 0xF0 0x9D 0x90 0x8B
        /// and for U+D41B.
        /// get bytes properly encoded (safe) byc calling GetBytes and not Encoding.UTF8.GetBytes(str)
        /// Please consider calling GetString later (and not Encoding.UTF8.GetString(bytes))
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetSafeString( string str )
        {
            // Encoding.UTF8 replaces each lone surrogate with U+FFFD when encoding. The round trip
            // therefore returns the string with those characters replaced and everything else
            // unchanged.
            byte[] utf8_bytes = System.Text.Encoding.UTF8.GetBytes(str);
            return System.Text.Encoding.UTF8.GetString(utf8_bytes);
        }

        /// <summary>
        /// Detects invalid utf surrogate pairs within the string 
        /// Invalid surrogate pairs cannot be properly handled when serializing strings, the result of conversion in such cases is undefined.
        /// What is surrogate pair? See - https://en.wikipedia.org/wiki/UTF-16#U.2BD800_to_U.2BDBFF_.28High_surrogates.29
        /// </summary>
        /// <returns></returns>
        public static bool IsStringContainsInvalidSurrogatePair( string str )
        {
            // Also guards GetSafeString, which cannot take null.
            if (string.IsNullOrEmpty(str))
                return false;

            var fixedStr = GetSafeString(str);
            // Any ordinal difference after the UTF-8 round trip means a lone surrogate was
            // replaced.
            if (string.Compare(fixedStr, str, StringComparison.Ordinal) == 0)
                return false;

            return true;
        }

        #region Serialize \ Deserialize string wtf8 safe

        /// <summary>
        /// string containing invalid surrogate pair codes cannot be encoded into UTF8
        /// Here the string is encoded "wtf8"-safe, keeping lone surrogates, and returned as Base64.
        /// </summary>
        public static string GetBase64String( string str )
        {
            // The Base64 text includes the length prefix. Decode it only with
            // ConvertFromBase64String, not with Convert.FromBase64String plus UTF8.
            return Convert.ToBase64String( GetBytes(str) );
        }

        #endregion


        #region Serialize \ Deserialize string wtf8 safe

        public static string ConvertFromBase64String( string str )
        {
            return GetString( Convert.FromBase64String(str) );
        }

        public static byte[] GetBytes(string str)
        {
            // Using BinaryWriter is probably unnecessary here; it's just a convenient
            // way of writing out an int into a byte array.

            using (MemoryStream stream = new MemoryStream())
            {
                // We don't want to close the stream until we've *really* finished.
                using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
                {
                    WriteString(writer, str);
                }

                // Read after the writer's using block, so everything the writer wrote is in the
                // stream.
                return stream.ToArray();
            }
        }


        /// <summary>
        /// Returns string constructed from "wtf8"-safe byte array 
        /// </summary>
        /// <returns></returns>
        public static string GetString(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                // Only the number of bytes given by the length prefix is decoded, and trailing
                // bytes are ignored. If fewer bytes are present, ReadBytes returns what is there
                // and only those are decoded.
                using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
                {
                    return ReadString(reader);
                }
            }
        }

        // This code should be viewed as a short example.
        // It is much more important to detect and handle errors in your own code.

        public static void WriteString(BinaryWriter writer, string str)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            List<byte> bytes = new List<byte>();

            int pos = 0;
            while (pos < str.Length)
            {
                char ch = str[pos++];
                int l = Convert.ToInt32(ch);

                // A high surrogate at the end of the string, or one not followed by a low
                // surrogate, keeps its own value in l and is encoded alone.
                if (Char.IsHighSurrogate(ch) && pos < str.Length)
                {
                    char nextCh = str[pos];
                    if (Char.IsLowSurrogate(nextCh))
                    {
                        // Calculate the UTF-32 value, and store it in l...
                        l = Char.ConvertToUtf32(ch, nextCh);
                        pos++;
                        // Note that l is always > char.MaxValue when a surrogate pair is used.
                        // If we have treated another lone surrogate correctly (as W-T-F-8 requires)
                        // its value will be 0xD800..0xDBFF (high surrogate) or 0xDC00..0xDFFF (low surrogate).
                    }
                }

                // Standard UTF-8 bit layout. For example U+00E9 gives 0xC3 0xA9, and the pair for
                // U+1F600 gives 0xF0 0x9F 0x98 0x80.
                if (l <= 0x7F)
                {
                    // 7 bits
                    bytes.Add((byte)l);
                }
                else if (l <= 0x7FF)
                {
                    // 11 bits
                    bytes.Add((byte)((0xC0/*11000000*/) | (l >> 6)));
                    bytes.Add((byte)((0x80/*10000000*/) | ((l >> 0) & 0x3F)));
                }
                else if (l <= 0xFFFF)
                {
                    // Lone surrogates land here, for example 0xD800 gives 0xED 0xA0 0x80.
                    // ReadString accepts this form back.
                    bytes.Add((byte)((0xE0/*11100000*/) | (l >> 12)));
                    bytes.Add((byte)((0x80/*10000000*/) | ((l >> 6) & 0x3F)));
                    bytes.Add((byte)((0x80/*10000000*/) | ((l >> 0) & 0x3F)));
                }
                else
                {
                    // 21 bits
                    bytes.Add((byte)((0xF0/*11110000*/) | (l >> 18)));
                    bytes.Add((byte)((0x80/*10000000*/) | ((l >> 12) & 0x3F)));
                    bytes.Add((byte)((0x80/*10000000*/) | ((l >> 6) & 0x3F)));
                    bytes.Add((byte)((0x80/*10000000*/) | ((l >> 0) & 0x3F)));
                }
            }

            // The prefix counts encoded bytes, not characters: "é" is written with prefix 2.
            Write7BitEncodedInt(writer, bytes.Count);

            writer.Write(bytes.ToArray());
        }

        public static string ReadString(BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Must mirror WriteString: the length prefix comes first, then the payload.
            int len = Read7BitEncodedInt(reader);
            byte[] bytes = reader.ReadBytes(len);

            List<char> chars = new List<char>();

            int pos = 0;
            while (pos < bytes.Length)
            {
                int by = bytes[pos++];
                if (by <= 0x7F)
                {
                    // MSB clear -> Single char

                    chars.Add((char)by);
                }
                else
                {
                    // Could be a multi-byte char - make sure there's at least one more byte expected
                    if (pos >= bytes.Length)
                    {
                        throw new InvalidOperationException("Length is invalid");
                    }

                    int by2 = bytes[pos++];
                    // A lead byte needs bit 0x40 set, so a bare continuation byte (0x80..0xBF) is
                    // rejected as a lead. The second byte must match 10xxxxxx.
                    if (((by & 0x40) == 0) || ((by2 & 0xC0) != 0x80))
                    {
                        throw new InvalidOperationException("BadLongCode");
                    }

                    by2 &= 0x3F;

                    // Bit 0x20 set means a 3- or 4-byte sequence. Clear means a 2-byte sequence.
                    if ((by & 0x20) != 0)
                    {
                        // More bytes needed
                        by2 |= (by & 0x0F) << 6;

                        if ((by & 0x10) != 0)
                        {
                            if (pos >= bytes.Length)
                            {
                                throw new InvalidOperationException("Length is invalid");
                            }

                            by = bytes[pos++];
                            // by2 >> 4 here is the code point above 0xFFFF, shifted right 16 bits.
                            // The range 1..16 rejects overlong 4-byte forms (F0 80..8F) and values
                            // above U+10FFFF (F4 90 and up). For example F0 9F gives 1 and F4 8F
                            // gives 16.
                            if (!InRange(by2 >> 4, 1, 16) || ((by & 0xC0) != 0x80))
                            {
                                throw new InvalidOperationException("BadLongCode");
                            }

                            by2 = (by2 << 6) | (by & 0x3F);

                            if (pos >= bytes.Length)
                            {
                                throw new InvalidOperationException("Length is invalid");
                            }

                            by = bytes[pos++];
                            if ((by & 0xC0) != 0x80)
                            {
                                throw new InvalidOperationException("BadLongCode");
                            }

                            // Adding 0xD7C0 equals 0xD800 + ((uchar - 0x10000) >> 10), with the
                            // 0x10000 offset folded in. U+1F600 gives high 0xD83D and low 0xDE00.
                            // The low half is left in by for the shared chars.Add after the
                            // branches.
                            int uchar = ((by2 << 6) | (by & 0x3F));

                            // Note we've gone from 21 => 20 bits, so there are only two lots of bits in the first byte.

                            // First byte of surrogate pair
                            chars.Add((char)((uchar >> 10) + 0xD7C0/*0xD800*/));
                            // Second byte of surrogate pair
                            by = (uchar & 0x3FF) + 0xDC00;
                        }
                        else
                        {
                            if (pos >= bytes.Length)
                            {
                                throw new InvalidOperationException("Length is invalid");
                            }

                            by = bytes[pos++];

                            // A zero in bits 0x3E0 means a value below 0x800, which is an overlong
                            // 3-byte form. Values 0xD800..0xDFFF are accepted here, which is how
                            // lone surrogates come back.
                            if (((by2 & 0x3E0) == 0) || ((by & 0xC0) != 0x80))
                            {
                                throw new InvalidOperationException("BadLongCode");
                            }

                            by = (by2 << 6) | (by & 0x3F);
                        }
                    }
                    else
                    {
                        by = by & 0x1F;

                        // Leads 0xC0 and 0xC1 could only encode values below 0x80, which are
                        // overlong.
                        if (by <= 0x1)
                        {
                            throw new InvalidOperationException("BadLongCode");
                        }

                        by = (by << 6) | by2;
                    }

                    chars.Add((char)by);
                }
            }

            return new string(chars.ToArray());
        }

        /// <summary>
        /// Inclusive at both ends. A ch below start wraps to a large unsigned value and fails.
        /// </summary>
        private static bool InRange(int ch, int start, int end)
        {
            // We're doing this check as a uint to save a conditional operation
            return (uint)(ch - start) <= (uint)(end - start);
        }

        /// <summary>
        /// Seven bits per byte, low group first, with the high bit meaning another byte follows.
        /// For example 300 is read from 0xAC 0x02.
        /// </summary>
        private static int Read7BitEncodedInt(BinaryReader reader)
        {
            int result = 0;
            int shift = 0;
            byte currentByte;
            do
            {
                // At most five bytes (35 bits) are read. A sixth continuation throws, and running
                // out of input throws from ReadByte.
                if (shift == 5 * 7)
                {
                    throw new FormatException();
                }

                currentByte = reader.ReadByte();
                result |= (currentByte & 0x7f) << shift;
                shift += 7;
            } while ((currentByte & 0x80) != 0);

            return result;
        }

        private static void Write7BitEncodedInt(BinaryWriter writer, int value)
        {
            // Same format as Read7BitEncodedInt: 300 is written as 0xAC 0x02.
            uint remaining = (uint)value;
            while (remaining >= 0x80)
            {
                writer.Write((byte)(remaining | 0x80));
                remaining = (remaining >> 7);
            }
            writer.Write((byte)remaining);
        }
        #endregion
    }
}
