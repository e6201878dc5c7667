/*
 * Parses a SQL Server name of the form server or server\instance into host and instance parts,
 * records whether it names the default instance and whether it refers to this machine, and derives
 * the Windows service names from that. Local aliases such as "(local)" and "." become the machine
 * name, so Matches can compare two spellings of the same instance by their normalized full names
 * without case.
 */
namespace WelmeVio.DB.MSSql
{
    using System;
    using System.Collections;
    using WelmeVio.Logging;
    using WelmeVio.Settings;
    using WelmeVio.SupportedApplications;
    using IDesign.Helpers;

    [Serializable()]
    public class MSSqlServerName : ISqlServerName
    {
        [StaticSetting]
        protected static ArrayList SpecialLocalInstanceNames = new ArrayList(new string[] { "(local)", "." });
        [StaticSetting]
        protected static string DefaultInstanceName = "MSSQLSERVER";

        static string LocalMachineName { get { return Environment.MachineName; } }
        string server;
        string instance;
        bool isDefault;
        bool isLocal;

        public string Server { get { return server; } }
        public string Instance { get { return instance; } }
        /// <summary>
        /// On machine HOST: ".\SALES" gives "HOST\SALES", "." gives "HOST", "db1" gives "db1".
        /// </summary>
        public string Name { get { return IsDefault ? Server : string.Format("{0}\\{1}", Server, Instance); } }

        public bool IsDefault { get { return isDefault; } }
        public bool IsLocal { get { return isLocal; } }
        /// <summary>
        /// Default instances use fixed service names; a named instance appends $ and its name, e.g.
        /// SALES gives MSSQL$SALES.
        /// </summary>
        public string ServiceName { get { return IsDefault ? "MSSQLSERVER" : "MSSQL$" + Instance; } }
        public string AgentServiceName { get { return IsDefault ? "SQLServerAgent" : "SQLAgent$" + Instance; } }
        public string AnalysisServiceName { get { return IsDefault ? "MSSQLServerOLAPService" : "MSOLAP$" + Instance; } }
        public string ReportServiceName { get { return IsDefault ? "ReportServer" : "ReportServer$" + Instance; } }
        public string FullTextServiceName { get { return IsDefault ? "MSFTESQL" : "MSFTESQL$" + Instance; } }

        static MSSqlServerName()
        {
            StaticSettings.Load(typeof(MSSqlServerName));
        }

        public MSSqlServerName(string name)
        {
            // Both flags are computed from the raw name before it is normalized.
            isDefault = IsDefaultInstance(name);
            isLocal = IsLocalServer(name);

            if (IsDefault)
            {
                server = SanitizeName(name);
                instance = string.Empty;
            }
            else
            {
                string[] split = name.Split('\\');
                // Any local spelling of the host, such as "(local)\SALES" or ".\SALES", becomes
                // the machine name.
                if (IsLocal)
                    server = LocalMachineName;
                else
                    server = SanitizeName(split[0]);
                // The instance is the text after the first backslash up to any second one: "a\b\c"
                // gives "b".
                instance = split[1];
            }
        }
        public bool Matches(string otherServerName)
        {
            // "(local)" matches "host" on machine HOST, since both normalize to HOST when
            // upper-cased.
            return new MSSqlServerName(otherServerName).Name.ToUpper() == this.Name.ToUpper();
        }
        public static bool IsLocalServer(string name)
        {
            // Local if the name is "(local)" or "." or the machine name, compared without case,
            // with or without an instance part. An alias that has an instance part, such as ".\X",
            // is matched as well.
            string localMachineLower = LocalMachineName.ToLower();
            return
                IsSpecialLocalInstanceName(name.Split('\\')[0]) ||
                name.ToLower() == localMachineLower ||
                name.ToLower().StartsWith(localMachineLower + "\\");
        }
        public static bool IsSpecialLocalInstanceName(string instanceName)
        {
            return SpecialLocalInstanceNames.Contains(instanceName.ToLower());
        }
        public static bool IsDefaultInstance(string name)
        {
            return !name.Contains("\\");
        }
        public static string GetLocalServerNameForInstance(string instance)
        {
            // "mssqlserver" gives "HOST", "SALES" gives "HOST\SALES".
            if (instance.ToUpper() == DefaultInstanceName)
                return LocalMachineName;

            return string.Format("{0}\\{1}", LocalMachineName, instance);

        }
        public static string SanitizeName(string name)
        {
            // Only a bare alias such as "." is replaced; any other default-instance name is
            // returned as given.
            if (IsSpecialLocalInstanceName(name) && IsDefaultInstance(name))
                return LocalMachineName;
            return name;
        }
    }
}
