/*
 * Lists the machine's volumes for a backup job and keeps the job's volume selections in step with
 * the user's picks. SetUpForJob stores the job's VolumeSelections and VssSelections, and the
 * selection methods read those fields directly, so it or the setters must run before any add,
 * remove or IsVolumeSelected call. Each pick is recorded both in a private VolumeDetails list and
 * in the job's VolumeSelections. VSS writer metadata maps the VSS selections to the volumes they
 * require, and a lazily built directory picker is given the same VssSelections.
 */
using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.IO;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.IO.VolumePicker
{
    public class VolumePickerController : SystemSelectionsController
    {

        /// <summary>
        /// Holds the volumes added through this controller. SetUpForJob does not fill it from the
        /// job, so the duplicate checks and GetSelectedVolumeSize only see picks made here.
        /// </summary>
        List<VolumeDetails> selectedVolumes = new List<VolumeDetails>();
        VolumeSelections volumeSelections;
        VssSelections vssSelections;
        List<VolumeDetails> volumesAvailable;
        VolumePickerDisplayProperties displayProperties;
        DirectoryPickerDisplayProperties directoryPickerDisplayProperties;
        DirectoryPickerController directoryPickerController;
        /// <summary>
        /// An empty value means no destination is set, and IsVolumeTheBackupDestination then
        /// returns false for every volume.
        /// </summary>
        string destinationVolumeOrMountPoint = string.Empty;
        bool applicationsTabFoundByUser;
        bool volumesTabFoundByUser;
        bool csvTabFoundByUser;
        SystemSelections systemSelections;

        public VolumePickerController(VolumePickerDisplayProperties displayProperties)
        {
            this.displayProperties = displayProperties;
        }

        public override SystemSelections SystemSelections
        {
            get
            {
                return systemSelections;
            }
            set
            {
                systemSelections = value;
            }
        }

        public bool VolumesTabFoundByUser
        {
            get
            {
                return volumesTabFoundByUser;
            }
            set
            {
                volumesTabFoundByUser = value;
            }
        }

        public bool ApplicationsTabFoundByUser 
        {
            get
            {
                return applicationsTabFoundByUser;
            }
            set
            {
                applicationsTabFoundByUser = value;
            }
        }
        public bool CsvTabFoundByUser 
        {
            get
            {
                return csvTabFoundByUser;
            }
            set
            {
                csvTabFoundByUser = value;
            }
        }

        public string DestinationVolumeOrMountPoint
        {
            get
            {
                return destinationVolumeOrMountPoint;
            }
            set
            {
                // Every assignment raises BackupDestinatonChanged, even when the new value equals
                // the old one.
                destinationVolumeOrMountPoint = value;
                OnBackupDestinationChanged();
            }
        }

        public DirectoryPickerDisplayProperties DirectoryPickerDisplayProperties
        {
            get
            {
                // Built once on first read and then reused, so settings changed on the returned
                // object persist.
                if (directoryPickerDisplayProperties == null)
                {
                    directoryPickerDisplayProperties = new DirectoryPickerDisplayProperties(false, false, false, true);
                    directoryPickerDisplayProperties.GranularVssAllowed = true;
                    directoryPickerDisplayProperties.ShowRequiredVolumes = true;
                }
                return directoryPickerDisplayProperties;
            }
        }

        public DirectoryPickerController DirectoryPickerController
        {
            get
            {
                // Built on first read with a new FileSelections and the VssSelections held at that
                // moment. A later VssSelections assignment does not reach it, so read it only
                // after SetUpForJob if it should share the job's VSS selections.
                if (directoryPickerController == null)
                {
                    directoryPickerController = DirectoryPickerController.ForFilesystem(RootFilesystemTraverser.ForFixedServerFileSystemVolumes());
                    directoryPickerController.Selections.FileSelections = new FileSelections();
                    directoryPickerController.Selections.VssSelections = vssSelections;
                    // The picker's change notifications are passed on to subscribers as
                    // DirectoryPickerSelectionsChanged.
                    directoryPickerController.HasChangedChanged += new EventHandler(directoryPickerController_HasChangedChanged);
                }
                return directoryPickerController;
            }
        }

        void directoryPickerController_HasChangedChanged(object sender, EventArgs e)
        {
            OnDirectoryPickerSelectionsChanged();
        }

        public event EventHandler DirectoryPickerSelectionsChanged;
        void OnDirectoryPickerSelectionsChanged()
        {
            // The event field is null while nobody is subscribed, so raising it without this check
            // would throw.
            if (DirectoryPickerSelectionsChanged != null)
            {
                DirectoryPickerSelectionsChanged(this, new EventArgs());
            }
        }

        public VolumePickerDisplayProperties DisplayProperties
        {
            get
            {
                return displayProperties;
            }
            set
            {
                displayProperties = value;
            }
        }

        public VolumeSelections VolumeSelections
        {
            get
            {
                return volumeSelections;
            }
            set
            {
                volumeSelections = value;
            }
        }

        public VssSelections VssSelections
        {
            get
            {
                return vssSelections;
            }
            set
            {
                vssSelections = value;
            }
        }

        public List<VolumeDetails> VolumesAvailable
        {
            get
            {
                // The list is enumerated on first read and cached until Refresh clears it.
                if (volumesAvailable == null)
                {
                    volumesAvailable = GetVolumesAvailable();
                }
                return volumesAvailable;
            }
        }

        public override void SetUpForJob(BackupJob backupJob)
        {
            base.SetUpForJob(backupJob);
            // These casts throw InvalidCastException if the job's selections do not implement both
            // interfaces.
            VolumeSelections = ((IVolumeSelectionsCollection)backupJob.Selections).VolumeSelections;
            VssSelections = ((IVssSelectionsCollection)backupJob.Selections).VssSelections;
        }

        public bool IsVolumeTheBackupDestination(VolumeDetails volumeDetails)
        {
            if (string.IsNullOrEmpty(destinationVolumeOrMountPoint))
            {
                return false;
            }
            
            // Once a destination is set, the comparison is left entirely to VolumeDetails.IsEqual.
            if (volumeDetails.IsEqual(destinationVolumeOrMountPoint))
            {
                return true;
            }
           
            return false;
        }

        public void SelectAllDirectoryPickerNodes()
        {
            // This uses the field rather than the property, so it throws NullReferenceException
            // unless DirectoryPickerController has been read at least once.
            directoryPickerController.SelectAll();
        }

        public void Refresh()
        {
            // Only the cache is dropped: the next VolumesAvailable read enumerates again, and no
            // event is raised here.
            volumesAvailable = null;
        }

        public List<string> GetRequiredVolumesForSelections()
        {
            WriterMetadataCollection metadataCollection = VssFactory.VssApplicationSupport.MetadataCollection;
            List<string> requiredVolumes = new List<string>();
            // The VSS selections are expanded through the writer metadata, and the volumes those
            // expanded selections need are looked up. Each call builds a new list.
            IVssExpandedSelections expandedSelections = metadataCollection.ExpandSelections(vssSelections);
            requiredVolumes.AddRange(metadataCollection.LookupRequiredVolumes(expandedSelections));
            return requiredVolumes;
        }

        public void GetRequiredVolumesForSelections(out List<string> selectedRequiredVolumes, out List<string> unselectedRequiredVolumes)
        {
            selectedRequiredVolumes = new List<string>();
            unselectedRequiredVolumes = new List<string>();
            // For example, if C: and E: are required and only C: is in VolumeSelections, the
            // selected list gets [C:] and the unselected list gets [E:], in the lookup's order.
            List<string> requiredVolumes = GetRequiredVolumesForSelections();
            foreach (string requiredVolume in requiredVolumes)
            {
                if (IsVolumeSelected(requiredVolume))
                {
                    selectedRequiredVolumes.Add(requiredVolume);
                }
                else
                {
                    unselectedRequiredVolumes.Add(requiredVolume);
                }
            }
        }
 
        public bool IsVolumeSelected(string drive)
        {
            // Matching relies only on VolumeSelection.IsEqual, and the first match ends the scan.
            foreach (VolumeSelection selection in volumeSelections.Selections)
            {
                if (selection.IsEqual(drive))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsVolumeSelected(VolumeDetails details)
        {
            foreach (VolumeSelection selection in volumeSelections.Selections)
            {
                // Mount points of two characters or fewer, such as "C:", are not compared. The
                // volume name is still checked against each selection.
                if (details.mountPoint.Length > 2 && selection.IsEqual(details.mountPoint))
                {
                    return true;
                }
                if (selection.IsEqual(details.volume))
                {
                    return true;
                }
            }
            return false;
        }

        public void AddVolumeSelection(VolumeDetails volumeDetails)
        {
            bool alreadySelected = false;
            // Duplicates are checked against selectedVolumes with DetailsEqual, not against
            // VolumeSelections, so a repeated pick adds nothing and raises no event.
            foreach (VolumeDetails existingDetails in selectedVolumes)
            {
                if (DetailsEqual(volumeDetails, existingDetails))
                {
                    alreadySelected = true;
                    break;
                }
            }
            if (alreadySelected == false)
            {
                selectedVolumes.Add(volumeDetails);
                // The selection is keyed by the mount point when one exists, otherwise by the
                // volume name.
                VolumeSelection volumeSelection = new VolumeSelection(string.IsNullOrEmpty(volumeDetails.mountPoint)?volumeDetails.volume:volumeDetails.mountPoint);
                volumeSelections.AddVolumeSelection(volumeSelection);
                OnVolumeSelectionsChanged();
            }
        }

        public void AddVolumeSelection(string mountPointOrVolume)
        {
            // A name that is not in VolumesAvailable is ignored without error. The lookup
            // enumerates volumes if none are cached yet.
            VolumeDetails? volumeDetails = GetVolumeDetails(mountPointOrVolume);
            if (volumeDetails.HasValue)
            {
                AddVolumeSelection(volumeDetails.Value);
            }
        }

        VolumeDetails? GetVolumeDetails(string mountPointOrVolume)
        {
            foreach (VolumeDetails volumeDetails in VolumesAvailable)
            {
                // Mount points match ignoring case, while volume names must match exactly. Because
                // VolumesAvailable is sorted, the first match in that order wins.
                if (string.Equals(volumeDetails.mountPoint, mountPointOrVolume, StringComparison.InvariantCultureIgnoreCase) || volumeDetails.volume == mountPointOrVolume)
                {
                    return volumeDetails;
                }
            }
            return null;
        }

        public void RemoveSelection(VolumeDetails volumeDetails)
        {
            // Entries are matched with DetailsEqual, and only when one was removed is its selection
            // removed too.
            if (selectedVolumes.RemoveAll(delegate(VolumeDetails existing) { return DetailsEqual(volumeDetails, existing); }) > 0)
            {
                // This uses the same key rule as AddVolumeSelection, so it names the same volume
                // that was added.
                VolumeSelection volumeSelection = new VolumeSelection(string.IsNullOrEmpty(volumeDetails.mountPoint) ? volumeDetails.volume : volumeDetails.mountPoint);
                volumeSelections.RemoveVolumeSelection(volumeSelection);
                OnVolumeSelectionsChanged();
            }
        }

        public bool DetailsEqual(VolumeDetails volumeDetails1, VolumeDetails volumeDetails2)
        {
            // Only the first argument decides the rule. If it has a volume name, the names alone
            // are compared, so the same volume with two different mount points counts as equal. If
            // it has none, the mount points are compared, ignoring case.
            if (!String.IsNullOrEmpty(volumeDetails1.volume))
            {
                return volumeDetails1.volume == volumeDetails2.volume;
            }
            return String.Equals(volumeDetails1.mountPoint, volumeDetails2.mountPoint, StringComparison.InvariantCultureIgnoreCase);
        }

        public ulong GetSelectedVolumeSize()
        {
            // Only usedSpace of volumes in selectedVolumes is summed, so the result is 0 when
            // nothing has been added here.
            ulong size = 0;
            foreach (VolumeDetails details in selectedVolumes)
            {
                size += details.usedSpace;
            }
            return size;
        }

        private List<VolumeDetails> GetVolumesAvailable()
        {
            string[] volumes = Volume.GetVolumes();
            List<VolumeDetails> availableVolumes = new List<VolumeDetails>(volumes.Length);
            foreach (string volume in volumes)
            {
                // The drive-type filter runs first, so a VolumeDetails is built only for volumes
                // that pass it. The server file system check needs that built object.
                if (!displayProperties.ShowOnlyFixedDrives || Drive.GetDriveType(volume) == DriveType.Fixed)
                {
                    VolumeDetails details = new VolumeDetails(volume);
                    if (!displayProperties.ShowOnlyServerFileSystems || details.IsServerFileSystem)
                    {
                        availableVolumes.Add(details);
                    }
                }
            }
            // VolumeDetailsComparer sets the order in which GetVolumeDetails searches for matches.
            availableVolumes.Sort(new VolumeDetailsComparer());
            return availableVolumes;
        }

        public event EventHandler VolumeSelectionsChanged;
        void OnVolumeSelectionsChanged()
        {
            if (VolumeSelectionsChanged != null)
            {
                VolumeSelectionsChanged(this, new EventArgs());
            }
        }

        public event EventHandler VolumesAvailableChanged;
        void OnVolumesAvailableChanged()
        {
            if (VolumesAvailableChanged != null)
            {
                VolumesAvailableChanged(this, new EventArgs());
            }
        }

        public event EventHandler BackupDestinatonChanged;

        void OnBackupDestinationChanged()
        {
            if (BackupDestinatonChanged != null)
            {
                BackupDestinatonChanged(this, new EventArgs());
            }
        }
    }

    /// <summary>
    /// Event data with no members of its own, carrying only what the EventArgs base provides.
    /// </summary>
    public class VolumeSelectionRequestedEventArgs : EventArgs
    {
        public VolumeSelectionRequestedEventArgs()
        {
        }
    }

    
}
