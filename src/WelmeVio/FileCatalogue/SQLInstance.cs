using System;
using System.IO;
using System.Linq;

using WelmeVio.Functional;

using WelmeVio.Preferences;
using WelmeVio.Traverser;

using WelmeVio.VSSInterop;

using WelmeVio.Settings;
using WelmeVio.Serialization.Stores;

using System.Linq.Expressions;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// Encapsulates an SQL Server instance
    /// </summary>
    [Serializable]
    public class SQLServerInstance: IEquatable<SQLServerInstance>, IPrettyPrintable
    {
        private int majorVersion;
        private string instanceName;
        private bool wow64;

        /// <summary>
        /// Construct this instance providing the major SQL version number, the SQL instance name, and whether the server is a wow64 instance
        /// </summary>
        /// <param name="majorVersion">The SQL Server major version number.</param>
        /// <param name="instanceName">The name of the SQL Server instance.</param>
        /// <param name="wow64">Whether this is a wow64 SQL Server instance.</param>
        public SQLServerInstance(int majorVersion, string instanceName, bool wow64)
        {
            this.majorVersion = majorVersion;
            this.instanceName = instanceName;
            this.wow64 = wow64;
        }

        /// <summary>
        /// Return the major version number of this SQL Server instance.
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return majorVersion;
            }
        }

        /// <summary>
        /// Return the name of this SQL Server instance.
        /// </summary>
        public string InstanceName
        {
            get
            {
                return instanceName;
            }
        }

        /// <summary>
        /// Return whether this SQL Server instance is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Version 0 or a blank name marks the instance invalid.
                return MajorVersion > 0 && !String.IsNullOrWhiteSpace(InstanceName);
            }
        }

        internal static SQLServerInstance CreateInvalidInstance()
        {
            return new SQLServerInstance(0, "", false);
        }

        public PrettyPrinter PrettyPrint()
        {
            return PrettyPrinter.Line("SQL Server instance:") +
                    PrettyPrinter.FormatLine("    Name: {0}", InstanceName) +
                    PrettyPrinter.FormatLine("    Major version: {0}", MajorVersion) +
                    PrettyPrinter.FormatLine("    Wow64: {0}", wow64) +
                    PrettyPrinter.NewLine;
        }

        /// <summary>
        /// Equality ignores wow64, so the same name and version seen in both registry views compare
        /// equal.
        /// </summary>
        public bool Equals(SQLServerInstance other)
        {
            if (other == null)
            {
                return false;
            }

            return this.MajorVersion == other.MajorVersion && this.InstanceName == other.InstanceName;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            SQLServerInstance instance = obj as SQLServerInstance;

            if (instance == null)
            {
                return false;
            }

            return this.Equals(instance);
        }

        public override int GetHashCode()
        {
            // Return a hash of the instance name; return a reasonable base default hash if the instance name is null (obviously at that point this is an overkill anyway)
            return this.InstanceName == null ? base.GetHashCode() : (this.InstanceName + this.MajorVersion.ToString()).GetHashCode();
        }

        public static bool operator==(SQLServerInstance instance1, SQLServerInstance instance2)
        {
            // We don't know how to deal with nulls, so for special cases just return whether these are totally equal
            if (object.ReferenceEquals(instance1, null) || object.ReferenceEquals(instance2, null))
            {
                return object.Equals(instance1, instance2);
            }

            return instance1.Equals(instance2);
        }

        public static bool operator!=(SQLServerInstance instance1, SQLServerInstance instance2)
        {
            // We don't know how to deal with nulls, so for special cases just return whether these are not totally equal
            if (object.ReferenceEquals(instance1, null) || object.ReferenceEquals(instance2, null))
            {
                return !object.Equals(instance1, instance2);
            }

            return !instance1.Equals(instance2);
        }
    }


    /// <summary>
    /// This class is used to back-up and store a list of all the SQL Server instances on a client.
    /// This is used to create SQL Server databases at the correct location on a restore server, as we
    /// have no other way of determining whether instances at certain locations are wow64 or not.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.User, StoreType.RegistryHKEY_USER, "temp", false)]
    public class SQLServerRestore : SettingsBase
    {
        [Setting]
        SQLServerInstance[] sqlServerInstances = new SQLServerInstance[] { };

        [KeySetting]
        string fileName = "SQLServerRestore";


        // Default constructor
        public SQLServerRestore()
        {
            // Set up the sql instances when we construct an empty instance
            this.sqlServerInstances = SQLHelper.GetAllSQLInstances().ToArray();
        }

        // Copy/load the file from the given directory, and load the settings from that file
        public SQLServerRestore(Path directoryPath)
        {
            // Copy the file to the temp folder
            File.Copy(directoryPath.Construct(new Path.Component(this.FileName)).LogicalPath, this.FilePath, true);

            // Load the settings from the temp folder
            base.LoadSettings();

            // Delete the file from the temp folder
            File.Delete(this.FilePath);
        }

        protected SQLServerRestore(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public SQLServerInstance[] Instances
        {
            get
            {
                return this.sqlServerInstances;
            }
        }

        public void SaveToFile()
        {
            base.SaveSettingsDirectToFile(null);
        }

        public string FilePath
        {
            get
            {
                return System.IO.Path.Combine(WelmeVio.Preferences.BasicPreferences.GetInstance().TempPath, this.fileName + ".config");
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName + ".config";
            }
        }
    }
}
