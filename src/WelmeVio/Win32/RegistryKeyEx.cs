using System;
using Microsoft.Win32;

namespace WelmeVio.Win32
{
    /// <summary>
    /// Reads and writes registry values by hive, key path and value name, opening and closing the
    /// key for each call. Setting a value creates its key.
    /// </summary>
    public static class RegistryKeyEx
    {
        private static RegistryKey OpenKey(RegistryHive hive, string keyPath, bool writable)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                return baseKey.OpenSubKey(keyPath, writable);
            }
        }

        public static RegistryKey CreateKey(RegistryHive hive, string keyPath)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                return baseKey.CreateSubKey(keyPath);
            }
        }

        public static bool DoesKeyExist(RegistryHive hive, string keyPath)
        {
            using (RegistryKey key = OpenKey(hive, keyPath, false))
            {
                return key != null;
            }
        }

        /// <summary>
        /// True where the key holds a value of that name.
        /// </summary>
        public static bool Exists(RegistryHive hive, string keyPath, string valueName)
        {
            return GetValue(hive, keyPath, valueName) != null;
        }

        private static object GetValue(RegistryHive hive, string keyPath, string valueName)
        {
            using (RegistryKey key = OpenKey(hive, keyPath, false))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }

        /// <summary>
        /// The value as text; null where the key or the value is missing.
        /// </summary>
        public static string GetStringValue(RegistryHive hive, string keyPath, string valueName)
        {
            object value = GetValue(hive, keyPath, valueName);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Throws where the key or the value is missing or the value is not a DWORD.
        /// </summary>
        public static int GetIntValue(RegistryHive hive, string keyPath, string valueName)
        {
            return (int)GetValue(hive, keyPath, valueName);
        }

        public static long GetLongValue(RegistryHive hive, string keyPath, string valueName)
        {
            return (long)GetValue(hive, keyPath, valueName);
        }

        public static string[] GetMultiStringValue(RegistryHive hive, string keyPath, string valueName)
        {
            return (string[])GetValue(hive, keyPath, valueName);
        }

        private static void SetValue(RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = CreateKey(hive, keyPath))
            {
                key.SetValue(valueName, value, kind);
            }
        }

        public static void SetStringValue(RegistryHive hive, string keyPath, string valueName, string value)
        {
            SetValue(hive, keyPath, valueName, value, RegistryValueKind.String);
        }

        public static void SetIntValue(RegistryHive hive, string keyPath, string valueName, int value)
        {
            SetValue(hive, keyPath, valueName, value, RegistryValueKind.DWord);
        }

        public static void SetLongValue(RegistryHive hive, string keyPath, string valueName, long value)
        {
            SetValue(hive, keyPath, valueName, value, RegistryValueKind.QWord);
        }

        /// <summary>
        /// Copies every value and subkey of the source into the destination, keeping what the
        /// destination already has under other names.
        /// </summary>
        public static void RecurseCopyKey(RegistryKey source, RegistryKey destination)
        {
            foreach (string valueName in source.GetValueNames())
            {
                destination.SetValue(valueName, source.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(valueName));
            }
            foreach (string subKeyName in source.GetSubKeyNames())
            {
                using (RegistryKey sourceSubKey = source.OpenSubKey(subKeyName))
                using (RegistryKey destinationSubKey = destination.CreateSubKey(subKeyName))
                {
                    RecurseCopyKey(sourceSubKey, destinationSubKey);
                }
            }
        }

        /// <summary>
        /// Renames a subkey of the (writable) parent by copying it under the new name and deleting
        /// the old tree.
        /// </summary>
        public static void RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            using (RegistryKey source = parentKey.OpenSubKey(subKeyName))
            {
                if (source == null)
                {
                    throw new ArgumentException("No registry key " + subKeyName, "subKeyName");
                }
                using (RegistryKey destination = parentKey.CreateSubKey(newSubKeyName))
                {
                    RecurseCopyKey(source, destination);
                }
            }
            parentKey.DeleteSubKeyTree(subKeyName);
        }
    }
}
