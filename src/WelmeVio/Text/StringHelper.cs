using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace WelmeVio.Text
{
    /// <summary>
    /// String helpers, callable as extension methods.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>The namespace of name-based GUIDs made from URLs (RFC 4122).</summary>
        private static readonly Guid UrlNamespace = new Guid("6ba7b811-9dad-11d1-80b4-00c04fd430c8");

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>string.Format with the invariant culture.</summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static bool EqualWithInvariantCultureIgnoringCase(string first, string second)
        {
            return string.Equals(first, second, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool EqualWithCurrentCultureIgnoringCase(string first, string second)
        {
            return string.Equals(first, second, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>The items' texts joined with the separator.</summary>
        public static string CombineList(IEnumerable items, string separator)
        {
            StringBuilder result = new StringBuilder();
            if (items == null)
                return string.Empty;
            foreach (object item in items)
            {
                if (result.Length > 0)
                    result.Append(separator);
                result.Append(item);
            }
            return result.ToString();
        }

        /// <summary>The text cut into pieces of at most length characters.</summary>
        public static IEnumerable<string> Substrings(this string text, int length)
        {
            for (int start = 0; start < text.Length; start += length)
                yield return text.Substring(start, Math.Min(length, text.Length - start));
        }

        /// <summary>The text without the characters XML 1.0 does not allow.</summary>
        public static string SanitizeForXml(string text)
        {
            if (text == null)
                return null;
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    result.Append(c).Append(text[++i]);
                }
                else if (c == '\t' || c == '\n' || c == '\r' || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// The name-based GUID (RFC 4122, version 5) of the text: the same text always gives the
        /// same GUID.
        /// </summary>
        public static Guid ToUrlGuid(this string text)
        {
            byte[] namespaceBytes = UrlNamespace.ToByteArray();
            SwapByteOrder(namespaceBytes);
            byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] data = new byte[namespaceBytes.Length + nameBytes.Length];
                Buffer.BlockCopy(namespaceBytes, 0, data, 0, namespaceBytes.Length);
                Buffer.BlockCopy(nameBytes, 0, data, namespaceBytes.Length, nameBytes.Length);
                hash = sha1.ComputeHash(data);
            }
            byte[] guid = new byte[16];
            Array.Copy(hash, guid, 16);
            guid[6] = (byte)((guid[6] & 0x0F) | 0x50);
            guid[8] = (byte)((guid[8] & 0x3F) | 0x80);
            SwapByteOrder(guid);
            return new Guid(guid);
        }

        /// <summary>Between the network byte order of RFC 4122 and the order of Guid's bytes.</summary>
        private static void SwapByteOrder(byte[] guid)
        {
            Array.Reverse(guid, 0, 4);
            Array.Reverse(guid, 4, 2);
            Array.Reverse(guid, 6, 2);
        }
    }
}
