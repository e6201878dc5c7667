using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Settings;
using WelmeVio.Serialization.Stores;
using System.Linq.Expressions;

namespace WelmeVio.FileCatalogue
{
    public static class SQLHelper
    {
        public static List<SQLServerInstance> GetAllSQLInstances()
        {
            // Each value under this key maps a name to a string of dot-separated parts.
            const string keyNameSQL = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";

            List<SQLServerInstance> instances = new List<SQLServerInstance>();

            // Do this twice, once for WOW64 nodes and once for non-WOW64 nodes
            bool wow64 = false;
            // The loop runs twice: first the 64-bit registry view (wow64 false), then the 32-bit
            // view. Toggling back to false ends it.
            do
            {
                // Loop over all the [name, value] tuples under the key 'SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL'
                foreach (Tuple<string, string> nameValue in GetRegistryNameValuePair(wow64, keyNameSQL))
                {
                    // Get the SQL instance described by this registry pair. The registry pair value is a string of the form
                    // "version.instancename", which are the version and the name of the instance. However instances with the
                    // default instance name cause this to change wierdly. The value of the registry pair for the default instance is of
                    // the form 'MSSQL.xx' where xx is the version. GetSQLInstance performs this logic and checks the validity of the data.
                    SQLServerInstance instance = GetSQLInstance(nameValue, wow64);

                    // If the instance is valid, add it to the list of instances
                    if (instance.IsValid)
                    {
                        instances.Add(instance);
                    }
                }

                wow64 = !wow64; // Toggle the view
            }
            while (wow64 == true);

            return instances;
        }


        /// <summary>
        /// With no backslash this returns the default instance name. Otherwise it returns the
        /// second backslash-separated segment; for "A\B\C" that is "B".
        /// </summary>
        public static string GetSQLInstanceNameFromVssComponentLogicalPath(string logicalPath)
        {
            // If the logical path doesn't contain a backslash
            if (!logicalPath.Contains("\\"))
            {
                return "MSSQLSERVER"; // Default instance
            }
            else {
                return logicalPath.Split('\\')[1];
            }
        }

        // Yield registry pairs of data from key in localsystem, (in 64-bit or 32-bit mode depending on the value of wow64)
        private static IEnumerable<Tuple<string, string>> GetRegistryNameValuePair(bool wow64, string key)
        {
            RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, wow64 ? RegistryView.Registry32 : RegistryView.Registry64);
            RegistryKey regKey = rootKey.OpenSubKey(key);
            // Stops yielding when the key is absent in this view.
            if (regKey == null) yield break;
            foreach (var valueName in regKey.GetValueNames())
            {
                // Only string-typed values are returned.
                if (regKey.GetValueKind(valueName) == RegistryValueKind.String)
                {
                    String value = regKey.GetValue(valueName) as String;
                    yield return new Tuple<string, string>(valueName, value);
                }
            }
        }


        // Get a SQL instance from the given registry value. The registry value is of the form <<name, value>>, where value is 'version.instancename', More specifically:
        // if the name is 'MSSQL.xx' and the value is some string, this is the default instance with version xx
        // if the name is some other string and the value is 'SQLxx.instancename', this is the instance with version xx and instancename
        private static SQLServerInstance GetSQLInstance(Tuple<string, string> registryValue, bool wow64)
        {
            string registryName = registryValue.Item1;
            // With fewer than two dot parts the instance is marked invalid, and IsValid filters it
            // out.
            string[] components = registryValue.Item2.Split(new char[] { '.' });

            // If there are two components to the value
            if (components.Length >= 2)
            {
                string tryVersion = components[0];

                // If the version is 'MSSQL', we have the default instance, which has version 9
                if (tryVersion == "MSSQL")
                {
                    return new SQLServerInstance(9, registryName, wow64);
                }
                // Otherwise it has a version number and an instance name as specified in the value
                else
                {
                    return new SQLServerInstance(ParseSQLServerVersion(tryVersion), components[1], wow64);
                }
            }
            // Otherwise the given registry value is not follows the correct structure
            else
            {
                return SQLServerInstance.CreateInvalidInstance();
            }
        }

        // Parse major version from [sql server version specification].
        // A SQL server version specifier SQLx.y is parsed, where x is the major version and y is the minor version, to return the integer x.
        private static int ParseSQLServerVersion(string v)
        {
            // Not of the form 'SQLx'
            if (!v.StartsWith("MSSQL", StringComparison.InvariantCultureIgnoreCase))
            {
                return 0;
            }

            v = v.Substring("MSSQL".Length); // Take the part 'x' of the string SQLx

            int majorVersion;
            if (Int32.TryParse(v, out majorVersion))
            {
                return majorVersion;
            }

            // Otherwise return 0
            return 0;
        }
    }   
}
