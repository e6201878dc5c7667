/*
 * Reads a named value under a HKEY_LOCAL_MACHINE subkey and returns it as text, with trailing
 * characters that are neither letters, digits nor whitespace cut off.
 */
using Microsoft.Win32;
using System;
using System.Text.RegularExpressions;

namespace WelmeVio.HyperVDocumentor.Persistance.RegistryConfigValueRetriever
{
    public class RegistryConfigValueRetriever : IConfigValueRetriever
    {
        public string GetValue(string key, string parameter)
        {
            using (RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
            {
                if (subKey != null)
                {
                    string valueText = null;
                    object rawValue = subKey.GetValue(parameter);
                    if (rawValue == null)
                    {
                        return null;
                    }
                    valueText = rawValue.ToString();
                    // Matches only the trailing run of other characters, so "abc;" becomes "abc"
                    // and inner punctuation stays.
                    Regex regex = new Regex("[^a-z0-9\\s]*$", RegexOptions.RightToLeft | RegexOptions.IgnoreCase);
                    valueText = regex.Replace(valueText, "");
                    return valueText;
                }
            }
            // A missing subkey gives an empty string, while a missing value gives null.
            return "";
        }
    }
}
