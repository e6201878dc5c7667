using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.IO.ClusterSharedVolume;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.BA.Help;
using WelmeVio.Windows.Forms;

namespace WelmeVio.BA.IO.VolumePicker
{
    /// <summary>
    /// A container for controls allowing the user to select volumes and VSS writers for their backup job.
    /// </summary>
    public class VolumePickerWithVssWriters : SettingContainer, IHaveHelpLink
    {
        /// <summary>
        /// The Tab caption on the Applications tab.  Assumed to be 'Applications'.
        /// </summary>
        [LocalizedSetting]
        private static string lsApplications = "Applications";

        /// <summary>
        /// The Tab caption on the Volume Selection tab.  Assumed to be 'Volumes'.
        /// </summary>
        [LocalizedSetting]
        private static string lsVolumeSelection = "Volumes";

        #region help link

        /// <summary>
        /// Show associated help topic for controller
        /// </summary>
        [IgnoreLocalizedSetting]
        private static string helpFileLink =
            HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.filesAndApplications);

        #endregion

        /// <summary>
        /// Loads the localized tab captions once per type, before any instance compares tab names
        /// against lsApplications or lsVolumeSelection.
        /// </summary>
        static VolumePickerWithVssWriters()
        {
            LocalizedSettings.Load(typeof(VolumePickerWithVssWriters));
        }

        /// <summary>
        /// The controller this tab allows the user to edit
        /// </summary>
        private VolumePickerController controller;

        /// <summary>
        /// Class constructor. Sets up tabs and controllers
        /// </summary>
        /// <param name="backupJob">The BackupJob to configure Volumes and VSS for.</param>
        public VolumePickerWithVssWriters(BackupJob backupJob)
        {
            InitializeComponent();
            SuspendLayout();

            // Set up the controller we'll use for both views.
            controller = new VolumePickerController(new VolumePickerDisplayProperties());
            controller.SetUpForJob(backupJob);
            // Must run after SetUpForJob, so the destination path is set on a controller that has
            // already been configured for this job.
            SetDestination(backupJob.Destination);

            // Set up the views.
            VolumePicker volumePicker = new VolumePicker(controller);
            // Both views share one controller, so selections made on either tab are seen by the
            // other and by RequiredVolumesUnselected.
            VssWriterPickerForVolumeSelection vssWriterPicker = new VssWriterPickerForVolumeSelection(controller);

            // The tabs are registered under their captions, and LookAt… and TabChanged later find
            // them by the same localized string.
            customTabControl1.AddControl(volumePicker, lsVolumeSelection);
            customTabControl1.AddControl(vssWriterPicker, lsApplications);
            
            // tabHyperVCSV stays null when the CSV tab is not shown, and CsvTabFoundByUser treats
            // that case as already viewed.
            if (HyperVCSVTab.DetermineIfHyperVCSVTabShouldBeDisplayed(backupJob))
            {
                tabHyperVCSV = new HyperVCSVTab();
                tabHyperVCSV.Setup(backupJob, Controller.DirectoryPickerController.WriterMetadataCollection);
                customTabControl1.AddControl(tabHyperVCSV, HyperVCSVTab.lsTabName);    
            }

            customTabControl1.TabChanged += new EventHandler<TabSelectedEventArgs>(customTabControl1_TabChanged);

            customTabControl1.HelpLink = helpFileLink;

            ResumeLayout();
        }

        /// <summary>
        /// Gives access to the Hyper-V CSV Tab so we can check its validity.
        /// </summary>
        public HyperVCSVTab tabHyperVCSV;

        /// <summary>
        /// The VolumePickerController this class uses for all of its work.
        /// </summary>
        public VolumePickerController Controller
        {
            get { return controller; }
        }

        /// <summary>
        /// The HelpLink the current VSSPickerCrossHolder should be showing
        /// </summary>
        public string HelpLink
        {
            get { return helpFileLink; }
        }

        /// <summary>
        /// Returns 'true' if any volumes required by the VSS selection are not selected.
        /// </summary>
        public bool RequiredVolumesUnselected
        {
            get
            {
                List<string> unselectedVolumes;
                List<string> selectedVolumes;
                // The outputs are swapped compared with their names here: the second list holds
                // the required volumes that are still unselected.
                controller.GetRequiredVolumesForSelections(out selectedVolumes, out unselectedVolumes);

                return unselectedVolumes.Count > 0;
            }
        }

        /// <summary>
        /// Gets if the Applications tab has been viewed.
        /// </summary>
        public bool ApplicationsTabFoundByUser
        {
            get
            {
                return Controller.ApplicationsTabFoundByUser;
            }
        }

        /// <summary>
        /// Gets if the Volumes tab has been viewed.
        /// </summary>
        public bool VolumesTabFoundByUser
        {
            get
            {
                return Controller.VolumesTabFoundByUser;
            }
        }

        /// <summary>
        /// Gets if the CSV tab has been viewed.
        /// </summary>
        public bool CsvTabFoundByUser
        {
            get
            {
                // Returns true when there is no CSV tab, so callers waiting for the user to visit
                // every tab are not blocked by a tab that does not exist.
                return tabHyperVCSV == null || Controller.CsvTabFoundByUser;
            }
        }

        /// <summary>
        /// Set the destination of this VolumePickerWithVssWriters to the given provider, for iSCSI destinations.
        /// </summary>
        /// <param name="destination">The BackupProvider to use as a destination.</param>
        public void SetDestination(BackupDestination destination)
        {
            // iSCSI destinations, null, and destinations without a path are skipped, leaving
            // DestinationVolumeOrMountPoint as it was.
            if ((!(destination is WelmeVio.BA.BackupDestinations.Fixed.ISCSI)) && (destination != null) && (destination is IBackupDestinationWithDestinationPath))
            {
                controller.DestinationVolumeOrMountPoint = ((IBackupDestinationWithDestinationPath)destination).DestinationPath;
            }
        }

        /// <summary>
        /// Flip to the applications tab in the tab view.
        /// </summary>
        public void LookAtApplicationsTab()
        {
            customTabControl1.SelectTab(lsApplications);
        }

        /// <summary>
        /// Flip to the volumes tab in the tab view.
        /// </summary>
        public void LookAtVolumesTab()
        {
            customTabControl1.SelectTab(lsVolumeSelection);
        }

        /// <summary>
        /// Flip to the CSV tab.
        /// </summary>
        public void LookAtCsvTab()
        {
            // Only meaningful when the CSV tab was added; otherwise there is no tab with this name
            // to select.
            customTabControl1.SelectTab(HyperVCSVTab.lsTabName);
        }

        /// <summary>
        /// Record which tab the user has viewed.
        /// </summary>
        private void customTabControl1_TabChanged(object sender, TabSelectedEventArgs e)
        {
            // Tab names are compared against the localized captions, so a caption has to be unique
            // among the tabs for the right flag to be set.
            if (e.TabName == lsApplications)
            {
                this.controller.ApplicationsTabFoundByUser = true;
            }
            if (e.TabName == lsVolumeSelection)
            {
                this.controller.VolumesTabFoundByUser = true;
            }
            if (e.TabName == HyperVCSVTab.lsTabName)
            {
                // Refreshes the CSV view from the current writer metadata every time the tab is
                // entered, because application selections may have changed on the other tabs.
                tabHyperVCSV.UpdateUI(Controller.DirectoryPickerController.WriterMetadataCollection);
                this.controller.CsvTabFoundByUser = true;
            }
        }

        private CustomTabControl customTabControl1;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.customTabControl1 = new WelmeVio.Windows.Forms.CustomTabControl();
            this.SuspendLayout();
            // 
            // customTabControl1
            // 
            this.customTabControl1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.customTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.customTabControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.customTabControl1.Location = new System.Drawing.Point(0, 0);
            this.customTabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.customTabControl1.Name = "customTabControl1";
            this.customTabControl1.ScrollLocked = false;
            this.customTabControl1.Size = new System.Drawing.Size(499, 440);
            this.customTabControl1.TabIndex = 0;
            // 
            // VolumePickerWithVssWriters
            // 
            this.Controls.Add(this.customTabControl1);
            this.Name = "VolumePickerWithVssWriters";
            this.Size = new System.Drawing.Size(499, 440);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
