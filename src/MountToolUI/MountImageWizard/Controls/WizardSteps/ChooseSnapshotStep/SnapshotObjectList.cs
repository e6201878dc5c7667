/*
 * Shows backup snapshots in a details-view list, one row each, with columns for machine name,
 * time, and either drives or guests. Assigning SnapshotObjects stores the array and rebuilds every
 * row as a SnapshotObjectListItem. Setting MountType shows one of the last two columns and gives
 * the other zero width. A double click while an item is selected raises ItemDoubleClicked. The
 * event args class carries a chosen snapshot to listeners.
 */
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms;
using MountToolLib;
using MountToolUI.Helpers;
using MountToolUI.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MountDriveName = System.String;
using MachineName = System.String;


namespace MountToolUI.MountImageWizard.Controls.WizardSteps.ChooseSnapshotStep
{
    /// <summary>
    /// Carries the snapshot that a selection change refers to; the value is fixed at construction
    /// and exposed read-only.
    /// </summary>
    public class SnapshotSelectionChangedEventArgs : EventArgs
    {
        private IBackupInformation snapshot;

        public SnapshotSelectionChangedEventArgs(IBackupInformation selectedSnapshot)
        {
            this.snapshot = selectedSnapshot;
        }

        public IBackupInformation SelectedSnapshot
        {
            get { return this.snapshot; }
        }
    }


    public class SnapshotObjectList : ListView
    {
        #region Localizables

        /// <summary>
        /// The attribute ties each localizable text to a column header field name and its Text
        /// property; the string assigned here is the default text.
        /// </summary>
        [TargetedLocalizedSetting("guestColumnHeader", "Text")]
        private static string lsGuestColumnHeaderText = "Available guests";
        [TargetedLocalizedSetting("driveLettersColumnHeader", "Text")]
        private static string lsDriveLettersColumnHeaderText = "Available drives";

        [TargetedLocalizedSetting("dateTimeColumnHeader", "Text")]
        private static string lsDateTimeColumnHeaderText = "Time";
        [TargetedLocalizedSetting("machineNameColumnHeader", "Text")]
        private static string lsMachineNameColumnHeaderText = "Machine name";


        #endregion


        /// <summary>
        /// Holds the last array given to SnapshotObjects; it stays null until a non-null array is
        /// assigned.
        /// </summary>
        private IBackupInformation[] snapshotObjects = null;

        private System.Windows.Forms.ColumnHeader machineNameColumnHeader;
        private System.Windows.Forms.ColumnHeader dateTimeColumnHeader;
        private System.Windows.Forms.ColumnHeader driveLettersColumnHeader;
        /// <summary>
        /// Holds the last mode set through MountType, which decides whether the drive column or the
        /// guest column is visible.
        /// </summary>
        private MountType mountType;
        private ColumnHeader guestColumnHeader;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SnapshotObjectList()
        {
            // The columns are created first, so they already exist when the localization and
            // comparer calls below run.
            this.InitializeComponent();

            // Localization
            LocalizedSettings.LocalizeControl(this, typeof(SnapshotObjectList));

            // Set the default comparer for this list
            WelmeVio.Windows.Forms.ListViewItemComparer.SetComparerForList(this, 1, false, new int[] { 1, 0 });
        }

        public IBackupInformation[] SnapshotObjects
        {
            get { return snapshotObjects; }
            set
            {
                // A null assignment is ignored, so the stored array and the current rows stay as
                // they were.
                if (value == null) return;

                this.snapshotObjects = value;
                // SetSnapshotObjects reads the SnapshotObjects property rather than its argument,
                // so the field must be assigned first.
                this.SetSnapshotObjects(value);
            }
        }

        public MountType MountType
        {
            get { return mountType; }
            set
            {
                mountType = value;

                // A zero width hides a column; mount types other than these two leave both widths
                // as they are.
                if (value == MountType.ImageBackup)
                {
                    driveLettersColumnHeader.Width = 250;
                    guestColumnHeader.Width = 0;
                }
                else if (value == MountType.HyperVImage)
                {
                    guestColumnHeader.Width = 250;
                    driveLettersColumnHeader.Width = 0;
                }
            }
        }

        /// <summary>
        /// Builds every item before touching Items, then clears the list and adds all items in one
        /// AddRange, so an array of three snapshots replaces any earlier rows with exactly three
        /// rows.
        /// </summary>
        private void SetSnapshotObjects(IBackupInformation[] driveObjects)
        {
            List<SnapshotObjectListItem> itemList = new List<SnapshotObjectListItem>();

            foreach (IBackupInformation driveObject in this.SnapshotObjects)
                itemList.Add(new SnapshotObjectListItem(driveObject));

            this.Items.Clear();
            this.Items.AddRange(itemList.ToArray());
        }


        /// <summary>
        /// Clean up any resources being used.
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.machineNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.dateTimeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.driveLettersColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.guestColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();

            this.machineNameColumnHeader.Text = "Machine name";
            this.machineNameColumnHeader.Width = 200;
            this.dateTimeColumnHeader.Text = "Time";
            this.dateTimeColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.dateTimeColumnHeader.Width = 120;
            this.driveLettersColumnHeader.Text = "Available drives";
            this.driveLettersColumnHeader.Width = 250;
            this.guestColumnHeader.Text = "Available guests";
            this.guestColumnHeader.Width = 250;

            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.machineNameColumnHeader,
            this.dateTimeColumnHeader,
            this.driveLettersColumnHeader,
            this.guestColumnHeader});
            this.FullRowSelect = true;
            this.View = System.Windows.Forms.View.Details;

            this.DoubleClick += new EventHandler(SnapshotObjectList_DoubleClick);

            this.ResumeLayout(false);

        }

        #endregion

        void SnapshotObjectList_DoubleClick(object sender, EventArgs e)
        {
            // Double clicks that leave no item selected are dropped, so listeners can assume
            // SelectedItems is not empty.
            if (this.SelectedItems.Count > 0)
                this.OnItemDoubleClicked();
        }

        public event EventHandler ItemDoubleClicked;
        private void OnItemDoubleClicked()
        {
            // Passes plain EventArgs, so listeners read the chosen row from SelectedItems
            // themselves.
            if (ItemDoubleClicked != null)
                ItemDoubleClicked(this, new EventArgs());
        }
    }
}
