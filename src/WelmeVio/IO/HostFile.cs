/*
 * Reads the system hosts file under Environment.SystemDirectory and appends to it. AddEntry takes
 * the entry's first space-separated token as the IP and its last as the alias, then asks
 * ContainsIPAddress whether that IP already has an alias. It appends the line only when there is
 * none, and both methods return the alias in effect.
 */
namespace WelmeVio.IO {
    using System;
    using System.IO;
    using WelmeVio.IO;
    
    [Serializable()]
    public class HostFile {
        #region Private Members
        private static string hostFilePath = Path.Combine(Environment.SystemDirectory, @"drivers\etc\hosts");
        #endregion

        #region Public Methods
        public static string AddEntry(string entry) {
            StreamWriter sw = null;

            try {
                string ipAddress = GetIPAddress(entry);
                string alias = GetAlias(entry);

                // GetAlias yields an empty string only when nothing is left before a '#', such as
                // a blank or comment-only entry.
                if (alias == string.Empty) {
                    throw new ArgumentException("HostFile.AddEntry cannot add entry:" + entry);
                }

                string aliasFromIP = ContainsIPAddress(ipAddress);
                // An existing mapping wins: its alias is returned and the file is left unchanged,
                // even if the new entry names another alias.
                if (aliasFromIP != string.Empty) {
                    return aliasFromIP;
                }

                sw = File.AppendText(hostFilePath);
                // The newline goes before the entry so it cannot join a last line that has no line
                // break.
                sw.Write(sw.NewLine + entry);

                return GetAlias(entry);
            } finally {
                if (sw != null) {
                    sw.Close();
                }
            }
        }

        public static string ContainsIPAddress(string ipAddress) {
            StreamReader sr = null;
            try {
                sr = File.OpenText(hostFilePath);
                string s = string.Empty;
                
                //Check for properly formatted ipaddress
                if (!PathHandler.IsIPAddress(ipAddress)) {
                    throw new ArgumentException("HostFile.ContainsIPAddress cannot work with:" + ipAddress);
                }

                // Skips leading comment and blank lines while keeping the first other line in s
                // for the loop below. Later comment lines fail the check there, since their first
                // token, such as '#', is not an IP address.
                while (!sr.EndOfStream && ((s = sr.ReadLine()).StartsWith("#") || s == string.Empty)) {}

                while (s != null) {
                    string ipAddressFromFile = GetIPAddress(s);
                    string aliasFromFile = GetAlias(s);

                    if (PathHandler.IsIPAddress(ipAddressFromFile) && ipAddressFromFile == ipAddress && aliasFromFile != string.Empty) {
                        return aliasFromFile;
                    }
                    s = sr.ReadLine();
                }
            } finally {
                if (sr != null) {
                    sr.Close();
                }
            }
            return string.Empty;
        }
        #endregion

        #region Private Methods
        #region GetAlias
        private static string GetAlias(string entry) {
            string trimmedEntry = entry.Trim();
            if (trimmedEntry.Contains("#")) {
                trimmedEntry = trimmedEntry.Substring(0, trimmedEntry.IndexOf('#'));
            }
            
            trimmedEntry = trimmedEntry.Trim();
            string[] c = trimmedEntry.Split(' ');
            string alias = c[c.GetUpperBound(0)];
            return alias;
        }
        #endregion

        #region GetIPAddress
        private static string GetIPAddress(string entry) {
            string trimmedEntry = entry.Trim();
            string[] c = trimmedEntry.Split(' ');
            return c[0];
        }
        #endregion
        #endregion
    }
}
