/*
 * Decides whether each catalogued patch is active by combining its registration with per-patch
 * override values stored under a Patches subkey of a version-specific key in HKEY_LOCAL_MACHINE.
 * Overrides are string values named "<id>.Disabled" and "<id>.Enabled". A disabled override beats
 * an enabled one, and without either a revertible patch falls back to its DefaultEnabled.
 * SetEnabled writes one override and deletes the other. SyncRegistryMirror removes values for ids
 * no longer in PatchCatalog and writes one descriptive value per catalogued patch, named by the
 * bare id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

namespace WelmeVio.Patches
{
    public static class PatchManager
    {
        private const string PatchesSubKeyName = "Patches";
        private const string DisabledSuffix = ".Disabled";
        private const string EnabledSuffix = ".Enabled";

        internal static string BaseKeyPath
        {
            get
            {
                // The key is tied to the assembly's major version, so an assembly version 15.x
                // reads and writes under a key ending in \v15 and keeps no state from other major
                // versions.
                int major = typeof(PatchManager).Assembly.GetName().Version.Major;
                return string.Format(CultureInfo.InvariantCulture,
                    @"SOFTWARE\Cortex I.T\PrineRex\v{0}", major);
            }
        }

        private static string PatchesKeyPath
        {
            get { return BaseKeyPath + @"\" + PatchesSubKeyName; }
        }

        /// <summary>
        /// Presence in the catalog is all this checks; registry overrides are not consulted, unlike
        /// IsEnabled.
        /// </summary>
        public static bool IsApplied(string id)
        {
            return PatchCatalog.All.Any(p => p.Id == id);
        }

        private static PatchRegistration FindPatch(string id)
        {
            return PatchCatalog.All.FirstOrDefault(p => p.Id == id);
        }

        private enum PatchState
        {
            Unknown = 0,
            AlwaysActive,
            ManuallyEnabled,
            ManuallyDisabled,
            DefaultTrue,
            DefaultFalse,
        }

        private static PatchState ClassifyState(string id)
        {
            PatchRegistration patch = FindPatch(id);
            if (patch == null)
            {
                return PatchState.Unknown;
            }
            if (!patch.IsRevertible)
            {
                return PatchState.AlwaysActive;
            }
            // Both flags are passed as read, so a failed read (null) is not equal to true and
            // leaves the patch on its default state.
            return ClassifyRevertible(patch, ReadDisabledFlag(id), ReadEnabledFlag(id));
        }

        /// <summary>
        /// Disabled is checked first: if both override values are present and true, the patch
        /// counts as manually disabled.
        /// </summary>
        private static PatchState ClassifyRevertible(PatchRegistration patch, bool? disabled, bool? enabled)
        {
            if (disabled == true)
            {
                return PatchState.ManuallyDisabled;
            }
            if (enabled == true)
            {
                return PatchState.ManuallyEnabled;
            }
            return patch.DefaultEnabled ? PatchState.DefaultTrue : PatchState.DefaultFalse;
        }

        public static bool IsEnabled(string id)
        {
            PatchState state = ClassifyState(id);
            // Ids missing from the catalog throw rather than silently reading as disabled.
            if (state == PatchState.Unknown)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "Patch id '{0}' is not in PatchCatalog. Remove the IsEnabled call or add the registration.",
                    id));
            }
            return state == PatchState.AlwaysActive
                || state == PatchState.ManuallyEnabled
                || state == PatchState.DefaultTrue;
        }

        public static string GetState(string id)
        {
            PatchRegistration patch = FindPatch(id);
            if (patch == null)
            {
                return "Unknown";
            }
            if (!patch.IsRevertible)
            {
                return "Always Active";
            }
            bool? disabled = ReadDisabledFlag(id);
            bool? enabled = ReadEnabledFlag(id);
            // Unlike ClassifyState, a failed read here is reported as a separate state instead of
            // falling back to the default.
            if (disabled == null || enabled == null)
            {
                return "Read Error";
            }

            PatchState state = ClassifyRevertible(patch, disabled, enabled);
            switch (state)
            {
                case PatchState.ManuallyEnabled: return "Manually Enabled";
                case PatchState.ManuallyDisabled: return "Manually Disabled";
                case PatchState.DefaultTrue: return "Default True";
                case PatchState.DefaultFalse: return "Default False";
                default: return "Unknown";
            }
        }

        public static bool SetEnabled(string id, bool enabled)
        {
            try
            {
                // CreateSubKey opens the key or creates it; failures such as missing write access
                // reach the catch and give false.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PatchesKeyPath))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    // The opposite override is removed first so at most one of the two values
                    // exists; the stored "true" is one of the tokens ReadBoolFlag accepts.
                    if (enabled)
                    {
                        key.DeleteValue(id + DisabledSuffix, false);
                        key.SetValue(id + EnabledSuffix, "true", RegistryValueKind.String);
                    }
                    else
                    {
                        key.DeleteValue(id + EnabledSuffix, false);
                        key.SetValue(id + DisabledSuffix, "true", RegistryValueKind.String);
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public static void SyncRegistryMirror()
        {
            // With no patches catalogued, the whole Patches subkey, overrides included, is
            // removed; the false argument means a missing subkey does not throw.
            if (PatchCatalog.All.Count == 0)
            {
                using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(BaseKeyPath, true))
                {
                    if (baseKey != null)
                    {
                        baseKey.DeleteSubKeyTree(PatchesSubKeyName, false);
                    }
                }
                return;
            }

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PatchesKeyPath))
            {
                if (key == null)
                {
                    return;
                }

                HashSet<string> expectedIds = new HashSet<string>(
                    PatchCatalog.All.Select(p => p.Id),
                    StringComparer.OrdinalIgnoreCase);

                foreach (string valueName in key.GetValueNames())
                {
                    // The id is the text before the first dot, so "ABC-1.Enabled" and the mirror
                    // value "ABC-1" both map to "ABC-1"; this works only because registration ids
                    // cannot contain a dot. Matching here ignores case.
                    string valueId = valueName.Contains('.') ? valueName.Substring(0, valueName.IndexOf('.')) : valueName;
                    if (!expectedIds.Contains(valueId))
                    {
                        key.DeleteValue(valueName, false);
                    }
                }

                foreach (PatchRegistration patch in PatchCatalog.All)
                {
                    // The value uses the invariant culture so the date is always written as
                    // yyyy-MM-dd, followed by the version string and the description.
                    string mirrorValue = string.Format(CultureInfo.InvariantCulture,
                        "Applied {0:yyyy-MM-dd} (v{1}): {2}",
                        patch.IssuedDate,
                        patch.IssuedAgainstVersion,
                        patch.Description);
                    key.SetValue(patch.Id, mirrorValue, RegistryValueKind.String);
                }
            }
        }

        private static bool? ReadDisabledFlag(string id)
        {
            return ReadBoolFlag(PatchesKeyPath, id + DisabledSuffix);
        }

        private static bool? ReadEnabledFlag(string id)
        {
            return ReadBoolFlag(PatchesKeyPath, id + EnabledSuffix);
        }

        internal static bool? ReadBoolFlag(string keyPath, string valueName)
        {
            try
            {
                // The key is opened read-only, so reading never creates it.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, false))
                {
                    if (key == null)
                    {
                        // A missing key, a missing value, or a value that is not a string all read
                        // as false, not null.
                        return false;
                    }
                    string value = key.GetValue(valueName) as string;
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        return false;
                    }
                    value = value.Trim().ToLowerInvariant();
                    // After trimming and lowercasing, " YES " gives true while "1" or "on" gives
                    // false.
                    return value == "t" || value == "true" || value == "y" || value == "yes";
                }
            }
            catch
            {
                // Only an exception while reading gives null, which callers use to tell an error
                // apart from an unset flag.
                return null;
            }
        }
    }
}
