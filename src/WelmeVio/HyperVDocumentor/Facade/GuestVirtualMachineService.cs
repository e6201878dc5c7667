/*
 * Reads virtual machine and host security configuration XML through retrievers, turns each file
 * into a populated business object, and renders the results as one HTML report. GetGuestVmConfig
 * walks the VM config files and hands each to PopulateVirtualMachineProperties, which fills the VM
 * and then PopulateSnapshot, which loads every snapshot file and reorders the VM's snapshots into
 * a parent chain. GenerateHtmlReport builds a summary table and a snapshot tree, passes each VM's
 * SerializeXml output through an XSLT, and pastes all sections into a template by placeholder.
 * Labels come from static fields that the static constructor loads once, before the first use of
 * the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using WelmeVio.Globalization;
using WelmeVio.HyperVDocumentator.Utility;
using WelmeVio.HyperVDocumentor.Business;
using WelmeVio.HyperVDocumentor.Persistance;
using System.Xml.Xsl;
using System.Linq;

namespace WelmeVio.HyperVDocumentor.Facade
{
    /// <summary>
    /// Stateless static facade; its only shared state is the localized label fields below, which
    /// the report builders read.
    /// </summary>
    public static class GuestVirtualMachineService
    {
        #region [  Valuable Assets  ]

        /// <summary>
        /// Fields marked LocalizedSetting start with these English strings and are handed to
        /// LocalizedSettings.Load by the static constructor; the first three head the VM summary
        /// table columns.
        /// </summary>
        [LocalizedSetting]
        private static string lsVirtualMachineName = "Virtual Machine Name";
        [LocalizedSetting]
        private static string lsOperatingSystem = "Operating System";
        [LocalizedSetting]
        private static string lsSnapshots = "Snapshots";
        [LocalizedSetting]
        private static string lsLatestRunningConfiguration = "Latest running configuration";
        [LocalizedSetting]
        private static string lsSnapshotDirectoryDoesNotExistNoSnapshotInfoAvail = "Snapshot directory does not exist, no snapshot info available.";


        #endregion [  Valuable Assets  ]

        #region [  Constructor  ]
        
        /// <summary>
        /// Runs once before any static member is used, so every report method sees the loaded label
        /// values.
        /// </summary>
        static GuestVirtualMachineService()
        {
            LocalizedSettings.Load(typeof(GuestVirtualMachineService));
        }

        #endregion [  Constructor  ]
		
        #region [  Business Methods  ]

        #region [  Public  ]

        /// <summary>
        /// Gets a file-system VM config retriever for the path; each MoveNext makes one
        /// XPathDocument current, which is fully populated, snapshots included, before the next is
        /// read. If there are no files, an empty list is returned.
        /// </summary>
        public static List<GuestVmConfig> GetGuestVmConfig(string path)
        {
            try
            {
                List<GuestVmConfig> machineConfigurations = new List<GuestVmConfig>();
                // The using block disposes the retriever even when population throws partway
                // through the files.
                using (IConfigXmlRetriever retriever = ConfigRetrieverFactory.GetRetierver(ConfigRetrieverTypeEnum.VmConfigLocalFileSystem, path))
                {
                    while (retriever.MoveNext())
                    {
                        GuestVmConfig guestVmConfig = PopulateVirtualMachineProperties(retriever.GetCurrent());
                        machineConfigurations.Add(guestVmConfig);
                    }
                }
                return machineConfigurations;
            }
            catch(Exception exception)
            {
                // An exception with an inner exception is wrapped in an ApplicationException whose
                // message holds both messages and whose inner exception is the original. Any other
                // exception is thrown again unchanged.
                if (exception.InnerException != null)
                {
                    throw new ApplicationException(string.Format("Error:{0} occurred, Inner Exception:{1}", exception.Message, exception.InnerException.Message), exception);
                }
                else
                {
                    throw exception;
                }
            }
        }


		/// <summary>
		/// Gets List of HostSecurityFile.
		/// </summary>
		/// <param name="path">Path of Config Files.</param>
		/// <returns>List of HostSecurityFile</returns>
        public static List<HostSecurityFile> GetHostSecuritySetting(string path)
        {
            try
            {
                List<HostSecurityFile> SecurityConfigurations = new List<HostSecurityFile>();
				// One SID lookup retriever is created per call and shared by the mappers of all
				// security files.
				IConfigValueRetriever registryRetriever = ConfigValueRetrieverFactory.GetRetierver(ConfigValueRetrieverTypeEnum.SystemUserGroupNameSsidlookup);
				using (IConfigXmlRetriever retriever = ConfigRetrieverFactory.GetRetierver(ConfigRetrieverTypeEnum.HostSecurityConfigLocalFileSystem, path))
				{
					while (retriever.MoveNext())
					{
						// Each file gets its own mapper over the current document; SelfPopulate
						// must run after construction so the object reads its values through that
						// mapper.
						HostConfigMapper mapper = new HostConfigMapper(retriever.GetCurrent(), registryRetriever);
						var securityFile = new HostSecurityFile(mapper);
						securityFile.SelfPopulate();
						SecurityConfigurations.Add(securityFile);
					}
					// Returning inside the using block still disposes the retriever before the
					// list reaches the caller.
					return SecurityConfigurations;
				}
            }
            catch (Exception exception)
            {
                if (exception.InnerException != null)
                {
                    throw new ApplicationException(string.Format("Error:{0} occurred, Inner Exception:{1}", exception.Message, exception.InnerException.Message), exception);
                }
                else
                {
                    throw exception;
                }
            }
        }
        /// <summary>
        /// Builds a mapper over the XML plus fresh registry and WMI retrievers, fills the VM, then
        /// fills its snapshots. The result of PopulateSnapshot is not checked, so a VM with missing
        /// snapshot files is still returned, with its snapshots left in their original order.
        /// </summary>
        public static GuestVmConfig PopulateVirtualMachineProperties(XPathDocument currentXmlFile)
        {
            DiagnosticHelperUtility.WriteTraceLine("Start populating virtual machine properties from xml file.");
            IConfigValueRetriever registryRetriever = ConfigValueRetrieverFactory.GetRetierver(ConfigValueRetrieverTypeEnum.Registry);
            IConfigValueRetriever wmiRetrever = ConfigValueRetrieverFactory.GetRetierver(ConfigValueRetrieverTypeEnum.WMI);
            var configFileMapper = new ConfigFileMapper(currentXmlFile, registryRetriever, wmiRetrever);
            GuestVmConfig guestVM = new GuestVmConfig(configFileMapper);
            DiagnosticHelperUtility.WriteTraceLine("Start populating properties");
            // SelfPopulate runs first because PopulateSnapshot reads Snapshots,
            // SnapshotRootLocation and ParentGuid from the populated VM.
            guestVM.SelfPopulate();
            // The same retriever pair is reused for every snapshot mapper of this VM.
            PopulateSnapshot(guestVM, registryRetriever, wmiRetrever);
            return guestVM;
        }
        /// <summary>
        /// Populates the Selected VM Ssanpshot Details
        /// </summary>
        /// <param name="guestVM">Selected VM</param>
        /// <param name="registryRetriever">RegistryConfig</param>
        /// <param name="wmiRetrever">WmiConfig</param>
        /// <returns>True if the Population Succeeds else False</returns>
        public static bool PopulateSnapshot(GuestVmConfig guestVM, IConfigValueRetriever registryRetriever, IConfigValueRetriever wmiRetrever) 
        {
            // Variable To trace out missing serializable public config snapshot
            bool missingPath = false;

            //for each snapshot in guest VM, we need to add snapshot config.
            foreach (SnapshotDef snapshotDef in guestVM.Snapshots)
            {
                // Each snapshot stub is filled from its own XML file under the VM's snapshot root.
                DiagnosticHelperUtility.WriteTraceLine("Populate VM snapshot stub with values:" + snapshotDef.SnapshotId);

                // For example, root "C:\VM" and id "X1" give "C:\VM\Snapshots\X1.xml".
                string snapshotFilePath = String.Format(@"{0}\Snapshots\{1}.xml", 
                    guestVM.SnapshotRootLocation,
                    snapshotDef.SnapshotId);

                
                // If File is not found in the path, skip the snapshot
                if (!File.Exists(snapshotFilePath))
                {
                    DiagnosticHelperUtility.WriteTraceLine("Path to config not found:" + snapshotFilePath);
                    // The loop goes on, so the snapshots whose files do exist are still populated
                    // before the method reports false.
                    missingPath = true;
                    continue;
                }

                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                var configFileMapper = new ConfigFileMapper(new XPathDocument(new FileStream(snapshotFilePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite)),
                    registryRetriever,
                    wmiRetrever);

                // The mapper is set before SelfPopulate so the snapshot config reads from this
                // snapshot's file.
                snapshotDef.SnapshotConfig.ConfigMapper = configFileMapper;
                snapshotDef.SnapshotConfig.SelfPopulate();

                DiagnosticHelperUtility.WriteTraceLine("Complete populating VM snapshot stub with values:" + snapshotDef.SnapshotId);
            }
            if(missingPath)
            {
                // Returning here skips the reordering below, so Snapshots keeps the order the VM
                // population produced.
                return false;
            }

            // To Generate Proper summary , we need to sort snapshot according to snapshot dates
            DiagnosticHelperUtility.WriteTraceLine("Start sorting snapshot according to snapshot dates");

            List<SnapshotDef> snapshotDefs = new List<SnapshotDef>();

            // The chain starts at the snapshot matching the VM's ParentGuid and follows each
            // snapshot's ParentGuid until it is empty or the zero GUID. For example, with VM
            // parent C, C's parent B, B's parent A and A's parent the zero GUID, the list becomes
            // C, B, A.
            if(guestVM.Snapshots.Count > 0)
            {
                var snapshotConfig = guestVM.GetSnapshotConfig(guestVM.ParentGuid);

                if (snapshotConfig == null)
                {
                    // Raised when the VM lists snapshots but none matches its ParentGuid; the
                    // message reports SnapShotCount.
                    throw new ApplicationException(String.Format("Expected {0} snapshots but found 0",guestVM.SnapShotCount));
                }
                else
                {
                    snapshotDefs.Add(snapshotConfig);

                    while (snapshotConfig.SnapshotConfig.ParentGuid.Length > 0 && 
                        snapshotConfig.SnapshotConfig.ParentGuid != "00000000-0000-0000-0000-000000000000")
                    {
                        snapshotConfig = guestVM.GetSnapshotConfig(snapshotConfig.SnapshotConfig.ParentGuid);
                        snapshotDefs.Add(snapshotConfig);
                    };

                    // The chain is gathered into a separate list first, then copied into Snapshots
                    // in place; snapshots that are not on the chain are no longer in the list
                    // afterwards.
                    guestVM.Snapshots.Clear();

                    foreach (SnapshotDef snapshot in snapshotDefs)
                    {
                        guestVM.Snapshots.Add(snapshot);
                    }
                    
                }
            }

            DiagnosticHelperUtility.WriteTraceLine("Finish sorting snapshot according to snapshot dates");

            
            return true;
        }

        /// <summary>
        /// Builds the XML by hand under a GuestVmConfig root: the VM's own fields,
        /// SnapshotRootPath, and an optional Snapshots element. LoadXml parses the finished string,
        /// so any text that is not escaped and breaks the markup makes this throw.
        /// </summary>
        public static XmlDocument SerializeXml(GuestVmConfig guestVm)
        {
            var xmlDocument = new XmlDocument();
            DiagnosticHelperUtility.WriteTraceLine("Start to serialize guest VM:" + guestVm.Name);
            var serializable = new StringBuilder();

            serializable.Append("<GuestVmConfig>");
            serializable.Append(SerializeGuestVmConfig(guestVm));
            serializable.Append(String.Format("<SnapshotRootPath>{0}</SnapshotRootPath>", XmlSerializationHelperService.ReplaceIllegalCharacters(guestVm.SnapshotRootLocation)));
            
            // Snapshots are written only when the count is positive and the root location lacks
            // the marker that GenerateSnapshotHierarchyHtml also checks.
            if (guestVm.SnapShotCount > 0 && ! guestVm.SnapshotRootLocation.Contains("Directory Not Found:") )
            {
                serializable.Append("<Snapshots>");
                int intOrder = 0;
                DiagnosticHelperUtility.WriteTraceLine(String.Format("Snapshot serializing {0}", intOrder));

                // The chain is walked again through GetSnapshotConfig from the VM's ParentGuid,
                // independent of the current order of the Snapshots list.
                var snapShotConfig = guestVm.GetSnapshotConfig(guestVm.ParentGuid);

                if (snapShotConfig == null)
                {
                    throw new ApplicationException(String.Format("Expected {0} snapshots but found 0",guestVm.SnapShotCount));
                }
                else
                {
                    // Each snapshot gets an order number and the same element layout as the VM.
                    // With chain C, B, A the orders are 0 for C, 1 for B and 2 for A.
                    serializable.Append(String.Format("<Snapshot><order>{0}</order>{1}</Snapshot>", 
                        intOrder, SerializeGuestVmConfig(snapShotConfig.SnapshotConfig)));
                    
                    DiagnosticHelperUtility.WriteTraceLine(String.Format("Snapshot serializing complete {0}", intOrder));
                    
                    intOrder++;
                }

                if (snapShotConfig.SnapshotConfig.ParentGuid == null)
                {
                    DiagnosticHelperUtility.WriteTraceLine("Null Parent GUID found for VM:" + guestVm.GuidID);
                }
                

                // Same stop rule as the chain walk in PopulateSnapshot, so both produce the same
                // sequence for a given VM.
                while (snapShotConfig.SnapshotConfig.ParentGuid.Length > 0 && snapShotConfig.SnapshotConfig.ParentGuid != "00000000-0000-0000-0000-000000000000")
                {
                    DiagnosticHelperUtility.WriteTraceLine(String.Format("Snapshot serializing {0}", intOrder));

                    snapShotConfig = guestVm.GetSnapshotConfig(snapShotConfig.SnapshotConfig.ParentGuid);
                    
                    serializable.Append(String.Format("<Snapshot><order>{0}</order>{1}</Snapshot>", 
                        intOrder, SerializeGuestVmConfig(snapShotConfig.SnapshotConfig)));
                    
                    DiagnosticHelperUtility.WriteTraceLine(String.Format("Snapshot serializing complete {0}", intOrder));

                    intOrder++;
                };
                serializable.Append("</Snapshots>");
            }
            serializable.Append("</GuestVmConfig>");

            xmlDocument.LoadXml(serializable.ToString());
            return xmlDocument;
        }

        /// <summary>
        /// Produces a rootless fragment in a fixed element order. It is used for the VM and for
        /// each snapshot, so the stylesheet sees one layout for both.
        /// </summary>
        private static string SerializeGuestVmConfig(GuestVmConfig guestVm)
        {
            var vmViewSerializable = new StringBuilder();
            DiagnosticHelperUtility.WriteTraceLine("Start serializing Machine Name");
            vmViewSerializable.Append(String.Format("<Name>{0}</Name>", XmlSerializationHelperService.ReplaceIllegalCharacters(guestVm.Name)));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing Machine Notes");
            vmViewSerializable.Append(String.Format("<MachineNotes>{0}</MachineNotes>", XmlSerializationHelperService.ReplaceIllegalCharacters(guestVm.MachineNotes)));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing AutoStartDelay");
            // Enum and numeric values are converted to text and escaped like the string fields.
            vmViewSerializable.Append(String.Format("<AutoStartDelay>{0}</AutoStartDelay>", XmlSerializationHelperService.ReplaceIllegalCharacters(guestVm.AutoStartDelay.ToString())));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing AutoStartAction");
            vmViewSerializable.Append(String.Format("<AutoStartAction>{0}</AutoStartAction>", XmlSerializationHelperService.ReplaceIllegalCharacters(guestVm.AutoStartAction.ToString())));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing AutoStopAction");
            vmViewSerializable.Append(String.Format("<AutoStopAction>{0}</AutoStopAction>", XmlSerializationHelperService.ReplaceIllegalCharacters(guestVm.AutoStopAction.ToString())));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing BiosSetting");
            vmViewSerializable.Append(SerializeObject<BiosSettingDef>(guestVm.BiosSetting));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing Memory");
            vmViewSerializable.Append(String.Format("<Memory>{0}</Memory>", guestVm.MemorySetting.Memory));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing Processor Setting");
            vmViewSerializable.Append(SerializeObject<ProcessorSettingDef>(guestVm.ProcessorSetting));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing IDE Controller");
            // Each controller group is always written with its wrapper, so a type with no
            // controllers still gives an empty element such as <FDD_Controller></FDD_Controller>.
            vmViewSerializable.Append(
                SerialiseStorageControllers(guestVm.StorageControllers, "IDE_Controller",
                                            StorageControllerTypeEnum.IDE));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing SCSI Controller");
            vmViewSerializable.Append(
                SerialiseStorageControllers(guestVm.StorageControllers, "SCSI_Controller",
                                            StorageControllerTypeEnum.SCSI));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing SCSI Controller without Drives");
            vmViewSerializable.Append(
                SerialiseStorageControllers(guestVm.StorageControllers, "SCSI_Controller_NoDrive",
                                            StorageControllerTypeEnum.SCSI_NoDrive));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing FDD Controller");
            vmViewSerializable.Append(
                SerialiseStorageControllers(guestVm.StorageControllers, "FDD_Controller",
                                            StorageControllerTypeEnum.VFD));
            // Adapters, serial ports and integration services are appended as sibling elements,
            // one per item, with no wrapper; an empty collection adds nothing.
            foreach (NetworkAdapterDef netdef in guestVm.NetworkAdapters)
            {
                DiagnosticHelperUtility.WriteTraceLine("Start serializing Network adapter");
                vmViewSerializable.Append(SerializeObject<NetworkAdapterDef>(netdef));
            }
            foreach (SerialPortDef serialPortDef in guestVm.SerialPorts)
            {
                DiagnosticHelperUtility.WriteTraceLine("Start serializing serial ports");
                vmViewSerializable.Append(SerializeObject<SerialPortDef>(serialPortDef));
            }
            foreach (IntegrationServicesDef intDef in guestVm.IntegrationServices)
            {
                DiagnosticHelperUtility.WriteTraceLine("Start serializing Integration Services");
                vmViewSerializable.Append(SerializeObject<IntegrationServicesDef>(intDef));
            }
            DiagnosticHelperUtility.WriteTraceLine("Start serializing Snapshot count");
            vmViewSerializable.Append(String.Format("<SnapShotCount>{0}</SnapShotCount>",guestVm.SnapShotCount));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing VM machine GUID");
            vmViewSerializable.Append(String.Format("<GuidID>{0}</GuidID>",guestVm.GuidID));
            DiagnosticHelperUtility.WriteTraceLine("Start serializing VM machine Parent ID GUID");
            
            // ParentGUID links this fragment to its parent in the chain; for a snapshot it is the
            // id the chain walks follow.
            vmViewSerializable.Append(String.Format("<ParentGUID>{0}</ParentGUID>", guestVm.ParentGuid));

            return vmViewSerializable.ToString();
        }

        /// <summary>
        /// The serializer is built from T, not from the object's runtime type. Mapping the empty
        /// prefix to the empty namespace keeps the default xsi and xsd namespace declarations off
        /// the root element. The text gathered by the StringWriter is returned for appending.
        /// </summary>
        private static string SerializeObject<T>(object pObject)
        {
            XmlSerializerNamespaces emptyNamespaces = new XmlSerializerNamespaces();
            emptyNamespaces.Add("", "");
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriterFormattedNoDeclaration(stringWriter);
            xmlSerializer.Serialize(xmlWriter, pObject, emptyNamespaces);
            return stringWriter.ToString();
        }

        private static List<StorageControllerDef> GetStorageControllersByType(List<StorageControllerDef> machineStorageControllers, StorageControllerTypeEnum type)
        {
            // FindAll returns a new list in source order, empty when no controller has the type.
            return machineStorageControllers.FindAll((StorageControllerDef def) => def.Type == type);
        }

        /// <summary>
        /// Wraps every controller of one type in the given tag, in the order they appear on the VM.
        /// </summary>
        private static string SerialiseStorageControllers(List<StorageControllerDef> machineStorageControllers, string storageControllerTag, StorageControllerTypeEnum type)
        {
            StringBuilder storageControllerBuilder = new StringBuilder();
            var controllers = GetStorageControllersByType(machineStorageControllers, type);
            
            storageControllerBuilder.Append(String.Format("<{0}>", storageControllerTag));

            foreach (StorageControllerDef controller in controllers)
            {
                storageControllerBuilder.Append(SerializeObject<StorageControllerDef>(controller));
            }

            storageControllerBuilder.Append(String.Format("</{0}>", storageControllerTag));
            return storageControllerBuilder.ToString();
        }
        #endregion [  Public  ]


        /// <summary>
        /// Builds the host security section (skipped when the list is null), the VM summary, the
        /// snapshot tree, and one XSLT-transformed block per VM, then replaces each placeholder
        /// token in the template. String.Replace swaps every occurrence of a token; a token absent
        /// from the template means that section is not included.
        /// </summary>
        public static string GenerateHtmlReport(List<GuestVmConfig> vmConfigs, List<HostSecurityFile> securityConfigurations, XslCompiledTransform reportXslt, XslCompiledTransform hostSecurityXslt, string templateHtml, string hostServerName)
        {
            StringBuilder snapshotHierarchyReport = new StringBuilder();
            StringBuilder vmSummaryReport = new StringBuilder();
            StringBuilder hostSecurityConfigurationReport = new StringBuilder();
            if (securityConfigurations != null)
            {
                foreach (HostSecurityFile securityFile in securityConfigurations)
                {
                    GenerateHostSecurityConfigurationReport(securityFile, hostSecurityConfigurationReport, hostSecurityXslt);
                }
            }
            GenerateVirtualMachineSummaryHtml(vmConfigs, vmSummaryReport);
            GenerateSnapshotHierarchyHtml(vmConfigs, snapshotHierarchyReport);
            var currentStatusReport = new StringBuilder();
            foreach (GuestVmConfig vmConfig in vmConfigs)
            {
                DiagnosticHelperUtility.WriteTraceLine("Generating report for server:"+vmConfig.Name);
                var serializedXml = SerializeXml(vmConfig);
                StringBuilder output = new StringBuilder();
                // The writer uses the stylesheet's own OutputSettings so the output method and
                // encoding options follow the XSLT.
                XmlWriter writer = XmlWriter.Create(output, reportXslt.OutputSettings);
                try
                {
                    reportXslt.Transform(serializedXml.CreateNavigator(), writer);
 
                }
                catch (Exception exc)
                {

                    // The serialized input is traced with the error so the failing VM can be
                    // reproduced; the rethrow then aborts the whole report.
                    DiagnosticHelperUtility.WriteTraceLine(String.Format("Report Generation XSLT transform failed. Exception:{0} Settings XML: {1}", exc.Message, serializedXml.OuterXml));
                    throw;
                }
                // Flush pushes the writer's buffered text into the builder before it is read.
                writer.Flush();
                currentStatusReport.Append(output.ToString());
            }
            templateHtml = templateHtml.Replace("[VM_INFO]", vmSummaryReport.ToString());
            templateHtml = templateHtml.Replace("[SNAPSHOT]", snapshotHierarchyReport.ToString());
            templateHtml = templateHtml.Replace("[CONTENT]", currentStatusReport.ToString());
            // DateTime.Now is read separately for the date part and the time part.
            templateHtml = templateHtml.Replace("[DateTime]", System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString());
			templateHtml = templateHtml.Replace("[HOSTSECURITY]", hostSecurityConfigurationReport.ToString());
			templateHtml = templateHtml.Replace("[ServerName]", hostServerName);
            return templateHtml;
        }

        /// <summary>
        /// Generates the HTML Report for a Host Sevuity Configuration
        /// </summary>
        /// <param name="securityFile">Host Configuration</param>
        /// <param name="hostSecurityConfigurationReport">HTML Repoprt String</param>
        /// <param name="hostReportXslt">XML HostSecurityFile Settings</param>
        public static void GenerateHostSecurityConfigurationReport(HostSecurityFile securityFile, StringBuilder hostSecurityConfigurationReport, XslCompiledTransform hostReportXslt)
        {
            // Serializes the security object with XmlSerializer, reloads it as an XmlDocument to
            // get a navigator, and transforms it straight into the shared builder, so each call
            // appends after the previous file's output.
            XmlDocument vmXml = new XmlDocument();
            vmXml.LoadXml(SerializeObject<HostSecurityFile>(securityFile));
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            // Auto conformance lets the stylesheet emit a fragment, such as several top-level
            // rows, instead of one well-formed document.
            writerSettings.ConformanceLevel = ConformanceLevel.Auto;
            XmlWriter writer = XmlWriter.Create(hostSecurityConfigurationReport, writerSettings);
            XPathNavigator navigator = vmXml.CreateNavigator();
            if (navigator != null && writer != null)
            {
                hostReportXslt.Transform(navigator, writer);
            }
        }

        private static void GenerateVirtualMachineSummaryHtml(IEnumerable<GuestVmConfig> vmConfigs, StringBuilder vmSummaryReport)
        {
            // Opens one table shared by all VMs; the header cells use the localized labels.
            vmSummaryReport.Append("<tr><td><table width=\"100%\" border=\"0\" cellpadding=\"5\" cellspacing=\"0\" bgcolor=\"white\" style=\"border: Solid 1px black;margin-bottom: 20px;\">");
            vmSummaryReport.Append("<tr class=\"reportHeader\"><th width=\"40%\">" + lsVirtualMachineName + "</th><th>" + lsOperatingSystem + "</th><th width=\"90px\">" + lsSnapshots + "</th></tr>");
            foreach (GuestVmConfig vmConfig in vmConfigs)
            {
                vmSummaryReport.Append("<tr bgcolor=\"#F8F8FF\"><td class=\"header\"><img src=\"imgs/hyper-v-snapshot16.png\" align=\"absmiddle\" />&nbsp;&nbsp;");
                // The name links to "#" plus the VM's GuidID, which is also the anchor the
                // snapshot tree's last row points at.
                vmSummaryReport.Append(String.Format("<a href=\"#{0}\">{1}</a></td>", vmConfig.GuidID, vmConfig.Name));
                // A new WMI retriever is requested for each VM and asked for "GetGuestOSName" with
                // the escaped VM name.
                string operatingSystem = ConfigValueRetrieverFactory.GetRetierver(ConfigValueRetrieverTypeEnum.WMI).GetValue("GetGuestOSName", XmlSerializationHelperService.ReplaceIllegalCharacters(vmConfig.Name));
                vmSummaryReport.Append(String.Format("<td>{0}</td><td>{1}</td></tr>", operatingSystem, vmConfig.SnapShotCount));
            }
            vmSummaryReport.Append("</table></td></tr>");
        }

        /// <summary>
        /// For each VM writes a header row and a nested table. The table holds either the
        /// missing-directory message or the snapshot tree, and always ends with a row for the
        /// running configuration.
        /// </summary>
        private static void GenerateSnapshotHierarchyHtml(IEnumerable<GuestVmConfig> vmConfigs, StringBuilder snapshotHierarchyReport)
        {
            foreach (GuestVmConfig vmConfig in vmConfigs)
            {
                snapshotHierarchyReport.Append(String.Format("<tr><td class=\"statusSubHeader\">{0}</td></tr>", vmConfig.Name));
                snapshotHierarchyReport.Append("<tr><td><table width=\"98%\" style=\"margin-left: 11px; margin-bottom: 10px;\" class=\"snapshotTable\">");
                int spaceSize = 0;

                if (vmConfig.SnapshotRootLocation.Contains("Directory Not Found:"))
                {
                    snapshotHierarchyReport.Append("<tr><td width=\"98%\">");
                    snapshotHierarchyReport.Append(string.Format("<img src=\"imgs/hyper-v-snapshot16.png\" />&nbsp;&nbsp;{0}</td></tr>", lsSnapshotDirectoryDoesNotExistNoSnapshotInfoAvail));
                }
                else if (vmConfig.SnapShotCount > 0)
                {
                    // Snapshots is walked from last to first. Because PopulateSnapshot leaves the
                    // VM's direct parent first, the oldest snapshot is printed at the top, and
                    // each following row is indented one step deeper.
                    for (int i = (vmConfig.Snapshots.Count - 1); i >= 0; i--)
                    {
                        SnapshotDef snapshotConfig = vmConfig.Snapshots[i];

                        snapshotHierarchyReport.Append("<tr><td width=\"98%\">");
                        // Each indent step is four non-breaking spaces. With Snapshots C, B, A,
                        // the order printed is A with none, B with four and C with eight.
                        for (int j = 0; j < spaceSize; j++)
                        {
                            snapshotHierarchyReport.Append("&nbsp;&nbsp;&nbsp;&nbsp;");
                        }
                        snapshotHierarchyReport.Append(String.Format("<img src=\"imgs/hyper-v-snapshot16.png\" />&nbsp;&nbsp;<a href=\"#{0}\">{1}</a></td></tr>", snapshotConfig.SnapshotConfig.GuidID, XmlSerializationHelperService.ReplaceIllegalCharacters(snapshotConfig.SnapshotConfig.Name)));
                        spaceSize++;
                    }
                }
                
                snapshotHierarchyReport.Append("<tr><td width=\"98%\">");
                // The running configuration row is one step deeper than the last snapshot: with
                // three snapshots spaceSize is 3, so four groups; with none, one group.
                for (int k = 0; k < spaceSize + 1; k++)
                {
                    snapshotHierarchyReport.Append("&nbsp;&nbsp;&nbsp;&nbsp;");
                }
                snapshotHierarchyReport.Append(string.Format("<img src=\"imgs/snapshot_current16.png\" />&nbsp;<a href=\"#{0}\">" + lsLatestRunningConfiguration +"</a></td></tr>", vmConfig.GuidID));
                snapshotHierarchyReport.Append("</table></td></tr>");
            }
        }

        #endregion [  Business Methods  ]
    }
}
