/*
 * Keeps one registry subkey per writer GUID, named with the GUID in braces, under the Windows
 * Server Backup application-support key in HKLM. Registration writes an application name and
 * optionally a BA_Note value, which DeregisterAllBAManaged later uses to find the keys it owns.
 * DeleteRegisteredApplicationIfCanRestore snapshots a writer's values into an AppInfo and removes
 * the key, and RestoreRegisteredApplications writes such snapshots back. Together they let a
 * caller remove writers and later put them back exactly.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Logging;
using WelmeVio.Win32;
using Microsoft.Win32;

namespace WelmeVio.BA.WinImage
{
    [Serializable]
    public class ApplicationSupportRegistry
    {
        private const string WSB_APP_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\WindowsServerBackup\Application Support";

        private const string APP_ID = "Application Identifier";
        private const string BA_NOTE = "BA_Note";
        private const string CLSID = "CLSID";

        /// <summary>
        /// Builds the subkey path with the GUID in braces, the same form IsRegistered and
        /// DeregisterApplication use. Read-only callers check IsRegistered first.
        /// </summary>
        private static RegistryKey GetKeyForWriter(Guid writerGuid)
        {
            string wosrKey = $@"{WSB_APP_KEY}\{{{writerGuid.ToString()}}}";
            return RegistryKeyEx.CreateKey(RegistryHive.LocalMachine, wosrKey);
        }

        /// <summary>
        /// Snapshot of one writer key, in which each value name maps to its registry kind (Item1)
        /// and its data (Item2).
        /// </summary>
        public class AppInfo
        {
            public Guid writerGuid;
            public Dictionary<string, Tuple<RegistryValueKind, object>> values = new Dictionary<string, Tuple<RegistryValueKind, object>>();
        }

        /// <summary>
        /// Deletes, with their whole tree, only the subkeys that carry a BA_Note value, and leaves
        /// other writers' keys alone.
        /// </summary>
        public static void DeregisterAllBAManaged()
        {
            RegistryKey wosrKey = RegistryKeyEx.CreateKey(RegistryHive.LocalMachine, WSB_APP_KEY);
            foreach (string subKeyName in wosrKey.GetSubKeyNames())
            {
                RegistryKey subKey = wosrKey.OpenSubKey(subKeyName);
                bool baManaged = subKey.GetValue(BA_NOTE, null) != null;
                subKey.Close();

                if (baManaged)
                {
                    wosrKey.DeleteSubKeyTree(subKeyName);
                }
            }
        }

        /// <summary>
        /// Does nothing when the key already exists, so an existing name or marker is never
        /// overwritten.
        /// </summary>
        public static void RegisterApplication(
            Guid writerGuid,
            string applicationName,
            bool markAsManagedByBA)
        {
            if (IsRegistered(writerGuid))
            {
                return;
            }

            RegistryKey appIDKey = GetKeyForWriter(writerGuid);
            appIDKey.SetValue(APP_ID, applicationName);
            if (markAsManagedByBA)
            {
                appIDKey.SetValue(BA_NOTE, "This key is managed by PrineRex");
            }
        }

        /// <summary>
        /// Returns quietly when the parent key is missing. DeleteSubKeyTree with false does not
        /// throw when the writer's subkey is absent.
        /// </summary>
        public static void DeregisterApplication(Guid writerGuid)
        {
            string wosrKey = WSB_APP_KEY;

            if (!RegistryKeyEx.DoesKeyExist(RegistryHive.LocalMachine, wosrKey))
            {
                return;
            }

            RegistryKey appKey = RegistryKeyEx.CreateKey(RegistryHive.LocalMachine, wosrKey);
            appKey.DeleteSubKeyTree("{" + writerGuid.ToString() + "}", false);
            return;
        }

        /// <summary>
        /// Each app's key is deleted first, so the restored key holds exactly the snapshot values
        /// and nothing written since.
        /// </summary>
        public static void RestoreRegisteredApplications(IEnumerable<AppInfo> apps)
        {
            if (apps == null) { return; }
            foreach (var app in apps)
            {
                DeregisterApplication(app.writerGuid);
                RegistryKey appIDKey = GetKeyForWriter(app.writerGuid);
                foreach (var kvp in app.values)
                {
                    appIDKey.SetValue(kvp.Key, kvp.Value.Item2, kvp.Value.Item1);
                }
            }
        }

        /// <summary>
        /// Returns null and changes nothing when the writer is not registered, when the key has
        /// subkeys, or when any value is not a string, expand-string, DWord or QWord. String and
        /// expand-string values are both recorded with kind String. The key is deleted only after
        /// every value has been read.
        /// </summary>
        public static AppInfo DeleteRegisteredApplicationIfCanRestore(Guid writerGuid)
        {
            if (!IsRegistered(writerGuid))
            {
                return null;
            }

            RegistryKey appIDKey = GetKeyForWriter(writerGuid);

            if (appIDKey.GetSubKeyNames().Length > 0)
            {
                return null; //we're way too paranoid to restore in this case
            }

            var appInfo = new AppInfo();

            foreach (string valueName in appIDKey.GetValueNames())
            {
                RegistryValueKind kind = appIDKey.GetValueKind(valueName);
                switch (kind)
                {
                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString:
                        appInfo.values.Add(valueName, Tuple.Create(RegistryValueKind.String, (object)(string)appIDKey.GetValue(valueName)));
                        break;
                    case RegistryValueKind.DWord:
                        appInfo.values.Add(valueName, Tuple.Create(RegistryValueKind.DWord, (object)(int)appIDKey.GetValue(valueName)));
                        break;
                    case RegistryValueKind.QWord:
                        appInfo.values.Add(valueName, Tuple.Create(RegistryValueKind.QWord, (object)(long)appIDKey.GetValue(valueName)));
                        break;
                    default: return null; //too paranoid: e.g. binary data
                }
            }

            appInfo.writerGuid = writerGuid;

            DeregisterApplication(writerGuid);

            return appInfo;
        }

        /// <summary>
        /// Subkey names that are not GUIDs are skipped, and Guid.TryParse accepts the braced form
        /// used for the key names. A null writersToKeep keeps none. The returned list holds only
        /// the writers that were actually removed.
        /// </summary>
        public static List<AppInfo> DeleteAllRegisteredApplicationsIfCanRestore(List<Guid> writersToKeep)
        {
            var appInfos = new List<AppInfo>();
            RegistryKey wosrKey = RegistryKeyEx.CreateKey(RegistryHive.LocalMachine, WSB_APP_KEY);
            foreach (string subKeyName in wosrKey.GetSubKeyNames())
            {
                Guid writerGuid;
                if (Guid.TryParse(subKeyName, out writerGuid))
                {
                    if (writersToKeep == null || !writersToKeep.Contains(writerGuid))
                    {
                        AppInfo info = DeleteRegisteredApplicationIfCanRestore(writerGuid);
                        if (info != null) { appInfos.Add(info); }
                    }
                }
            }

            return appInfos;
        }

        public static bool IsRegistered(Guid writerGuid)
        {
            string wosrKey = $@"{WSB_APP_KEY}\{{{writerGuid.ToString()}}}";
            return RegistryKeyEx.DoesKeyExist(RegistryHive.LocalMachine, wosrKey);
        }

        /// <summary>
        /// Returns null when the writer is not registered or has no such value.
        /// </summary>
        public static string GetApplicationID(Guid writerGuid)
        {
            string appID = null;
            if (IsRegistered(writerGuid))
            {
                appID = (string)GetKeyForWriter(writerGuid).GetValue(APP_ID, null);
            }

            return appID;
        }

        public static string GetCLSID(Guid writerGuid)
        {
            string clsid = null;
            if (IsRegistered(writerGuid))
            {
                clsid = (string)GetKeyForWriter(writerGuid).GetValue(CLSID, null);
            }

            return clsid;
        }

        /// <summary>
        /// Returns true only when the writer is registered and the CLSID value was removed. A
        /// missing value makes DeleteValue throw, which is caught and reported as false.
        /// </summary>
        public static bool DeleteCLSID(Guid writerGuid)
        {
            try
            {
                if (IsRegistered(writerGuid))
                {
                    GetKeyForWriter(writerGuid).DeleteValue(CLSID);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Braces are stripped and added back, so x and {x} are both stored as {x}; the Guid
        /// overload relies on this too.
        /// </summary>
        public static void SetCLSID(Guid writerGuid, string clsid)
        {
            if (IsRegistered(writerGuid))
            {
                clsid = clsid.Trim('{', '}'); //remove them first
                GetKeyForWriter(writerGuid).SetValue(CLSID, "{" + clsid + "}");
            }
            else
            {
                throw new ApplicationException("The writer guid " + writerGuid.ToString() + " is not registered. Call RegisterApplication first.");
            }
        }

        public static void SetCLSID(Guid writerGuid, Guid guid)
        {
            SetCLSID(writerGuid, "{" + guid.ToString() + "}");
        }
    }
}
