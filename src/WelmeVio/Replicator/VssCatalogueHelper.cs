namespace WelmeVio.Replicator {
    using WelmeVio.Core;
    using WelmeVio.Encryption;
    using WelmeVio.FileCatalogue;
    using WelmeVio.FileCatalogue.BackupManagement;
    using WelmeVio.Functional;
    using WelmeVio.HyperV;
    using WelmeVio.Logging;
    using WelmeVio.Traverser;
    using WelmeVio.VSSInterop;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;

    /// <summary>
    ///      This class updates the VSS components stored within <see cref="FileCatalogue">file catalogues</see> to use filepaths rather than xml references
    /// </summary>
    public class VssCatalogueHelper {
        public VssCatalogueHelper() {
        }

        /// <summary>
        ///      Fixes VSS backup operations where source component paths are defined by paths referenced within XML files
        /// </summary>
        public void UpdateVssSummary(FileCatalogue fc,
                                     BackupSummary summ,
                                     IVssExpandedSelections vssSelections,
                                     IHyperVGuestInfoCollector hyperVInfoCollector,
                                     bool autoIncludeImplicitlyBackedUpComponents = false,
                                     IList<string> backedUpVolumes = null) {
            const string csMethodName = "CreateVssSummary";

            if (fc == null) {
                throw new ArgumentNullException(nameof(fc));
            }

            if (summ == null) {
                throw new ArgumentNullException(nameof(summ));
            }

            Boolean vssAppWasAdded = false;
            String writerName = string.Empty;
            List<String> guestList = new List<String>();
            Dictionary<String, List<String>> files = new Dictionary<String, List<String>>();

            try {
                // Hyper-V recovery can only be guaranteed on components that 
                // are backed up correctly, fully and entirely (at least OS and DATA vhds)
                VssFactory.GetMetadataOptions options = new VssFactory.GetMetadataOptions();
                // Only components that made it into the backup are returned; unsuccessful ones are
                // also dropped when the catalogue has no WinImageMetadata.
                options.IncludeOnlyBackedUpComponents = true;
                // If we don't have WinImageMetadata it's because this is a Hybrid backup
                options.IncludeOnlySuccessfulComponents = !fc.HasWinImageMetadata;

                WelmeVio.VSSInterop.WriterMetadataCollection writers = VssFactory.GetBackedUpMetadata(fc, options);

                // With no backed-up writer metadata there is nothing to record, and the summary is
                // left as it was.
                if (writers == null) {
                    return;
                }

                // Build the list of Exchange VSS Components
                foreach (WriterMetadata writer in writers.Writers) {
                    // Exchange writer
                    if (writer.WriterId == VssFactory.VssApplicationSupport.WriterGuids.Exchange) {
                        foreach (WriterMetadata.Component component in writer.TopLevelComponents) {
                            bool isExplicitlyIncluded = false;

                            if (autoIncludeImplicitlyBackedUpComponents &&
                                backedUpVolumes != null) {
                                // In this mode a component counts as included when every volume it
                                // lives on was backed up, even if it was never selected.
                                isExplicitlyIncluded = IsVssComponentFullyBackedUp(component, backedUpVolumes);
                            }

                            // Only process selected components (or backed up volumes in Hybrid backup mode)
                            if (isExplicitlyIncluded ||
                                vssSelections == null ||
                                vssSelections.IsComponentSelected(component)) {
                                // Process each Service in the info store
                                String caption = String.IsNullOrWhiteSpace(component.Caption) ? component.ComponentName : component.Caption;
                                // Files are grouped under the top-level caption, so a database's
                                // files and those of its sub-components end up in one list.
                                Populate(component, files, caption);
                            }
                        }

                        // At this point, the files list within the working catalogue contains a list of VSS components and their files
                        // here we need to only add embedded catalogues which contain Exchange components
                        summ.ClearExchangeVssComponents();

                        // Only .edb database files are kept, and a component with none of them is
                        // left out of the summary entirely.
                        foreach (KeyValuePair<String, List<String>> item in files) {
                            List<string> temp = new List<String>();

                            // process each file within the Exchange VSS Component
                            foreach (String file in item.Value) {
                                // collect only Exchange datafiles
                                if (file.EndsWith(".edb", StringComparison.InvariantCultureIgnoreCase)) {
                                    temp.Add(file);
                                }
                            }

                            // add Exchange component only if at least one Exchange datafile was detected
                            if (temp.Count > 0) {
                                summ.AddExchangeVssComponent(item.Key, temp);
                                vssAppWasAdded = true;
                            }
                        }
                    }

                    // HyperV writer
                    if (writer.WriterId == VssFactory.VssApplicationSupport.WriterGuids.HyperV) {
                        // Clear, then collect Guest entries from embedded catalogues
                        summ.ClearHyperVGuest();

                        // Guests from embedded catalogues come first; guests found below are added
                        // after them and their IDs are only listed once.
                        foreach (FileCatalogue catalogue in fc.EmbeddedCSVBackupCatalogue) {
                            Maybe<BackupSummary> csbs;

                            // in case the catalogue is open and the BackupSummary is not null
                            // then use the Open BackupSummary instance Guest Summary entries
                            if (catalogue.IsOpen) {
                                // An open catalogue supplies its live summary; a closed one is
                                // read from its file, and an empty Maybe adds no guests.
                                csbs = catalogue.BackupSummary;
                            } else {
                                // alternatively read from constructen FC path saved in config file
                                csbs = BackupSummary.FromFileCatalogue(catalogue.BACFilePath);
                            }

                            foreach (BackupSummary csb in csbs) {
                                foreach (HyperVGuest guest in csb.HyperVGuest) {
                                    summ.AddHyperVGuest(guest);
                                    guestList.Add(guest.GuestID);
                                    vssAppWasAdded = true;
                                }
                            }
                        }

                        // Kept for the finally block, which registers the Hyper-V application
                        // under this name.
                        writerName = writer.WriterName;

                        foreach (WriterMetadata.Component topLevelComponent in writer.TopLevelComponents) {
                            bool isExplicitlyIncluded = false;

                            if (autoIncludeImplicitlyBackedUpComponents &&
                                backedUpVolumes != null) {
                                isExplicitlyIncluded = IsVssComponentFullyBackedUp(topLevelComponent, backedUpVolumes);
                            }

                            // Only process selected components
                            if (isExplicitlyIncluded ||
                                vssSelections == null ||
                                vssSelections.IsComponentSelected(topLevelComponent)) {
                                // prepare base variables used for Guest detection
                                files.Clear();
                                // get the current top level component caption, if empty use the ComponentName in its place
                                String caption = String.IsNullOrWhiteSpace(topLevelComponent.Caption) ? topLevelComponent.ComponentName : topLevelComponent.Caption;
                                // The dictionary is cleared before each guest, so it only ever
                                // holds the current component's files.
                                Populate(topLevelComponent, files, caption);
                                string currentXmlFileName = $"{topLevelComponent.ComponentName}.xml";
                                // A guest's configuration may be named ComponentName.xml or
                                // ComponentName.vmcx; either one matching file is enough.
                                string currentXmlFileNameAlt = $"{topLevelComponent.ComponentName}.vmcx";
                                string currentConfigDetected = "";

                                // This is a Virtual Machine - we need to collect VHDs
                                foreach (KeyValuePair<String, List<String>> item in files) {
                                    // using the Guest's component name defined in the WriterMetadata.XML,
                                    // collect the GUID<.xml> path to the current Guest config file - we do this
                                    // so that we can take advantage of the VssHyperVWmiCollector and it's
                                    // DetectVirtualDisksWhichAreUsed() method
                                    currentConfigDetected = item.Value.FirstOrDefault(s => s.EndsWith(currentXmlFileName, StringComparison.InvariantCultureIgnoreCase) ||
                                                                                           s.EndsWith(currentXmlFileNameAlt, StringComparison.InvariantCultureIgnoreCase)) ?? string.Empty;

                                    if (EnumerableEx.IsNullOrEmpty(currentConfigDetected) == false) {
                                        EventLog.AlternateLog("HyperV", $"Guest: {caption}, currentConfig: {currentConfigDetected}");
                                        break;
                                    }
                                }

                                // collect virtual disks
                                List<List<String>> vds = new List<List<String>>();

                                // Without a collector or a config file, vds stays empty and the
                                // guest is skipped.
                                if (hyperVInfoCollector != null &&
                                    string.IsNullOrEmpty(currentConfigDetected) == false) {
                                    string currentGuestID = topLevelComponent.ComponentName;

                                    // only detect disks used within a chain, discard unrelated disks which may be new or used by other guests but not shared
                                    vds = hyperVInfoCollector.DetectVirtualDisksWhichAreUsed(currentGuestID, fc.HyperVVssWriterMetadataXML);
                                }

                                if (vds.Count > 0) {
                                    HyperVGuest hyperVGuest = new HyperVGuest();

                                    hyperVGuest.GuestName = caption;
                                    hyperVGuest.GuestID = topLevelComponent.ComponentName;
                                    hyperVGuest.GuestXmlFullPath = currentConfigDetected;
                                    hyperVGuest.IsShielded = HyperVHelper.IsShielded(topLevelComponent.ComponentName);

                                    EventLog.AlternateLog(csMethodName, $"GuestName: {hyperVGuest.GuestName}");

                                    // vds holds one list per disk chain; flattening gives every
                                    // disk once per occurrence, so sizes line up with paths.
                                    var flattenedVDs = vds.Flatten().ToList();

                                    EventLog.AlternateLog(csMethodName, $"vds: {String.Join("\n", flattenedVDs)}");

                                    var sizes = flattenedVDs.Select(p => GetFileSize(fc, p)).ToList();
                                    EventLog.AlternateLog(csMethodName, $"sizes: {String.Join("\n", sizes.Select(s => s.ToString()))}");
                                    // Example: a chain of a 40 GB base disk and a 2 GB
                                    // differencing disk gives a GuestSize of 42 GB.
                                    hyperVGuest.GuestSize = EnumerableEx.Sum(sizes);

                                    // When no disk size could be found, fall back to the sizes on
                                    // disk of the component's own files; files that cannot be read
                                    // add nothing.
                                    if (hyperVGuest.GuestSize == 0UL) {
                                        foreach (var file in topLevelComponent.Files) {
                                            try {
                                                hyperVGuest.GuestSize += Convert.ToUInt64(new System.IO.FileInfo($"{file.Path}{file.FileSpec}").Length);
                                            } catch { }
                                        }
                                    }

                                    EventLog.AlternateLog(csMethodName, $"GuestSize: {hyperVGuest.GuestSize}");

                                    // Chains are passed as arrays, one array per chain, in the
                                    // same order the collector returned them.
                                    String[][] virtualDiskChains = new string[vds.Count][];

                                    for (int i = 0; i < vds.Count; i++) {
                                        virtualDiskChains[i] = vds[i].ToArray();
                                    }

                                    hyperVGuest.SetVirtualDiskChains(virtualDiskChains);

                                    summ.AddHyperVGuest(hyperVGuest);

                                    if (!guestList.Contains(hyperVGuest.GuestID)) {
                                        guestList.Add(hyperVGuest.GuestID);
                                    }

                                    vssAppWasAdded = true;
                                }
                            }
                        }
                    }
                }
            } finally {
                // Runs even if an exception escapes, so guests already added are still tied to the
                // Hyper-V application entry; Exchange components alone do not register an
                // application.
                if (vssAppWasAdded && guestList.Count > 0) {
                    summ.AddVssApp(VssFactory.VssApplicationSupport.WriterGuids.HyperV, writerName, false);
                }
            }
        }

        /// <summary>
        /// 		Utility method
        /// </summary>
        private void Populate(WriterMetadata.Component component, Dictionary<String, List<String>> files, String caption) {
            foreach (WriterMetadata.FileDesc file in component.Files) {
                // Only a component that has files creates an entry; a component without files adds
                // no key.
                if (!files.ContainsKey(caption)) {
                    files[caption] = new List<String>();
                }

                String path = System.IO.Path.Combine(file.Path, file.FileSpec);

                if (!files[caption].Contains(path)) {
                    files[caption].Add(path);
                }
            }

            // Let caption refer to the current parent. This value will then
            // be used at the next level... i.e., where we are just populating
            // *this* component's sub-components.
            caption = String.IsNullOrWhiteSpace(component.Caption) ? component.ComponentName : component.Caption;
            foreach (WriterMetadata.Component subComponent in component.Children) {
                Populate(subComponent, files, caption);
            }
        }

        /// <summary>
        /// Size of a file from the main catalogue, then from embedded catalogues, then from the
        /// live file; returns 0 when none of these gives a size or an error occurs.
        /// </summary>
        private ulong GetFileSize(FileCatalogue fc, string filePath) {
            ulong resSize = 0UL;

            if (string.IsNullOrEmpty(filePath))
                return resSize;

            try {
                Path path = Path.FromString(filePath);
                FileRecord resFileRecord = fc.GetFileRecordFromPath(path);

                if (resFileRecord == null) {
                    foreach (FileCatalogue embCatalogue in fc.EmbeddedCSVBackupCatalogue) {
                        // A catalogue opened here is always closed again, whether or not it opened
                        // or the lookup succeeded.
                        if (embCatalogue.IsOpen) {
                            resFileRecord = embCatalogue.GetFileRecordFromPath(path);
                        } else {
                            // in the event of an encryption issue, skip
                            // to the next catalogue
                            try {
                                // if this FC fails to open for any reason,
                                // skip to the next catalogue
                                if (embCatalogue.Open(new NullPasswordPrompter<CatalogueID>())) {
                                    resFileRecord = embCatalogue.GetFileRecordFromPath(path);
                                }
                            } finally {
                                embCatalogue.Close();
                            }
                        }

                        if (resFileRecord != null) {
                            break;
                        }
                    }
                }

                // The live file is consulted only when no catalogue knows the path.
                if (resFileRecord == null &&
                    System.IO.File.Exists(filePath)) {

                    System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                    resSize = Convert.ToUInt64(fi.Length);
                }

                // The catalogue's recorded size is used whenever no live file was read.
                if (resSize == 0UL &&
                    resFileRecord != null) {

                    resSize = resFileRecord.FileSize;
                }
            } catch (Exception x) {
                EventLog.LogError(ErrorLevel.DebugVerbose, nameof(VssCatalogueHelper), "", $"Cannot get the size for '{filePath}'", x);
            }

            return resSize;
        }

        /// <summary>
        /// True when every distinct volume of the component, compared ignoring case, appears in
        /// backedUpVolumes; a component with no volumes is always true.
        /// </summary>
        private bool IsVssComponentFullyBackedUp(VSSInterop.WriterMetadata.Component component, IList<string> backedUpVolumes) {
            List<String> vols = component.Volumes.Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
            return backedUpVolumes
                .Intersect(vols, StringComparer.CurrentCultureIgnoreCase)
                .Count() == vols.Count;
        }
    }
}
