/*
 * Holds one Volume Shadow Copy writer's metadata: its identity, usage, excluded files, restore
 * settings and a flat list of components, each with its file descriptors and dependencies. The
 * constructor points every component back at its writer, and the component tree is rebuilt on
 * demand from that flat list: Children asks the writer for immediate children, TopLevelComponents
 * keeps those under no other component, and RealTopLevelComponents swaps dummy placeholders for
 * their children. Dependencies resolve through the WriterMetadataCollection, which is assigned
 * after construction. Volume lists are derived from file paths by walking components, children and
 * dependencies. Filter builds a new writer holding shallow copies of only the components that
 * match a set of backed-up components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Traverser;
using WelmeVio.Config;
using System.IO;
using WelmeVio.Functional;

namespace WelmeVio.VSSInterop {
    [Serializable]
    public class WriterMetadata : IPrettyPrintable {
        private Guid instanceId;
        private Guid writerId;
        private string writerName;
        private UsageType usage;
        private SourceType source;

        /// <summary>
        /// Stored exactly as the caller passed it; the constructor does not copy it.
        /// </summary>
        private ICollection<FileDesc> excludeFiles;
        /// <summary>
        /// Flat list holding every component of the writer, nested ones included; the tree is
        /// derived from logical paths through ComponentUtil.
        /// </summary>
        private ICollection<Component> components;
        private RestoreInfoType restoreInfo;

        /// <summary>
        /// Not set by the constructor; DependencyComponents dereferences it, so it must be assigned
        /// before any dependency is enumerated.
        /// </summary>
        private WriterMetadataCollection writerMetadataCollection;

        public Guid InstanceId => instanceId;

        public Guid WriterId => writerId;

        public string WriterName => writerName;

        public UsageType Usage => usage;

        public SourceType Source => source;

        public ICollection<FileDesc> ExcludeFiles => excludeFiles;

        public ICollection<Component> Components => components;

        /// <summary>
        /// Yields components whose flags lack NotSystemState, in list order; with flags 5 the bit 4
        /// is set and the component is skipped, with flags 3 it is yielded.
        /// </summary>
        public IEnumerable<Component> SystemComponents
        {
            get
            {
                foreach (var component in Components)
                {
                    if(!component.IsNotSystemState)
                        yield return component;
                }
            }
        }

        public RestoreInfoType RestoreInfo => restoreInfo;

        /// <summary>
        /// Lazily filled cache for DisplayWriterName; an empty computed result is recomputed on
        /// every read because the check is IsNullOrEmpty.
        /// </summary>
        string displayWriterName;

        const string writerString = "writer";
        const string writerString2 = "Writer";

        public string DisplayWriterName
        {
            get
            {
                // writerName must be non-null here, since GetWriterName calls IndexOf on it.
                if (string.IsNullOrEmpty(displayWriterName))
                    displayWriterName = GetWriterName(writerName);
                return displayWriterName;
            }
        }

        /// <summary>
        /// Cuts the name at the first "writer", or at "Writer" if the lowercase form is absent,
        /// then splits camel case. Example: "BackupCompleteWriter" has no "writer", "Writer" is at
        /// 14, Remove gives "BackupComplete", and splitting gives "Backup Complete". A match at
        /// index 0 leaves the name whole, and a name like "System Writer" keeps its trailing space
        /// ("System ").
        /// </summary>
        private string GetWriterName(string writerName)
        {
            string result = writerName;

            // remove all trailing text that contains "Writer" or "writer"
            int index = result.IndexOf(writerString);
            if (index < 0)
                index = result.IndexOf(writerString2);
            if (index > 0)
                result = result.Remove(index);

            // add space to camel case (e.g., BackupComplete => Backup Complete)
            result = AddSpaceToCamelCase(result);

            return result;
        }

        /// <summary>
        /// Inserts one space before the first uppercase letter that follows a lowercase or other
        /// non-space, non-uppercase character, then recurses on the new string, so each call adds
        /// at most one space and the depth equals the number of spaces added. Runs of capitals stay
        /// together: "SQLServer" is unchanged because each capital follows a capital.
        /// </summary>
        private string AddSpaceToCamelCase(string target)
        {
            string result = target;

            // iterate from 2nd character
            for(int i = 0; i < result.Length; ++i)
                if (char.IsUpper(result[i]) && i > 0 && !char.IsWhiteSpace(result[i - 1]) && !char.IsUpper(result[i - 1]))
                {
                    result = result.Insert(i, " ");
                    return AddSpaceToCamelCase(result);
                }

            return result;
        }

        /// <summary>
        /// A component counts as top level only if IsSubcomponentOf reports it under none of the
        /// writer's components; this costs one pass over the list for each component checked.
        /// </summary>
        private bool IsTopLevelComponent(IComponent icomponent)
        {
            // it's top-level only if it's not child of another component
            foreach (Component component in components)
                if (ComponentUtil.IsSubcomponentOf(icomponent, component))
                    return false;
            return true;
        }

        /// <summary>
        /// Lazy and recomputed on each enumeration, so with n components a full pass makes n by n
        /// subcomponent checks.
        /// </summary>
        public IEnumerable<Component> TopLevelComponents
        {
            get
            {
                foreach (Component component in components)
                    if (IsTopLevelComponent(component))
                        yield return component;
            }
        }

        /// <summary>
        /// Dummy components are placeholders and are never yielded; each is replaced by its
        /// immediate children, recursively, so a dummy under a dummy is also flattened. A dummy
        /// with no children contributes nothing.
        /// </summary>
        private static IEnumerable<Component> getRealTopLevelComponents(IEnumerable<Component> components)
        {
            foreach (var c in components)
                if (c.IsDummy)
                {
                    foreach (var g in getRealTopLevelComponents(c.Children))
                        yield return g;
                }
                else
                    yield return c;
        }

        public IEnumerable<Component> RealTopLevelComponents
            => getRealTopLevelComponents(TopLevelComponents);

        /// <summary>
        /// Scans the whole flat list on each call; only immediate children, as judged by
        /// ComponentUtil.IsChildOf, are yielded.
        /// </summary>
        public IEnumerable<Component> GetChildComponents(IComponent component)
        {
            // find every components that is immediate child of param component
            foreach(Component c in components)
                if (ComponentUtil.IsChildOf(c, component))
                    yield return c;
        }

        /// <summary>
        /// Unions VolumesRecursive of each top-level component in first-seen order. Deduplication
        /// here is exact string comparison, while each component's VolumesRecursive already drops
        /// case-insensitive repeats within itself.
        /// </summary>
        public IEnumerable<string> RequiredVolumes
        {
            get
            {
                List<string> seen = new List<string>();
                foreach (Component c in TopLevelComponents)
                    foreach (string vol in c.VolumesRecursive)
                        if (!seen.Contains(vol))
                        {
                            seen.Add(vol);
                            yield return vol;
                        }
            }
        }

        /// <summary>
        /// True only for BootableSystemState and SystemService; Undefined, UserData and Other give
        /// false.
        /// </summary>
        public bool IsSystemStateWriter => Usage == UsageType.BootableSystemState || Usage == UsageType.SystemService;

        public WriterMetadata(Guid instanceId, Guid writerId, string writerName, UsageType usage, SourceType source,
                              ICollection<FileDesc> excludeFiles, ICollection<Component> components, WriterMetadata.RestoreInfoType restoreInfo)
        {
            this.instanceId = instanceId;
            this.writerId = writerId;
            this.writerName = writerName;
            this.usage = usage;
            this.source = source;
            this.excludeFiles = excludeFiles;
            this.components = components;
            this.restoreInfo = restoreInfo;

            // Each component gets a back-reference to this instance; Children and
            // DependencyComponents resolve through it. Filter passes copies of the kept
            // components into a new instance, so the copies' children are looked up only among
            // the kept components and the original writer keeps its own.
            foreach (Component c in this.components)
                c.WriterMetadata = this;
        }

        /// <summary>
        /// A backed-up entry matches when it is the same component, lies under it, or it lies under
        /// the entry; so naming a parent keeps its descendants and naming a child keeps its
        /// ancestors. With successfulComponentsOnly set, entries whose BackupSuccessful is false
        /// are ignored. An empty filter matches nothing.
        /// </summary>
        private static bool containsComponent(IEnumerable<IBackedUpComponent> components, IComponent component,
                                              bool successfulComponentsOnly)
        {
            foreach (IBackedUpComponent c in components)
            {
                if (!successfulComponentsOnly || c.BackupSuccessful)
                {
                    if (ComponentUtil.AreSame(c, component) || ComponentUtil.IsSubcomponentOf(c, component) || ComponentUtil.IsSubcomponentOf(component, c))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Identity, usage, source, exclusions and restore info are shared with this instance, not
        /// copied. Only the component list and the components in it are new.
        /// </summary>
        public WriterMetadata Filter(IEnumerable<IBackedUpComponent> filterComponents,
                                     bool successfulComponentsOnly)
        {
            // filters the component according to the passed filter
            List<Component> comps = new List<Component>();

            // Each kept component is copied before it goes to the new instance, whose constructor
            // then overwrites the copy's writer back-reference; the originals keep pointing at
            // this writer.
            foreach (Component c in components)
                if (containsComponent(filterComponents, c, successfulComponentsOnly))
                    comps.Add(c.Copy());

            // The returned writer has no WriterMetadataCollection, so it needs one assigned before
            // its components' DependencyComponents are enumerated.
            return new WriterMetadata(instanceId, writerId, writerName, usage, source, excludeFiles,
                                      comps, restoreInfo);
        }

        internal WriterMetadataCollection WriterMetadataCollection
        {
            get { return writerMetadataCollection; }
            set { writerMetadataCollection = value; }
        }

        /// <summary>
        /// Reads RestoreInfo and the collections without null checks, so they must be set for this
        /// to succeed.
        /// </summary>
        public PrettyPrinter PrettyPrint()
        {
            return

                PrettyPrinter.FormatLine("Writer id: {0}", WriterId) +
                PrettyPrinter.FormatLine("Instance id: {0}", InstanceId) +
                PrettyPrinter.FormatLine("Writer name: {0}", WriterName) +
                PrettyPrinter.FormatLine("Usage: {0}", Usage) +
                PrettyPrinter.FormatLine("Source: {0}", Source) +

                PrettyPrinter.Line("Excluded files:") +
                PrettyPrinter.Enumerate(ExcludeFiles, "File desc:").Indent() +

                PrettyPrinter.Line("Components:") +
                PrettyPrinter.Enumerate(Components, "Component:").Indent() +
                PrettyPrinter.Line("Restore info:") +
                RestoreInfo.PrettyPrint().Indent();
        }

        [Flags]
        public enum FileSpecBackupType : long
        {
            Empty                     = 0,
            FullBackupRequired        = 1,
            DifferentialBackupRequired = 2,
            IncrementalBackupRequired = 4,
            LogBackupRequired         = 8,
            FullSnapshotRequired      = 256,
            DifferentialSnapshotRequired = 512,
            IncrementalSnapshotRequired = 1024,
            LogSnapshotRequired       = 2048,
            CreatedDuringBackup       = 65536,
            AllBackupRequired         = 15,
            AllSnapshotRequired       = 3840,
        }

        [Serializable]
        public class FileDesc : IFileDesc, IPrettyPrintable
        {
            /// <summary>
            /// Volume root derived from Path on first use; a null or whitespace result is
            /// recomputed on the next call.
            /// </summary>
            string cachedVolume;

            string path;
            string fileSpec;
            bool recursive;
            string alternateLocation;
            FileSpecBackupType backupTypeMask;

            /// <summary>
            /// Read once from configuration by the static constructor, defaulting to false, and
            /// shared by every FileDesc in the process.
            /// </summary>
            static bool filterOutFilesCreatedDuringBackup;

            static FileDesc()
            {
                filterOutFilesCreatedDuringBackup = ConfigHelper.Default.GetPropertyAsBool("BackupSettings", "FilterOutFilesCreatedDuringBackup", false);
            }

            public FileDesc(string path, string fileSpec, bool recursive,
                            string alternateLocation, FileSpecBackupType backupTypeMask)
            {
                // Environment.ExpandEnvironmentVariables throws on null, so path, fileSpec and
                // alternateLocation must be non-null; the short overload passes string.Empty for
                // the alternate location for this reason.
                this.path = Environment.ExpandEnvironmentVariables(path);
                // A bare drive such as "C:" becomes "C:\", the drive root, rather than a
                // drive-relative path.
                if (this.path.EndsWith(":"))
                    this.path += "\\";
                this.fileSpec = Environment.ExpandEnvironmentVariables(fileSpec);
                this.recursive = recursive;
                this.alternateLocation = Environment.ExpandEnvironmentVariables(alternateLocation);
                this.backupTypeMask = backupTypeMask;
            }

            public FileDesc(string path, string fileSpec, bool recursive)
                : this(path, fileSpec, recursive, string.Empty, WriterMetadata.FileSpecBackupType.Empty)
            {
            
            }

            #region IFileDesc Members

            public string Path => path;

            public string FileSpec => fileSpec;

            public bool Recursive => recursive;

            public string AlternateLocation => alternateLocation;

            public FileSpecBackupType BackupTypeMask => backupTypeMask;

            /// <summary>
            /// Tests bit 65536; the mask is a positive long, so any set bit gives a value above
            /// zero.
            /// </summary>
            public bool IsCreatedDuringBackup => (BackupTypeMask & WriterMetadata.FileSpecBackupType.CreatedDuringBackup) > 0;

            public static bool FilterOutFilesCreatedDuringBackup => filterOutFilesCreatedDuringBackup;

            public string Volume => GetVolume(getRealVolume: false);

            /// <summary>
            /// Recomputed on every read from the cached root and Path; only the plain root is
            /// cached.
            /// </summary>
            public string RealVolume => GetVolume(getRealVolume: true);

            private string GetVolume(bool getRealVolume)
            {
                if (string.IsNullOrWhiteSpace(cachedVolume))
                    cachedVolume = VolumeUtils.GetVolumeRoot(Path);
                if (!getRealVolume)
                    return cachedVolume;
                else
                    return VolumeUtils.GetRealVolumeRoot(cachedVolume, Path);
            }

            #endregion

            /// <summary>
            /// Path.Combine puts a separator between the two parts, so "C:\Data" and "*.mdf" give
            /// "C:\Data\*.mdf"; if Combine throws, the two strings are joined as they are.
            /// </summary>
            public string FullPath
            {
                get
                {
                    try
                    {
                        return System.IO.Path.Combine(Path, FileSpec);
                    }
                    catch {
                        return Path + FileSpec;
                    }
                }
            }

            public PrettyPrinter PrettyPrint()
            {
                return

                    PrettyPrinter.FormatLine("Path: {0}", Path) +
                    PrettyPrinter.FormatLine("FileSpec: {0}", FileSpec) +
                    PrettyPrinter.FormatLine("Recursive: {0}", Recursive) +
                    PrettyPrinter.FormatLine("AlternateLocation: {0}", AlternateLocation) +
                    PrettyPrinter.FormatLine("BackupTypeMask: 0x{0:X8}", (long)BackupTypeMask) +
                    PrettyPrinter.FormatLine("FileSpecBackupType.CreatedDuringBackup: {0}", IsCreatedDuringBackup ? "yes" : "no");
            }
        }
        

        [Serializable]
        public class ComponentIdentifier : IComponent, IPrettyPrintable
        {
            private Guid writerId;
            private string logicalPath;
            private string componentName;
            private ComponentError componentError;

            public ComponentIdentifier(Guid writerId, string logicalPath, string componentName)
            {
                this.writerId = writerId;
                this.logicalPath = logicalPath;
                this.componentName = componentName;
            }

            public Guid WriterId => writerId;

            public string LogicalPath => logicalPath;

            public string ComponentName => componentName;

            /// <summary>
            /// Mutable after construction; CreateDummyComponent sets it through the object
            /// initializer.
            /// </summary>
            public ComponentError Error
            {
                get { return componentError; }
                set { componentError = value; }
            }

            /// <summary>
            /// Virtual so Component can append its own fields; error lines are added only when an
            /// error is present.
            /// </summary>
            public virtual PrettyPrinter PrettyPrint()
            {
                var result =

                    PrettyPrinter.FormatLine("Writer id: {0}", WriterId) +
                    PrettyPrinter.FormatLine("Logical path: {0}", LogicalPath) +
                    PrettyPrinter.FormatLine("Component name: {0}", ComponentName);

                if (Error != null)
                    result += Error.PrettyPrint();

                return result;
            }

        }

        [Serializable]
        public class BackedUpComponent : ComponentIdentifier, IBackedUpComponent
        {
            bool backupSuccessful;

            public BackedUpComponent(Guid writerId, string logicalPath, string componentName, bool backupSuccessful)
                : base(writerId, logicalPath, componentName)
            {
                this.backupSuccessful = backupSuccessful;
            }

            #region IBackedUpComponent Members

            public bool BackupSuccessful => backupSuccessful;

            #endregion
        }

        public class ComponentUI
        {
            public string Name { get; set; }

            public string Caption { get; set; }
        }

        /// <summary>
        /// Component equality goes through ComponentUtil.AreSame rather than reference identity,
        /// and the tree properties need the writer back-reference set by the WriterMetadata
        /// constructor.
        /// </summary>
        [Serializable]
        public class Component : ComponentIdentifier, IComponentInfo, IComponentInstance, IComponentWithType, IComponentTree, IComponentWithCaption, IPrettyPrintable, IEquatable<Component>
        {
            private bool isDummy;
            private bool isTopLevel;

            private Guid instanceId;
            private ComponentType type;
            private string caption;
            private byte[] icon;
            private bool restoreMetadata;
            private bool notifyOnBackupComplete;
            private bool selectable;
            private bool selectableForRestore;
            private int componentFlags;

            private ICollection<FileDesc> files;
            private ICollection<FileDesc> databaseFiles;
            private ICollection<FileDesc> databaseLogFiles;
            private ICollection<ComponentIdentifier> dependencies;

            private WriterMetadata writerMetadata;

            public Component(Guid instanceId, Guid writerId, ComponentType type, string logicalPath, string componentName, string caption, byte[] icon, bool restoreMetadata, bool notifyOnBackupComplete, bool selectable,
                             bool selectableForRestore, ICollection<FileDesc> files, ICollection<FileDesc> databaseFiles, ICollection<FileDesc> databaseLogFiles, ICollection<ComponentIdentifier> dependencies, int componentFlags) : 
                base (writerId, logicalPath, componentName)
            {
                this.isDummy = false;
                this.instanceId = instanceId;
                this.type = type;
                this.caption = caption;
                this.icon = icon;
                this.restoreMetadata = restoreMetadata;
                this.notifyOnBackupComplete = notifyOnBackupComplete;
                this.selectable = selectable;
                this.selectableForRestore = selectableForRestore;
                this.files = files;
                this.databaseFiles = databaseFiles;
                this.databaseLogFiles = databaseLogFiles;
                this.dependencies = dependencies;

                this.componentFlags = componentFlags;

                // process missing path
                this.isTopLevel = string.IsNullOrEmpty(logicalPath);
            }

            /// <summary>
            /// Builds a placeholder with empty file, database, log and dependency arrays, so
            /// AllFiles and Volumes yield nothing for it, and with both selectable flags true.
            /// isDummy is set in the initializer, which can reach the private field from inside the
            /// class.
            /// </summary>
            public static WriterMetadata.Component CreateDummyComponent(Guid instanceId, Guid writerId, ComponentType componentType,
                                                                        string logicalPath, string componentName, ComponentError error, int componentFlags)
            {
                return new Component(instanceId, writerId, componentType, logicalPath, componentName, string.Empty, new byte[] { }, false, false, true,
                                     true, new FileDesc[] { }, new FileDesc[] { }, new FileDesc[] { }, new ComponentIdentifier[] { }, componentFlags)
                       { isDummy = true, Error = error };
            }

            #region IComponentInfo Members

            public Guid InstanceId => instanceId;

            public ComponentType Type => type;

            public string Caption => caption;

            public byte[] Icon => icon;

            public bool RestoreMetadata => restoreMetadata;

            public bool NotifyOnBackupComplete => notifyOnBackupComplete;

            public bool Selectable => selectable;

            public bool SelectableForRestore => selectableForRestore;

            public ICollection<FileDesc> Files => files;

            public ICollection<FileDesc> DatabaseFiles => databaseFiles;

            public ICollection<FileDesc> DatabaseLogFiles => databaseLogFiles;

            public ICollection<ComponentIdentifier> Dependencies => dependencies;

            #endregion

            public bool IsDummy => isDummy;

            public bool IsTopLevel
            {
                get { return isTopLevel; }
                set { isTopLevel = value; }
            }

            /// <summary>
            /// A component can be named directly if it is top level or its writer marked it
            /// selectable.
            /// </summary>
            public bool CanBeExplicitlyIncluded => IsTopLevel || Selectable;

            public int ComponentFlags
            {
                get { return componentFlags; }
                set { componentFlags = value; }
            }

            /// <summary>
            /// Bit 4 of the flags; a component without it is treated as system state by
            /// SystemComponents.
            /// </summary>
            public bool IsNotSystemState => (ComponentFlags & (int)VssComponentFlags.NotSystemState) > 0;

            public bool IsHyperVReplica
            {
                get
                {
                    foreach (FileDesc file in Files)
                    {
                        // [2018/01/09] \\?\Volume{cde8478a-51ff-4b24-b1f8-1e524cd16c95}\Hyper-V Replica\Virtual Machines
                        // [2018/01/09] \\?\Volume{721ea066-58db-4da8-9e6b-78d6380ee79b}
                        // there can be multiple Files; just assume the first one can give us the correct answer
                        return file.Path.Contains(@"\Hyper-V Replica\Virtual Machines");
                    }
                    return false;
                }
            }

            /// <summary>
            /// Checks only Files, not database or log files, and is true if any one of them is on a
            /// network volume.
            /// </summary>
            public bool IsOnNetworkShare => Files.Any(f => Traverser.Path.FromString(f.Path).IsOnNetworkVolume);

            /// <summary>
            /// Requires both the Hyper-V writer id from ComponentUtil and at least one file on a
            /// network share.
            /// </summary>
            public bool IsHyperVOnSMB3 => WriterId == ComponentUtil.HyperVGuid && IsOnNetworkShare;

            /// <summary>
            /// Yields plain files, then database files, then log files, in that order.
            /// </summary>
            public IEnumerable<FileDesc> AllFiles
            {
                get
                {
                    foreach (FileDesc f in Files)
                        yield return f;
                    foreach (FileDesc f in DatabaseFiles)
                        yield return f;
                    foreach (FileDesc f in DatabaseLogFiles)
                        yield return f;
                }
            }

            /// <summary>
            /// One entry per file, so repeats are kept; VolumesRecursive removes them.
            /// </summary>
            public IEnumerable<string> Volumes
            {
                get
                {
                    foreach (FileDesc f in AllFiles)
                        yield return f.Volume;
                }
            }

            public IEnumerable<string> RealVolumes
            {
                get
                {
                    foreach (FileDesc f in AllFiles)
                        yield return f.RealVolume;
                }
            }

            /// <summary>
            /// Walks own volumes, then each child's, then each dependency's, recursing through the
            /// same property; repeats are left for VolumesRecursive to drop.
            /// </summary>
            private IEnumerable<string> volumesRecursive
            {
                get
                {
                    foreach (string f in Volumes)
                        yield return f;
                    foreach (Component c in Children)
                        foreach (string vol in c.volumesRecursive)
                            yield return vol;
                    foreach (Component c in DependencyComponents)
                        foreach (string vol in c.volumesRecursive)
                            yield return vol;
                }
            }

            /// <summary>
            /// Drops repeats case-insensitively by comparing upper-cased strings but yields the
            /// first spelling seen, so "c:\" followed by "C:\" yields only "c:\".
            /// </summary>
            public IEnumerable<string> VolumesRecursive
            {
                get
                {
                    List<string> seen = new List<string>();
                    foreach (string vol in volumesRecursive)
                    {
                        string vol_upper = vol.ToUpper();
                        if (!seen.Contains(vol_upper))
                        {
                            seen.Add(vol_upper);
                            yield return vol;
                        }
                    }
                }
            }

            /// <summary>
            /// Write-only; set by the WriterMetadata constructor so Children and
            /// DependencyComponents can resolve through the owning writer.
            /// </summary>
            internal WriterMetadata WriterMetadata
            {
                set { writerMetadata = value; }
            }

            /// <summary>
            /// Shallow copy: the file lists, dependencies and icon array are shared with the
            /// original, and the writer back-reference is copied until a new owner overwrites it.
            /// </summary>
            internal Component Copy() => (Component)MemberwiseClone();

            /// <summary>
            /// Without a back-reference there is nothing to search, so an empty array is returned
            /// instead of null.
            /// </summary>
            public IEnumerable<Component> Children
            {
                get
                {
                    if (writerMetadata != null)
                        return writerMetadata.GetChildComponents(this);

                    return new WriterMetadata.Component[] { };
                }
            }

            /// <summary>
            /// Explicit implementation that returns the same children typed as IComponentTree.
            /// </summary>
            IEnumerable<IComponentTree> IComponentTree.Children
            {
                get
                {
                    foreach (Component c in Children)
                        yield return c;
                }
            }

            /// <summary>
            /// Each dependency identifier is looked up in the collection, which may return zero or
            /// several components; nothing is yielded when no writer is attached.
            /// </summary>
            public IEnumerable<Component> DependencyComponents
            {
                get
                {
                    if (writerMetadata == null) yield break;

                    foreach (ComponentIdentifier component in Dependencies)
                        foreach (Component comp in writerMetadata.WriterMetadataCollection.LookupDependency(component))
                            yield return comp;
                }
            }

            public override PrettyPrinter PrettyPrint()
            {
                return base.PrettyPrint() +
                    PrettyPrinter.FormatLine("Caption: {0}", Caption) +
                    PrettyPrinter.FormatLine("ComponentFlags: 0x{0:X4}", componentFlags) +
                    PrettyPrinter.FormatLine("VSS_CF_NOT_SYSTEM_STATE: {0}", IsNotSystemState ? "yes" : "no") +
                    PrettyPrinter.FormatLine("Selectable: {0}", Selectable) +
                    PrettyPrinter.FormatLine("Selectable for restore: {0}", SelectableForRestore) +
                    PrettyPrinter.Line("Files:") +
                    PrettyPrinter.Enumerate(Files, "File desc:").Indent() +
                    PrettyPrinter.Line("Database files:") +
                    PrettyPrinter.Enumerate(DatabaseFiles, "File desc:").Indent() +
                    PrettyPrinter.Line("Database log files:") +
                    PrettyPrinter.Enumerate(DatabaseLogFiles, "File desc:").Indent() +
                    PrettyPrinter.Line("Dependencies:") +
                    PrettyPrinter.Enumerate(Dependencies, "Dependency:").Indent();
            }

            public bool Equals(Component other)
            {
                return (other == null) ? false : (ComponentUtil.AreSame(this, other));
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                Component c = obj as Component;
                if (c == null) return false;
                return ComponentUtil.AreSame(this, c);
            }

            /// <summary>
            /// Hashes only ComponentName, so ComponentName must be non-null, and components sharing
            /// a name fall into the same hash bucket whatever their paths.
            /// </summary>
            public override int GetHashCode()
            {
                return ComponentName.GetHashCode();
            }

            public static bool operator ==(Component c1, Component c2)
            {
                // The object casts compare to null by reference, so this operator does not call
                // itself; if either side is null the result is true only when both are.
                if (((object)c1 == null) || ((object)c2 == null))
                    return Object.Equals(c1, c2);
                return ComponentUtil.AreSame(c1, c2);
            }

            public static bool operator !=(Component c1, Component c2)
            {
                // These null comparisons go through the overloaded == above, which handles null
                // without recursion.
                if ((c1 == null) || (c2 == null))
                    return !Object.Equals(c1, c2);
                return !ComponentUtil.AreSame(c1, c2);
            }
        }

        /// <summary>
        /// Holds the writer's restore settings; the mapping collection is stored as passed and
        /// printed as file descriptors.
        /// </summary>
        public class RestoreInfoType : IPrettyPrintable
        {
            private RestoreMethod method;
            private string service;
            private string userProcedure;
            private WriterRestore writerRestore;
            private bool rebootRequired;
            private ICollection<FileDesc> alternateLocationMappings;

            public RestoreInfoType(RestoreMethod method, string service, string userProcedure, WriterRestore writerRestore,
                               bool rebootRequired, ICollection<FileDesc> alternateLocationMappings)
            {
                this.method = method;
                this.service = service;
                this.userProcedure = userProcedure;
                this.writerRestore = writerRestore;
                this.rebootRequired = rebootRequired;
                this.alternateLocationMappings = alternateLocationMappings;
            }

            public RestoreMethod Method => method;

            public string Service => service;

            public string UserProcedure => userProcedure;

            public WriterRestore WriterRestore => writerRestore;

            public bool RebootRequired => rebootRequired;

            public ICollection<FileDesc> AlternateLocationMappings => alternateLocationMappings;

            public PrettyPrinter PrettyPrint()
            {
                return

                    PrettyPrinter.FormatLine("Method: {0}", Method) +
                    PrettyPrinter.FormatLine("Service: {0}", Service) +
                    PrettyPrinter.FormatLine("User procedure: {0}", UserProcedure) +
                    PrettyPrinter.FormatLine("Writer restore: {0}", WriterRestore) +
                    PrettyPrinter.FormatLine("Reboot required: {0}", RebootRequired) +

                    PrettyPrinter.Line("Alternate location mappings:") +
                    PrettyPrinter.Enumerate(AlternateLocationMappings, "File desc:").Indent();
            }
        }

        /// <summary>
        /// Only BootableSystemState and SystemService make IsSystemStateWriter true.
        /// </summary>
        public enum UsageType
        {
            Undefined,
            BootableSystemState,
            SystemService,
            UserData,
            Other,
        }

        public enum SourceType
        {
            Undefined,
            TransactedDb,
            NonTransactedDb,
            Other,
        }

        public enum RestoreMethod
        {
            UNDEFINED,
            RESTORE_IF_NOT_THERE,
            RESTORE_IF_CAN_REPLACE,
            STOP_RESTORE_START,
            RESTORE_TO_ALTERNATE_LOCATION,
            RESTORE_AT_REBOOT,
            RESTORE_AT_REBOOT_IF_CANNOT_REPLACE,
            CUSTOM,
            RESTORE_STOP_START,
        }

        public enum WriterRestore
        {
            UNDEFINED,
            NEVER,
            IF_REPLACE_FAILS,
            ALWAYS,
        }

        /// <summary>
        /// Bit values tested with a bitwise and against ComponentFlags; IsNotSystemState checks the
        /// value 4.
        /// </summary>
        public enum VssComponentFlags : int
        {
            BackupRecovery = 1,
            AppRollbackupRecovery = 2,
            NotSystemState = 4,
        }
    }
}
