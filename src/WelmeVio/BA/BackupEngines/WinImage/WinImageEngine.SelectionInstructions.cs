/*
 * Works out what a Windows image backup will capture: volumes, include and exclude paths, Hyper-V
 * machine IDs and VSS data, all taken from the job's selections. SetupSelectionInstructions must
 * run first. It stores the engine and takes the volume, file, exclusion, system and VSS selections
 * from the job's collection. It expands the VSS selections at once, moves Hyper-V components on
 * cluster shared volumes to the embedded file-copy engine, merges in the embedded engines' file
 * selections and may switch on bare metal. After that, the properties derive their paths from the
 * cached expansion; SourcePaths gives include paths in file-and-folder mode and volumes otherwise.
 * NonrecursiveIncludePaths also records VSS files it could not find, and MissingIncludeConditions
 * turns them into critical conditions.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines.Exmerge;
using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.WinImage;
using WelmeVio.Config;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.FileCatalogue;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.ClusterSharedVolume;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Restore;
using WelmeVio.Software;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.VSSInterop;
using WelmeVio.VSSWrapper;
using WelmeVio.Win32;
using WelmeVio.Zip;
using FileSelection = WelmeVio.BA.BackupSelections.FileSelection;
using FileSelections = WelmeVio.BA.BackupSelections.FileSelections;
using VssApplicationSupport = WelmeVio.Replicator.VssFactory.VssApplicationSupport;

#endregion




namespace WelmeVio.BA.BackupEngines.WinImage
{
    public partial class WinImageEngine : BackupEngine, IReportCollator, IEngineHasDestinationControls, IEngineHasWizardDestinationControls, IDoVSSBackup
    {
        #region Instructions

        protected partial class Instructions : IInstructionsForEmbeddedEngine
        {
            /// <summary>
            /// True only when WindowsInfo reports IsServerPost2008R2, the settings check does not
            /// disable the parameter, Hyper-V VSS is present and wbadmin is installed. The inner
            /// destination must also not be a QuikStorDriveForImaging, unless the outer destination
            /// is a container. When true, Hyper-V writer files are left out of both the include and
            /// exclude paths. A new settings check object is created on every read, and
            /// getVssIncludePaths reads this once per candidate file.
            /// </summary>
            public bool UseWbadminHypervParameter => WindowsInfo.Instance.IsServerPost2008R2 && !new ImageBackupSettingsCheck().DisableWbadminHypervParameter && HasHyperVVss && WelmeVio.BA.WinImage.WbadminWrapper.IsInstalled() && (!(Destination.InnerDestination is QuikStorDriveForImaging) || Destination is IContainerDestination);

            /// <summary>
            /// Factory for the expandedVssSelections Lazy. Besides returning the expansion, it has
            /// two side effects: it fills implicitlyAddedComponents and it builds csvCollection.
            /// CSVCollection and ImplicitlyAddedComponents are therefore only meaningful once
            /// expandedVssSelections.Value has been realized.
            /// </summary>
            private IVssExpandedSelections calcExpandedVssSelections()
            {
                WriterMetadataCollection metadataCollection = VssApplicationSupport.MetadataCollection;
                // Each component the expansion pulls in on its own is appended to
                // implicitlyAddedComponents while the expansion runs.
                metadataCollection.ExpandSelectionsAddedComponent += new Action<IComponentWithCaption>(this.implicitlyAddedComponents.Add);
                // The CSV collection is built from the selections as they are before expansion,
                // using the same metadata collection.
                this.csvCollection = new ClusterSharedVolumeCollection(VssSelections, metadataCollection);
                IVssExpandedSelections result;
                try
                {
                    // Explicit volumes are passed to the expansion only when the engine handles
                    // files and folders and runs in full VSS mode.
                    if (engine.EngineCapabilities.SupportsFilesAndFolders && engine.FullVSSMode)
                    {
                        result = metadataCollection.ExpandSelections(VssSelections, ExplicitlySelectedVolumes);
                    }
                    else
                    {
                        result = metadataCollection.ExpandSelections(VssSelections);
                    }
                }
                finally
                {
                    // Detaching in finally keeps the shared metadata collection from holding the
                    // handler after a throwing expansion. Removal works because delegates for the
                    // same target and method compare equal.
                    metadataCollection.ExpandSelectionsAddedComponent -= new Action<IComponentWithCaption>(this.implicitlyAddedComponents.Add);
                }
                return result;
            }

            public string[] SourcePaths
            {
                get 
                {
                    // In file-and-folder mode the source is the path list; otherwise it is the
                    // whole volumes.
                    if (SupportsFilesAndFolders)
                    {
                        return IncludePaths;
                    }
                    return Volumes;
                }
            }

            public ICollection<string> ExplicitlySelectedVolumes
            {
                get
                {
                    // A new list is built on every read, so callers may change the result freely.
                    ICollection<string> selectedVolumes = new List<string>();
                    try
                    {
                        // If listing the valid runtime selections throws, the catch below falls
                        // back to the names of all stored volume selections.
                        IEnumerable<VolumeSelection> validRuntimeSelections = this.VolumeSelections.ValidRuntimeSelections.Cast<VolumeSelection>();
                        foreach (VolumeSelection selection in validRuntimeSelections)
                        {
                            selectedVolumes.Add(selection.VolumeName);
                        }
                    }
                    catch
                    {
                        //fallback in-case of invalid volume selections (due to configs/replication from other OSes (e.g. linux, mac))
                        IEnumerable<VolumeSelection> selections = this.VolumeSelections.Selections.Cast<VolumeSelection>();
                        foreach (VolumeSelection selection in selections)
                        {
                            selectedVolumes.Add(selection.VolumeName);
                        }
                    }
                    return selectedVolumes;
                }
            }

            public string[] Volumes
            {
                get
                {
                    // Starts from the explicit volumes. In file-and-folder mode it also adds every
                    // volume the expanded VSS selections require, after normalising each through
                    // VolumeSelection.
                    var result = new List<string>(ExplicitlySelectedVolumes);
                    if (SupportsFilesAndFolders)
                    {
                        var extraVolumes = VssApplicationSupport.MetadataCollection.LookupRequiredVolumes(expandedVssSelections.Value);
                        foreach (var extraVolume in extraVolumes)
                        {
                            var volumeName = new VolumeSelection(extraVolume).VolumeName;
                            // Duplicates are skipped using the list's default, case-sensitive
                            // string comparison.
                            if (!result.Contains(volumeName))
                            {
                                result.Add(volumeName);
                            }
                        }
                    }
                    return result.ToArray();
                }
            }

            /// <summary>
            /// Volume roots are turned into their VolumeSelection name so they match the entries in
            /// Volumes. Other paths lose all trailing backslashes, so "D:\Data\" becomes "D:\Data".
            /// </summary>
            private static string formatPath(string path)
            {
                if (Traverser.Path.FromString(path).IsVolumeRoot)
                {
                    return new VolumeSelection(path).VolumeName;
                }
                return path.TrimEnd(new [] {'\\'});
            }

            private static string formatPath(FileSelection selection)
            {
                return formatPath(selection.Path);
            }

            /// <summary>
            /// Collects the file paths of every selected component whose Recursive flag equals the
            /// argument. Components flagged IsHyperVOnSMB3 and files on cluster shared volumes are
            /// skipped. Non-recursive entries are kept only if they exist on disk. Exact files that
            /// are missing are recorded in possiblyMissingFiles, unless they are expected to be
            /// created during the backup.
            /// </summary>
            public IEnumerable<string> getVssIncludePaths(bool recursive, Dictionary<Traverser.Path, VSSInterop.WriterMetadata.Component> possiblyMissingFiles, WriterMetadataCollection writerMetadataCollection)
            {
                List<string> result = new List<string>();

                foreach (VSSInterop.WriterMetadata.Component component in writerMetadataCollection.Components)
                {
                    if (!component.IsHyperVOnSMB3 && expandedVssSelections.Value.IsComponentSelected(component))
                    {
                        foreach (VSSInterop.WriterMetadata.FileDesc file in component.AllFiles)
                        {
                            // Starts from the writer's own flag; the Hyper-V and MSMQ rules below
                            // may set it too.
                            bool isCreatedDuringBackup = false;

                            if (file.IsCreatedDuringBackup)
                            {
                                isCreatedDuringBackup = true;
                            }

                            if (file.Recursive == recursive)
                            {
                                // For example, a Path of "C:\VMs\" with a FileSpec of "*" gives
                                // "C:\VMs\*".
                                string path = formatPath(System.IO.Path.Combine(file.Path, file.FileSpec));
                                // Files on a cluster shared volume stay out of the image. CSV
                                // components are handed to the embedded file-copy engine in
                                // SetupSelectionInstructions.
                                if (ClusterSharedVolume.IsOnCSV(Traverser.Path.FromString(path)))
                                {
                                    continue;
                                }
                                if (!recursive)
                                {
                                    bool include = true;

                                    // A spec with no wildcard names one file, so that exact file
                                    // must exist.
                                    if (!file.FileSpec.Contains("*") && !file.FileSpec.Contains("?"))
                                    {
                                        // If the existence checks throw, the empty catch leaves
                                        // include true and the path is still returned.
                                        try
                                        {
                                            if (!File.Exists(path))
                                            {
                                                //Hyper-V Generation 1 - non-running machine - need to add -BackupSnapshot.xml if present to compensate for the change in behaviour in Windows 8/Server 2012
                                                if (!isCreatedDuringBackup)
                                                {
                                                    // This rule applies only on Windows 8 or Server
                                                    // 2012, and only to files from the Hyper-V writer.
                                                    if (WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows8 || WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2012)
                                                    {
                                                        if (component.WriterId == ComponentUtil.HyperVGuid)
                                                        {
                                                            string fileNoExt = System.IO.Path.GetFileNameWithoutExtension(path);
                                                            string fileExt = System.IO.Path.GetExtension(path).TrimStart(".".ToCharArray());

                                                            // A name such as "VM1-BackupSnapshot.xml" splits
                                                            // into "VM1-BackupSnapshot" and "xml" and matches.
                                                            // "-AutoRecovery" or "-ChildVhd" files match when
                                                            // their extension starts with "avhd", for example
                                                            // "avhdx".
                                                            if ((fileNoExt.EndsWith("-BackupSnapshot") && fileExt == "xml")
                                                                || (fileNoExt.EndsWith("-AutoRecovery") && fileExt.StartsWith("avhd")) //Not running - older equivalent of "-BackupSnapshot.xml" for versions before Windows 8 Developer Preview 
                                                                || (fileNoExt.EndsWith("-ChildVhd") && fileExt.StartsWith("avhd")))
                                                            {
                                                                isCreatedDuringBackup = true;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (!isCreatedDuringBackup)
                                                {
                                                    // The MSMQ writer's msmqreg.bkp is matched without
                                                    // regard to case.
                                                    if ((component.WriterId == ComponentUtil.MSMQGuid) && (String.Compare(file.FileSpec, "msmqreg.bkp", StringComparison.OrdinalIgnoreCase) == 0))
                                                    {
                                                        isCreatedDuringBackup = true;
                                                    }
                                                }
                                                // The dictionary is only filled when the caller
                                                // passes one; IncludePaths passes null.
                                                if (possiblyMissingFiles != null && !isCreatedDuringBackup)
                                                {
                                                    possiblyMissingFiles.Add(Traverser.Path.FromString(path), component);
                                                }

                                                // A missing exact file is dropped from the result
                                                // whether or not it was recorded.
                                                include = false;
                                            }
                                        }
                                        catch
                                        {
                                        }

                                    }
                                    else
                                    {
                                        // For wildcard specs only the folder is checked; the
                                        // pattern itself may match nothing.
                                        if (!Directory.Exists(file.Path))
                                        {
                                            include = false;
                                        }
                                    }

                                    if (!include)
                                    {
                                        continue;
                                    }
                                }

                                // When the wbadmin Hyper-V parameter is in use, no Hyper-V component
                                // file paths are returned. Other writers' files are still included.
                                if (UseWbadminHypervParameter && component.WriterId == ComponentUtil.HyperVGuid)
                                {
                                    // This check comes after the CSV and existence checks, so
                                    // missing Hyper-V files are still recorded even when their
                                    // paths are not returned.
                                    continue;
                                }

                                result.Add(path);
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Lazily yields the exclude files of each participating writer whose Recursive flag
            /// matches. The Hyper-V writer is skipped under the wbadmin parameter, the same way it
            /// is skipped on the include side.
            /// </summary>
            private IEnumerable<string> getVssExcludePaths(bool recursive)
            {
                foreach (WriterMetadata writer in this.ParticipatingVssWriters)
                {
                    if ((writer.WriterId == ComponentUtil.HyperVGuid) && this.UseWbadminHypervParameter)
                    {
                        continue;
                    }
                    foreach (WriterMetadata.FileDesc file in writer.ExcludeFiles)
                    {
                        if (file.Recursive == recursive)
                        {
                            yield return formatPath(System.IO.Path.Combine(file.Path, file.FileSpec));
                        }
                    }
                }
            }

            /// <summary>
            /// Combines the job's include file selections with the recursive VSS include paths.
            /// Passing null is fine, because recursive entries never reach the existence check.
            /// This property does not check the file-and-folder mode itself; SourcePaths reads it
            /// only in that mode.
            /// </summary>
            private string[] IncludePaths
            {
                get
                {
                    var result = new List<string>();
                    foreach (ITraverserSelection selection in FileSelections)
                    {
                        FileSelection fs = (FileSelection) selection;
                        if (fs.IsInclude)
                        {
                            result.Add(formatPath(fs));
                        }
                    }
                    // Every read walks the metadata collection again; nothing is cached here.
                    result.AddRange(getVssIncludePaths(true, null, VssApplicationSupport.MetadataCollection));
                    return result.ToArray();
                }
            }

            /// <summary>
            /// Empty unless in file-and-folder mode. Otherwise it holds the job's exclude file
            /// selections plus the recursive exclusion masks and the recursive VSS writer excludes.
            /// </summary>
            public string[] ExcludePaths
            {
                get
                {
                    var result = new List<string>();
                    if (SupportsFilesAndFolders)
                    {
                        foreach (ITraverserSelection selection in FileSelections)
                        {
                            FileSelection fs = (FileSelection) selection;
                            if (!fs.IsInclude)
                            {
                                result.Add(formatPath(fs));
                            }
                        }
                        result.AddRange(RecursiveExcludePatterns);
                    }

                    return result.ToArray();
                }
            }

            /// <summary>
            /// A BaseFolder starting with a single backslash is relative to a volume, so it expands
            /// once per volume. For example, a volume "E:" with BaseFolder "\Temp" and Mask "*.tmp"
            /// gives "E:\Temp\*.tmp". UNC paths starting with two backslashes, and all other paths,
            /// are joined with the mask as they are.
            /// </summary>
            private IEnumerable<string> formatExcludePattern(FileExclusionSelection selection)
            {
                string path = selection.BaseFolder;

                if (path.StartsWith("\\") && !path.StartsWith("\\\\"))
                {
                    // Reads Volumes, which in file-and-folder mode also includes the volumes
                    // required by the VSS expansion.
                    foreach (string volume in Volumes)
                    {
                        var volumePath = volume.TrimEnd('\\') + path;
                        yield return System.IO.Path.Combine(volumePath, selection.Mask);
                    }
                }
                else
                {
                    yield return System.IO.Path.Combine(path, selection.Mask);
                }
            }

            /// <summary>
            /// Holds the exclusion masks that apply to subfolders, plus the recursive VSS writer
            /// excludes. It has no mode check of its own and is reached only through ExcludePaths.
            /// </summary>
            private string[] RecursiveExcludePatterns
            {
                get
                {
                    var result = new List<string>();
                    foreach (FileExclusionSelection selection in FileExclusionSelections.Selections)
                    {
                        if (selection.ApplyToSubfolders)
                        {
                            result.AddRange(formatExcludePattern(selection));
                        }
                    }

                    result.AddRange(getVssExcludePaths(true));

                    return result.ToArray();
                }
            }

            /// <summary>
            /// The non-recursive counterpart of the exclude patterns: masks that do not apply to
            /// subfolders, plus the non-recursive writer excludes. It is empty outside
            /// file-and-folder mode.
            /// </summary>
            public string[] NonrecursiveExcludePatterns
            {
                get
                {
                    var result = new List<string>();
                    if (SupportsFilesAndFolders)
                    {
                        foreach (FileExclusionSelection selection in FileExclusionSelections.Selections)
                        {
                            if (!selection.ApplyToSubfolders)
                            {
                                result.AddRange(formatExcludePattern(selection));
                            }
                         }

                        result.AddRange(getVssExcludePaths(false));
                    }

                    return result.ToArray();
                }
            }

            public string[] NonrecursiveIncludePaths
            {
                get
                {
                    // Every read replaces the missing-file dictionary before anything else. It
                    // therefore describes only the latest read, and it stays empty when the mode
                    // check below returns early.
                    possiblyMissingFilesDict = new Dictionary<Traverser.Path, VSSInterop.WriterMetadata.Component>();
                    if (!SupportsFilesAndFolders)
                    {
                        return new string[0];
                    }

                    // This is the only caller that passes a dictionary, so only non-recursive VSS
                    // files get missing-file tracking.
                    List<string> includePaths = new List<string>(getVssIncludePaths(false, possiblyMissingFilesDict, VssApplicationSupport.MetadataCollection));
                    return includePaths.ToArray();
                }
            }

            /// <summary>
            /// Exposes the same dictionary instance through the non-generic IDictionary interface.
            /// </summary>
            internal System.Collections.IDictionary PossiblyMissingFilesDict => possiblyMissingFilesDict;

            /// <summary>
            /// Yields one critical SELECTED_VSS_COMPONENT_MISSING_FILE condition per recorded path.
            /// Each condition text has the writer description, then "logicalPath\componentName
            /// (caption)", then the path, on separate lines. Because this is an iterator, nothing
            /// runs until the result is enumerated.
            /// </summary>
            public IEnumerable<BackupCondition> MissingIncludeConditions
            {
                get
                {
                    if (possiblyMissingFilesDict == null)
                    {
                        // Read only for its side effect of filling possiblyMissingFilesDict when
                        // nothing has filled it yet.
                        string[] tmp1 = NonrecursiveIncludePaths;
                    }
                    foreach (var component in possiblyMissingFilesDict.Keys)
                    {
                        var wmc = possiblyMissingFilesDict[component];
                        string conditionText = string.Format("{0}\n{1}\\{2} ({3})\n{4}", VssApplicationSupport.WriterGuids.GetWriterDescription(wmc.WriterId), wmc.LogicalPath ?? string.Empty, wmc.ComponentName, wmc.Caption ?? string.Empty, component);
                        var backupCondition = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.SELECTED_VSS_COMPONENT_MISSING_FILE, conditionText, string.Empty);
                        yield return backupCondition;
                    }
                }
            }

            /// <summary>
            /// Yields the writers from the shared metadata collection that the expanded selections
            /// mark as participating.
            /// </summary>
            public IEnumerable<WriterMetadata> ParticipatingVssWriters
            {
                get
                {
                    foreach (WriterMetadata metadata in VssApplicationSupport.MetadataCollection.Writers)
                    {
                        if (this.IsWriterParticipating(metadata.WriterId))
                        {
                            yield return metadata;
                        }
                    }
                }
            }

            public string[] VirtualMachineIDs
            {
                get
                {
                    var ret = new List<string>();

                    foreach (VSSInterop.WriterMetadata.Component component in VssApplicationSupport.MetadataCollection.Components)
                    {
                        // A machine ID is the component name of a selected Hyper-V component that
                        // is not flagged IsHyperVOnSMB3 and is not on a cluster shared volume.
                        // Unlike the include paths, this list does not depend on
                        // UseWbadminHypervParameter.
                        if (!component.IsHyperVOnSMB3 && (component.WriterId == ComponentUtil.HyperVGuid) && expandedVssSelections.Value.IsComponentSelected(component) && !this.CSVCollection.ComponentsOnCSV.Contains(component))
                        {
                            ret.Add(component.ComponentName);
                        }
                    }
                    return ret.ToArray();

                }
            }

            /// <summary>
            /// Stays null until the VSS expansion has run, because calcExpandedVssSelections
            /// assigns it.
            /// </summary>
            public ClusterSharedVolumeCollection CSVCollection => csvCollection;

            public IVssExpandedSelections VssExpandedSelections => expandedVssSelections.Value;

            public bool IsWriterParticipating(Guid writerId)
            {
                return expandedVssSelections.Value.IsWriterParticipating(writerId);
            }

            /// <summary>
            /// Critical components are treated as all included exactly when bare metal is selected.
            /// </summary>
            public bool AllCritical => this.SystemSelections.BareMetal;

            /// <summary>
            /// The system state flag counts only in file-and-folder mode.
            /// </summary>
            public bool SystemState => SupportsFilesAndFolders && this.SystemSelections.SystemState;

            public RuntimeInstance RuntimeInstance
            {
                get { return runtimeInstance; }
                set { runtimeInstance = value; }
            }

            public string JobName => jobName;

            public string Key => key;

            public int SequenceNumber => sequenceNumber;

            public OpenFileSettings OpenFileSettings => openFileSettings;

            public bool DeleteOldBackups
            {
                get
                {
                    // False for any destination that does not implement
                    // IDeleteOldBackupsGetProperty.
                    return Destination is IDeleteOldBackupsGetProperty && ((IDeleteOldBackupsGetProperty)Destination).DeleteOldBackups;
                }
            }
            /// <summary>
            /// Both conditions are needed: the engine must support files and folders, and the
            /// destination must be an imaging destination that accepts such selections. Reading
            /// this needs engine to be set already.
            /// </summary>
            public bool SupportsFilesAndFolders
            {
                get
                {
                    if (!engine.EngineCapabilities.SupportsFilesAndFolders)
                    {
                        return false;
                    }
                    var destination = Destination as IBackupDestinationForImaging;
                    return destination != null && destination.SupportsFilesAndFoldersSelections;

                }
            }
            /// <summary>
            /// Takes the method, mode and eject setting from the runtime instance, and stores the
            /// job name and sequence number for the read-only properties.
            /// </summary>
            public void SetupRuntimeInstance(RuntimeInstance ri, string jobName, int sequenceNumber)
            {
                this.RuntimeInstance = ri;
                this.BackupMethod = ri.Method;
                this.BackupMode = ri.Mode;
                this.EjectAfterBackup_Scheme = ri.EjectAfterBackup;
                this.jobName = jobName;
                this.sequenceNumber = sequenceNumber;
            }

            public IEnumerable<IComponentWithCaption> ImplicitlyAddedComponents
            {
                get
                {
                    // Reading Value runs the expansion if needed, and the expansion is what fills
                    // the list through the event handler.
                    var tmp = expandedVssSelections.Value; // ensure it has been calculated
                    return implicitlyAddedComponents;
                }
            }

            public IEnumerable<string> VssFiles => vssFiles.Value;

            /// <summary>
            /// Must run before any of the path properties. It fills the selection fields, realizes
            /// the VSS expansion and adjusts the selections for cluster shared volumes, embedded
            /// engines and bare metal. Conditions it finds are added to the report's destination
            /// check.
            /// </summary>
            public void SetupSelectionInstructions(SelectionsCollection origSelections, WinImageEngine winImageEngine, IEmbeddedEngine[] embeddedEngines)
            {

                // Must come first, because SupportsFilesAndFolders in the next statement reads
                // engine.EngineCapabilities.
                engine = winImageEngine;

                ((WinImageEngineSelectionsCollection)origSelections).SynchSelections(SupportsFilesAndFolders);
                VolumeSelections = (WelmeVio.BA.BackupSelections.VolumeSelections)((IVolumeSelectionsCollection)origSelections).VolumeSelections;
                FileSelections = (WelmeVio.BA.BackupSelections.FileSelections)((IFileSelectionsCollection)origSelections).FileSelections;

                FileExclusionSelections = (WelmeVio.BA.BackupSelections.FileExclusionSelections)((IFileExclusionsSelectionsCollection)origSelections).FileExclusionSelections;

                SystemSelections = (WelmeVio.BA.BackupSelections.SystemSelections)((ISystemSelectionsCollection)origSelections).SystemSelections;
                // When the edition has VSS disabled, an empty VssSelections is used, so the
                // expansion finds no components.
                if (EditionManager.VssEnabled)
                {
                    VssSelections = new WelmeVio.BA.BackupSelections.VssSelections(((IVssSelectionsCollection)origSelections).VssSelections);
                }
                else
                {
                    VssSelections = new WelmeVio.BA.BackupSelections.VssSelections();
                }

                // The factory also builds csvCollection, which the CSV check below reads. The
                // expansion is taken before the CSV handling edits VssSelections, so the cached
                // result reflects the selections as they were loaded.
                expandedVssSelections = new Lazy<IVssExpandedSelections>(this.calcExpandedVssSelections);
                var value = expandedVssSelections.Value; // ensure it is realized before multi-threaded access
                vssFiles = new Lazy<IEnumerable<string>>(delegate()
                {
                    // The closure captures the expansion computed above, so the required paths are
                    // looked up against that result.
                    return VssApplicationSupport.MetadataCollection.LookupRequiredPaths(value);
                });

                WinImageEngineSelectionsCollection coll;
                // When selected components lie on cluster shared volumes, their Hyper-V selections
                // are moved to the embedded file-copy engine, which runs in place.
                if (!this.CSVCollection.IsEmpty)
                {
                    EmbeddedFileCopyEngine fileCopyEngine = null;

                    // If several embedded file-copy engines are present, the last one found is
                    // used.
                    foreach (IEmbeddedEngine embedded in embeddedEngines)
                    {
                        if (embedded is EmbeddedFileCopyEngine)
                        {
                            fileCopyEngine = embedded as EmbeddedFileCopyEngine;
                        }
                    }

                    fileCopyEngine.ActivityDescription = WinImageEngine.lsCSVBackup;
                    fileCopyEngine.InPlace = true;
                    new FileProtectionSelectionsCollection();

                    // The file-copy engine's selections are cleared so that it backs up only the
                    // Hyper-V items added below.
                    fileCopyEngine.Selections.ClearSelections();
                    List<IComponent> hyperVComponentsAdded = new List<IComponent>();
                    // When every component is on a CSV, all explicitly selected Hyper-V writers
                    // and components move over. Otherwise only the components that are on a CSV
                    // move.
                    if (this.CSVCollection.ComponentsNotOnCSV.Count == 0)
                    {
                        foreach (var selection in expandedVssSelections.Value.ExplicitlySelectedWriters)
                        {
                            if (selection == VssApplicationSupport.WriterGuids.HyperV)
                            {
                                (fileCopyEngine.Selections as FileProtectionSelectionsCollection).VssSelections.AddWriter(selection);
                            }
                        }
                        foreach (var component in expandedVssSelections.Value.ExplicitlySelectedComponents)
                        {
                            if (component.WriterId == VssApplicationSupport.WriterGuids.HyperV)
                            {
                                (fileCopyEngine.Selections as FileProtectionSelectionsCollection).VssSelections.AddComponent(component);
                                hyperVComponentsAdded.Add(component);
                            }
                        }
                    }
                    else
                    {
                        foreach (var component in this.CSVCollection.ComponentsOnCSV)
                        {
                            (fileCopyEngine.Selections as FileProtectionSelectionsCollection).VssSelections.AddComponent(component);
                            hyperVComponentsAdded.Add(component);
                        }
                    }

                    // The Hyper-V writer and each moved component are then removed from the
                    // image's own VSS selections.
                    VssSelections.RemoveWriter(VssApplicationSupport.WriterGuids.HyperV);

                    foreach (var component in hyperVComponentsAdded)
                    {
                        VssSelections.RemoveComponent(component);
                    }
        

                    // Components not on a CSV are added back one by one, so they stay in the image
                    // after the writer was removed. Components flagged IsHyperVOnSMB3 are left
                    // out.
                    foreach (WriterMetadata.Component component in this.CSVCollection.ComponentsNotOnCSV)
                    {
                        if (!component.IsHyperVOnSMB3)
                        {
                            VssSelections.AddComponent(component, true);
                        }
                    }
                }

                // In file-and-folder mode, the file selections of each embedded engine that needs
                // to run are merged with the job's own. The job's selections are rebuilt with the
                // same path, include flag and directory flag. The merged set replaces
                // FileSelections only when the embedded engines contributed active selections.
                if (SupportsFilesAndFolders)
                {
                    var newFileSelections = new FileSelections();

                    foreach (IEmbeddedEngine embeddedEngine in embeddedEngines)
                    {
                        if (embeddedEngine.RequiresExecution)
                        {
                            FileSelections embeddedSelections = embeddedEngine.GetMainJobFileSelections();
                            foreach (FileSelection selection in embeddedSelections.Selections)
                            {
                                newFileSelections.AddSelection(selection);
                            }
                        }
                    }

                    if (newFileSelections.HasActiveSelections)
                    {
                        foreach (ITraverserSelection mainFileSelection in FileSelections)
                        {
                            FileSelection selection = new FileSelection(new WelmeVio.BA.IO.DirectoryPicker.DPTreeView.PathInfo(mainFileSelection.Path), mainFileSelection.IsInclude, mainFileSelection.IsDirectory);
                            newFileSelections.AddSelection(selection);
                        }

                        FileSelections = newFileSelections;
                    }
                }
                else
                {
                    // In volume mode, each path from an embedded engine that needs to run must lie
                    // on an included volume. A file-copy engine's path causes its volume to be
                    // added. For the Exmerge engine, the first path outside the volumes adds a
                    // critical condition and stops checking that engine.
                    foreach (IEmbeddedEngine embeddedEngine in embeddedEngines)
                    {
                        if (!embeddedEngine.RequiresExecution)
                        {
                            continue;
                        }

                        foreach (FileSelection fs in embeddedEngine.GetMainJobFileSelections().Selections)
                        {
                            if (VolumeSelections.IsVolumeIncludedForPath(fs.Path))
                            {
                                continue;
                            }

                            if (embeddedEngine is EmbeddedExmergeEngine)
                            {
                                report.DestinationCheck.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_EMBEDDED_EXMERGE_DESTINATION_NOT_INCLUDED_IN_VOLUMES, string.Empty, category));
                                break;
                            }

                            if (embeddedEngine is EmbeddedFileCopyEngine)
                            {
                                VolumeSelections.AddVolumeSelection(new VolumeSelection(fs.Path));
                            }
                        }
                    }

                }

                // Uses the CSV collection built before the edits above. If CSVs are involved but
                // no file-copy engine needs to run, a major warning about the unprepared staging
                // disk is raised.
                if (!this.CSVCollection.IsEmpty)
                {
                    foreach (IEmbeddedEngine embeddedEngine in embeddedEngines)
                    {
                        if (embeddedEngine is EmbeddedFileCopyEngine && !embeddedEngine.RequiresExecution)
                        {
                            report.DestinationCheck.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.CSV_STAGING_DISK_NOT_SET_UP, string.Empty, category));
                        }
                    }
                }

                coll = (WinImageEngineSelectionsCollection)origSelections;
                // This runs only when bare metal is off and no upgrade has been performed. It
                // starts detection of the volumes bare metal needs; the registry flag, false by
                // default, decides whether service checks are ignored. If WaitForValueFiveMins
                // returns false, nothing more is done.
                if (!coll.SystemSelections.BareMetal && !BareMetalUpgrade.Instance.BareMetalUpgradePerformed)
                {
                    BareMetalVolumesInfoReader r = new BareMetalVolumesInfoReader(BareMetalVolumesInfo.Instance);
                    r.StartDetection(((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsBool(string.Empty, "VSSIgnoreCheckServicesInWinImageEngine", false));

                    LoggingHelper.LogDebug(this, "Started BMR volumes detection process...", "SetupSelectionInstructions", 0x57E);

                    if (BareMetalVolumesInfo.Instance.BareMetalRequiredVolumes.WaitForValueFiveMins("SetupSelectionInstructions", 0x580))
                    {
                        BareMetalRequiredVolumes volumes = BareMetalVolumesInfo.Instance.BareMetalRequiredVolumes.Value;

                        if (BareMetalUpgrade.Instance.IsBareMetalPossible(volumes))
                        {
                            bool needsUpdate;
                            bool possible;
                            // SourcePaths is read after the merges above, so the volume and file
                            // selections compared here already include what the embedded engines
                            // added.
                            BareMetalUpgrade.Instance.CheckUpgrade(volumes, this.SourcePaths, out needsUpdate, out possible);
                            if (needsUpdate)
                            {
                                if (possible)
                                {
                                    // Bare metal is switched on in both the job's collection and
                                    // this instance's copy, so AllCritical reports true
                                    // afterwards.
                                    coll.SystemSelections.BareMetal = true;
                                    SystemSelections.BareMetal = true;
                                }
                                else
                                {
                                    // An upgrade that is needed but not possible adds a critical
                                    // condition that recommends it.
                                    report.DestinationCheck.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_BARE_METAL_UPGRADE_RECOMMENDED, "", category));
                                }
                            }

                        }
                    }
                }
            }
        }
        #endregion Instructions
    }
}
