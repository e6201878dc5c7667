using System.Text;

namespace WelmeVio.Zip.Crypto
{
    public static class Util
    {
        /// <summary>
        /// Bytes as hex pairs, for log messages.
        /// </summary>
        public static string FormatByteArray(byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }
    }
}
