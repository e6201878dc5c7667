/*
 * Shows which Hyper-V guests in a backup job's VSS selections keep virtual disk files under a
 * cluster shared volume folder on the system drive, and lets the user pick the drive letter for
 * intermediate storage. Setting Job caches the job's VSS selections and destination path.
 * UpdateUI(WriterMetadataCollection) then stores the writer metadata and rebuilds the guest list,
 * the drive combo and the destination link. Picking a drive writes that drive plus FixedDirectory
 * into the job's embedded file-copy engine and marks the control as changed. The host can call
 * IsValidationRequired and IsCurrentIntermediateBackupDestinationValid before accepting the page;
 * guests only appear once both Job and the metadata are set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using WelmeVio.IO;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;

using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.IO.ClusterSharedVolume
{
    /// <summary>
    /// Lets the user choose the intermediate drive for a Cluster Shared Volume backup.
    /// </summary>
    public class ChooseIntermediateDriveForCSVControl : WelmeVio.Windows.Forms.Components.AutosizingSettingContainer
    {
        #region Help support

        /// <summary>
        /// Read once when the type is initialised; linkHelp_LinkClicked passes it to the help
        /// viewer.
        /// </summary>
        public static string HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Backup.Main.hyperVBackups);

        #region Localization

        #region Localized Settings

        /// <summary>
        /// Targeted settings name a child control and a property; LocalizeControl in the
        /// constructor applies them, so each control name here must match a designer field name.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "labelPleaseNote", "Text", })]
        private static string lsLabelPleaseNoteText = "Please note that when backing up a Cluster Shared Volume in addition to the destination location an intermediate storage location is required.";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "labelHint", "Text", })]
        private static string lsLabelHintText = "(NTFS volume only)";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "linkHelp", "Text", })]
        private static string lsLinkHelpText = "Learn more about intermediate backup";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "labelBackupDestination", "Text", })]
        private static string lsLabelBackupDestinationText = "Backup destination:";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "labelAction02", "Text" })]
        private static string lsLabelAction02Text = "then image to...";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "labelAction01", "Text", })]
        private static string lsLabelAction01Text = "copy guests to...";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "labelIntermediate", "Text", })]
        private static string lsLabelIntermediateText = "Please select the location to store the &intermediate backup:";
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "groupGuestVolumes", "Text", })]
        private static string lsGroupGuestVolumesText = "Guests to back up";

        /// <summary>
        /// Untargeted settings are not bound to a control; the code reads them directly for
        /// messages and the no-guests notice.
        /// </summary>
        [WelmeVio.Globalization.LocalizedSettingAttribute]
        private static string lsNoGuests = "No guests were selected.";
        [WelmeVio.Globalization.LocalizedSettingAttribute]
        private static string lsDestinationNotSpecified = "not specified";
        [WelmeVio.Globalization.LocalizedSettingAttribute]
        private static string lsNoIntermediateBackupDestination = "The intermediate backup destination is not specified.";
        [WelmeVio.Globalization.LocalizedSettingAttribute]
        private static string lsInvalidIntermediateBackupDestination_SameAsDestination = "The intermediate backup and the backup destinations are same.";
        [WelmeVio.Globalization.LocalizedSettingAttribute]
        private static string lsInvalidIntermediateBackupDestination_SelectedForBackup01 = "The intermediate backup destination {0} is included into backup.";

        #endregion Localized Settings

        #endregion Localization

        /// <summary>
        /// Folder name appended to the chosen drive, so picking "D:" gives the engine a path built
        /// from "D:" and "LocalCSVBackup".
        /// </summary>
        public static readonly string FixedDirectory = "LocalCSVBackup";

        #endregion Help support

        #region Implementation

        /// <summary>
        /// At construction Job and the metadata are still null, so UpdateUI shows the no-guests
        /// notice and the combo lists drives with no destination excluded.
        /// </summary>
        public ChooseIntermediateDriveForCSVControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Localize
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ChooseIntermediateDriveForCSVControl));

            #region Populate the listview
            // done on UpdateUI

            UpdateUI();
            #endregion
        }

        #region Properties

        private BackupJob backupJob;
        /// <summary>
        /// The setter does not refresh the UI; callers follow it with UpdateUI. Setting null, or a
        /// job whose destination lacks a destination path, leaves the earlier cached values in
        /// place, and selections that are not a VSS collection give null VSS selections.
        /// </summary>
        public BackupJob Job
        {
            get { return backupJob; }
            set
            {
                backupJob = value;
                if (backupJob != null)
                {
                    this.vssSelections = (backupJob.Selections as IVssSelectionsCollection)?.VssSelections;
                    if (backupJob.Destination is WelmeVio.FileCatalogue.IBackupDestinationWithDestinationPath destinationWithDestinationPath)
                    {
                        this.destination = destinationWithDestinationPath.DestinationPath;
                    }
                }
            }
        }

        private VssSelections vssSelections;
        protected VssSelections VSSSelections
        {
            get
            {
                return vssSelections;
            }
        }
        /// <summary>
        /// Assigned by the UpdateUI overload and by IsValidationRequired; PopulateGuests reads
        /// writers from it.
        /// </summary>
        private WriterMetadataCollection writerMetadataCollection;
        public WriterMetadataCollection VSSWriterMetadataCollection
        {
            get
            {
                return writerMetadataCollection;
            }
            set
            {
                writerMetadataCollection = value;
            }
        }

        /// <summary>
        /// Holds DestinationPath after Job is set, then DisplayPath after UpdateUI runs; an empty
        /// string or "\\" counts as not specified everywhere it is checked.
        /// </summary>
        private string destination = string.Empty;
        protected string Destination
        {
            get
            {
                return destination;
            }
        }

        #endregion Properties

        /// <summary>
        /// Lists drive letters that may hold the intermediate backup. For example, with drives C:,
        /// D: and E:, system drive C: and destination "E:\Backups", only "D:" is offered; a drive
        /// already stored in the job is added even if not enumerated now, and it becomes the
        /// selection to restore.
        /// </summary>
        private void PopulateIntermediateDestinationCombo()
        {
            // Remember currently selected item (placing it explicitly into our list methinks is unnecessary
            string rememberDesiredSelectedIntermediate = comboIntermediate.SelectedItem == null ? string.Empty : comboIntermediate.SelectedItem.ToString();

            comboIntermediate.Items.Clear();

            // Get all logical drive partitions in this host except the drive sharing this host's O/S installation or the backup destination
            var disks = new Traverser.RootFilesystemTraverser(false, true, true, WelmeVio.Functional.Maybe<WelmeVio.IO.IDriveInfoProvider>.Nothing);
            var drives = disks.GetAllDriveInfos();

            // Eliminate backup destination

            bool destinationValid = !(string.IsNullOrEmpty(this.Destination) || this.Destination == "\\");
            List<string> resultItems = new List<string>();
            List<string> inputItems = new List<string>();
            foreach (var disk in drives)
            {
                if (!string.IsNullOrEmpty(disk.DriveLetter))
                {
                    // Keeps only the "X:" part of each drive letter string; a drive letter shorter
                    // than two characters would throw here.
                    inputItems.Add(disk.DriveLetter.Substring(0, 2));
                }
            }

            // The stored choice takes priority over whatever the combo showed before it was
            // cleared.
            var previousChoice = GetIntermediateBackupDestinationFromJob();
            if (!string.IsNullOrEmpty(previousChoice))
            {
                if (!inputItems.Contains(previousChoice))
                {
                    inputItems.Add(previousChoice);
                }
                rememberDesiredSelectedIntermediate = previousChoice;
            }

            // Eliminate SystemDrive
            var systemRootCStyle = Environment.ExpandEnvironmentVariables("%SystemDrive%");

            foreach (var item in inputItems)
            {
                // The destination is only excluded when it is specified; the case-insensitive
                // prefix test makes "d:" match "D:\Backups".
                if (!destinationValid || !Destination.StartsWith(item, StringComparison.InvariantCultureIgnoreCase))
                {
                    // This is a valid destination
                    if (!systemRootCStyle.StartsWith(item, StringComparison.InvariantCultureIgnoreCase))
                        resultItems.Add(item);
                }
            }

            comboIntermediate.Items.AddRange(resultItems.ToArray());

            if (!string.IsNullOrEmpty(rememberDesiredSelectedIntermediate))
            {
                // FindString returns -1 when the text is absent, which leaves nothing selected.
                // Because Clear reset the index, a match changes SelectedIndex and runs
                // comboIntermediate_SelectedIndexChanged, which may rewrite the engine path and
                // set HasChanged.
                int index = comboIntermediate.FindString(rememberDesiredSelectedIntermediate);
                comboIntermediate.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Runs two passes over the selections: a whole Hyper-V writer selection adds every
        /// component of that writer, while a component selection adds only the component with the
        /// same name. Only components using the CSV folder are shown.
        /// </summary>
        private void PopulateGuests()
        {
            // reset
            listGuests.Items.Clear();

            if (!PrerequisitesForGuestsToBeSelected())
            {
                ShowNoGuests();
            }
            else
            {
                // else populate
                listGuests.View = View.LargeIcon;

                // Defensive programming. Noncritical.
                try
                {
                    // The foreach casts each selection to the named type; the first selection of
                    // another type throws InvalidCastException, which ends this pass but keeps
                    // guests already added.
                    foreach (VssWriterSelection selection in VSSSelections.Selections)
                    {
                        // Which writer we care about
                        if (selection.WriterId != Replicator.VssFactory.VssApplicationSupport.WriterGuids.HyperV)
                            continue;

                        // Iterate over writer metadatas
                        foreach (WriterMetadata metadata in VSSWriterMetadataCollection.Writers)
                        {
                            // Metadata may list many writers; only the one matching the selected
                            // writer supplies components.
                            if (metadata.WriterId != selection.WriterId)
                                continue;

                            // Iterate over components
                            foreach (var component in metadata.Components)
                            {
                                AddGuestToListIfCSV(component);
                            }
                        }
                    }
                }
                catch (InvalidCastException) { }

                // Shown selections
                // Defensive programming. Noncritical.
                try
                {
                    // Same cast behaviour as the first pass, here for component-level selections.
                    foreach (VssComponentSelection selection in VSSSelections.Selections)
                    {
                        // Correct writer type
                        if (selection.WriterId != Replicator.VssFactory.VssApplicationSupport.WriterGuids.HyperV)
                            continue;

                        // Iterate over writer metadatas
                        foreach (WriterMetadata metadata in VSSWriterMetadataCollection.Writers)
                        {
                            // Correct writer ID
                            if (metadata.WriterId != selection.WriterId)
                                continue;

                            // Iterate over components
                            foreach (var component in metadata.Components)
                            {
                                // Component selections name one component, so others of the same
                                // writer are skipped.
                                if (selection.ComponentName != component.ComponentName)
                                    continue;

                                AddGuestToListIfCSV(component);
                            }
                        }
                    }
                }
                catch (InvalidCastException) { }
            }

            // No guests found situation
            if (listGuests.Items.Count == 0)
            {
                // When the prerequisites failed the notice is already present and the count is 1,
                // so it is not added twice.
                ShowNoGuests();
            }
        }

        /// <summary>
        /// Switches to List view so the single text row reads as a message; image index -1 gives it
        /// no icon and gray text marks it as a notice.
        /// </summary>
        private void ShowNoGuests()
        {
            listGuests.View = View.List;
            ListViewItem noGuestNotice = new ListViewItem(
                new string[] { lsNoGuests },
                -1,
                SystemColors.GrayText,
                Color.Empty,
                null
            );
            listGuests.Items.Add(noGuestNotice);
        }

        /// <summary>
        /// Counts the component's VHD or VHDX files and tests whether any of them lies under the
        /// system drive's CSV folder. Once one file matches, later files are only counted.
        /// Components without such files, or with none under that folder, are not listed.
        /// </summary>
        private void AddGuestToListIfCSV(WriterMetadata.Component component)
        {
            // Based on VssListViewCSVOnHyperV
            // Assemble the list of hard drive file that belong to it
            int numberOfHardDriveFiles = 0;
            bool hasCSVSoNoNeedToWorry = false;

            foreach (var fileDescription in component.Files)
            {
                if (MountToolLib.Providers.VHD.VHDBackupHelper.IsVhdOrVhdx(fileDescription.FileSpec))
                {
                    if (!hasCSVSoNoNeedToWorry)
                    {
                        // If at least one of the file descriptions points to a CSV
                        // folder, then we've got one here

                        // Assemble a CSV backup location, check it
                        string csvBackupPath = String.Format("%SystemDrive%\\{0}",
                            Replicator.ClusterSharedVolume.ClusterSharedVolume.CSVFixedDirName);
                        // Expands to the real system drive, e.g. "C:" followed by the CSV folder
                        // name, before the case-insensitive prefix test.
                        string csvBackupPathExpanded = Environment.ExpandEnvironmentVariables(csvBackupPath);

                        // A match means that this is a CSV
                        hasCSVSoNoNeedToWorry = (fileDescription.Path.StartsWith(csvBackupPathExpanded, StringComparison.InvariantCultureIgnoreCase));
                    }
                    // Either way count the number of hard drive files
                    numberOfHardDriveFiles++;
                }
            }

            // If no hard drive files found, no need to worry
            if (numberOfHardDriveFiles == 0 || !hasCSVSoNoNeedToWorry)
                return;

            // This component is a guest with hard drive files utilizing a CSV: add it to a list
            ListViewItem guest = new ListViewItem();
            string captionForGuest = component.Caption;
            // Split returns at least one element, so "Host\VM1" shows "VM1" and a caption without
            // a backslash is kept whole.
            string[] captionPartsForGuest = captionForGuest.Split(new char[] { '\\' });
            if (captionPartsForGuest.Length > 0)
                // Last part
                captionForGuest = captionPartsForGuest[captionPartsForGuest.Length - 1];
            guest.Text = captionForGuest;
            // Maps the disk count onto the three images in imageListVolumes: 1 gives 0, 2 gives 1,
            // and 3 or more give 2.
            guest.ImageIndex = ((numberOfHardDriveFiles > 3) ? 2 : numberOfHardDriveFiles - 1);
            listGuests.Items.Add(guest);
        }
        #region Event firing helpers

        /// <summary>
        /// Order matters: the combo is filled while destination still holds DestinationPath from
        /// Job, then destination is replaced by DisplayPath for the link. Later refreshes from
        /// buttonRefresh compare drives against that display path.
        /// </summary>
        protected void UpdateUI()
        {
            PopulateGuests();

            PopulateIntermediateDestinationCombo();

            if (Job != null)
            {
                if (Job.Destination is WelmeVio.FileCatalogue.IBackupDestinationWithDestinationPath providerWithDestinationPath)
                {
                    // This can still be undefined
                    destination = providerWithDestinationPath.DisplayPath;
                }
            }

            linkBackupDestination.Text = string.IsNullOrEmpty(this.Destination) || this.Destination == "\\" ?
                lsDestinationNotSpecified : Destination;
            if (DestinationLinkClicked != null)
            {
                // The link area is only widened to the whole text when a handler is subscribed at
                // this moment; subscribing later has no effect until the next UpdateUI.
                this.linkBackupDestination.LinkArea = new LinkArea(0, linkBackupDestination.Text.Length);
            }
        }

        #endregion Event firing helpers

        /// <summary>
        /// Guests are only listed when there are active, non-empty VSS selections, writer metadata
        /// is present and the Hyper-V writer is among the selected writers.
        /// </summary>
        protected bool PrerequisitesForGuestsToBeSelected()
        {
            return (VSSSelections != null && !VSSSelections.IsEmpty && VSSSelections.HasActiveSelections &&
                VSSWriterMetadataCollection != null && VSSSelections.IsWriterSelected(WelmeVio.Replicator.VssFactory.VssApplicationSupport.WriterGuids.HyperV));
        }

        /// <summary>
        /// Finds the engine by its full type name string and returns the first match; returns null
        /// for no job, no engine, no match, or a destination without a destination path.
        /// </summary>
        protected WelmeVio.FileCatalogue.IBackupDestinationWithDestinationPath GetDestinationInEmbeddedFileCopyEngine(BackupJob job)
        {
            if (job != null && job.BackupEngine != null)
            {
                foreach (BackupEngine itemEngine in job.BackupEngine.EmbeddedEngines)
                {
                    if (itemEngine.GetType().FullName == "WelmeVio.BA.BackupEngines.FileCopy.EmbeddedFileCopyEngine")
                    {
                        return (itemEngine as WelmeVio.BA.BackupEngines.IEmbeddedEngine).Destination as WelmeVio.FileCatalogue.IBackupDestinationWithDestinationPath;
                    }
                }
            }
            return null;
        }

        protected string GetIntermediateBackupDestinationFromJob()
        {
            // Get the file copy engine in this job, if any
            var dest = GetDestinationInEmbeddedFileCopyEngine(Job);

            // Takes the first character of the stored path, so "D:\LocalCSVBackup" yields "D" and
            // then "D:" below; an empty path gives an empty string.
            string drive = (dest != null && !string.IsNullOrEmpty(dest.DestinationPath)) ?
                dest.DestinationPath.Substring(0, 1) : string.Empty;

            // The drive is one character at this point whenever it is non-empty, so the colon is
            // always added in that case.
            if (!string.IsNullOrEmpty(drive) && drive.Length < 2)
            {
                drive += ':';
            }

            return drive;
        }

        #endregion Implementation

        #region Public interface

        /// <summary>
        /// Stores the metadata first because UpdateUI and PopulateGuests read it through the
        /// property.
        /// </summary>
        public void UpdateUI(WriterMetadataCollection writerMetadataCollection)
        {
            this.VSSWriterMetadataCollection = writerMetadataCollection;
            this.UpdateUI();
        }

        /// <summary>
        /// Also stores the metadata as a side effect. Returns true only when the prerequisites hold
        /// and the selections and metadata together yield at least one cluster shared volume.
        /// </summary>
        public bool IsValidationRequired(WriterMetadataCollection writerMetadataCollection)
        {
            this.VSSWriterMetadataCollection = writerMetadataCollection;
            if (!PrerequisitesForGuestsToBeSelected())
                return false;

            if (this.VSSSelections != null && this.VSSWriterMetadataCollection != null )
            {
                Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection csvs = new Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection(this.VSSSelections, this.VSSWriterMetadataCollection);
                return !csvs.IsEmpty;
            }
            return false;
        }

        /// <summary>
        /// Checks in order: a drive is selected, it is not the destination's drive, and no selected
        /// volume or file lies on it. The first failing check sets the reason and returns false; on
        /// success the reason is an empty string. Job must be set before calling when a drive is
        /// selected.
        /// </summary>
        public bool IsCurrentIntermediateBackupDestinationValid(out string explainWhyNotValid)
        {
            string current = comboIntermediate.SelectedItem == null ? string.Empty : comboIntermediate.SelectedItem.ToString();
            // Drive letter with : only
            if (string.IsNullOrEmpty(current))
            {
                explainWhyNotValid = lsNoIntermediateBackupDestination;
                return false;
            }

            // Combo items are already "X:", so this keeps the drive prefix used in the StartsWith
            // tests below.
            current = current.Substring(0, 2);

            // Cannot be the same as the destination
            bool destinationValid = !(string.IsNullOrEmpty(this.Destination) || this.Destination == "\\");

            if (destinationValid && Destination.StartsWith(current, StringComparison.InvariantCultureIgnoreCase))
            {
                explainWhyNotValid = lsInvalidIntermediateBackupDestination_SameAsDestination;
                return false;
            }

            // Cannot be on the list of items for backup (volume selections)
            if (Job.Selections is IVolumeSelectionsCollection collection)
            {
                var volumeSelections = collection.VolumeSelections;
                foreach (VolumeSelection selection in volumeSelections.Selections)
                {
                    FileSelection selectionAsFile = selection.AsFileSelection;
                    var local = selectionAsFile.PathInfo.LocalPath;
                    // A volume selection whose local path is "D:\" rejects the drive "D:" with its
                    // letter in the message.
                    if (local.StartsWith(current, StringComparison.InvariantCultureIgnoreCase))
                    {
                        explainWhyNotValid = string.Format(lsInvalidIntermediateBackupDestination_SelectedForBackup01, current);
                        return false;
                    }
                }
            }

            // Cannot be a part of any of the file selections, either (if file selections are present)
            if (Job.Selections is IFileSelectionsCollection fileSelectionsCollection)
            {
                var fileSelections = fileSelectionsCollection.FileSelections;
                foreach (FileSelection selection in fileSelections)
                {
                    var local = selection.PathInfo.LocalPath;
                    // Any file selection on the chosen drive, such as "D:\Data\file.txt" for "D:",
                    // also rejects it.
                    if (local.StartsWith(current, StringComparison.InvariantCultureIgnoreCase))
                    {
                        explainWhyNotValid = string.Format(lsInvalidIntermediateBackupDestination_SelectedForBackup01, current);
                        return false;
                    }
                }
            }

            explainWhyNotValid = string.Empty;
            return true;
        }  

        #endregion Public interface

        #region FixedSizeControl overrides

        /// <summary>
        /// Disposes the designer container, which owns imageListVolumes, before the base class
        /// cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion FixedSizeControl overrides

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupGuestVolumes;
        private System.Windows.Forms.ListView listGuests;
        private System.Windows.Forms.ImageList imageListVolumes;
        private System.Windows.Forms.Label labelIntermediate;
        private System.Windows.Forms.ComboBox comboIntermediate;
        private System.Windows.Forms.PictureBox pictureAction01;
        private System.Windows.Forms.Label labelAction01;
        private System.Windows.Forms.Label labelAction02;
        private System.Windows.Forms.PictureBox pictureAction02;
        private System.Windows.Forms.Label labelVolume1;
        private System.Windows.Forms.Label labelVolume2;
        private System.Windows.Forms.Label labelBackupDestination;
        private System.Windows.Forms.LinkLabel linkBackupDestination;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.LinkLabel linkHelp;
        private System.Windows.Forms.Label labelHint;
        private System.Windows.Forms.Label labelPleaseNote;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseIntermediateDriveForCSVControl));
            this.groupGuestVolumes = new System.Windows.Forms.GroupBox();
            this.listGuests = new System.Windows.Forms.ListView();
            this.imageListVolumes = new System.Windows.Forms.ImageList(this.components);
            this.labelIntermediate = new System.Windows.Forms.Label();
            this.comboIntermediate = new System.Windows.Forms.ComboBox();
            this.labelAction01 = new System.Windows.Forms.Label();
            this.labelAction02 = new System.Windows.Forms.Label();
            this.labelBackupDestination = new System.Windows.Forms.Label();
            this.linkBackupDestination = new System.Windows.Forms.LinkLabel();
            this.linkHelp = new System.Windows.Forms.LinkLabel();
            this.labelHint = new System.Windows.Forms.Label();
            this.labelPleaseNote = new System.Windows.Forms.Label();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.labelVolume2 = new System.Windows.Forms.Label();
            this.labelVolume1 = new System.Windows.Forms.Label();
            this.pictureAction02 = new System.Windows.Forms.PictureBox();
            this.pictureAction01 = new System.Windows.Forms.PictureBox();
            this.groupGuestVolumes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAction02)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAction01)).BeginInit();
            this.SuspendLayout();
            // 
            // groupGuestVolumes
            // 
            this.groupGuestVolumes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupGuestVolumes.Controls.Add(this.listGuests);
            this.groupGuestVolumes.Location = new System.Drawing.Point(298, 36);
            this.groupGuestVolumes.Name = "groupGuestVolumes";
            this.groupGuestVolumes.Padding = new System.Windows.Forms.Padding(3, 9, 3, 3);
            this.groupGuestVolumes.Size = new System.Drawing.Size(265, 271);
            this.groupGuestVolumes.TabIndex = 40;
            this.groupGuestVolumes.TabStop = false;
            this.groupGuestVolumes.Text = "Guests to back up";
            // 
            // listGuests
            // 
            this.listGuests.BackColor = System.Drawing.SystemColors.Window;
            this.listGuests.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listGuests.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listGuests.LargeImageList = this.imageListVolumes;
            this.listGuests.Location = new System.Drawing.Point(3, 23);
            this.listGuests.Name = "listGuests";
            this.listGuests.Size = new System.Drawing.Size(259, 245);
            this.listGuests.TabIndex = 0;
            this.listGuests.UseCompatibleStateImageBehavior = false;
            // 
            // imageListVolumes
            // 
            this.imageListVolumes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListVolumes.ImageStream")));
            this.imageListVolumes.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListVolumes.Images.SetKeyName(0, "VirtualPCVolume_32x32.png");
            this.imageListVolumes.Images.SetKeyName(1, "VirtualPCTwoVolumes_32x32.png");
            this.imageListVolumes.Images.SetKeyName(2, "VirtualPCThreeVolumes_32x32.png");
            // 
            // labelIntermediate
            // 
            this.labelIntermediate.Location = new System.Drawing.Point(44, 36);
            this.labelIntermediate.Name = "labelIntermediate";
            this.labelIntermediate.Size = new System.Drawing.Size(170, 41);
            this.labelIntermediate.TabIndex = 10;
            this.labelIntermediate.Text = "Please select the location to store the &intermediate backup:";
            this.labelIntermediate.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // comboIntermediate
            // 
            this.comboIntermediate.DropDownHeight = 150;
            this.comboIntermediate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboIntermediate.FormattingEnabled = true;
            this.comboIntermediate.IntegralHeight = false;
            this.comboIntermediate.Location = new System.Drawing.Point(44, 79);
            this.comboIntermediate.MaxDropDownItems = 10;
            this.comboIntermediate.Name = "comboIntermediate";
            this.comboIntermediate.Size = new System.Drawing.Size(156, 21);
            this.comboIntermediate.TabIndex = 20;
            this.comboIntermediate.SelectedIndexChanged += new System.EventHandler(this.comboIntermediate_SelectedIndexChanged);
            // 
            // labelAction01
            // 
            this.labelAction01.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelAction01.Location = new System.Drawing.Point(161, 10);
            this.labelAction01.Name = "labelAction01";
            this.labelAction01.Size = new System.Drawing.Size(190, 13);
            this.labelAction01.TabIndex = 8;
            this.labelAction01.Text = "copy guests to...";
            this.labelAction01.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // labelAction02
            // 
            this.labelAction02.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelAction02.Location = new System.Drawing.Point(6, 187);
            this.labelAction02.Name = "labelAction02";
            this.labelAction02.Size = new System.Drawing.Size(86, 41);
            this.labelAction02.TabIndex = 10;
            this.labelAction02.Text = "then image to...";
            this.labelAction02.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelBackupDestination
            // 
            this.labelBackupDestination.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.labelBackupDestination.Location = new System.Drawing.Point(124, 139);
            this.labelBackupDestination.Name = "labelBackupDestination";
            this.labelBackupDestination.Size = new System.Drawing.Size(141, 26);
            this.labelBackupDestination.TabIndex = 13;
            this.labelBackupDestination.Text = "Backup destination:";
            this.labelBackupDestination.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // linkBackupDestination
            // 
            this.linkBackupDestination.Location = new System.Drawing.Point(124, 165);
            this.linkBackupDestination.Name = "linkBackupDestination";
            this.linkBackupDestination.Size = new System.Drawing.Size(171, 38);
            this.linkBackupDestination.TabIndex = 30;
            this.linkBackupDestination.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.linkBackupDestination.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkBackupDestination_LinkClicked);
            // 
            // linkHelp
            // 
            this.linkHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkHelp.AutoSize = true;
            this.linkHelp.Location = new System.Drawing.Point(8, 291);
            this.linkHelp.Name = "linkHelp";
            this.linkHelp.Size = new System.Drawing.Size(192, 13);
            this.linkHelp.TabIndex = 100;
            this.linkHelp.TabStop = true;
            this.linkHelp.Text = "Learn more about intermediate backup";
            this.linkHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkHelp_LinkClicked);
            // 
            // labelHint
            // 
            this.labelHint.AutoSize = true;
            this.labelHint.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelHint.Location = new System.Drawing.Point(46, 100);
            this.labelHint.Name = "labelHint";
            this.labelHint.Size = new System.Drawing.Size(100, 13);
            this.labelHint.TabIndex = 101;
            this.labelHint.Text = "(NTFS volume only)";
            // 
            // labelPleaseNote
            // 
            this.labelPleaseNote.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelPleaseNote.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelPleaseNote.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.labelPleaseNote.Location = new System.Drawing.Point(9, 233);
            this.labelPleaseNote.Name = "labelPleaseNote";
            this.labelPleaseNote.Size = new System.Drawing.Size(286, 57);
            this.labelPleaseNote.TabIndex = 102;
            this.labelPleaseNote.Text = "Please note that when backing up a Cluster Shared Volume in addition to the destination location an intermediate storage location is required.";
            this.labelPleaseNote.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.BackgroundImage = global::WelmeVio.BA.Properties.Resources.Refresh_Blue_12x13;
            this.buttonRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonRefresh.FlatAppearance.BorderSize = 0;
            this.buttonRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonRefresh.Location = new System.Drawing.Point(201, 78);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(24, 23);
            this.buttonRefresh.TabIndex = 25;
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // labelVolume2
            // 
            this.labelVolume2.Image = global::WelmeVio.BA.Properties.Resources.Volume32x32;
            this.labelVolume2.Location = new System.Drawing.Point(91, 158);
            this.labelVolume2.Name = "labelVolume2";
            this.labelVolume2.Size = new System.Drawing.Size(32, 32);
            this.labelVolume2.TabIndex = 12;
            this.labelVolume2.Text = "2";
            this.labelVolume2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelVolume1
            // 
            this.labelVolume1.Image = global::WelmeVio.BA.Properties.Resources.Volume32x32;
            this.labelVolume1.Location = new System.Drawing.Point(8, 74);
            this.labelVolume1.Name = "labelVolume1";
            this.labelVolume1.Size = new System.Drawing.Size(32, 32);
            this.labelVolume1.TabIndex = 11;
            this.labelVolume1.Text = "1";
            this.labelVolume1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureAction02
            // 
            this.pictureAction02.BackgroundImage = global::WelmeVio.BA.Properties.Resources.Arrow2;
            this.pictureAction02.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureAction02.Location = new System.Drawing.Point(19, 118);
            this.pictureAction02.Name = "pictureAction02";
            this.pictureAction02.Size = new System.Drawing.Size(64, 68);
            this.pictureAction02.TabIndex = 9;
            this.pictureAction02.TabStop = false;
            // 
            // pictureAction01
            // 
            this.pictureAction01.BackgroundImage = global::WelmeVio.BA.Properties.Resources.Arrow;
            this.pictureAction01.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureAction01.Location = new System.Drawing.Point(215, 20);
            this.pictureAction01.Name = "pictureAction01";
            this.pictureAction01.Size = new System.Drawing.Size(80, 48);
            this.pictureAction01.TabIndex = 7;
            this.pictureAction01.TabStop = false;
            // 
            // ChooseIntermediateDriveForCSVControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.labelPleaseNote);
            this.Controls.Add(this.labelHint);
            this.Controls.Add(this.linkHelp);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.linkBackupDestination);
            this.Controls.Add(this.labelBackupDestination);
            this.Controls.Add(this.labelVolume2);
            this.Controls.Add(this.labelVolume1);
            this.Controls.Add(this.labelAction02);
            this.Controls.Add(this.pictureAction02);
            this.Controls.Add(this.labelAction01);
            this.Controls.Add(this.pictureAction01);
            this.Controls.Add(this.comboIntermediate);
            this.Controls.Add(this.labelIntermediate);
            this.Controls.Add(this.groupGuestVolumes);
            this.Name = "ChooseIntermediateDriveForCSVControl";
            this.Size = new System.Drawing.Size(576, 350);
            this.groupGuestVolumes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureAction02)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAction01)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Component Designer generated code

        #region Event definitions

        /// <summary>
        /// UpdateUI checks for subscribers to decide whether the destination link becomes
        /// clickable.
        /// </summary>
        public event EventHandler<LinkLabelLinkClickedEventArgs> DestinationLinkClicked;
        private void OnDestinationLinkClicked()
        {
            if (DestinationLinkClicked != null)
            {
                // Passes the label's first link so handlers receive the same argument shape as a
                // real click.
                DestinationLinkClicked(this, new LinkLabelLinkClickedEventArgs(this.linkBackupDestination.Links[0]));
            }
        }

        #endregion Event definitions

        #region Event handlers

        /// <summary>
        /// Only the drive list is rebuilt; the guest list and destination link stay as they are.
        /// Restoring the selection can still run the selection handler.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Just update the list - no need to mark anything as dirty
            PopulateIntermediateDestinationCombo();
        }

        private void linkBackupDestination_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OnDestinationLinkClicked();
        }

        /// <summary>
        /// Writes the chosen drive plus FixedDirectory into the embedded file-copy engine's
        /// destination and marks the setting changed. Nothing happens when the job has no such
        /// engine, or when the selection is cleared.
        /// </summary>
        private void comboIntermediate_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboIntermediate.SelectedItem != null)
            {
                var engine = GetDestinationInEmbeddedFileCopyEngine(Job);

                if (engine != null)
                {
                    var backupLocation = WelmeVio.Traverser.Path.FromString(comboIntermediate.SelectedItem.ToString());
                    backupLocation = backupLocation.Construct(new WelmeVio.Traverser.Path.Component(ChooseIntermediateDriveForCSVControl.FixedDirectory));
                    engine.DestinationPath = backupLocation.LogicalPath;

                    base.HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Opens the help topic read into HelpLink when the type was initialised.
        /// </summary>
        private void linkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            WelmeVio.Windows.Forms.HelpFile.DisplayTopic(ChooseIntermediateDriveForCSVControl.HelpLink);
        }
        #endregion Event handlers
    }
}
