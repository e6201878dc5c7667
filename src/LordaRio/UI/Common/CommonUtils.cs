using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace LordaRio.UI.Common
{
    public static class CommonUtils
    {
        /// <summary>
        /// True while a form designer hosts the controls.
        /// </summary>
        public static bool IsDesignMode
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }

        /// <summary>
        /// A saved password: base64 of the bytes protected for the current user.
        /// </summary>
        public static string Decrypt(string encrypted)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// The text of a resource embedded in this program's library, by its manifest name.
        /// </summary>
        public static string ReadEmbedded(string name)
        {
            using (Stream stream = typeof(CommonUtils).Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new ResourceNotExistsException("Embedded resource does not exist: " + name);
                }
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// True on a Windows Server Core installation, which has no web browser to follow links.
        /// </summary>
        public static bool CheckServerCoreOs()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                return key != null && string.Equals(key.GetValue("InstallationType") as string, "Server Core", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
