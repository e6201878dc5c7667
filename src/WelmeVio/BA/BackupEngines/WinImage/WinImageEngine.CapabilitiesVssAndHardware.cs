/*
 * Describes the WinImage image engine's fixed capabilities, reads saved VSS metadata for it, and
 * turns a backup destination into the target path and settings the engine's instructions use. The
 * capabilities class allows only full backups in overwrite mode and reports files-and-folders
 * support from the Windows edition and version. VssMetadataProvider scans a metadata directory for
 * the component document and per-writer XML files, reading each set once on first access.
 * Instructions.SetupHardware must run before UseBackupPath is read, because that property reads
 * Destination, which SetupHardware assigns; the iSCSI and NAS branches call UseBackupPath only
 * after that assignment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.FileCatalogue;
using WelmeVio.VSSInterop;
using static WelmeVio.Replicator.VssFactory;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.NAS;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;

using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupEngines.WinImage {
    /// <summary>
    /// Capabilities of the WinImage engine.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.EngineOptions)]
    public partial class WinImageEngineCapabilities : EngineCapabilities {
        /// <summary>
        /// Constructor
        /// </summary>
        public WinImageEngineCapabilities() {
            // Selections are built when the object is created here, and again after
            // deserialization, because the serialization constructor below does not call
            // setupSelections.
            this.setupSelections();
        }

        /// <summary>
        /// ISerializable Constructor
        /// </summary>
        /// <param name="info">information</param>
        /// <param name="context">streaming object</param>
        public WinImageEngineCapabilities(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        /// <summary>
        /// OnDeserialization event handler
        /// </summary>
        /// <param name="sender">Sender object</param>
        public override void OnDeserialization(object sender) {
            base.OnDeserialization(sender);
            // The base restores its state first, so setupSelections works on the deserialized
            // values.
            this.setupSelections();
        }
        /// <summary>
        /// Determines whether the engine backs up "files and folders"
        /// </summary>
        /// <value><c>true</c> if [supports files and folders]; otherwise, <c>false</c>.</value>
        public override bool SupportsFilesAndFolders {
            // True only when WindowsInfo reports a server edition that is not flagged as older
            // than Windows 7; client editions always get false.
            get { return WindowsInfo.Instance.IsServer && !WindowsInfo.Instance.PreWindows7; }
        }
        /// <summary>
        /// Instantiates the reporting media usage section.
        /// </summary>
        /// <returns>MediaUsageSection</returns>
        public override MediaUsageSection InstantiateReportingMediaUsageSection() {
            return new WinImageMediaUsageSection();
        }
        /// <summary>
        /// Determines the default backup method
        /// </summary>
        /// <value>The default backup method</value>
        public override BackupMethod DefaultBackupMethod {
            get {
                return BackupMethod.Full;
            }
        }
        /// <summary>
        /// Determines the default backup mode
        /// </summary>
        /// <value>The default backup mode</value>
        public override BackupMode DefaultBackupMode {
            get {
                return BackupMode.Overwrite;
            }
        }
        /// <summary>
        /// Backup methods supported by this engine
        /// </summary>
        public override BackupMethod[] BackupMethods {
            // A single-element array built anew on every read, matching DefaultBackupMethod, so
            // Full is the only method a job can choose.
            get { return new BackupMethod[] { BackupMethod.Full }; }
        }
        /// <summary>
        /// Backup modes supported by this engine
        /// </summary>
        public override BackupMode[] BackupModes {
            // Likewise only Overwrite is offered, matching DefaultBackupMode.
            get { return new BackupMode[] { BackupMode.Overwrite }; }
        }
        /// <summary>
        /// Gets a value indicating whether [UI supports engine options].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [UI supports engine options]; otherwise, <c>false</c>.
        /// </value>
        public override bool UI_SupportsEngineOptions {
            get { return true; }
        }

        /// <summary>
        /// Backup file extension
        /// </summary>
        /// <value>The backup file extension.</value>
        public override string BackupFileExtension {
            // Always throws instead of returning a value, so any caller that reads this property
            // for this engine must handle the exception.
            get { throw new ApplicationException("The WinImage Engine does not backup to a single file"); }
        }

        /// <summary>
        /// Does engine supports intraday scheduling
        /// </summary>
        /// <value>The support intraday scheduling.</value>
        public override bool SupportsIntraDayScheduling {
            get { return true; }
        }
        /// <summary>
        /// Does engine support nested selections (ie. files in parents)
        /// </summary>
        public override bool SupportsNestedSelections {
            // Returning false means a selection cannot sit inside another selected parent for this
            // engine.
            get { return false; }
        }
    }
    /// <summary>
    /// Image engine that uses wbadmin.exe to execute the Windows Server backup command.
    /// </summary>
    public partial class WinImageEngine : BackupEngine, 
        IReportCollator, IEngineHasDestinationControls, IEngineHasWizardDestinationControls, IDoVSSBackup {

        #region Shadow Copy / VSS support

        /// <summary>
        /// Reads the VSS backup document and writer metadata from XML files in one directory, each
        /// set computed at most once per instance.
        /// </summary>
        private class VssMetadataProvider : IVssMetadataProvider
        {
            private Traverser.Traverser fsTraverser;
            private bool hasSystemStateBackup;

            /// <summary>
            /// The Lazy wrappers defer the directory scans until BackupDocumentXml or the writer
            /// properties are first read, then cache the result.
            /// </summary>
            private Lazy<string> backupDocumentXml;
            private Lazy<Dictionary<Guid, string>> writerMetadataXml;

            /// <summary>
            /// Both read paths in ReadAllText decode as UTF-16 little-endian without a byte order
            /// mark.
            /// </summary>
            private System.Text.Encoding encoding = new UnicodeEncoding(bigEndian: false, byteOrderMark: false);

            public VssMetadataProvider(Path metdataDirectory, bool hasSystemStateBackup) {
                this.hasSystemStateBackup = hasSystemStateBackup;

                // The filtered traversers in the calc methods wrap this one, and its root path is
                // used to build full paths from the relative keys they return.
                fsTraverser = new FilesystemTraverser(metdataDirectory);

                backupDocumentXml = new Lazy<string>(calcBackupDocumentXml);
                writerMetadataXml = new Lazy<Dictionary<Guid, string>>(calcWriterMetadataXml);

            }

            public string BackupDocumentXml {
                get {
                    return backupDocumentXml.Value;
                }
            }
            public bool HasSystemStateBackup {
                get {
                    return hasSystemStateBackup;
                }
            }
            public Dictionary<Guid, string> WriterMetadataXmlDictionary {
                get {
                    return writerMetadataXml.Value;
                }
            }
            public IEnumerable<string> WriterMetadataXml {
                get {
                    return WriterMetadataXmlDictionary.Values;
                }
            }

            /// <summary>
            /// Returns the first *_Components.xml file that reads without error, with trailing NUL
            /// characters trimmed; files that throw are skipped by the empty catch, and an empty
            /// string comes back if none succeed.
            /// </summary>
            private string calcBackupDocumentXml() {
                var filter = new FilePathFilterWildcard("*_Components.xml");
                var traverser = new FilterTraverser(filter, fsTraverser);

                foreach (var kvp in traverser.GetFiles()) {
                    try {
                        return ReadAllText(fsTraverser.GetPath().Construct(kvp.Key)).TrimEnd('\0');
                    }
                    catch {
                    }
                }

                return string.Empty;
            }
            /// <summary>
            /// Builds a map from writer GUID to XML text; a file whose name does not parse as a
            /// GUID, or that fails to read, is silently skipped, and a later file with the same
            /// GUID replaces the earlier entry.
            /// </summary>
            private Dictionary<Guid, string> calcWriterMetadataXml() {

                var filter = new FilePathFilterWildcard("*_Writer*.xml");

                var ret = new Dictionary<Guid, string>();

                var traverser = new FilterTraverser(filter, fsTraverser);
                foreach (var kvp in traverser.GetFiles()) {
                    try {
                        // The greedy pattern removes everything up to the last "_Writer", ignoring
                        // case: "Meta_Writer11111111-2222-3333-4444-555555555555.xml" becomes
                        // "11111111-2222-3333-4444-555555555555.xml", and the next line strips
                        // ".xml" so the Guid constructor can parse it.
                        var guidString = Regex.Replace(kvp.Key.Name, "^.*_Writer", string.Empty, RegexOptions.IgnoreCase);
                        guidString = Regex.Replace(guidString, @"\.xml$", string.Empty, RegexOptions.IgnoreCase);
                        var guid = new Guid(guidString);

                        string value =  ReadAllText(fsTraverser.GetPath().Construct(kvp.Key));
                        value = value.TrimEnd('\0');

                        ret[guid] = value;
                    }
                    catch {
                    }
                }

                return ret;
            }

            /// <summary>
            /// First opens the file through FileHandle using FullPath, with read access, no sharing
            /// and open-existing; if Create returns false it falls back to File.ReadAllText on
            /// LogicalPath. Exceptions are not caught here and reach the calling loop's catch.
            /// </summary>
            private string ReadAllText(Path path) {
                
                var ret = string.Empty;
                FileHandle fh = new FileHandle();

                if (fh.Create(
                    path.FullPath,
                    EFileAccess.GenericRead,
                    EFileShare.None,
                    ECreationDisposition.OpenExisting,
                    EFileAttributes.Normal
                )) {
                    // The using blocks dispose the reader and the stream built from the handle
                    // once the text has been read.
                    using (var stream = fh.ToFileStream()) {
                        using (var reader = new StreamReader(stream, encoding)) {
                            ret = reader.ReadToEnd();
                        }
                    }
                }
                else {
                    ret = System.IO.File.ReadAllText(path.LogicalPath, encoding);
                }
                

                return ret;

            }
        }

        #endregion
        /// <summary>
        /// Instructions specific for the WinImage Execution. Includes destination information
        /// </summary>
        protected partial class Instructions : IInstructionsForEmbeddedEngine {
            /// <summary>
            /// Sets up destination properties
            /// </summary>
            /// <param name="destination"></param>
            /// <param name="medium"></param>
            /// <param name="useVssFull"></param>
            public void SetupHardware(BackupDestination destination, GenericMedium medium, bool useVssFull) {

                // Set by whichever destination branch matches; if it stays false, the method
                // throws at the end.
                bool supported = false;
                // A fresh VSS open-file setting is made on every call, using a full VSS backup
                // when useVssFull is true and a copy backup otherwise.
                this.openFileSettings = new OpenFileSettings();
                this.openFileSettings.OFM = OpenFileManagerType.VSS;
                this.openFileSettings.VssBackupType = useVssFull ? VssBackupType.VSS_BT_FULL : VssBackupType.VSS_BT_COPY;

                // Destination must be assigned before the branches below, because UseBackupPath
                // reads Destination.BackupScheme.
                this.Destination = destination;
                this.Medium = medium;

                if (destination is HardDrivePoolForImaging) {
                    HardDrivePoolForImaging d = destination as HardDrivePoolForImaging;
                    this.targetPath = d.DestinationPath;
                    this.EjectAfterBackup_Destination = d.EjectAfterBackup;
                    
                    // Only one trailing backslash is removed, e.g. "E:\Backups\" becomes
                    // "E:\Backups".
                    if (this.targetPath.EndsWith("\\"))
                        this.targetPath = this.targetPath.Substring(0, this.targetPath.Length - 1);

                    supported = true;
                }
                else if (destination is RemovableDiskDrive) {
                    RemovableDiskDrive d = destination as RemovableDiskDrive;
                    this.targetPath = d.DestinationPath;
                    this.EjectAfterBackup_Destination = d.EjectAfterBackup;

                    if (this.targetPath.EndsWith("\\"))
                        this.targetPath = this.targetPath.Substring(0, this.targetPath.Length - 1);

                    // Removable disks also record their drive root as MediumIdPath, which no other
                    // branch sets.
                    this.MediumIdPath = d.DrivePathRoot;
                    supported = true;
                }
                else if (destination is ISCSIForImaging) {
                    ISCSIForImaging d = destination as ISCSIForImaging;
                    // The iSCSI target is switched to mount to a drive letter, and targetPath is
                    // only updated when it is already mounted; if it is not mounted, targetPath
                    // keeps its earlier value but the destination still counts as supported.
                    d.MountOption = ISCSIMountOptions.MountToDriveLetter;
                    this.EjectAfterBackup_Destination = false;
                    if (d.IsMounted) {
                        this.targetPath = d.DestinationPath;
                        if (this.UseBackupPath) {
                            // When the NAS-style scheme asks for it, the run's backup path is
                            // appended below the destination path.
                            this.targetPath = System.IO.Path.Combine(this.targetPath, this.RuntimeInstance.BackupPath);
                        }
                        if (this.targetPath.EndsWith("\\"))
                            this.targetPath = this.targetPath.Substring(0, this.targetPath.Length - 1);
                    }
                    supported = true;
                }
                else if (destination is NASForImaging) {
                    NASForImaging d = destination as NASForImaging;
                    this.targetPath = d.DestinationPath;
                    if (this.UseBackupPath) {
                        this.targetPath = System.IO.Path.Combine(this.targetPath, this.RuntimeInstance.BackupPath);
                    }
                    this.EjectAfterBackup_Destination = false;
                    if (this.targetPath.EndsWith("\\"))
                        this.targetPath = this.targetPath.Substring(0, this.targetPath.Length - 1);
                    supported = true;
                }
                else if (destination is LocalDriveForImaging || destination is IBackupDestinationWithDestinationPath) {
                    var d = (IBackupDestinationWithDestinationPath) destination;
                    this.targetPath = d.DestinationPath;
                    this.EjectAfterBackup_Destination = false;
                    // A drive-letter path is cut down to the drive alone, e.g. "D:\Images" becomes
                    // "D:"; a two-character "D:" or a path without a colon in second place is left
                    // unchanged.
                    if ((this.targetPath.Length > 2) && (this.targetPath[1] == ':'))
                        this.targetPath = this.targetPath.Substring(0, 2);
                    supported = true;
                }
                
                // This check runs after the branch chain and overrides the eject flag with the
                // inner portable destination's setting; it does not set supported, so a decorated
                // destination must also match a branch above.
                if (destination is DecoratedDestination) {
                    var d = destination as DecoratedDestination;
                    if (d.InnerDestination is PortableDestination) {
                        this.EjectAfterBackup_Destination = (d.InnerDestination as PortableDestination).EjectAfterBackup;
                    }
                }

                if (!supported)
                    throw new Exception("The destination hardware is not supported by the WinImage engine...");
            }
            /// <summary>
            /// Gets a value indicating whether [use backup path].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [use backup path]; otherwise, <c>false</c>.
            /// </value>
            public bool UseBackupPath {
                get {
                    // Only a scheme implementing INASSchemeForImaging can enable the backup path;
                    // any other scheme gives false.
                    if (Destination.BackupScheme is INASSchemeForImaging) {
                        return ((INASSchemeForImaging)Destination.BackupScheme).UseBackupPath;
                    }
                    return false;
                }
            }
            /// <summary>
            /// Gets a value indicating whether this instance has exchange VSS.
            /// </summary>
            /// <value><c>true</c> if this instance has exchange VSS; otherwise, <c>false</c>.</value>
            public bool HasExchangeVss {
                // Both conditions must hold: the Exchange writer takes part in this job and
                // VssApplicationSupport reports an Exchange writer present.
                get { return IsWriterParticipating(VssApplicationSupport.WriterGuids.Exchange) && VssApplicationSupport.HasExchangeWriter; }
            }
            /// <summary>
            /// Gets a value indicating whether this instance has hyper V VSS.
            /// </summary>
            /// <value><c>true</c> if this instance has hyper V VSS; otherwise, <c>false</c>.</value>
            public bool HasHyperVVss {
                // Same rule as HasExchangeVss, applied to the Hyper-V writer.
                get { return IsWriterParticipating(VssApplicationSupport.WriterGuids.HyperV) && VssApplicationSupport.HasHyperVWriter; }
            }
        }
    }
}
