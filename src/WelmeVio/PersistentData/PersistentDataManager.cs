/*
 * Stores one named string value under HKLM and copies it back into memory. Save writes whatever
 * the fetch delegate returns. Load reads the value back and hands it to the copy delegate, which
 * reports whether the in-memory value changed. The static constructor picks the subkey from the
 * product variant. For the IsKamino variant it first renames the older InstallationInfo subkey to
 * the new name. Migration, save and load errors are logged rather than thrown, except a failure of
 * the fetch at the start of Load.
 */
using System;
using WelmeVio.Logging;
using Microsoft.Win32;
using WelmeVio.Win32;
using WelmeVio.Software;

namespace WelmeVio.PersistentData
{
	public class PersistentDataManager
	{
		private static readonly string RegistrySubKeyName;
		private static readonly string RegistryKeyName;
		private const string RegistrySubKeyNameOld = "InstallationInfo";
		private static readonly string RegistryKeyNameOld;
		private const string RegistryKeyNameBase = @"SOFTWARE\BAPersistentData";
		private readonly PersistentValueName valueName;
		private readonly Func<string> fetchFromMemoryDelegate;
		private readonly Func<string, bool> copyFromRegistryDelegate;

		public PersistentDataManager(PersistentValueName valueName, Func<string> fetchFromMemoryDelegate, Func<string, bool> copyFromRegistryDelegate)
		{
			this.valueName = valueName;
			this.fetchFromMemoryDelegate = fetchFromMemoryDelegate;
			this.copyFromRegistryDelegate = copyFromRegistryDelegate;
		}

        static PersistentDataManager()
        {
            // Both variant subkeys sit under RegistryKeyNameBase, which is the same parent the
            // migration opens for the rename.
            RegistrySubKeyName = Software.Software.Instance.IsKamino ? "BAERInstallationInfo" : "BAClassicInstallationInfo";
            RegistryKeyName = String.Format("{0}\\{1}", RegistryKeyNameBase, RegistrySubKeyName);
            RegistryKeyNameOld = String.Format(@"SOFTWARE\BAPersistentData\{0}", RegistrySubKeyNameOld);
            if (Software.Software.Instance.IsKamino)
            {
                try
                {
                    // The static constructor runs before any instance's Save or Load, so migration
                    // always happens first; if it fails, the error is logged and Save/Load still
                    // use the new key name.
                    MigratePersistentDataKey();
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Error, "PersistentDataManager", String.Empty, "Error migrating persistent data key", ex);
                }
            }
        }

        static void MigratePersistentDataKey()
        {
            // Examine the registry to determine if we need to migrate key
            string subKeyNameOld = RegistryKeyNameOld;
            string subKeyName = RegistryKeyName;
            // Migrates only when the old key exists and the new one does not, so an existing new
            // key is never overwritten and later runs do nothing.
            bool shouldMigrate = RegistryKeyEx.DoesKeyExist(RegistryHive.LocalMachine, subKeyNameOld)
                && !RegistryKeyEx.DoesKeyExist(RegistryHive.LocalMachine, subKeyName);

            if (!shouldMigrate)
                return;

            // Perform the registry renaming operation
            using (RegistryKey hkBaseKey = Registry.LocalMachine.OpenSubKey(RegistryKeyNameBase, true))
            {
                // The rename works on short subkey names relative to the base key opened writable,
                // not on the full paths used by the existence checks.
                RegistryKeyEx.RenameSubKey(hkBaseKey, RegistrySubKeyNameOld, RegistrySubKeyName);
                EventLog.LogDebug("PersistentDataManager", string.Format("Renamed persistent data registry key from {0} => {1}", subKeyNameOld, subKeyName));
            }
        }

		public void Save()
		{
			string newValue = null;

			try
			{
				newValue = fetchFromMemoryDelegate();
				// A null or empty value is not written, so whatever is already in the registry
				// stays.
				if (String.IsNullOrEmpty(newValue))
					return;

				RegistryKeyEx.SetStringValue(RegistryHive.LocalMachine, RegistryKeyName, valueName.ToString(), newValue);
			}
			catch (Exception ex)
			{
				// newValue is still null in this message if the fetch delegate itself threw.
				EventLog.LogError(ErrorLevel.Error, "PersistentDataManager", String.Empty, String.Format(@"Error saving persistent value '{0}={1}' to registry", valueName, newValue), ex);
			}
		}

		public void Load()
		{
			// This fetch is outside the try, so an exception here reaches the caller, unlike in
			// Save.
			string originalValue = fetchFromMemoryDelegate();
			string newValue = null;

			try
			{
				newValue = RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, RegistryKeyName, valueName.ToString());
				// A missing or empty registry value leaves memory untouched, and the copy delegate
				// is not called.
				if (String.IsNullOrEmpty(newValue))
					return;

				// The delegate decides whether to apply the value; a debug line is logged only
				// when it returns true.
				bool changed = copyFromRegistryDelegate(newValue);
				if (changed)
					EventLog.LogDebug("PersistentDataManager", String.Format(@"Updated configuration value '{0}' from {1} to {2}", valueName, originalValue, newValue));
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Error, "PersistentDataManager", String.Empty, String.Format(@"Error loading persistent value '{0}={1}' from registry (previousValue={2})", valueName, newValue, originalValue), ex);
			}
		}
	}
}
