/*
 * Reads the settings of one virtual machine, mostly from its XML configuration document and in two
 * cases from WMI queries, and turns them into strings, numbers, enums and definition objects. The
 * constructor fills one table that maps each property key to a source and a parameter, which is an
 * XPath expression or a WMI property name. Every public getter looks the key up in that table and
 * selects nodes with the expression. Typed results come from a switch on the requested type's full
 * name, which hands the node to a matching builder. The legacy and synthetic network builders also
 * read the registry for a switch name and VLAN id, and the legacy builder also asks WMI for a MAC
 * address.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.Text.RegularExpressions;
    using System.Xml.XPath;
    using System.Web;
    using WelmeVio.HyperVDocumentator.Utility;
    using WelmeVio.HyperVDocumentor.Persistance;
    using SupportedApplications;
    using System.Text;
    using System.Globalization;

    /// <summary>
    /// Used to get values of configuration.
    /// </summary>
    public sealed class ConfigFileMapper
    {
        /// <summary>
        /// Used to store all the XPath properties to pull the values from.
        /// </summary>
        private readonly Dictionary<String, DataSourceDefinition> _classXPathMapping = new Dictionary<String, DataSourceDefinition>();

        /// <summary>
        /// Used to hold the configuration file as an XML document.
        /// </summary>
        private readonly XPathDocument _configFile;

        /// <summary>
        /// Used to retrive registry values.
        /// </summary>
        private readonly IConfigValueRetriever _registryAccess;

        /// <summary>
        /// Used to retrive WMI values.
        /// </summary>
        private readonly IConfigValueRetriever _wmiRetriver;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigFileMapper"/> class.
        /// </summary>
        /// <param name="configFile">The configuration file.</param>
        /// <param name="registryAccess">The registry retriever.</param>
        /// <param name="configRetriever">The configuation retriever.</param>
        public ConfigFileMapper(XPathDocument configFile, IConfigValueRetriever registryAccess, IConfigValueRetriever configRetriever)
        {
            this._configFile = configFile;
            this._registryAccess = registryAccess;
            this._wmiRetriver = configRetriever;
            // Keys are either plain names or "Class.Property" names; the storage controller keys
            // come from the StorageControllerTypeEnum names, because
            // ProcessStorageControllerConfig parses the key back into that enum. Dictionary.Add
            // throws on a repeated key, so each key can be registered only once.
            this._classXPathMapping.Add("Name", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/properties/name"));
            this._classXPathMapping.Add("MachineNotes", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/properties/notes"));
            // The leading "//" searches the whole document, so the first num_lock element with a
            // bool type attribute is used wherever it sits. The single-value getters use only the
            // first match of any expression.
            this._classXPathMapping.Add("BiosSetting.NumLockOnBoot", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "//num_lock[@type='bool']"));
            // Selects every child of the boot element. The multi-value getters return them in
            // document order, and GetSortedValues returns them ordered by element name.
            this._classXPathMapping.Add("BiosSetting.BootOrder", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "//boot/*"));
            this._classXPathMapping.Add("MemorySetting.Memory", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/settings/memory/bank/size[@type='integer']"));
            this._classXPathMapping.Add("ProcessorSetting.LimiteProcessorFunctionality", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/settings/processors/limit_cpuid[@type='bool']"));
            this._classXPathMapping.Add("ProcessorSetting.NumOfProcessors", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/settings/processors/count[@type='integer']"));
            this._classXPathMapping.Add("ProcessorSetting.RelativeWeight", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/settings/processors/weight[@type='integer']"));
            this._classXPathMapping.Add("ProcessorSetting.VirtualMachineLimitPercent", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/settings/processors/limit[@type='integer']"));
            this._classXPathMapping.Add("ProcessorSetting.VirtualMachineReservePercent", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/settings/processors/reservation[@type='integer']"));
            // Selects the controller* children of any top-level element whose ElementName is the
            // string 'SCSI Controller', so each match is one controller node, not its parent.
            this._classXPathMapping.Add(StorageControllerTypeEnum.SCSI.ToString(), new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/*/*[starts-with(name(),'controller') and (../ElementName[@type='string' and . = 'SCSI Controller'])]"));
            // Unlike the SCSI key, this selects the top-level SCSI element itself, and only when
            // none of its children has a child whose name starts with 'drive'.
            this._classXPathMapping.Add(StorageControllerTypeEnum.SCSI_NoDrive.ToString(), new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/*[ElementName/@type='string' and ElementName = 'SCSI Controller' and not (*/*[starts-with(name(), 'drive')])]"));
            // The IDE and VFD expressions both take controller* nodes outside SCSI parents. They
            // are split by whether the controller has a drive* child whose type is 'VFD', so each
            // such controller matches exactly one of the two.
            this._classXPathMapping.Add(StorageControllerTypeEnum.IDE.ToString(), new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/*/*[starts-with(name(),'controller') and not (../ElementName[@type='string' and . = 'SCSI Controller']) and not (./*[starts-with(name(), 'drive') and type = 'VFD'])]"));
            this._classXPathMapping.Add(StorageControllerTypeEnum.VFD.ToString(), new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/*/*[starts-with(name(),'controller') and not (../ElementName[@type='string' and . = 'SCSI Controller']) and (./*[starts-with(name(), 'drive') and type = 'VFD'])]"));
            // Synthetic adapters are top-level elements with FriendlyName 'Network Adapter'.
            // Legacy adapters on the next line are nested ethernet_card* elements, so the same
            // document yields two separate lists.
            this._classXPathMapping.Add("NetworkAdapters", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/*[./FriendlyName = 'Network Adapter']"));
            this._classXPathMapping.Add("LegacyNetworkAdapters", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/*/*[starts-with(name(), 'ethernet_card') and ./friendly_name = 'Legacy Network Adapter' ]"));
            this._classXPathMapping.Add("SerialPorts", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/*/*[starts-with(name(), 'port')]"));
            this._classXPathMapping.Add("IntegrationServices", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/manifest/*[starts-with(name(), 'vdev')]"));
            this._classXPathMapping.Add("AutoStartAction", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/global_settings/power/host_startup/action[@type='integer']"));
            // AutoStartDelay is registered only when the host is not newer than Server 2008 R2. On
            // newer hosts any lookup of that key throws KeyNotFoundException from the dictionary
            // indexer.
            if (!WindowsInfo.Instance.IsServerPost2008R2)
            {
                this._classXPathMapping.Add("AutoStartDelay", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/global_settings/power/host_startup/delay[@type='integer']"));
            }
            this._classXPathMapping.Add("AutoStopAction", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/global_settings/power/host_shutdown"));
            this._classXPathMapping.Add("SnapShotCount", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/global_settings/snapshots/list/size[@type='integer']"));
            this._classXPathMapping.Add("Snapshots", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/global_settings/snapshots/list/*[starts-with(name(), 'node')]"));
            this._classXPathMapping.Add("GuidId", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/properties/global_id[@type='string']"));
            this._classXPathMapping.Add("ParentGUID", new DataSourceDefinition(DataSourceEnum.ConfigurationFile, "/configuration/properties/parent_instance_id[@type='string']"));
            // For the two WMI entries the parameter is the name of the WMI property to read, not
            // an XPath. Only the three-argument GetValue handles them, and every other getter
            // throws NotImplementedException for them.
            this._classXPathMapping.Add("SnapshotRootLocation", new DataSourceDefinition(DataSourceEnum.WMI, "SnapshotDataRoot"));
            this._classXPathMapping.Add("LegacyNetworkCardMacAddress", new DataSourceDefinition(DataSourceEnum.WMI, "Connection"));
        }

        /// <summary>
        /// Used to get a String value from a defined coniguration property.
        /// </summary>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The String value if found; otherwise default value.</returns>
        public String GetValue(string configPropertyName, string defaultValue)
        {
            DiagnosticHelperUtility.WriteTraceLine("Populating:" + configPropertyName + " with default STRING.");
            // The indexer throws KeyNotFoundException for a key that the constructor did not
            // register.
            DataSourceEnum dataSource = this._classXPathMapping[configPropertyName].DataSource;
            switch (dataSource)
            {
                case DataSourceEnum.ConfigurationFile:
                    XPathNavigator configurationFile = this._configFile.CreateNavigator();
                    String xPath = this._classXPathMapping[configPropertyName].DataSourceParameter;
                    XPathNavigator nameNode = configurationFile.SelectSingleNode(xPath);
                    String returnValue;
                    // The default is used only when no node matches. A matching element with no
                    // text yields an empty string, not the default.
                    returnValue = nameNode != null ? (nameNode.Value ?? defaultValue) : defaultValue;

                    DiagnosticHelperUtility.WriteTraceLine(string.Format("Value:{0} is:{1}", configPropertyName, returnValue));
                    return returnValue;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Value from pulled from defined location.</returns>
        public T GetValue<T>(string configPropertyName, T defaultValue)
        {
            DiagnosticHelperUtility.WriteTraceLine("Populating:" + configPropertyName + " with default.");
            // The default covers only a missing node. When a node exists but its text cannot be
            // converted, ExtractConfigurationValue throws and the default is not used.
            DataSourceEnum dataSource = this._classXPathMapping[configPropertyName].DataSource;
            switch (dataSource)
            {
                case DataSourceEnum.ConfigurationFile:
                    XPathNavigator configurationFile = this._configFile.CreateNavigator();
                    String xPath = this._classXPathMapping[configPropertyName].DataSourceParameter;
                    XPathNavigator nameNode = configurationFile.SelectSingleNode(xPath);
                    // The default value itself is returned as passed, without being converted,
                    // when the XPath selects nothing.
                    T returnValue = nameNode != null ? this.ExtractConfigurationValue<T>(configPropertyName, nameNode, xPath) : defaultValue;
                    DiagnosticHelperUtility.WriteTraceLine(string.Format("Value:{0} is:{1}", configPropertyName, returnValue));
                    return returnValue;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <returns>Value from pulled from defined location.</returns>
        public T GetValue<T>(string configPropertyName)
        {
            DiagnosticHelperUtility.WriteTraceLine("Populating: " + configPropertyName + " without default.");
            T returnValue;
            // Without a default, a missing node is an error, so callers should use this overload
            // only for elements that every configuration contains.
            DataSourceEnum dataSource = this._classXPathMapping[configPropertyName].DataSource;
            switch (dataSource)
            {
                case DataSourceEnum.ConfigurationFile:
                    XPathNavigator configurationFile = this._configFile.CreateNavigator();
                    String xPath = this._classXPathMapping[configPropertyName].DataSourceParameter;
                    XPathNavigator nameNode = configurationFile.SelectSingleNode(xPath);
                    if (nameNode != null)
                    {
                        returnValue = this.ExtractConfigurationValue<T>(configPropertyName, nameNode, xPath);
                    }
                    else
                    {
                        throw new ApplicationException(string.Format("Can't find the XPath element:{0} to populate property: {1}", xPath, configPropertyName));
                    }

                    break;

                default:
                    throw new NotImplementedException();
            }

            DiagnosticHelperUtility.WriteTraceLine("Value:" + configPropertyName + " is:" + returnValue);
            return returnValue;
        }

        /// <summary>
        /// Extracts the configuration value.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <param name="nameNode">The name node.</param>
        /// <param name="xPath">The x path.</param>
        /// <returns>Value from configuration file.</returns>
        private T ExtractConfigurationValue<T>(string configPropertyName, XPathItem nameNode, string xPath)
        {
            // The branch is chosen by the type's full name, e.g. "System.Boolean". A nullable or
            // other type not named in the cases falls through to the generic ValueAs conversion.
            String valueType = typeof(T).ToString();
            switch (valueType)
            {
                case "System.String":
                    // XPathItem.ValueAs returns the node text for a string target.
                    return (T)nameNode.ValueAs(typeof(T));

                case "WelmeVio.HyperVDocumentor.Business.StartActionEnum":
                    int startActionValue;
                    // The text must be an integer, e.g. "1" becomes (StartActionEnum)1. The enum
                    // cast does not check that the number is a defined member, so "7" also gives a
                    // value.
                    if (int.TryParse(nameNode.Value.ToLower(), out startActionValue))
                    {
                        // The value already has type T here, so Convert.ChangeType hands it back
                        // unchanged and only boxes it for the cast to T.
                        return (T)Convert.ChangeType((StartActionEnum)startActionValue, typeof(T));
                    }

                    break;

                case "WelmeVio.HyperVDocumentor.Business.StopActionEnum":
                    int stopActionValue;
                    if (int.TryParse(nameNode.Value.ToLower(), out stopActionValue))
                    {
                        return (T)Convert.ChangeType((StopActionEnum)stopActionValue, typeof(T));
                    }

                    break;
                case "System.Boolean":
                    bool returnBoolValue;
                    // bool.TryParse accepts only "true" or "false", ignoring case. Text such as
                    // "1" fails and leads to the exception at the end of the method.
                    if (bool.TryParse(nameNode.Value.ToLower(), out returnBoolValue))
                    {
                        return (T)Convert.ChangeType(returnBoolValue, typeof(T));
                    }

                    break;

                default:
                    // Schema conversion of the node text, e.g. "2048" for an int T gives 2048.
                    // Text that does not fit T makes ValueAs throw.
                    return (T)nameNode.ValueAs(typeof(T));
            }

            // Only the enum and bool cases reach this point, and only when their parse failed. The
            // enum cases get the integer message and the bool case gets the boolean message.
            if (valueType == "WelmeVio.HyperVDocumentor.Business.StartActionEnum" || valueType == "WelmeVio.HyperVDocumentor.Business.StopActionEnum")
            {
                throw new ApplicationException(string.Format("XPath element:{0} isn't a integer property as expected for property: {1}", xPath, configPropertyName));
            }
            
            throw new ApplicationException(string.Format("XPath element:{0} isn't a boolean property as expected for property: {1}", xPath, configPropertyName));
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>List of values from configuration file.</returns>
        public List<T> GetValues<T>(string configPropertyName, List<T> defaultValue)
        {
            DiagnosticHelperUtility.WriteTraceLine("Populating:" + configPropertyName + " with multiple values and default value.");
            DataSourceEnum dataSource = this._classXPathMapping[configPropertyName].DataSource;
            switch (dataSource)
            {
                case DataSourceEnum.ConfigurationFile:
                    XPathNavigator configurationFile = this._configFile.CreateNavigator();
                    String xPath = this._classXPathMapping[configPropertyName].DataSourceParameter;
                    XPathNodeIterator iterator = configurationFile.Select(xPath);
                    // Count is computed without moving the iterator, so the extractor still starts
                    // before the first node. An empty selection returns the caller's list object
                    // itself.
                    return iterator.Count == 0 ? defaultValue : this.ExtractConfigurationValues<T>(configPropertyName, iterator);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <returns>List of values extracted form source.</returns>
        public List<T> GetValues<T>(string configPropertyName)
        {
            DiagnosticHelperUtility.WriteTraceLine("Populating:" + configPropertyName + " with multiple values.");
            DataSourceEnum dataSource = this._classXPathMapping[configPropertyName].DataSource;
            switch (dataSource)
            {
                case DataSourceEnum.ConfigurationFile:
                    XPathNavigator configurationFile = this._configFile.CreateNavigator();
                    String xPath = this._classXPathMapping[configPropertyName].DataSourceParameter;
                    XPathNodeIterator iterator = configurationFile.Select(xPath);
                    // Unlike the overload with a default, an empty selection is an error here. A
                    // non-empty selection can still yield an empty list when every node is skipped
                    // by the extractor.
                    if (iterator.Count == 0)
                    {
                        throw new ApplicationException(string.Format("Can't find the XPath element:{0} to populate property: {1}", xPath, configPropertyName));
                    }
                    return this.ExtractConfigurationValues<T>(configPropertyName, iterator);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Extracts the configuration values.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <param name="iterator">The iterator.</param>
        /// <returns>List of values extracted form source.</returns>
        private List<T> ExtractConfigurationValues<T>(string configPropertyName, XPathNodeIterator iterator)
        {
            // Walks the selected nodes in document order and builds one element per node, picking
            // a builder by the full name of T. The network and integration service branches may
            // add nothing for a node, so the list can be shorter than the selection.
            List<T> valuesList = new List<T>();
            while (iterator.MoveNext())
            {
                String valueType = typeof(T).ToString();
                switch (valueType)
                {
                    case "System.String":
                        valuesList.Add((T)iterator.Current.ValueAs(typeof(T)));
                        break;

                    case "WelmeVio.HyperVDocumentor.Business.StorageControllerDef":
                        valuesList.Add(ProcessStorageControllerConfig<T>(configPropertyName, iterator.Current));
                        break;

                    case "WelmeVio.HyperVDocumentor.Business.NetworkAdapterDef":
                        // The property key decides the builder, because both adapter kinds share
                        // NetworkAdapterDef. With any other key the node is dropped silently.
                        if (configPropertyName == "NetworkAdapters")
                        {
                            valuesList.Add(ProcessNetworkControllerConfig<T>(iterator.Current));
                        }
                        else if(configPropertyName == "LegacyNetworkAdapters")
                        {
                            valuesList.Add(ProcessLegacyNetworkControllerConfig<T>( iterator.Current));

                        }
                        break;

                    case "WelmeVio.HyperVDocumentor.Business.SerialPortDef":
                        valuesList.Add(ProcessSerialPortConfig<T>(iterator.Current));
                        break;

                    case "WelmeVio.HyperVDocumentor.Business.IntegrationServicesDef":
                        var integrationServices = ProcessIntegrationServices<T>(iterator.Current);

                        // Unknown integration components come back as null and are left out of the
                        // list.
                        if (integrationServices != null)
                        {
                            valuesList.Add(integrationServices);
                        }
                        break;
                    case "WelmeVio.HyperVDocumentor.Business.SnapshotDef":
                        valuesList.Add(ProcessSnapshot<T>(iterator.Current));
                        break;
                    default:
                        // Any type without its own builder is converted from the node text as in
                        // ExtractConfigurationValue, e.g. to int or string.
                        valuesList.Add((T)iterator.Current.ValueAs(typeof(T)));
                        break;
                }
            }

            return valuesList;
        }

        /// <summary>
        /// Process the snapshot configuration.
        /// </summary>
        /// <typeparam name="T">The object type of the snapshot.</typeparam>
        /// <param name="current">The current.</param>
        /// <returns>Snapshot configuration object.</returns>
        private static T ProcessSnapshot<T>(XPathNavigator current)
        {
            // Builds a snapshot stub from one node* element: its id comes from the guid child and
            // its number comes from the element name.
            DiagnosticHelperUtility.WriteTraceLine("Start to create snapshot stub:");
            SnapshotDef snapshotDef = new SnapshotDef();
            // A node without a string guid child makes SelectSingleNode return null, and reading
            // Value then throws NullReferenceException.
            snapshotDef.SnapshotId = current.SelectSingleNode("guid[@type='string']").Value;
            Regex regQ = new Regex("[0-9]+");
            // The first run of digits in the element name is taken, e.g. "node12" gives "12".
            Match numberMatch = regQ.Match(current.Name);
            if(numberMatch.Success)
            {
                // Convert.ToInt16 throws OverflowException for a number above 32767.
                snapshotDef.SnapshotNodeNumber = Convert.ToInt16(numberMatch.Value);
            }
            else
            {
                throw new ApplicationException("Unable to extrace snapshot node number from configuration node.");
            }
            return (T)Convert.ChangeType(snapshotDef, typeof(T));
        }

        /// <summary>
        /// Process the integration services.
        /// </summary>
        /// <typeparam name="T">The type of service integration.</typeparam>
        /// <param name="integrationNode">The integration node for current service integration.</param>
        /// <returns>The integration services configuration object.</returns>
        private static T ProcessIntegrationServices<T>(XPathNavigator integrationNode)
        {
            // The component name picks a display description. Only the five names below are
            // recognized, and exact case and spelling are required.
            string serviceName = integrationNode.SelectSingleNode("name[@type='string']").Value;

            string serviceDescription = string.Empty;
            switch (serviceName)
            {
                case "Microsoft Heartbeat Component":
                    serviceDescription = "Heartbeat";
                    break;
                case "Microsoft Shutdown Component":
                    serviceDescription = "Operating System shutdown";
                    break;
                case "Microsoft Time Synchronization Component":
                    serviceDescription = "Time synchronization";
                    break;
                case "Microsoft Key-Value Pair Exchange Component":
                    serviceDescription = "Data Exchange";
                    break;
                case "Microsoft VSS Component":
                    serviceDescription = "Backup (volume snapshot)";
                    break;
            }

            // An unrecognized component gets no object. The caller tests the result for null and
            // skips it.
            if (serviceDescription == string.Empty)
            {
                return (T)Convert.ChangeType(null, typeof(T));
            }

            IntegrationServicesDef integrationServicesDef = new IntegrationServicesDef();
            integrationServicesDef.ServiceDescription = serviceDescription;
            // XPathNodeIterator.Current should not be moved while iterating, so the lookup uses a
            // clone to keep the caller's iteration position intact.
            XPathNavigator computer = integrationNode.Clone();
            computer.MoveToRoot();

            // The instance text is wrapped in underscores to form the element name, e.g. instance
            // "abc" gives "_abc_" and the path "/configuration/_abc_/EnabledState...".
            string nodeSlug = string.Format("_{0}_", integrationNode.SelectSingleNode("instance[@type='string']").Value);

            // The service counts as offered unless the EnabledState element exists with the
            // integer value 3. A missing element or any other value also counts as offered.
            if (computer.SelectSingleNode("/configuration/" + nodeSlug + "/EnabledState[@type='integer' and . = '3']") == null)
            {
                integrationServicesDef.ServiceOffered = true;
            }
            else 
            {
                integrationServicesDef.ServiceOffered = false;
            }

            return (T)Convert.ChangeType(integrationServicesDef, typeof(T));
        }

        /// <summary>
        /// Process the serial port configuration.
        /// </summary>
        /// <typeparam name="T">The type of the serial port.</typeparam>
        /// <param name="current">The current node being processed.</param>
        /// <returns>The created serial prot configuration object.</returns>
        private static T ProcessSerialPortConfig<T>(XPathNavigator current)
        {
            // Builds one serial port from a port* element. The port number comes from the first
            // digits of the name, e.g. "port2" gives 2; without digits PortNumber keeps its
            // initial value.
            Regex regQ = new Regex("[0-9]+");
            SerialPortDef serialPortDef = new SerialPortDef();
            string connection = current.SelectSingleNode("connection").Value;
            Match numberMatch = regQ.Match(current.Name);
            if (numberMatch.Success)
            {
                serialPortDef.PortNumber = Convert.ToInt32(numberMatch.Value);
            }

            // A blank or whitespace-only connection means nothing is attached, and the remote
            // computer and pipe name are left unset.
            if (connection.Trim().Length == 0)
            {
                serialPortDef.HasAttachment = false;
            }
            else
            {
                serialPortDef.HasAttachment = true;
                // For a pipe path such as @"\\server\pipe\name", splitting on backslashes gives
                // "", "", "server", "pipe", "name", so index 2 is the computer and index 4 is the
                // pipe name. A path with fewer than five parts throws IndexOutOfRangeException.
                string[] connectionElements = connection.Split('\\');
                serialPortDef.RemoteComputer = connectionElements[2];
                serialPortDef.PipeName = connectionElements[4];
            }

            return (T)Convert.ChangeType(serialPortDef, typeof(T));
        }

        /// <summary>
        /// Builds a legacy adapter definition. It is an instance method because it uses the WMI
        /// overload of GetValue and the registry retriever, unlike the static builders.
        /// </summary>
        private T ProcessLegacyNetworkControllerConfig<T>(XPathNavigator currentNode)
        {
            NetworkAdapterDef nwAdapterDef = new NetworkAdapterDef();
            nwAdapterDef.IsLegacy = true;
            // The legacy adapter's virtual port name is matched against the "Connection" property
            // of Msvm_EmulatedEthernetPortSettingData, and its "Address" is taken. On any
            // exception the result is an empty string, and then no MAC address is set.
            string macAddress = GetValue("LegacyNetworkCardMacAddress", "", currentNode.SelectSingleNode("virtual_port_name[@type='string']").Value);
            // The raw address is grouped in pairs with dashes, e.g. "AABBCCDDEEFF" becomes
            // "AA-BB-CC-DD-EE-FF". A dash follows every even position except the last character.
            if (macAddress != "")
            {
                StringBuilder builder = new StringBuilder();

                short fooCounter = 1;

                foreach (char foo in macAddress)
                {
                    builder.Append(foo);
                    if (fooCounter % 2 == 0 && fooCounter != macAddress.Length)
                    {
                        builder.Append("-");
                    }

                    fooCounter++;
                }
                nwAdapterDef.MacAddress = builder.ToString();
            }
            // Convert.ToBoolean accepts only "true" or "false" text; anything else throws
            // FormatException, and a missing element throws NullReferenceException.
            nwAdapterDef.MacAddressIsStatic = System.Convert.ToBoolean(currentNode.SelectSingleNode("mac_address_is_static[@type='bool']").Value.ToLower(CultureInfo.CurrentCulture));

            string switchName = currentNode.SelectSingleNode("virtual_switch_name[@type='string']").Value;
            string portName = currentNode.SelectSingleNode("virtual_port_name[@type='string']").Value;
            // The adapter counts as connected only when both the switch name and the port name
            // hold non-blank text.
            nwAdapterDef.IsConnected = switchName.Trim().Length > 0 && portName.Trim().Length > 0;
            if (nwAdapterDef.IsConnected)
            {
                // The switch's FriendlyName value under its registry key becomes the network
                // description, and the port's subkey holds AccessVlanId.
                nwAdapterDef.NetworkDescription = _registryAccess.GetValue(String.Format(@"SYSTEM\CurrentControlSet\Services\VMSMP\Parameters\SwitchList\{0}", switchName), "FriendlyName");
                int portNumber = 0;
                string portNumberStr = _registryAccess.GetValue(String.Format(@"SYSTEM\CurrentControlSet\Services\VMSMP\Parameters\SwitchList\{0}\{1}", switchName, portName), "AccessVlanId");
                // A missing, non-numeric or zero AccessVlanId all mean no VLAN, e.g. "0" gives
                // VLanId 0 and VLanEnabled false, while "12" gives 12 and true.
                if (!string.IsNullOrWhiteSpace(portNumberStr) && int.TryParse(portNumberStr, out portNumber) && portNumber != 0)
                {
                    nwAdapterDef.VLanId = portNumber;
                    nwAdapterDef.VLanEnabled = true;
                }
                else
                {
                    nwAdapterDef.VLanId = 0;
                    nwAdapterDef.VLanEnabled = false;
                }


            }
            else
            {
                // A disconnected adapter gets an empty description and no VLAN, so no registry
                // read is made.
                nwAdapterDef.NetworkDescription = "";
                nwAdapterDef.VLanId = 0;
                nwAdapterDef.VLanEnabled = false;
            }
            return (T)Convert.ChangeType(nwAdapterDef, typeof(T));
        }


        /// <summary>
        /// Process the network controller configuration.
        /// </summary>
        /// <typeparam name="T">Type of the network configuration being processed.</typeparam>
        /// <param name="currentNode">The current node being processed.</param>
        /// <returns>The extracted network configuration.</returns>
        private T ProcessNetworkControllerConfig<T>(XPathNavigator currentNode)
        {
            NetworkAdapterDef nwAdapterDef = new NetworkAdapterDef();
            nwAdapterDef.IsLegacy = false;
            // Here the connected flag comes straight from the XML IsConnected element, not from
            // the switch and port names as in the legacy builder.
            nwAdapterDef.IsConnected = System.Convert.ToBoolean(currentNode.SelectSingleNode("IsConnected[@type='bool']").Value.ToLower(CultureInfo.CurrentCulture));            
            // The address is kept exactly as stored in the XML, without the dash grouping that the
            // legacy builder adds.
            nwAdapterDef.MacAddress = currentNode.SelectSingleNode("MacAddress[@type='string']").Value;
            nwAdapterDef.MacAddressIsStatic = System.Convert.ToBoolean(currentNode.SelectSingleNode("MacAddressIsStatic[@type='bool']").Value.ToLower(CultureInfo.CurrentCulture));

            // Both names are read before the connection check, so a missing SwitchName or PortName
            // element throws even for a disconnected adapter.
            string switchName = currentNode.SelectSingleNode("SwitchName[@type='string']").Value;
            string portName = currentNode.SelectSingleNode("PortName[@type='string']").Value;
            if (nwAdapterDef.IsConnected)
            {
                // The registry lookups and VLAN rules are the same as in the legacy builder: a
                // missing, non-numeric or zero AccessVlanId leaves the VLAN disabled.
                nwAdapterDef.NetworkDescription = _registryAccess.GetValue(String.Format(@"SYSTEM\CurrentControlSet\Services\VMSMP\Parameters\SwitchList\{0}", switchName), "FriendlyName");
                int portNumber = 0;
                string portNumberStr = _registryAccess.GetValue(String.Format(@"SYSTEM\CurrentControlSet\Services\VMSMP\Parameters\SwitchList\{0}\{1}", switchName, portName), "AccessVlanId");
                if (!string.IsNullOrWhiteSpace(portNumberStr) && int.TryParse(portNumberStr, out portNumber) && portNumber != 0)
                {
                    nwAdapterDef.VLanId = portNumber;
                    nwAdapterDef.VLanEnabled = true;
                }
                else
                {
                    nwAdapterDef.VLanId = 0;
                    nwAdapterDef.VLanEnabled = false;
                }


            }
            else
            {
                nwAdapterDef.NetworkDescription = "";
                nwAdapterDef.VLanId = 0;
                nwAdapterDef.VLanEnabled = false;
            }
            return (T)Convert.ChangeType(nwAdapterDef, typeof(T));
        }

        /// <summary>
        /// Process the storage contoller configuration.
        /// </summary>
        /// <typeparam name="T">Type of the controller being processed.</typeparam>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <param name="currentNode">The current node being processed.</param>
        /// <returns>The extracted storage controller configuration.</returns>
        private static T ProcessStorageControllerConfig<T>(string configPropertyName, XPathNavigator currentNode)
        {
            // Builds one controller with its attached drives. The first digit run of an element
            // name supplies the controller and channel numbers.
            Regex regQ = new Regex("[0-9]+");
            StorageControllerDef storageControllerDef = new StorageControllerDef();
            // The controller type is parsed from the property key, so this builder works only with
            // keys named after StorageControllerTypeEnum members; any other key makes Enum.Parse
            // throw ArgumentException.
            storageControllerDef.Type = (StorageControllerTypeEnum)Enum.Parse(typeof(StorageControllerTypeEnum), configPropertyName);

            // Only IDE controllers get a number, e.g. "controller1" gives 1. Other types keep the
            // initial ControllerNumber.
            if (storageControllerDef.Type == StorageControllerTypeEnum.IDE)
            {
                Match numberMatch = regQ.Match(currentNode.Name);
                if (numberMatch.Success)
                {
                    storageControllerDef.ControllerNumber = Convert.ToInt32(numberMatch.Value);
                }
            }

            // Drive slots whose type child is 'NONE' are skipped, so empty slots add no
            // definitions.
            XPathNodeIterator storageDriveIterator = currentNode.Select("*[starts-with(name(),'drive') and ./type != 'NONE']");
            if (storageDriveIterator.Count > 0)
            {
                // The WMI searchers are created only when at least one drive exists. Each Get call
                // below runs its query again for every drive.
                var hardDisks = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                var cdDrives = new ManagementObjectSearcher("SELECT * FROM Win32_CDROMDrive");

                while (storageDriveIterator.MoveNext())
                {
                    StorageDefiniton storageDefinition = new StorageDefiniton();
                    XPathNavigator type = storageDriveIterator.Current.SelectSingleNode("type[@type='string']");
                    XPathNavigator file = storageDriveIterator.Current.SelectSingleNode("pathname[@type='string']");
                    if (type == null || file == null)
                    {
                        throw new ArgumentException(string.Format("Unable to find drive definitions for controller {0} drive {1}", storageControllerDef.Type, storageDriveIterator.Current.Name));
                    }
                    // Enum.Parse is case-sensitive here, so a type text that is not exactly a
                    // DriveTypeEnum name throws ArgumentException.
                    storageDefinition.DriveType = (DriveTypeEnum)Enum.Parse(typeof(DriveTypeEnum), type.Value);
                    // The stored path is HTML-decoded, e.g. "&amp;" becomes "&", before it is
                    // compared with WMI device ids below.
                    storageDefinition.HardDriveLocation = HttpUtility.HtmlDecode(file.Value);
                    // The label stays empty unless a physical disk or CD drive matches below.
                    storageDefinition.HardDriveDisplayLabel = "";

                    if (storageDefinition.DriveType == DriveTypeEnum.VHD)
                    {
                        // For a VHD entry the stored path is compared with each physical disk's
                        // PNPDeviceID. On a match the label uses the first digits of DeviceID,
                        // e.g. @"\\.\PHYSICALDRIVE1" gives "Disk 1".
                        foreach (ManagementObject drive in hardDisks.Get())
                        {
                            if (drive["PNPDeviceID"].ToString() == storageDefinition.HardDriveLocation)
                            {
                                var match = regQ.Match(drive["DeviceID"].ToString());
                                if (!match.Success)
                                    break;
                                storageDefinition.HardDriveDisplayLabel = string.Format("Disk {0}", match.Value);
                                break;
                            }
                        }
                    }
                    else if (storageDefinition.DriveType == DriveTypeEnum.ISO)
                    {
                        // For an ISO entry a matching CD drive's Id is placed in the label text;
                        // without a match the label stays empty.
                        foreach (ManagementObject drive in cdDrives.Get())
                        {
                            if (drive["PNPDeviceID"].ToString() == storageDefinition.HardDriveLocation)
                            {
                                storageDefinition.HardDriveDisplayLabel = string.Format("Drive '{0}:'", drive["Id"]);
                                break;
                            }
                        }
                    }


                    // The channel comes from the drive element's name, e.g. "drive0" gives 0. A
                    // name without digits stops the whole controller with an exception.
                    Match numberMatch = regQ.Match(storageDriveIterator.Current.Name);
                    if (!numberMatch.Success)
                    {
                        throw new ApplicationException("Unable to extract drave channel number from it's name:" + storageDriveIterator.Current.Name);
                    }

                    storageDefinition.ChannelLocation = Convert.ToInt32(numberMatch.Value);

                    storageControllerDef.Definitions.Add(storageDefinition);
                }
            }

            return (T)Convert.ChangeType(storageControllerDef, typeof(T));
        }

        /// <summary>
        /// Gets sorted values from configuration file.
        /// </summary>
        /// <typeparam name="T">Type of values to return.</typeparam>
        /// <param name="configPropertyName">Name of the config property.</param>
        /// <returns>Sorted list of object(s) of type <typeparamref name="T"/> .</returns>
        /// <exception cref="System.NotImplementedException">If source for value isn't configuration file.</exception>
        public List<T> GetSortedValues<T>(string configPropertyName)
        {
            // Unlike the other list getters, this one orders the results by element name and
            // converts each node only through ValueAs, without the object builders.
            DataSourceEnum dataSource = this._classXPathMapping[configPropertyName].DataSource;
            switch (dataSource)
            {
                case DataSourceEnum.ConfigurationFile:
                    XPathNavigator configurationFile = this._configFile.CreateNavigator();
                    String xPath = this._classXPathMapping[configPropertyName].DataSourceParameter;
                    XPathNodeIterator iterator = configurationFile.Select(xPath);
                    if (iterator.Count == 0)
                    {
                        throw new ApplicationException(string.Format("Can't find the XPath element:{0} to populate property: {1}", xPath, configPropertyName));
                    }

                    // The keys are compared case-insensitively as text under the invariant
                    // culture, not as numbers, e.g. "device10" sorts before "device2".
                    SortedDictionary<String, T> tempDictionary = new SortedDictionary<string, T>(StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, true));
                    List<T> returnList = new List<T>();

                    while (iterator.MoveNext())
                    {
                        // Two nodes whose names differ only in case, or not at all, make
                        // SortedDictionary.Add throw ArgumentException.
                        tempDictionary.Add(iterator.Current.Name, (T)iterator.Current.ValueAs(typeof(T)));
                    }

                    // The values of a SortedDictionary are enumerated in key order, so the list
                    // follows the name order.
                    foreach(T value in tempDictionary.Values)
                    {
                        returnList.Add(value);
                    }

                    return returnList;
                default:
                    throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Gets a value.
        /// </summary>
        /// <param name="configPropertyName">Property name.</param>
        /// <param name="defaultValue">Default value to use if source of data is no available.</param>
        /// <param name="parameter">Extra parameter for the data source.</param>
        /// <returns>Data value.</returns>
        /// <exception cref="System.NotImplementedException">Occures when getting value from source othere than WMI.</exception>
        public string GetValue(string configPropertyName, string defaultValue, string parameter)
        {
            DiagnosticHelperUtility.WriteTraceLine("Populating:" + configPropertyName + " with value.");
            DataSourceEnum dataSource = this._classXPathMapping[configPropertyName].DataSource;
            // Only WMI-mapped keys are served here; a key mapped to the configuration file falls
            // through to NotImplementedException.
            if (dataSource == DataSourceEnum.WMI)
            {
                string query = string.Empty;
                // Backslashes and double quotes are escaped so that the parameter stays inside the
                // quoted LIKE pattern of a WQL query. A null parameter becomes an empty pattern,
                // which matches every instance.
                string escapedParameter = (parameter ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
                // Each WMI key builds its own WQL query; the parameter is matched anywhere inside
                // the target property through the "%...%" LIKE pattern.
                switch (configPropertyName)
                {
                    case "SnapshotRootLocation":
                        var dataRootClass = "Msvm_VirtualSystemGlobalSettingData";
                        // Newer hosts keep the snapshot data root on a different WMI class, so the
                        // class name is switched before the query is built.
                        if (WindowsInfo.Instance.IsServerPost2008R2)
                        {
                            dataRootClass = "Msvm_VirtualSystemSettingData";
                        }

                        // E.g. parameter "abc" gives: SELECT * FROM
                        // Msvm_VirtualSystemGlobalSettingData where InstanceID LIKE "%abc%".
                        query = string.Format("SELECT * FROM {0} where InstanceID LIKE \"%{1}%\"", dataRootClass, escapedParameter);
                        try
                        {
                            string value = this._wmiRetriver.GetValue(query, this._classXPathMapping[configPropertyName].DataSourceParameter);

                            // An empty or null root falls back to the caller's default value.
                            if (string.IsNullOrEmpty(value))
                            {
                                DiagnosticHelperUtility.WriteTraceLine("Directory value not available because SnapshotDataRoot value can't be extracted.");
                                return defaultValue;
                            }

                            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(value);
                            // A missing directory returns a message text in place of a path, so
                            // callers receive a non-empty string that is not a usable directory.
                            if (dir.Exists == false)
                            {
                                return string.Format("Directory Not Found: WMI snapshot root directory specified({0}) does not exist.", value);
                            }

                            // FullName gives the absolute form of the path reported by WMI.
                            System.IO.DirectoryInfo returnDirectory = new System.IO.DirectoryInfo(dir.FullName);

                            DiagnosticHelperUtility.WriteTraceLine("Snapshot directory found from WMI is:" + returnDirectory.FullName);

                            return returnDirectory.FullName;
                        }
                        catch (Exception exp)
                        {
                            // Any failure in the query or the directory check returns an empty
                            // string, not the default value.
                            DiagnosticHelperUtility.WriteTraceLine("Unable to retrive snapshot root location due to exception:" + exp.Message);
                            return "";
                        }
                    case "LegacyNetworkCardMacAddress":
                        // The port name passed by the legacy adapter builder is matched inside the
                        // Connection property of the emulated port settings.
                        query = string.Format("SELECT * FROM Msvm_EmulatedEthernetPortSettingData where Connection LIKE \"%{0}%\"", escapedParameter);
                        try
                        {
                            // A null result from the retriever falls back to the default; an
                            // exception returns an empty string, which the legacy builder treats
                            // as no address.
                            return this._wmiRetriver.GetValue(query, "Address") ?? defaultValue;
                        }
                        catch (Exception)
                        {
                            return "";
                        }
                    default:
                        // Reached only for a WMI-mapped key without its own case above; the query
                        // string is then still empty when passed to the retriever.
                        return this._wmiRetriver.GetValue(query, this._classXPathMapping[configPropertyName].DataSourceParameter);
                }
            }

            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Used to define a data source and its parameter.
    /// </summary>
    public sealed class DataSourceDefinition
    {
        /// <summary>
        /// Used to hold the value of the data source.
        /// </summary>
        private DataSourceEnum _dataSource;

        /// <summary>
        /// Used to hold the parameter for the data source.
        /// </summary>
        private string _dataSourceParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceDefinition"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="dataParameter">The data source parameter.</param>
        public DataSourceDefinition(DataSourceEnum dataSource, string dataParameter)
        {
            // Both values are stored as given, with no check; the instances created by
            // ConfigFileMapper are shared by every lookup of their key.
            this._dataSource = dataSource;
            this._dataSourceParameter = dataParameter;
        }

        /// <summary>
        /// Gets or sets the data source parameter.
        /// </summary>
        /// <value>The data source parameter.</value>
        public string DataSourceParameter
        {
            get
            {
                return this._dataSourceParameter;
            }

            set
            {
                // Changing this value on an instance held in the mapping table changes what every
                // later lookup of that key reads.
                this._dataSourceParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        public DataSourceEnum DataSource
        {
            get
            {
                return this._dataSource;
            }

            set
            {
                this._dataSource = value;
            }
        }
    }
}
