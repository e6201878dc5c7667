/*
 * Backs a directory and volume picker for a backup job: it holds the job's file, VSS and system
 * selections in one DirectoryPickerSelections, the traverser the tree browses, and the VSS writer
 * metadata loaded by VssApplicationSupport. SetUpForJob copies the job's selections in, the view
 * subscribes to the events declared here, and it calls back through OnDriveNodeCheckChanged,
 * SelectAll and the Selected/EventLocked properties. When the metadata cache finishes loading, the
 * handler stores the metadata, which rebuilds the volume selection groups, then recomputes the
 * volumes required by the selected VSS applications. A change in those volumes triggers implicit
 * volume selection and RequiredVolumesForSelectedVSSApplicationsChanged. With implicit volume
 * selection on, checking one volume of a group checks the rest, and a volume counts as forced when
 * another member of its group is forced. ValidateMe checks VSS licensing and whether the required
 * volumes still match the stored ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.BA.Licensing;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Replicator.ClusterSharedVolume;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
namespace WelmeVio.BA.IO.DirectoryPicker {
    public class DirectoryPickerController : WelmeVio.BA.IO.RecoveryType.SystemSelectionsController {
		// ----------------------------------------------------------------------------------
		//	Members
		// ----------------------------------------------------------------------------------
		private WriterMetadataCollection writerMetadataCollection = null;
		/// <summary>
		/// The tree root the picker browses; ForFilesystem wraps its traverser so reparse points
		/// are filtered out.
		/// </summary>
		private ITreePart traverser;
        private GlobalSelections.GlobalSelections globalNetworkSelections;
        /// <summary>
        /// Filled from the traverser in the public constructor only when the traverser implements
        /// IDriveInfoProvider, otherwise left null.
        /// </summary>
        private IDriveInfoProvider driveInfoProvider;
 
        private ImageList imageList = new ImageList();

        /// <summary>
        /// Taken from the job's system selections ASR flag in SetUpForJob.
        /// </summary>
        private bool systemDriveSelectionForced = false;
        /// <summary>
        /// While true, OnHasChangedChanged raises nothing; other events here are not gated by it.
        /// </summary>
        private bool eventLocked;
		
		private AncestorNode selectedNode;
		private DirectoryPickerSelections directoryPickerSelections = new DirectoryPickerSelections();
        private bool csvTabFoundByUser = false;

        /// <summary>
        /// Taken from the job in SetUpForJob; IsPartOfEntireSystemSelection uses it to keep the
        /// destination's own drive out of the system selection.
        /// </summary>
        private FileCatalogue.IBackupDestinationForFileCatalogues destination;
        private BackupSummary backupSummary;

        /// <summary>
        /// Culture-aware and case-insensitive, so "e:\" and "E:\" find the same volume group and
        /// the same file selection.
        /// </summary>
        private StringComparer volumePathComparer = StringComparer.CurrentCultureIgnoreCase;
        /// <summary>
        /// Each inner list is a set of volumes to be selected together, taken from
        /// GetVolumeSelectionGroups; it stays empty unless implicit selection is on and metadata
        /// has been fetched.
        /// </summary>
        private List<List<string>> volumeSelectionGroups = new List<List<string>>();

        /// <summary>
        /// Filled with the localized text by LocalizedSettings.Load in the static constructor;
        /// ValidateVSSBackupLicensing appends the missing capability names in brackets.
        /// </summary>
        [LocalizedSetting]
        public static string lsMissingBackupLicenses = "Selected VSS application(s) are not available without the required license";
        /// <summary>
        /// Returned as the reason through whoRequiresSelection when a drive is forced by a required
        /// VSS volume.
        /// </summary>
        [LocalizedSetting]
        private static string lsRequiredForVSSBackup = "- Required for VSS application backup";

        /// <summary>
        /// Root path of the Windows system directory, computed once when the type is initialized.
        /// </summary>
        protected static string systemDrivePath = PathHandler.GetRootPath(System.Environment.SystemDirectory);
		
		/// <summary>
		/// Starts as an empty array, so the length comparisons in
		/// UpdateVolumesRequiredForSelectedVSSApplications and ValidateMe work before any
		/// recomputation.
		/// </summary>
		private string[] requiredVolumesForSelectedVSSApplications = new string[] {};	
	
        #region Constructor(s)
		// ----------------------------------------------------------------------------------
		//	Constructor
		// ----------------------------------------------------------------------------------
        public DirectoryPickerController(ITreePart traverser, WriterMetadataCollection writerMetadataCollection, bool useImplicitVolumeSelection = false) {
			// Set first because the WriterMetadataCollection setter below calls
			// UpdateVolumeSelectionGroups, which does nothing while this flag is false.
			this.UseImplicitVolumeSelection = useImplicitVolumeSelection;
            this.traverser = traverser;
            this.WriterMetadataCollection = writerMetadataCollection;

            if (traverser is IDriveInfoProvider) {
                this.driveInfoProvider = (IDriveInfoProvider)traverser;
            }

            // The handler unsubscribes itself when the cache completes, so one subscription yields
            // one metadata update.
            VssApplicationSupport.MetadataCacheCompleted += VssApplicationSupport_MetadataCacheCompleted;
        }

		/// <summary>
		/// Used by both ForFilesystem factories; metadata is not passed in but taken from
		/// VssApplicationSupport, right away if the cache is complete, otherwise when it completes.
		/// </summary>
		private DirectoryPickerController(RootFilesystemTraverser filesystemTraverser, bool useImplicitVolumeSelection = false) {
			this.UseImplicitVolumeSelection = useImplicitVolumeSelection;
            // Browsing goes through the reparse-point filter, while drive information on the next
            // line comes from the unwrapped traverser.
            this.traverser = DirectoryPickerController.GetNoReparseTraverser(filesystemTraverser);
            this.DriveInfoProvider = filesystemTraverser;
            this.GlobalNetworkSelections = GlobalSelections.GlobalSelections.Instance;
            VssApplicationSupport.MetadataCacheCompleted += VssApplicationSupport_MetadataCacheCompleted;

            this.SetWriterMetadataCollectionFromSystem();
        }

        /// <summary>
        /// Loads the localized strings into the static fields before any instance uses them.
        /// </summary>
        static DirectoryPickerController() {
            LocalizedSettings.Load(typeof(DirectoryPickerController));
        }

        /// <summary>
        /// Create <c><see cref="DirectoryPickerController"/></c> for a <seealso cref="RootFilesystemTraverser"/>
        /// </summary>
        /// <param name="filesystemTraverser">
        /// Traverser to use for browsing. Information about the drives is taken from
        /// the <seealso cref="RootFilesystemTraverser.TopTraverser"/><para/>
        /// If the traverser is not an instance of <seealso cref="IDriveInfoProvider"/> then its <c>Volume.Name</c>
        /// will be used as drive label.
        /// </param>
        /// <returns></returns>
		public static DirectoryPickerController ForFilesystem(RootFilesystemTraverser filesystemTraverser)
		{ return new DirectoryPickerController(filesystemTraverser, useImplicitVolumeSelection: false); }

		/// <summary>
		/// Builds the traverser from the engine's capabilities. Unmounted volumes are included only
		/// when Files_UnmountedVolumes is supported, removable volumes never, and fixed volumes
		/// only when the engine does not support Volumes_Removable; for example an engine
		/// supporting Volumes_Removable gets includeFixed false. Network locations come from
		/// GlobalSelections only when Files_Remote is supported, otherwise null is passed.
		/// </summary>
		public static DirectoryPickerController ForFilesystem(EngineCapabilities capabilities)
		{
            bool includeUnmountedVolumes = capabilities.SupportsSelection(SelectionTypeEnum.Files_UnmountedVolumes),
                 includeRemovable = false,
                 includeFixed = !capabilities.SupportsSelection(SelectionTypeEnum.Volumes_Removable);

            WelmeVio.IO.IDriveInfoProvider globalNetworkSelections = null;
			if (capabilities.SupportsSelection(SelectionTypeEnum.Files_Remote))
			{ globalNetworkSelections = GlobalSelections.GlobalSelections.Instance; }
			
			var controller = new DirectoryPickerController(
				new RootFilesystemTraverser(
					  includeUnmountedVolumes,
					  includeRemovable,
					  includeFixed,
					  globalNetworkSelections),
				capabilities.UsesImplicitVolumesSelection);
			
			return controller;
		}

		/// <summary>
		/// Wraps the traverser in a FilterTraverser with IgnoreReparsePointsFilter, so children
		/// that are reparse points are filtered out of the tree.
		/// </summary>
		private static WelmeVio.Traverser.Traverser GetNoReparseTraverser(WelmeVio.Traverser.Traverser traverser) {
            var noReparseTraverser = new FilterTraverser(new IgnoreReparsePointsFilter(), traverser);
            return noReparseTraverser;
        }

        #endregion Constructor(s)

        public bool CsvTabFoundByUser
        {
            get
            {
                return this.csvTabFoundByUser;
            }
            set
            {
                this.csvTabFoundByUser = value;
            }
        }

        public bool ExchangeVMCredentialTabFoundByUser { get; set; }
        public bool HasShieldedVMs { get; set; }

        // ----------------------------------------------------------------------------------
        //	Base Selections
        // ----------------------------------------------------------------------------------
        public override SystemSelections SystemSelections {
			// Forwards into directoryPickerSelections, so the base class and the Selections
			// property read and write the same system selections.
			get { return this.directoryPickerSelections.SystemSelections; }
			set { this.directoryPickerSelections.SystemSelections = value; }
		}

		public DirectoryPickerSelections Selections
		{
			get { return this.directoryPickerSelections; }
		}

        // ----------------------------------------------------------------------------------
        //	Controller (Model informationt tranfering in GUI)
        // ----------------------------------------------------------------------------------
        public bool WriterMetadataIsFetched { get { return (this.writerMetadataCollection != null); } }

        /// <summary>
        /// The setter is private and calls OnWriterMetadataChanged, which rebuilds the volume
        /// groups before raising WriterMetadataChanged.
        /// </summary>
        public WriterMetadataCollection WriterMetadataCollection {
            get { return this.writerMetadataCollection; }
			private set { 
				this.writerMetadataCollection = value; 
				this.OnWriterMetadataChanged(); 
			}
        }

		/// <summary>
		/// Assigning raises SelectedNodeChanged, during which the node ignores check requests.
		/// </summary>
		public AncestorNode SelectedNode {
			get { return this.selectedNode; }
			set { 
				this.selectedNode = value;
				this.OnSelectedNodeChanged();
			}
		}

		public ImageList ImageList {
			get { return this.imageList; }
			set { this.imageList = value; }
		}

        public bool EventLocked {
            get { return this.eventLocked; }
            set { this.eventLocked = value; }
        }

        /// <summary>
        ///  Whatever is the root traverser with backup engine selections added (e.g.
        /// no reparse traverser).
        /// </summary>
        public ITreePart Traverser 
        {
            get { return this.traverser; }
        }

        /// <summary>
        ///  Global traverser with global network selections.
        /// </summary>
        public GlobalSelections.GlobalSelections GlobalNetworkSelections
        {
            get { return this.globalNetworkSelections; }
            set { this.globalNetworkSelections = value; }
        }

        public IDriveInfoProvider DriveInfoProvider {
            get { return this.driveInfoProvider; }
            set { this.driveInfoProvider = value; }
        }

		/// <summary>
		/// Reads the job's key, so SetUpForJob must have set BackupJob first.
		/// </summary>
		public string JobKey
		{ get { return this.BackupJob.Key; } }

		/// <summary>
		/// Written only by UpdateVolumesRequiredForSelectedVSSApplications from
		/// GetRequiredVolumesForSelections.
		/// </summary>
		public string[] RequiredVolumesForSelectedVSSApplications {
			get { return this.requiredVolumesForSelectedVSSApplications; }
			protected set { this.requiredVolumesForSelectedVSSApplications = value; }
		}

        public BackupSummary BackupSummary {
            get { return this.backupSummary; }
            set { this.backupSummary = value; }
        }

		public bool UseImplicitVolumeSelection { get; set; }

		/// <summary>
		/// Moves selections made under a volume name onto the path where that volume is mounted.
		/// Example: volumeName "V:" and mountedPath "C:\Mnt" turn "V:\Data\a" into "\Data\a", then
		/// "Data\a", then "C:\Mnt\Data\a"; selections on other volumes are copied across unchanged.
		/// </summary>
		public void CorrectMountedSelections(string volumeName, string mountedPath) {
			FileSelections filteredSelections = new FileSelections();
			bool update = false;
			foreach (FileSelection sel in (IEnumerable<WelmeVio.Traverser.BackupSelections.ITraverserSelection>)this.Selections.FileSelections)
			{
				if (sel.Path.StartsWith(volumeName))
				{
					// The leading backslash is trimmed because Path.Combine returns a rooted
					// second argument on its own, which would drop mountedPath.
					string path = sel.Path.Replace(volumeName, "")
					                      .TrimStart(new char[]{'\\'});

					string fpath = System.IO.Path.Combine(mountedPath, path);

					PathInfo pathInfo = new PathInfo(fpath, true);
					// The rewritten selection keeps the include flag and directory flag of the
					// selection it replaces.
					filteredSelections.AddSelection(new FileSelection(pathInfo, 
					                                                  sel.IsInclude, 
					                                                  sel.IsDirectory));
					update = true;
				}
				else
				{ filteredSelections.AddSelection(sel); }
			}

			// The collection is swapped only when at least one selection was rewritten; otherwise
			// the existing one stays in place.
			if (update)
			{	
				this.Selections.FileSelections = filteredSelections;
			}
		}

        /// <summary>
        /// Asks the internal check first. If that says no and implicit selection is on, the group
        /// holding this volume is found and each other member is checked in turn, with the member
        /// passed as both drive path and volume; the first forced member decides, and its reason is
        /// returned. Example: group {E:\, F:\} where F:\ is required by a VSS application, so
        /// asking about E:\ returns true with F:\'s reason.
        /// </summary>
        public override bool IsDriveForcedSelected(string drivePath, string volume, out string whoRequiresSelection) {
			bool result = this.IsDriveForcedSelectedInternal(drivePath, volume, out whoRequiresSelection);

			if(!result && this.UseImplicitVolumeSelection) {
				// Cleared so that, when the volume belongs to no group, the reason returned is
				// empty rather than what the first check left.
				whoRequiresSelection = "";

				List<string> matchingVolumeList = this.volumeSelectionGroups.FirstOrDefault(volumeList => volumeList.Contains(volume, this.volumePathComparer));
				if(matchingVolumeList != null) {
					foreach(var m in matchingVolumeList) {
						if(!this.volumePathComparer.Equals(volume, m)) {
							result = IsDriveForcedSelectedInternal(m, m, out whoRequiresSelection);
							if(result) { break; }
						}
					}
				}
			}
			
			return result;
        }
        /// <summary>
        /// Recomputes the required volumes, stores them, and acts only when they differ from the
        /// previous array. The comparison is by length, then position by position with ordinal
        /// string equality, so the same volumes in another order or another letter case also count
        /// as a change. Example: old ["C:\"] and new ["C:\", "D:\"] differ in length.
        /// </summary>
        public void UpdateVolumesRequiredForSelectedVSSApplications() {
			string[] oldvalues = this.RequiredVolumesForSelectedVSSApplications;
	
			string[] newvalues = this.GetRequiredVolumesForSelections();
            // Stored before the event is raised, so handlers read the new array through the
            // property.
            this.RequiredVolumesForSelectedVSSApplications = newvalues;

			bool differed = oldvalues.Length != newvalues.Length;

			if(!differed) {
				for(int inx = 0; inx < oldvalues.Length; inx++) {
					if(oldvalues[inx] != newvalues[inx]) 
					{
						differed = true;
						break;
					}
				}				
			}
			
			if(differed) {
                this.UpdateImplicitVolumesSelection();
				this.OnRequiredVolumesForSelectedVSSApplicationsChanged();
			}
            
        }

		/// <summary>
		/// Only raises SelectAllRequested; the subscriber does the actual checking.
		/// </summary>
		public void SelectAll() {
			this.onSelectAllRequested();
		}

		/// <summary>
		/// Only raises DeselectAllRequested; the subscriber does the actual unchecking.
		/// </summary>
		public void DeselectAll() {
			this.onDeselectAllRequested();
		}

        /// <summary>
        /// The job's selections are cast to IFileSelectionsCollection without a check, so a job
        /// whose selections lack that interface throws InvalidCastException; VSS and system
        /// selections are taken only when the job's collection supports them.
        /// </summary>
        public override void SetUpForJob(WelmeVio.BA.BackupJobs.BackupJob backupJob) {
            base.SetUpForJob(backupJob);

			Selections.FileSelections = ((IFileSelectionsCollection)backupJob.Selections).FileSelections;

			if(backupJob.Selections is IVssSelectionsCollection) {
				Selections.VssSelections = ((IVssSelectionsCollection)backupJob.Selections).VssSelections;
			}

            if (backupJob.Selections is ISystemSelectionsCollection)
            {
                Selections.SystemSelections = ((ISystemSelectionsCollection)backupJob.Selections).SystemSelections;
                this.systemDriveSelectionForced = ((ISystemSelectionsCollection)backupJob.Selections).SystemSelections.ASR;
            }

            // Kept for the destination-drive test in IsPartOfEntireSystemSelection.
            this.destination = backupJob.Destination;
        }

        /// <summary>
        /// Needs SetUpForJob to have set BackupJob; asks the job's engine capabilities.
        /// </summary>
        public bool SupportsSelection(SelectionTypeEnum selectionTypeEnum) {
    		return this.BackupJob.BackupEngine.EngineCapabilities.SupportsSelection(selectionTypeEnum);
        }

        /// <summary>
        /// Decides whether a node may join an entire-system selection. A drive in the all-critical
        /// set is allowed unless bare metal cannot be used; otherwise a drive is refused when it is
        /// not local, when it is a lettered removable drive or a fixed drive on USB or FireWire, or
        /// when it holds the backup destination. VSS writer nodes are always allowed, a null node
        /// or any other node type never.
        /// </summary>
        public bool IsPartOfEntireSystemSelection(AncestorNode node) {
            if (node == null) {
                return false;
            }

            if (node is DriveNode) {
                DriveNode driveNode = (DriveNode)node;
                if (driveNode.DriveBelongsToAllCritical) {
                    return !this.BareMetalCannotBeUsed;
                }

                // Cannot use network stuff with BM backup.
                if (!driveNode.pathInfo.IsLocal) {
                    return false;
                }

                string drive = driveNode.pathInfo.Fullpath;
                // Only paths like "D:\" (longer than two characters with a colon second) get the
                // removable and USB/FireWire checks; a bare "D:" skips them.
                if (drive.Length > 2 && drive.IndexOf(':') == 1) {
                    // drive is Removable?
                    if (Drive.GetDriveType(drive) == DriveType.Removable) {
                        return false;
                    }
                    // USB or firewire device?
                    if ((Drive.GetDriveType(drive) == DriveType.Fixed) && Drive.IsUSBOrFirewire(drive[0])) {
                        return false;
                    }

                }
                BackupDestinations.BackupDestination destinationRoot = destination as BackupDestinations.BackupDestination;
                if (destinationRoot != null) {
                    // Can't choose a destination with the drive.
                    if (destinationRoot is BackupDestinations.DecoratedDestination) {
                        // One decoration layer is removed so the inner destination's path can be
                        // read.
                        destinationRoot = destinationRoot.InnerDestination as BackupDestinations.BackupDestination;
                    }
                    if (destinationRoot is FileCatalogue.IBackupDestinationWithDestinationPath) {
                        string destinationRootPath = ((FileCatalogue.IBackupDestinationWithDestinationPath)destinationRoot).DestinationPath;
                        if (!WelmeVio.Text.StringHelper.IsNullOrWhiteSpace(destinationRootPath)) {
                            if (destinationRootPath.Length > 2) {
                                // Only the first two characters are compared; example: destination
                                // "E:\Backups" becomes "E:", which refuses drive "E:\".
                                destinationRootPath = destinationRootPath.Substring(0, 2);
                            }
                            if (drive.StartsWith(destinationRootPath)) {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            else if (node is VssWriterNode) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An unknown guest, or no summary, counts as not shielded.
        /// </summary>
        public bool IsShieldedFromBackupSummary(string hostName) {
            WelmeVio.FileCatalogue.BackupManagement.HyperVGuest guest = this.GetGuestFromBackupSummary(hostName);
            if (guest == null) {
                return false;
            }
            return guest.IsShielded;
        }

        /// <summary>
        /// Returns null when there is no summary or it lists no Hyper-V guests; otherwise the first
        /// guest whose GuestID equals hostName with ordinal string equality, or null.
        /// </summary>
        public WelmeVio.FileCatalogue.BackupManagement.HyperVGuest GetGuestFromBackupSummary(string hostName) {
            if (this.backupSummary == null || this.backupSummary.HyperVGuest == null || this.backupSummary.HyperVGuest.Count() == 0) {
                return null;
            }
            return this.backupSummary.HyperVGuest.Where(g => g.GuestID == hostName).FirstOrDefault();
        }

        /// <summary>
        /// Uses the shared VssApplicationSupport.MetadataCollection rather than this instance's
        /// field, and returns an empty array when it is null. Selected VSS applications are
        /// expanded, their required volumes looked up, then on systems supporting Cluster Shared
        /// Volumes each volume GUID path on a CSV is replaced by the CSV's logical path, and nested
        /// entries are collapsed.
        /// </summary>
        private string[] GetRequiredVolumesForSelections()
		{
			WriterMetadataCollection vssCollection = VssApplicationSupport.MetadataCollection;

			var retval = new List<string>();

			if(vssCollection != null) {
				IVssExpandedSelections expandedSelections = vssCollection.ExpandSelections(this.Selections.VssSelections);
				retval.AddRange(vssCollection.LookupRequiredVolumes(expandedSelections));
                if (WelmeVio.Replicator.ClusterSharedVolume.ClusterSharedVolume.SupportsCSV) {
                    // swap volume guid with csv path
                    for (int i = 0; i < retval.Count; i++) {
                        Path p = Path.FromString(retval[i]);
                        bool isCSV = WelmeVio.Replicator.ClusterSharedVolume.ClusterSharedVolume.IsVolumeGuidCSV(p);
                        string csvPath = "";
                        if (isCSV) {
                            // Takes the logical path of the first CSV whose volume name for mount
                            // point this path contains.
                            csvPath = WelmeVio.Replicator.ClusterSharedVolume.ClusterSharedVolume.GetAllCSVsFromSystemVolume().Where(csv => p.Contains(csv.VolumeNameForMountPoint)).Select(csv => csv.CSVPath.LogicalPath).ElementAt(0);

                            if (!string.IsNullOrEmpty(csvPath)) {
                                retval[i] = csvPath;
                            }
                        }
                    }
                    // remove related volumes (/Shares/Volume3 and /Shares/Volume3/ClusterStorage/Volume1)
                    int outerIndex = 0;
                    // For each pair, when one entry's Path.Contains holds for the other, the
                    // contained entry is dropped. Indexes advance only when nothing was removed at
                    // them, because RemoveAt shifts the next entry into the same slot. Example:
                    // entries P, Q, R with P.Contains(Q) and R unrelated: Q is removed at j=1, R
                    // moves to index 1 and is checked, giving [P, R].
                    while (outerIndex < retval.Count - 1) {
                        Path currentStringPath = Path.FromString(retval[outerIndex]);
                        bool selectionPathisDescendant = false;
                        int j = outerIndex + 1;
                        while (j < retval.Count) {
                            Path otherStringPath = Path.FromString(retval[j]);
                            if (currentStringPath.Contains(otherStringPath)) { // remove other path
                                retval.RemoveAt(j);
                            } else if (otherStringPath.Contains(currentStringPath)) {
                                selectionPathisDescendant = true; // remove current path
                                break;
                            } else
                                j++; // not related
                        }
                        if (selectionPathisDescendant) {
                            retval.RemoveAt(outerIndex);
                        } else
                            outerIndex++; // not related
					}
				}
			}
			return retval.ToArray();
		}

        #region Refresh caches
        /// <summary>
        /// Returns false and changes nothing while the cache is incomplete; otherwise assigning the
        /// property rebuilds the volume groups and raises WriterMetadataChanged.
        /// </summary>
        private bool SetWriterMetadataCollectionFromSystem()
        {
			if(!VssApplicationSupport.IsMetadataCacheComplete)
			{
                return false;
			}

			this.WriterMetadataCollection = VssApplicationSupport.MetadataCollection;
			return true;
		}

        public void RefreshCaches()
        {
            // Cleared through the field, so WriterMetadataChanged is not raised and
            // WriterMetadataIsFetched reports false until the load completes.
            this.writerMetadataCollection = null;
            // Removing before adding keeps exactly one subscription whether or not the handler was
            // still attached.
            VssApplicationSupport.MetadataCacheCompleted -= VssApplicationSupport_MetadataCacheCompleted;
            VssApplicationSupport.MetadataCacheCompleted += VssApplicationSupport_MetadataCacheCompleted;
            // A new asynchronous load starts only when none is running; a running load will still
            // fire the completion handler.
            if (!VssApplicationSupport.IsMetadataCacheInProgress)
            {
                VssApplicationSupport.LoadMetadataCacheAsync();
            }
            GlobalSelections.GlobalSelections.Instance.UpdateMappedNetworkPaths();
        }
        #endregion Refresh caches

        public event System.EventHandler<SelectedNodeChangedEventArgs> DriveNodeCheckChanged;
        /// <summary>
        /// Raised for any node, but only a DriveNode also pushes its full path and checked state
        /// into its volume selection group.
        /// </summary>
        public void OnDriveNodeCheckChanged(AncestorNode drive) {
        	if (this.DriveNodeCheckChanged != null) {
                DriveNodeCheckChanged(this, new SelectedNodeChangedEventArgs(drive));
            }

            if (drive is DriveNode)
            {
                DriveNode driveNode = (DriveNode)drive;
                this.VolumeSelectionChanged(driveNode.FullNodePath, driveNode.Checked);
            }

        }

		private void VolumeSelectionChanged(string path, bool added)
		{
			this.SetVolumeSelectionGroupSelectionStatusForVolume(path, added);
		}

		/// <summary>
		/// Does nothing when implicit selection is off or the volume is in no group. Otherwise
		/// every member of the volume's group, the volume itself included, is set to the new state,
		/// and RefreshStatus is raised once if any member changed.
		/// </summary>
		private void SetVolumeSelectionGroupSelectionStatusForVolume(string volume, bool select)
		{
			if (!this.UseImplicitVolumeSelection) 
			{ 
				return; 
			}

            List<string> volumePathList = this.volumeSelectionGroups.FirstOrDefault(group => group.Contains(volume, this.volumePathComparer));
			
			// Could not find volume in list of known...this should really not happen!
			if(volumePathList == null) 
			{ 
				return; 
			}

			// Snapshot of the file selections that are FileSelection instances with a path;
			// selections added during the loop are not in it.
			List<FileSelection> selections = ((IEnumerable<WelmeVio.Traverser.BackupSelections.ITraverserSelection>)this.Selections.FileSelections)
				.Where(s => s is FileSelection && ((FileSelection)s).Path != null)
				.Cast<FileSelection>()
				.ToList();

			bool refreshStatus = false;
			foreach(var mountedVolume in volumePathList) {
				bool updateStatus = this.UpdateVolumeSelection(selections, mountedVolume, select);
				
				refreshStatus = refreshStatus || updateStatus;
			}

			if(refreshStatus) {
				this.OnRefreshStatus();
			} 	
		}

		/// <summary>
		/// A matching selection, compared case-insensitively by path, has its include flag set and
		/// reports a change only if the flag flipped. With no match, selecting adds a new include
		/// selection for the volume and reports a change, while deselecting does nothing and
		/// reports none.
		/// </summary>
		private bool UpdateVolumeSelection(List<FileSelection> selectedVolumes, string volume, bool select) {
			if (!this.UseImplicitVolumeSelection) 
			{ 
				return false;
			}
	
			bool updateStatus = false;
			// Find the volume in question within the list...
			var filesel = selectedVolumes.FirstOrDefault(s => this.volumePathComparer.Equals(s.Path, volume));
			if(filesel != null) {
				updateStatus = filesel.IsInclude != select;
				filesel.IsInclude = select;
			}
			// or not (giving us the option to add it)
			else if(select)
			{
                var newFileSelection = new FileSelection(new PathInfo(volume), true, true);
                this.Selections.FileSelections.AddSelection(newFileSelection);
                updateStatus = true;
			}
			return updateStatus;
		}

		private void UpdateVolumeSelectionGroups()
		{
            // Without implicit selection or metadata the existing groups are kept as they are.
            if (!this.UseImplicitVolumeSelection || !this.WriterMetadataIsFetched)
            {
                return;
            }

            this.volumeSelectionGroups = this.WriterMetadataCollection.GetVolumeSelectionGroups();
		}
		
		/// <summary>
		/// The base class decides first. Otherwise, when the job's auto-backup of application
		/// volumes applies and is on, a drive is forced if it and any required volume are
		/// case-insensitive prefixes of one another. Example: drive "C:\" and required
		/// "C:\Mount\Vol" match because the required path starts with the drive path.
		/// </summary>
		private bool IsDriveForcedSelectedInternal(string drivePath, string volume, out string whoRequiresSelection) {
			bool result = base.IsDriveForcedSelected(drivePath, volume, out whoRequiresSelection);
			if(result) {
				return true;
			}

            if (this.BackupJob != null && this.BackupJob.IsRelevant_AutoBackupVolumesForSelectedApplications)
            {
				if(this.BackupJob.AutoBackupVolumesForSelectedApplications) 
				{
					foreach(var s in RequiredVolumesForSelectedVSSApplications) {
		                if (drivePath.StartsWith(s, System.StringComparison.CurrentCultureIgnoreCase) || s.StartsWith(drivePath, System.StringComparison.CurrentCultureIgnoreCase))
		                {
							whoRequiresSelection = DirectoryPickerController.lsRequiredForVSSBackup;
		                    return true;
		                }    								
					}
				}
            }
			return false;
		}

		/// <summary>
		/// Runs only when implicit selection is on, a job is set, and the job both forces volume
		/// selection and allows only volume-based selections. Every group that contains an included
		/// selection's path has all its volumes selected.
		/// </summary>
		private void UpdateImplicitVolumesSelection() {
            if (!this.UseImplicitVolumeSelection ||
                this.BackupJob == null ||
                !this.BackupJob.ForceVolumesSelection ||
                !this.BackupJob.OnlyVolumeBasedSelectionsAllowed)
            {
                return;
            }

			List<FileSelection> selections = ((IEnumerable<WelmeVio.Traverser.BackupSelections.ITraverserSelection>)this.Selections.FileSelections)
				.Where(s => s is FileSelection && ((FileSelection)s).Path != null)
				.Cast<FileSelection>()
				.ToList();

            List<List<string>> selectionGroups = new List<List<string>>();
            foreach (var volumeSelection in selections) {
                if (volumeSelection.IsInclude) {
                    selectionGroups.AddRange(this.volumeSelectionGroups.Where(g => g.Contains(volumeSelection.Path, this.volumePathComparer)));
                }
            }

            // Distinct uses reference equality for the inner lists, so it drops a group that was
            // added twice because two of its volumes were included.
            selectionGroups = selectionGroups.Distinct().ToList();

            var volumeListToSelect = selectionGroups.SelectMany(selectionGroup => selectionGroup)
				              .ToList();

			bool refreshStatus = false;
			foreach(var volume in volumeListToSelect) 
			{
				this.UpdateVolumeSelection(selections, volume, select: true);
			}

			if(refreshStatus) {
				this.OnRefreshStatus();
			} 	
		}

        #region User interface mvc handling
        public event System.EventHandler WriterMetadataChanged;
        /// <summary>
        /// Groups are rebuilt before subscribers run, so they see the groups for the new metadata.
        /// </summary>
        private void OnWriterMetadataChanged() {
            this.UpdateVolumeSelectionGroups();
            if (this.WriterMetadataChanged != null) {
                this.WriterMetadataChanged(this, new System.EventArgs());
            }
        }

        public event System.EventHandler Refresh;
        /// <summary>
        /// Only raises Refresh; subscribers reload their content.
        /// </summary>
        public void RefreshContent() {
    		if (this.Refresh != null) {
    			Refresh(this, new EventArgs());
    		}
        }

		public event System.EventHandler HasChangedChanged;
		public void OnHasChangedChanged() {
			if(this.eventLocked) { return; }
			
			if(this.HasChangedChanged != null) {
				this.HasChangedChanged(this, new System.EventArgs());
			}
		}

        public event System.EventHandler<SelectedNodeChangedEventArgs> SelectedNodeChanged;
        /// <summary>
        /// The node ignores check requests while subscribers react to the new selection, and this
        /// happens only when there are subscribers.
        /// </summary>
        private void OnSelectedNodeChanged() {
        	if (this.SelectedNodeChanged != null) {
                selectedNode.ignoreCheckRequests = true;
                SelectedNodeChanged(this, new SelectedNodeChangedEventArgs(selectedNode));
                selectedNode.ignoreCheckRequests = false;
            }
        }

		public event System.EventHandler SelectAllRequested;
		private void onSelectAllRequested() {
			if (SelectAllRequested != null) {
                SelectAllRequested(this, new EventArgs());
            }
		}

		public event System.EventHandler DeselectAllRequested;
		private void onDeselectAllRequested() {
			if(this.DeselectAllRequested != null) {
				this.DeselectAllRequested(this, new EventArgs());
			}
		}

		public event System.EventHandler RequiredVolumesForSelectedVSSApplicationsChanged;
		public void OnRequiredVolumesForSelectedVSSApplicationsChanged()
		{
			if(this.RequiredVolumesForSelectedVSSApplicationsChanged != null) {
				this.RequiredVolumesForSelectedVSSApplicationsChanged(this, new System.EventArgs());
			}
		}

        public event EventHandler RefreshStatus;
        private void OnRefreshStatus()
        {
            if (this.RefreshStatus != null)
            {
                this.RefreshStatus(this, EventArgs.Empty);
            }
        }

        #endregion user interface mvc handling
        /// <summary>
        /// The handler unsubscribes on completion, so the metadata is applied once per load.
        /// It then recomputes required volumes against the loaded cache.
        /// </summary>
        private void VssApplicationSupport_MetadataCacheCompleted(object sender, EventArgs e)
        {
            VssApplicationSupport.MetadataCacheCompleted -= new System.EventHandler(this.VssApplicationSupport_MetadataCacheCompleted);
            this.SetWriterMetadataCollectionFromSystem();

            this.UpdateVolumesRequiredForSelectedVSSApplications();
		}

		/// <summary>
		/// Validates each explicitly selected writer after expanding the VSS selections through the
		/// shared metadata collection. Each missing capability is listed once, even when several
		/// writers lack it, and all are joined with commas into one localized message. Returns
		/// false when any writer is unlicensed.
		/// </summary>
		private bool ValidateVSSBackupLicensing(
			List<string> errorStringList, 
			ref bool abortValidation, 
			ref bool disableBypass)
		{
			bool validated = true;

			// expands highlevel selection of VSS
			IVssExpandedSelections expandedVssSelections = VssApplicationSupport.MetadataCollection.ExpandSelections(Selections.VssSelections);
			
			var missingLicensingList = new List<WelmeVio.BA.Licensing.BACapabilities>();

			// Validate against licensing using the Writer instances.
			foreach (var writerId in ((IVssSelections)expandedVssSelections).ExplicitlySelectedWriters)
			{
				var missingCapability = WelmeVio.BA.Licensing.BACapabilities.None;
				if (!WelmeVio.BA.BackupSelections.VssWriterSelection.IsWriterBackupLicensed(writerId, out missingCapability))
				{
					validated = false;

					if(!missingLicensingList.Contains(missingCapability)) {
						missingLicensingList.Add(missingCapability);
					}
				}
			}
			
			if(!validated) {
				// Generate license missing message
				string missingLicensingStr = String.Join(", ", missingLicensingList
				                                                    .ConvertAll(new Converter<WelmeVio.BA.Licensing.BACapabilities, string>(
				                                                    	c => Globalization.LocalizedEnums.ToString(c)
				                                                    )
				                                                    )
				                                              );
				errorStringList.Add(lsMissingBackupLicenses + " (" + missingLicensingStr + ")");
			}
			
			return validated;
		}

		/// <summary>
		/// Adds the licensing result first. When the job forces volume selection, the required
		/// volumes are recomputed and compared in order with the stored array; the assignment
		/// inside the if condition replaces validated with the length comparison.
		/// </summary>
		public bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass) {
            bool validated = true;

			if(!ValidateVSSBackupLicensing(errorStringList, ref abortValidation, ref disableBypass)) {
				 validated = false;
			}
			
            if (this.BackupJob.ForceVolumesSelection)
            {
				string[] curReqVols = this.RequiredVolumesForSelectedVSSApplications;
				string[] newReqVols = this.GetRequiredVolumesForSelections();
			  
                if (validated = (curReqVols.Length == newReqVols.Length))
				{
					for(int ii = 0; ii < curReqVols.Length; ii++)
					{
						if(curReqVols[ii] != newReqVols[ii])
						{
							validated = false;
							break;
						}
					}
				}
			}

			if(!validated)
			{
				errorStringList.Add("Volume(s) selection does not match the Application Selections!");
			}           
		  
		    // disableBypass ends as the negation of the returned result.
		    disableBypass = !validated;
            return validated;
		}
    }
}
