using System;
using System.Security.Cryptography;
using System.Text;

using WelmeVio.Preferences;
using WelmeVio.SoftwareInfo;

namespace WelmeVio.PrineRex.Setup
{
    /// <summary>
    /// Tells the build and software choosers where the product keeps its registry values, and
    /// makes the check value stored beside a chosen build, so a build name edited by hand in the
    /// registry no longer matches its check value.
    /// </summary>
    public class PrineRexSoftwareInfoProvider : ISoftwareInfoProvider
    {
        public string RegKeyPath
        {
            get
            {
                return BasicPreferences.GetInstance().PrineRexRegistryKey;
            }
        }

        /// <summary>
        /// A SHA-256 of the value bound to this machine, as hex; the same value on the same
        /// machine always gives the same result.
        /// </summary>
        public string GetTamperResistantValue(string data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\n" + (data ?? String.Empty)));
                return BitConverter.ToString(hash).Replace("-", String.Empty);
            }
        }
    }
}
