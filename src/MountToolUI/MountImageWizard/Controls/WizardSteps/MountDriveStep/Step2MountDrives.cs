/*
 * A wizard step that either mounts the checked volumes of a snapshot or exports them to a folder.
 * The constructor fills the operation combo from RestoreDestinationType. Controller must be set
 * before the step gets focus, because WizardGotFocus reads the controller's host snapshot and
 * mount type to build the matching snapshot selector. On Finish, WizardFinalize gathers the
 * checked drives, wrapping each one in GuestSaveAs for export, and hands them to the controller's
 * MountAllDrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Text;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Helpers;
using WelmeVio.Windows.Forms.Wizard;
using MountToolLib;
using MountToolLib.Providers.VHD;
using WelmeVio.IO;
using WelmeVio.Windows.Forms.Validation;
using WelmeVio.Logging;
using MountToolLib.Mountables;
using MountToolLib.Providers;
using WelmeVio.Windows.Forms;
using MountToolLib.Providers.VirtualAppDiskManager;
using WelmeVio.Windows.Forms.Popups;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    public partial class Step2MountDrives : WizardStep
    {
        /// <summary>
        /// The designer code reads these static fields directly, and static initializers run before
        /// the first constructor, so they are ready when InitializeComponent runs.
        /// </summary>
        [TargetedLocalizedSetting("folderBrowserTextBox1", "ValidatorComponent", "FieldDescription")]
        private static string lsFolderBrowserTextBox1ValidatorComponentFieldDescription = "Restore destination";

        [TargetedLocalizedSetting("folderBrowserTextBox1", "BrowserMessage")]
        private static string lsFolderBrowserTextBox1BrowserMessage = "Please select a folder";

        [TargetedLocalizedSetting("StepName")]
        private static string lsStepName = "Mount volumes";

        [TargetedLocalizedSetting("Heading")]
        private static string lsHeading = "Mount volumes";

        [TargetedLocalizedSetting("Description")]
        private static string lsDescription = "Mount volumes from the selected snapshot";

        /// <summary>
        /// These strings are used by code in this class rather than by a designer property.
        /// </summary>
        [LocalizedSetting]
        private static string lsOverWriteWarningTitle = "Overwriting existing files";

        [LocalizedSetting]
        private static string lsOverWriteWarningMsg1 = "The following file(s) will be overwritten during the export process:";

        [LocalizedSetting]
        private static string lsOverWriteWarningMsg2 = "Do you want to continue?";

        [LocalizedSetting]
        private static string lsDiskIOErrorTitle = "Disk I/O Error";

        [LocalizedSetting]
        private static string lsDiskIOErrorMsg = "The HyperV Granular Restore Console has encountered the following disk I/O error during the export. Please make sure that the VHD files are not in use and that you have the access rights to them.";

        public Step2MountDrives()
        {
            // InitializeComponent must come first, so that localizing and filling the combo find
            // existing controls.
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(Step2MountDrives));
            this.SetUpOperationComboBox();
        }

        private void SetUpOperationComboBox()
        {
            // The i-th item is the i-th value from Enum.GetValues, and CheckOperationStuff relies
            // on that position when it casts the index back.
            foreach (var item in Enum.GetValues(typeof(RestoreDestinationType)))
            {
                this.operationComboBox.Items.Add(LocalizedEnums.ToString((Enum)item));
            }

            // The controller is still null here, so only the folder box and its validators are
            // configured.
            this.operationComboBox.SelectedIndex = 0;
            CheckOperationStuff();
        }

        #region Properties

        public MountImageWizardController Controller
        {
            get
            {
                return this.controller;
            }
            set
            {
                this.controller = value;
                this.driveMountList.Controller = this.controller;
                // A null value throws here. Only HyperVImage mode shows the operation choice;
                // other modes hide it and keep the combo at its current index, which is 0 unless
                // changed.
                this.operationPanel.Visible = (this.controller.mountType == MountType.HyperVImage);
            }
        }
        #endregion
        #region WizardStep Members        

        public override bool QueryMoveNext()
        {
            //Check that the destination folder is valid
            var snapshotValidator = new ValidateShell(this.folderBrowserTextBox1, this);
            // CheckOperationStuff enables the content and path requirements only for export, so
            // these two rules only block moving on in that mode.
            if(!snapshotValidator.Validate())
            {
                return false;
            }
            return base.QueryMoveNext();
        }

        public override void WizardFinalize(WizardAction action)
        {
            // Other actions do nothing, and base.WizardFinalize is not called for them.
            if(action == WizardAction.Finish)
            {
                List<IMountableDrive> mountables = new List<IMountableDrive>();
                // Index 0 mounts drives directly; any other index exports them to the chosen
                // folder.
                if(this.operationComboBox.SelectedIndex == 0)
                {
                    // Every child of the drive list is cast to DriveMountControl, so any other
                    // child type would throw InvalidCastException.
                    foreach (DriveMountControl mcontrol in this.driveMountList.Controls)
                    {
                        if (mcontrol.Checked)
                        {
                            mountables.Add(mcontrol.MountableDrive);
                        }
                    }
                }
                else
                {
                    // When merge is not supported, the step shows an error, finishes without
                    // mounting anything, and returns.
                    if(!MountToolConfiguration.IsMergeSupported)
                    {
                        ErrorPopup.Show("API not available", "Microsoft HyperV is required but is not installed", false, false, this);
                        base.WizardFinalize(action);
                        return;
                    }

                    string destPath = this.folderBrowserTextBox1.Text;
                    foreach (DriveMountControl mcontrol in this.driveMountList.Controls)
                    {
                        if (mcontrol.Checked)
                        {
                            // Each checked drive gets its own GuestSaveAs writing to the same
                            // folder. The overwrite handler is attached so conflicts are reported
                            // back to this step.
                            GuestSaveAs saveAs = new GuestSaveAs(mcontrol.MountableDrive as IGuestMountableDrive, WelmeVio.Traverser.Path.FromString(destPath));
                            saveAs.FilesToBeOverwrittenWarning += new EventHandler<FilesToBeWrittenWarningEventArgs>(guestSaveAs_FilesToBeOverwrittenWarning);
                            mountables.Add(saveAs);
                        }
                    }
                }                

                try
                {
                    // If no drive is checked, MountAllDrives is not called.
                    if (mountables.Count > 0)
                    {
                        this.controller.MountAllDrives(this.FindForm(), mountables.ToArray());
                    }
                }
                catch (System.IO.IOException e)
                {
                    using (ErrorPopup error = new ErrorPopup(lsDiskIOErrorTitle, lsDiskIOErrorMsg))
                    {
                        error.ShowDialog(this);
                    }

                    EventLog.AlternateLog("Step2MountDrive (Export)", e.ToString());
                }

                base.WizardFinalize(action);
            }
        }

        public override void WizardInitialize()
        {
            base.WizardInitialize();
             
        }

        public override void WizardGotFocus(WizardAction action)
        {
            // The selector is rebuilt on a Normal entry and on one from the step before (the
            // host snapshot may have changed there). Other entries keep the existing selector
            // and its choice.
            if (action == WizardAction.Normal || action == WizardAction.Next)
            {
                //Remove the current selector, if any
                if (this.snapshotSelectionControl != null)
                {
                    // Removing with a new delegate instance works because delegates for the same
                    // target and method compare equal. Detaching stops the old selector from
                    // updating the controller.
                    this.snapshotSelectionControl.SnapshotSelectionChanged -= new EventHandler<SnapshotSelectionChangedArgs>(selectSnapshotControl_SnapshotSelectionChanged);
                    this.tableLayoutPanel1.Controls.Remove((Control)this.snapshotSelectionControl);
                }

                //Get the correct select selector based on the operation mode
                ISelectSnapshotControl selectSnapshotControl = GetSnapshotSelectionControl(this.controller.HostSnapshot);
                this.snapshotSelectionControl = selectSnapshotControl;                
                Control c = selectSnapshotControl as Control;
                c.Dock = DockStyle.Top;
                
                //Add it to the top of the stack
                this.tableLayoutPanel1.Controls.Add(c, 0, 0);
                c.SendToBack();
            }

            
            // This runs on every entry and requires a selector built by an earlier Normal or Next
            // entry. On other entries it reapplies the existing selector's choice.
            this.controller.SelectedSnapshot = this.snapshotSelectionControl.SelectedSnapshot;
            this.driveMountList.Snapshot = this.snapshotSelectionControl.SelectedSnapshot;

            base.WizardGotFocus(action);
        }
        #endregion
        /// <summary>
        /// HyperVImage mode gets a guest-only selector and ImageBackup mode gets a host-only one.
        /// Any other mount type throws ApplicationException.
        /// </summary>
        public ISelectSnapshotControl GetSnapshotSelectionControl(IBackupInformation hostSnapshot)
        {
            ISelectSnapshotControl selectSnapshotControl;
            if (this.controller.mountType == MountType.HyperVImage)
            {
                selectSnapshotControl = new GuestOnlySelectSnapshotControl();
            }
            else if (this.controller.mountType == MountType.ImageBackup)
            {
                selectSnapshotControl = new HostOnlySelectSnapshotControl();
            }
            else
            {
                throw new ApplicationException("Got to step 2 of the wizard and mountType is neither HyperV or SingleVHD");
            }

            selectSnapshotControl.HostSnapshot = hostSnapshot;
            selectSnapshotControl.SnapshotSelectionChanged += new EventHandler<SnapshotSelectionChangedArgs>(selectSnapshotControl_SnapshotSelectionChanged);
            return selectSnapshotControl;
        }
    }
}
