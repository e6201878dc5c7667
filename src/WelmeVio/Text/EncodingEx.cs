using Microsoft.Win32;

namespace WelmeVio.Text
{
    /// <summary>
    /// Extensions to the default encoding system
    /// </summary>
    public static class EncodingEx
    {
        /// <summary>
        /// Get the encoding used in DOS commands
        /// </summary>
        public static System.Text.Encoding GetDosEncoding()
        {
            // Passes null as the fallback, so callers get null when the OEM code page cannot be
            // read or mapped to an encoding.
            return GetDosEncoding(null);
        }

        /// <summary>
        /// Get the encoding used in DOS commands
        /// </summary>
        private static System.Text.Encoding GetDosEncoding(System.Text.Encoding defaultEncoding)
        {
            try
            {
                // note that since the registry version is in HexByte format we'll need to get it as a string 
                // and convert to an int (using underlying methods)
                string encoding = Win32.RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Nls\CodePage", "OEMCP");
                // The value is parsed as a decimal number. A missing, non-numeric or unsupported
                // code page throws, and the catch below handles it.
                int iEncoding = int.Parse(encoding);

                // get the .NET encoding
                return System.Text.Encoding.GetEncoding(iEncoding);
            }
            catch
            {
                // return a default
            }

            // return fall back default
            return defaultEncoding;
        }
    }
}
