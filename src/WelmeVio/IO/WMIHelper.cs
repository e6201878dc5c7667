/*
 * Wraps System.Management (WMI) access so callers can run WQL queries against a namespace on the
 * local machine, which defaults to root\cimv2, and get back the resulting object collections. It
 * also copies the instances of named classes into a DataSet, one table per class, whose string
 * columns come from the class definition. GetWMIDataForDiagnostics uses that to build a snapshot
 * of operating system, feature, update, driver, cluster and deduplication data. Separate helpers
 * log every property of a ManagementObject, and the HyperVAPIVersion property maps the running
 * Windows version to a Hyper-V API version. The only mutable shared state is the cached API
 * version, which is recomputed on each read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Management;
using System.Runtime.CompilerServices;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;

namespace WelmeVio.IO
{
    public static class WMIHelper
    {
        /// <summary>
        /// Initialised from the const _wmiScopeRoot declared further down; a const has no runtime
        /// initialisation order, so this field never sees a null value.
        /// </summary>
        public static readonly string WMIScope_Local_CIMV2 = _wmiScopeRoot;
        public const string WMIScope_Virtualization = @"root\virtualization";
        public const string WMIScope_VirtualizationV2 = @"root\virtualization\v2";

        public static readonly string WMIClass_Win32_DiskDrive = "Win32_DiskDrive";
        public static readonly string WMIClass_Win32_DiskPartition = "Win32_DiskPartition";
        public static readonly string WMIClass_Win32_Volume = "Win32_Volume";
        public static readonly string WMIClass_Win32_LogicalDisk = "Win32_LogicalDisk";
        public static readonly string WMIClass_Win32_LogicalDiskToPartition = "Win32_LogicalDiskToPartition";
        public static readonly string WMIClass_Win32_OperatingSystem = "Win32_OperatingSystem";
        public static readonly string WMIClass_Win32_OptionalFeature = "Win32_OptionalFeature";
        public static readonly string WMIClass_Win32_ServerFeature = "Win32_ServerFeature";
        public static readonly string WMIClass_Win32_QuickFixEngineering = "Win32_QuickFixEngineering";
        public static readonly string WMIClass_MSCluster_Cluster = "MSCluster_Cluster";
        public static readonly string WMIClass_MSCluster_Node = "MSCluster_Node";
        public static readonly string WMIClass_MSCluster_ClusterSharedVolume = "MSCluster_ClusterSharedVolume";
        public static readonly string WMIClass_Win32_Process = "Win32_Process";
        public static readonly string WMIClass_Win32_MountPoint = "Win32_MountPoint";
        public static readonly string WMIClass_Win32_Directory = "Win32_Directory";
        public static readonly string WMIClass_Win32_TerminalServiceSetting = "Win32_TerminalServiceSetting";
        public static readonly string WMIClass_Msvm_SettingsDefineState = "Msvm_SettingsDefineState";
        public static readonly string WMIClass_Msvm_VirtualSystemSettingDataComponent = "Msvm_VirtualSystemSettingDataComponent";
        public static readonly string WMIClass_Msvm_VirtualSystemGlobalSettingData = "Msvm_VirtualSystemGlobalSettingData";
        public static readonly string WMIClass_Msvm_SnapshotOfVirtualSystem = "Msvm_SnapshotOfVirtualSystem";
        public static readonly string WMIClass_Msvm_AffectedJobElement = "Msvm_AffectedJobElement";
        public static readonly string WMIClass_Win32_PnPSignedDriver = "Win32_PnPSignedDriver";

        public static readonly string WMIProperty_Msvm_SettingsDefineState_ManagedElement = "ManagedElement";
        public static readonly string WMIProperty_Msvm_SettingsDefineState_SettingData = "SettingData";
        public static readonly string WMIProperty_Msvm_VirtualSystemSettingDataComponent_GroupComponent = "GroupComponent";
        public static readonly string WMIProperty_Msvm_VirtualSystemSettingDataComponent_PartComponent = "PartComponent";
        public static readonly string WMIProperty_Antecedent = "Antecedent";
        public static readonly string WMIProperty_Dependent = "Dependent";
        public static readonly string WMIProperty_Name = "Name";

        /// <summary>
        /// Codes for comparing with the ReturnValue of WMI method calls; several meanings have two
        /// codes, a 327xx one and a small one.
        /// </summary>
        public const int ReturnValue_Unknown = 65535;
        public const int ReturnValue_OK = 0;
        public const int ReturnValue_Failed = 2;
        public const int ReturnValue_JobStarted = 4096;

        /// <summary>
        /// Access denied
        /// </summary>
        public const int ReturnValue_AccessDenied = 32769;  //  0x00008001

        /// <summary>
        /// Timed out.
        /// </summary>
        public const int ReturnValue_Timeout = 32772;  //  0x00008004

        public const int ReturnValue_Timeout2 = 3;

        /// <summary>
        /// Invalid parameter value or reference.
        /// </summary>
        public const int ReturnValue_InvalidParameter = 32773;  //  0x00008005

        public const int ReturnValue_InvalidParameter2 = 4;

        /// <summary>
        /// System Settings State is inappropriate to process request.
        /// </summary>
        public const int ReturnValue_InvalidState = 32775;  //  0x00008007

        /// <summary>
        /// Target is in an invalid state for this operation
        /// </summary>
        public const int ReturnValue_InvalidState2 = 5;

        /// <summary>
        /// Gives the version a starting value of V1. UpdateHyperVAPIVersion leaves the field
        /// untouched on Windows versions it does not recognise, so V1 is what those systems report.
        /// </summary>
        static WMIHelper()
        {
            // Set default HyperV API version
            _hyperVAPIVersion = HyperVAPIVersion.V1;
        }

        /// <summary>
        /// AddWMIObjectToTable stores this in a row cell when a non-array property value is null,
        /// so the column holds a database null rather than an empty string.
        /// </summary>
        public static readonly object WMI_DefaultPropertyValue = DBNull.Value;

        private const string _wmiScopeRoot = @"\\.\root\cimv2";
        private const string _wmiQueryTemplate = "select * from {0}";

        private static HyperVAPIVersion _hyperVAPIVersion;

        /// <summary>
        /// Every read re-runs UpdateHyperVAPIVersion before returning the cached field, so the
        /// value follows the current WindowsInfo rather than the first lookup.
        /// </summary>
        public static HyperVAPIVersion HyperVAPIVersion
        {
            get
            {
                UpdateHyperVAPIVersion();

                return _hyperVAPIVersion;
            }
        }

        public static string WMIScope_Local_TerminalServices
        {
            get
            {
                // Before Vista the TerminalServices sub-namespace is not used and terminal service
                // classes are read from root\cimv2.
                if (!WindowsInfo.Instance.PreVista)
                {
                    return @"\\.\root\CIMV2\TerminalServices";
                }

                return WMIScope_Local_CIMV2;
            }
        }

        public static ManagementObjectSearcher GetWMISearcher(string query)
        {
            return GetWMISearcher(_wmiScopeRoot, query);
        }

        /// <summary>
        /// Connect is called here, so an invalid or unreachable namespace throws from this method
        /// before any query runs. The query string is wrapped in a SelectQuery.
        /// </summary>
        public static ManagementObjectSearcher GetWMISearcher(string scope, string query)
        {
            var wmiManagementScope = new ManagementScope(scope);
            wmiManagementScope.Connect();

            return new ManagementObjectSearcher(wmiManagementScope, new SelectQuery(query));
        }

        public static ManagementObjectCollection GetWMIClassInstances(string wmiClassName)
        {
            // Builds "select * from <class>"; for example, Win32_Volume gives "select * from
            // Win32_Volume".
            return QueryWMI(string.Format(_wmiQueryTemplate, wmiClassName));
        }

        public static ManagementObjectCollection GetWMIClassInstances(string scope, string wmiClassName)
        {
            return QueryWMI(scope, string.Format(_wmiQueryTemplate, wmiClassName));
        }

        public static ManagementObjectCollection QueryWMI(string query)
        {
            return QueryWMI(_wmiScopeRoot, query);
        }

        /// <summary>
        /// The searcher is disposed once Get returns, but the returned collection stays usable and
        /// the caller owns it. GetWMIClassInstancesData disposes it with a using block.
        /// </summary>
        public static ManagementObjectCollection QueryWMI(string scope, string query)
        {
            ManagementObjectCollection wmiCollection = null;
            using (var searcher = GetWMISearcher(scope, query))
            {
                // Note (TFS:9520): If <searcher.Options.Timeout> is not set, then the default is InfiniteTimeout.
                //                  When both, scope and query are set, then reading property <searcher.Options.Timeout>
                //                  might read a wrong value like 00:02/00:03 when observed with debugger, but when
                //                  DateTime is retrieved used gmtime() call then the results shows correct value
                //                  if parameters for scope and query are set. 
                //
                TimeSpan timeout = searcher.Options.Timeout;
                // TimeSpan.MaxValue is how an unset, infinite timeout reads, so it is logged as
                // "Infinite". Other values use the constant "c" format, for example 00:00:30.
                var timeoutStr = timeout == TimeSpan.MaxValue ? "Infinite" : timeout.ToString("c");
                LoggingHelper.LogVerbose(() => $"scope: '{scope}', query: '{query}', Timeout: {timeoutStr}");

                wmiCollection = searcher.Get();
            }

            return wmiCollection;
        }

        /// <summary>
        /// Runs an ASSOCIATORS OF query, always in root\cimv2. sourceObject is an object path and
        /// resultClass limits the results to related objects of that class. The scope connects with
        /// Connect-level authentication, impersonation and privileges enabled.
        /// </summary>
        public static ManagementObjectCollection QueryWMIAssociation(string sourceObject, string resultClass)
        {
            ManagementObjectCollection associationCollection = null;
            ManagementScope wmiManagementScope = new ManagementScope(_wmiScopeRoot);
            wmiManagementScope.Options.Authentication = AuthenticationLevel.Connect;
            wmiManagementScope.Options.EnablePrivileges = true;
            wmiManagementScope.Options.Impersonation = ImpersonationLevel.Impersonate;
            wmiManagementScope.Connect();
            RelatedObjectQuery query = new RelatedObjectQuery();
            query.SourceObject = sourceObject;
            query.RelatedClass = resultClass;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiManagementScope, query))
            {
                associationCollection = searcher.Get();
            }

            return associationCollection;
        }

        public static void GetWMIClassInstancesData(string wmiNamespace, string wmiClassName, DataSet dataSet)
        {
            // A DataTableCollection rejects a second table with the same name. Dropping the old
            // table first makes a repeated call replace that class's data instead of failing.
            if (dataSet.Tables.IndexOf(wmiClassName) >= 0)
            {
                dataSet.Tables.Remove(wmiClassName);
            }

            // The table is named after the class, and the query and the column lookup both use the
            // same namespace.
            using (var wmiObjects = GetWMIClassInstances(wmiNamespace, wmiClassName))
            {
                GetInstancesData(wmiNamespace, wmiClassName, dataSet, wmiObjects);
            }
        }

        public static void GetWMIClassInstancesData(string wmiClassName, DataSet dataSet)
        {
            GetWMIClassInstancesData(_wmiScopeRoot, wmiClassName, dataSet);
        }

        /// <summary>
        /// table starts as null, so EnsureTableIsSetup always adds a new table named tableName.
        /// Every exception is swallowed, so a failure leaves no table, or a table with only the
        /// rows added before the error. If dataSet already has a table with that name, the Add
        /// throws and nothing is written. Exceptions from creating the collection are raised by the
        /// caller, not here, and still propagate.
        /// </summary>
        public static void GetInstancesData(string scope, string tableName, DataSet dataSet, ManagementObjectCollection wmiObjects)
        {
            DataTable table = null;

            try
            {
                EnsureTableIsSetup(scope, tableName, wmiObjects, ref table, dataSet);

                foreach (ManagementObject wmiObject in wmiObjects)
                {
                    AddWMIObjectToTable(table, wmiObject);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every class is read from root\cimv2. A name that appears twice is read twice, and the
        /// second read replaces the first table.
        /// </summary>
        public static DataSet GetWMIData(IEnumerable<string> wmiClassNames)
        {
            var dataSet = new DataSet();

            foreach (var wmiClassName in wmiClassNames)
            {
                GetWMIClassInstancesData(wmiClassName, dataSet);
            }

            return dataSet;
        }

        public static DataSet GetWMIDataForDiagnostics()
        {
            string[] classes = {
                WMIHelper.WMIClass_Win32_OperatingSystem,
                WMIHelper.WMIClass_Win32_OptionalFeature,
                WMIHelper.WMIClass_Win32_ServerFeature,
                WMIHelper.WMIClass_Win32_QuickFixEngineering,
                WMIHelper.WMIClass_Win32_PnPSignedDriver,
            };

            // Errors raised while reading a class's instances are absorbed in GetInstancesData,
            // so a failed class leaves an empty or partial table and the remaining classes are
            // still read.
            var set = GetWMIData(classes);

            // Cluster classes are registered in their own namespace, so they are read there,
            // after the classes above. A machine without that namespace gets no table for them.
            foreach (var clusterClass in new[] { WMIClass_MSCluster_Cluster, WMIClass_MSCluster_ClusterSharedVolume, WMIClass_MSCluster_Node })
            {
                // Only connecting to or querying the namespace can throw this far, because
                // row-filling errors are already absorbed in GetInstancesData. Each cluster class
                // is tried on its own, so a failure on one does not skip the others.
                try
                {
                    GetWMIClassInstancesData(@"\\.\root\MSCluster", clusterClass, set);
                }
                catch
                {
                    EventLog.LogDebug("Diagnostics", "Cluster data not available.");
                }
            }

            // WMI classes only available in Server 2012 (not Windows 8)
            if (WindowsInfo.Instance.IsServerPost2008R2)
            {
                try
                {
                    // The table is named MSFT_DedupVolume. A failed connection is logged and the
                    // diagnostic set is returned without it.
                    GetWMIClassInstancesData(@"\\.\ROOT\Microsoft\Windows\Deduplication", "MSFT_DedupVolume", set);
                }
                catch
                {
                    EventLog.LogDebug("Diagnostics", "Data deduplication not available.");
                }
            }

            return set;
        }

        /// <summary>
        /// Use Url_Of_DOC_WMI_01 micro markup
        /// </summary>
        public static void LogManagementObjectProperties(this ManagementObject wmiObject, string message = "",
            [CallerMemberName] string category = "", [CallerLineNumber] int lineNumber = 0)
        {
            if (wmiObject == null)
            {
                LoggingHelper.LogError(null, $"{message} - wmiObject is null", ErrorLevel.Warning,
                    category: category, lineNumber: lineNumber);
                return;
            }

            LoggingHelper.LogDebug(null, $"<------------ {message}", category: category, lineNumber: lineNumber);
            try
            {
                // Refreshes the object from WMI. A failed refresh is ignored, and whatever
                // property values the object already holds are logged.
                wmiObject.Get();
            }
            catch { }

            try
            {
                // Regular properties and system properties each have their own try, so an error
                // enumerating one set still lets the other set and the closing marker be logged.
                foreach (PropertyData pData in wmiObject.Properties)
                {
                    LogProperty(pData, category, lineNumber);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, "", ErrorLevel.Warning);
            }

            try
            {
                foreach (PropertyData sysPData in wmiObject.SystemProperties)
                {
                    LogProperty(sysPData, category, lineNumber);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, "", ErrorLevel.Warning);
            }

            LoggingHelper.LogDebug(null, $"{message} ------------>", category: category, lineNumber: lineNumber);
        }

        /// <summary>
        /// Calls the provider inside a try, so an exception thrown while fetching the object is
        /// logged as a warning instead of reaching the caller. A provider that returns null is
        /// handled by the null check in the other overload.
        /// </summary>
        public static void LogManagementObjectProperties(Func<ManagementObject> wmiObjectProvider, string message = "",
            [CallerMemberName] string category = "", [CallerLineNumber] int lineNumber = 0)
        {
            try
            {
                var wmiObject = wmiObjectProvider();
                LogManagementObjectProperties(wmiObject, message, category, lineNumber);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, "Failed getting WMI object", ErrorLevel.Warning);
            }
        }

        #region Private Methods

        /// <summary>
        /// Creates the table only when table is null. Columns are added only when the query
        /// returned at least one instance, so an empty result leaves a table with no columns and no
        /// rows. Column names come from the ManagementClass definition in scope rather than from
        /// the instances, and each column is a string mapped as an XML attribute.
        /// </summary>
        private static void EnsureTableIsSetup(string scope, string tableName, ManagementObjectCollection wmiObjects, ref DataTable table, DataSet dataSet)
        {
            if (table == null)
            {
                table = dataSet.Tables.Add(tableName);

                if (wmiObjects.Count > 0)
                {
                    // Use ObjectGetOptions instead of new ObjectGetOptions(null, System.TimeSpan.MaxValue, true)
                    // This has the same result, but avoids two possible issues:
                    // * Timeout values may be set different in the future
                    // * Class <ObjectGetOptions> uses overloaded operators which are not available in 22.NET

                    ManagementClass managementClass = new ManagementClass(scope, tableName, new ObjectGetOptions());

                    foreach (PropertyData propertyData in managementClass.Properties)
                    {
                        DataColumn col = table.Columns.Add(propertyData.Name, typeof (string));
                        col.ColumnMapping = MappingType.Attribute;
                    }
                }
            }
        }

        /// <summary>
        /// Makes one row per instance, putting each value into the column with the property's name.
        /// Array values become one comma-separated string; for example, the array {1, 2, 3} becomes
        /// "1, 2, 3".
        /// </summary>
        private static void AddWMIObjectToTable(DataTable table, ManagementObject wmiObject)
        {
            DataRow row = table.NewRow();

            foreach (PropertyData pData in wmiObject.Properties)
            {
                object pValue;
                // A null array value fails this test and falls through to the else branch, where
                // it becomes WMI_DefaultPropertyValue like any other null value.
                if (pData.IsArray && pData.Value != null)
                {
                    var values = (System.Collections.IList)pData.Value;
                    object[] valueArray = new object[values.Count];
                    values.CopyTo(valueArray, 0);
                    // Convert.ToString is applied to each element, so the elements become strings
                    // before they are joined.
                    string[] strList = Array.ConvertAll(valueArray, Convert.ToString);
                    pValue = string.Join(", ", strList);
                }
                else
                {
                    pValue = (pData.Value != null ? pData.Value.ToString() : WMI_DefaultPropertyValue);
                }
                

                row[pData.Name] = pValue;
            }

            table.Rows.Add(row);
        }

        /// <summary>
        /// The checks run from newest to oldest. Windows Server 2012 R2, Server 2016 or later, and
        /// any version 10 or later give V2; Server 2012 gives V1AndV2; Server 2008 and 2008 R2 give
        /// V1. Any other version leaves the field as it was.
        /// </summary>
        private static void UpdateHyperVAPIVersion()
        {
            WindowsInfo sysInfo = WindowsInfo.Instance;
            if ((sysInfo.WindowsVersion == WindowsVersion.Windows2012r2) ||
                // We also consider Windows 8.1 to support at most API v2
                (sysInfo.IsServer2016OrLater) ||
                // For the moment, we consider Windows 10 presently to support API v2
                (sysInfo.Version10OrLater))
            {
                _hyperVAPIVersion = HyperVAPIVersion.V2;
                return;
            }

            if (sysInfo.WindowsVersion == WindowsVersion.Windows2012)
            {
                _hyperVAPIVersion = HyperVAPIVersion.V1AndV2;
                return;
            }

            if (sysInfo.WindowsVersion == WindowsVersion.Windows2008r2 ||
                sysInfo.WindowsVersion == WindowsVersion.Windows2008)
            {
                _hyperVAPIVersion = HyperVAPIVersion.V1;
            }
        }

        /// <summary>
        /// Every call in this file passes category and lineNumber explicitly, so the caller's
        /// attribution carries through and the attribute defaults are not used here.
        /// </summary>
        private static void LogProperty(PropertyData pData, [CallerMemberName] string category = "", [CallerLineNumber] int lineNumber = 0)
        {
            try
            {
                // Handle array case
                if (pData.IsArray)
                {
                    // The cast fails for a non-Array value, and the failure is logged as a warning
                    // by the catch below rather than stopping the caller's loop.
                    var arrData = (Array)pData.Value;
                    int k = 0;
                    if (arrData == null)
                    {
                        LoggingHelper.LogDebug(null, $"Property '{pData.Name}' : {pData.Type}[] = null, origin: {pData.Origin}", category, lineNumber);
                    }
                    else
                    {
                        // Writes a header line with the element type, then one indented line per
                        // element with its index, for example   Tags[0] = "a".
                        LoggingHelper.LogDebug(null, $"Property '{pData.Name}' : {pData.Type}[], origin: {pData.Origin}", category, lineNumber);
                        foreach (object elem in arrData)
                        {
                            LoggingHelper.LogDebug(null, $"  {pData.Name}[{k++}] = \"{elem}\"", category, lineNumber);
                        }
                    }
                }
                else
                {
                    // A null scalar value is written as the text null, in quotes like any other
                    // value.
                    LoggingHelper.LogDebug(null, $"Property '{pData.Name}' : {pData.Type} = \"{pData.Value ?? "null"}\", origin: {pData.Origin}", category, lineNumber);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, "", ErrorLevel.Warning);
            }
        }
        #endregion
    }
}
