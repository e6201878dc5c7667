/*
 * Shows mountable partitions as a single-select details list with partition number, label and
 * formatted size columns, and returns the chosen partition through the item Tag. Assigning
 * PartitionList rebuilds the rows at once. The constructor applies the static localized header
 * texts via LocalizeControl, and column layout is redone on every resize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.Windows.Forms.Helpers;

using MountToolLib;

using MountToolUI.Properties;


namespace MountToolUI.SelectSinglePartition
{
    public class SelectSinglePartitionListView : ListView, ISelectSinglePartition
    {
        /// <summary>
        /// Defaults for the three column header texts; each attribute ties a string to a header
        /// field's Text so LocalizeControl in the constructor can apply a localized value.
        /// </summary>
        [TargetedLocalizedSetting("partitionSizeColumnHeader", "Text")]
        private static string lsPartitionSizeColumnHeaderText = "Size";
        [TargetedLocalizedSetting("volumeNameColumnHeader", "Text")]
        private static string lsVolumeNameColumnHeaderText = "Label";
        [TargetedLocalizedSetting("partitionNumColumnHeader", "Text")]
        private static string lsPartitionNumColumnHeaderText = "Partition";

        private IMountablePartition[] partitionList;


        private ColumnHeader partitionNumColumnHeader;
        private ColumnHeader volumeNameColumnHeader;
        private ColumnHeader partitionSizeColumnHeader;
        private IContainer components;
        
        public IMountablePartition[] PartitionList
        {
            get { return this.partitionList; }
            set 
            {
                this.partitionList = value;
                ResetList();
            }
        }

        /// <summary>
        /// Reads the partition stored in the Tag of the first selected row; MultiSelect is off, so
        /// there is at most one, and null means nothing is selected or the list is empty.
        /// </summary>
        public IMountablePartition SelectedPartition
        {
            get 
            {
                if (SelectedItems != null && SelectedItems.Count > 0)
                    return (IMountablePartition)SelectedItems[0].Tag;
                return null;
            }
        }

        /// <summary>
        /// Clears the rows first, so a null list leaves the view empty; each row's text is the
        /// partition index, the Ascending sort orders rows by that text, and the partition itself
        /// is kept in Tag for SelectedPartition.
        /// </summary>
        public void ResetList()
        {
            Items.Clear();
            if (this.partitionList == null)
                return;

            foreach (IMountablePartition partition in this.partitionList)
            {
                ListViewItem item = new ListViewItem();
                item.Text = partition.PartitionIndex.ToString();
                item.SubItems.AddRange(new string[] { partition.VolumeName, SimpleByteSizeFormatter.FormatSize(partition.Size) });
                item.Tag = partition;

                Items.Add(item);
            }
        }

        public SelectSinglePartitionListView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the localized header texts replace the ones set
            // there.
            LocalizedSettings.LocalizeControl(this, typeof(SelectSinglePartitionListView));
        }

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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            partitionNumColumnHeader = new ColumnHeader();
            volumeNameColumnHeader = new ColumnHeader();
            partitionSizeColumnHeader = new ColumnHeader();

            SuspendLayout();

            // 
            // partitionNumColumnHeader
            // 
            partitionNumColumnHeader.Text = "Partition";
            partitionNumColumnHeader.Width = 80;

            // 
            // volumeNameColumnHeader
            // 
            volumeNameColumnHeader.Text = "Label";
            volumeNameColumnHeader.Width = 180;

            // 
            // partitionSizeColumnHeader
            // 
            partitionSizeColumnHeader.Text = "Size";
            partitionSizeColumnHeader.Width = 130;

            // 
            // SelectSinglePartitionListView
            // 
            Columns.AddRange(new ColumnHeader[] {
                    partitionNumColumnHeader,
                    volumeNameColumnHeader,
                    partitionSizeColumnHeader});

            FullRowSelect = true;
            HideSelection = false;
            MultiSelect = false;
            ShowGroups = false;
            Sorting = SortOrder.Ascending;
            View = System.Windows.Forms.View.Details;
            this.Resize += new EventHandler(SelectSinglePartitionListView_Resize);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Hands the list to ControlDistributor.HorizontalDistributeListView on every resize, so
        /// the column layout follows the control's size.
        /// </summary>
        void SelectSinglePartitionListView_Resize(object sender, EventArgs e)
        {
            ControlDistributor.HorizontalDistributeListView(this);
        }
    }
}
