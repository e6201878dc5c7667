/*
 * Converts byte counts to text with a 1024-based unit (B, kB, MB, GB or TB) and parses such text
 * back into a byte count. FormatSize picks the largest unit whose divisor does not exceed the
 * value, divides by it and prints the quotient in the current culture's number format, and
 * negative or oversized inputs give the localized unknown text instead. TryGetSizeFromString
 * matches the unit suffix and multiplies the parsed number by the same divisor. The static
 * constructor loads the type's static settings before first use.
 */
using System;

using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.Text
{
    /// <summary>
    /// Formats a byte size to a readable string
    /// </summary>
    [Serializable]
    public class SimpleByteSizeFormatter
    {
        private const double byteDivisor = 1;
        private const double kiloByteDivisor = 1024;
        private const double megaByteDivisor = 1024 * 1024;
        private const double gigaByteDivisor = 1024 * 1024 * 1024;
        private const double teraByteDivisor = 1024d * 1024d * 1024d * 1024d;
        private const string byteString = "B";
        private const string kiloByteString = "kB";
        private const string megaByteString = "MB";
        private const string gigaByteString = "GB";
        private const string teraByteString = "TB";

        [LocalizedSetting]
        static string lsUnknown = "Unknown";

        /// <summary>
        /// A million terabytes (1099511627776 is the terabyte divisor), about 1.1e18, which still
        /// fits in a ulong.
        /// </summary>
        static ulong maxSize = 1099511627776 * 1000000;

        static SimpleByteSizeFormatter()
        {
            #region load default settings
            StaticSettings.Load(typeof(SimpleByteSizeFormatter));
            #endregion
        }

        public static string FormatSize(long size)
        {
            // A negative size cannot be cast to ulong meaningfully, so it is reported as unknown.
            if (size < 0)
            {
                return lsUnknown;
            }
            else
            {
                return FormatSize((ulong)size);
            }
        }

        public static bool TryGetSizeFromString(string size, out double result)
        {
            result = 0;

            string divisor;
            double divisorValue;

            // Every unit suffix ends in "B", so anything else fails at once; the longer suffixes
            // are tested first and plain bytes is the fallback.
            if (size.EndsWith(byteString))
            {
                if (size.EndsWith(kiloByteString))
                {
                    divisor = kiloByteString;
                    divisorValue = kiloByteDivisor;
                }
                else if (size.EndsWith(megaByteString))
                {
                    divisor = megaByteString;
                    divisorValue = megaByteDivisor;
                }
                else if (size.EndsWith(gigaByteString))
                {
                    divisor = gigaByteString;
                    divisorValue = gigaByteDivisor;
                }
                else if (size.EndsWith(teraByteString))
                {
                    divisor = teraByteString;
                    divisorValue = teraByteDivisor;
                }
                else
                {
                    divisor = byteString;
                    divisorValue = byteDivisor;
                }
            }
            else
            {
                return false;
            }

            double value;
            // The unit is cut off and the rest parsed, so "1.5 kB" becomes "1.5 ", which
            // double.TryParse accepts by default, giving 1.5 * 1024 = 1536.
            bool parseSucceeded = double.TryParse(size.Substring(0, size.Length - divisor.Length), out value);
            if (parseSucceeded)
            {
                // The result is not rounded and can hold a fractional byte count.
                result = value * divisorValue;
                return true;
            }

            return false;
        }

        public static string FormatSize(ulong size)
        {
            string divisor;
            double divisorValue;
            // Converted to double so it compares directly with the double divisors.
            double inputSize = size;

            //sanity: if we have an incredibly large size, just return unknown.
            if (size > maxSize)
            {
                return lsUnknown;
            }

            if (inputSize < kiloByteDivisor)
            {
                // smaller than 1kB
                divisor = byteString;
                divisorValue = byteDivisor;
            }
            else if (inputSize < megaByteDivisor)
            {
                // smaller than 1MB
                divisor = kiloByteString;
                divisorValue = kiloByteDivisor;
            }
            else if (inputSize < gigaByteDivisor)
            {
                // smaller than 1GB
                divisor = megaByteString;
                divisorValue = megaByteDivisor;
            }
            else if (inputSize < teraByteDivisor)
            {
                // smaller than 1TB
                divisor = gigaByteString;
                divisorValue = gigaByteDivisor;
            }
            else
            {
                // larger than or equal to 1 TB
                divisor = teraByteString;
                divisorValue = teraByteDivisor;
            }

            double result = inputSize / divisorValue;

            // Quotients of 100 or more get no decimals ("{0:n0} {1}"), smaller ones use the
            // culture's default decimals, so 1536 gives "1.50 kB" in en-US while 512 gives "512
            // B".
            string format = string.Format("{{0:n{0}}} {{1}}", (result >= 100) ? "0" : "");
            return string.Format(format, result, divisor);
        }
    }
}
