/*
 * Shows, as a checkbox list in details view, the directory and file children of whatever node a
 * DirectoryPickerController reports as selected. Assigning Controller takes over the controller's
 * image list and subscribes to its Refresh and SelectedNodeChanged events. A selection change
 * moves this view's subscriptions to the new node's FileNodesChanged and DirectoryNodesChanged
 * events and rebuilds the items through PopulateWith, which those node events also call. User
 * check changes pass from ItemCheck, which may veto or force the new state, to ItemChecked, which
 * pushes them into the item and notifies the controller; a rebuild switches that forwarding off.
 * WndProc intercepts native list-view messages so that, unless DoubleClickDoesCheck is set, a
 * double click expands an item without toggling its checkbox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Globalization;


namespace WelmeVio.BA.IO.DirectoryPicker.DPListView {
    [Serializable]
    [Settings.SettingContext("Column headings in the files/folders screen", "JS_files_local.jpg")]
    public class DPListView : ListView {

        // Localized settings handler

        [TargetedLocalizedSetting("nameColumnHeader", "Text")]
        protected static string lsNameColumnHeaderText = "Name";

        [TargetedLocalizedSetting("typeColumnHeader", "Text")]
        protected static string lsTypeColumnHeaderText = "Type";

        [TargetedLocalizedSetting("sizeColumnHeader", "Text")]
        protected static string lsSizeColumnHeaderText = "Size";

        [TargetedLocalizedSetting("lastModifiedColumnHeader", "Text")]
        protected static string lsLastModifiedColumnHeaderText = "Last Modified";

        /// <summary>
        /// WM_REFLECT plus WM_NOTIFY: the notification the parent reflects back to this control,
        /// carrying an NMHDR in LParam.
        /// </summary>
        private const int WM_REFLECT_NOTIFY = 0x204E;
        private const int LVM_HITTEST = 0x1012;
        private const int NM_DBLCLK = -3;

        private bool m_doubleClickDoesCheck = false;
        /// <summary>
        /// Set when a native double-click notification arrives and cleared by the very next
        /// LVM_HITTEST, so exactly one hit test is failed per double click.
        /// </summary>
        private bool m_inDoubleClickCheckHack = false;
        public event EventHandler ListPopulated = null;

        private ColumnHeader nameColumnHeader;
        private ColumnHeader typeColumnHeader;
        private ColumnHeader sizeColumnHeader;
        private ColumnHeader lastModifiedColumnHeader;
        private DPContextMenu dpContextMenu1;
        private ImageList treeImageList;
        private DirectoryPickerController controller;
        private IContainer components;

        private void OnListPopulated() {
            if (this.ListPopulated != null) {
                this.ListPopulated(this, new EventArgs());
            }
        }


        public DPListView() {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(DPListView));
            
            // The comparer field initializer has already run, so it is non-null here. Assigning it
            // keeps items sorted from the start. The designer constructor skips this, so sorting
            // there begins only at the first column click.
            this.ListViewItemSorter = this.comparer;
            this.ContextMenu = dpContextMenu1;
        }


        public DPListView(IContainer container) {
            ///
            /// This is used for the designer view
            ///
            container.Add(this);
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(DPListView));
        }


        /// <summary>
        /// Only flags the double click; the message itself is not changed, and WndProc still passes
        /// it to the base class. Nothing is flagged when checkboxes are hidden or when double
        /// clicks are meant to toggle the check.
        /// </summary>
        private void OnWmReflectNotify(ref Message m) {
            if ((!DoubleClickDoesCheck && CheckBoxes)) {
                // Determine the info about the event
                unsafe {
                    NativeMethods.NMHDR* hdr = (NativeMethods.NMHDR*)m.LParam;
                    // Look for things we might want to block from the
                    // Native (Win32) code, like NM_DBLCLK
                    switch (hdr->code) {
                        case (NM_DBLCLK): {
                                m_inDoubleClickCheckHack = true;
                                break;
                            }
                    }
                }
            }
        }


        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                case WM_REFLECT_NOTIFY: {
                        this.OnWmReflectNotify(ref m);
                        break;
                    }
                // After a double click has been flagged, the following hit test is
                // failed here so that the double click doesn't toggle the check.
                case LVM_HITTEST: {
                        // Returning -1 without calling the base class makes the list view's own
                        // hit test find no item, so there is nothing for it to toggle. The flag is
                        // reset first so that later hit tests, such as ordinary clicks, work
                        // normally.
                        if (m_inDoubleClickCheckHack) {
                            m_inDoubleClickCheckHack = false;
                            m.Result = (IntPtr)(-1);
                            return;
                            // Dont call the windows default because that will 
                            // cause double-clicks to be allowed here.
                        }
                        break;       // sending to the baseclass
                    }
            }
            base.WndProc(ref m);
        }


        [Browsable(true), System.ComponentModel.Description("When CheckBoxes is true, this controls whether or not double clicking will toggle the check."), Category("My Controls"), DefaultValue(false)]
        public bool DoubleClickDoesCheck {
            get {
                return m_doubleClickDoesCheck;
            }
            set {
                m_doubleClickDoesCheck = value;
            }
        }


        public new bool Enabled {
            get {
                return base.Enabled;
            }
            set {
                base.Enabled = value;
            }
        }


        private void SetEnabled(bool enabled) {
        }


        public DirectoryPickerController Controller {
            get { return controller; }
            set {
                this.controller = value;
                this.SetUpForController(this.controller);
            }
        }

        
        private void RefreshList() {
            this.Items.Clear();

        }


        /// <summary>
        /// The setter has already stored the controller, so passing null leaves the view detached
        /// and unsubscribed rather than throwing.
        /// </summary>
        private void SetUpForController(DirectoryPickerController controller) {
            if (controller == null) {
                return;
            }

            if (this.controller != null) {
                this.Unsubscribe();
            }
            this.controller = controller;
            
            // The controller's image list must exist before the controller is assigned here,
            // because items take their icons from it and PopulateWith adds file icons to it.
            if (this.controller.ImageList == null) {
                throw new ApplicationException("Set the controller in the CustomTreeView before setting it in the list view");
            }
            this.SmallImageList = this.controller.ImageList;

            controller.Refresh += new EventHandler(controller_Refresh);
            controller.SelectedNodeChanged += new EventHandler<SelectedNodeChangedEventArgs>(controller_SelectedNodeChanged);
        }


        private void Unsubscribe() {
            if (this.selectedNode != null) {
                selectedNode.FileNodesChanged -= new EventHandler(SelectedNode_FileNodesChanged);
                selectedNode.DirectoryNodesChanged -= new EventHandler(SelectedNode_DirectoryNodesChanged);
            }
            if (this.controller != null) {
                controller.Refresh -= new EventHandler(controller_Refresh);
                controller.SelectedNodeChanged -= new EventHandler<SelectedNodeChangedEventArgs>(controller_SelectedNodeChanged);
            }
        }

        
        /// <summary>
        /// Unsubscribing first stops controller or node events from rebuilding a disposed list. The
        /// context menu and image list were created in the components container, so disposing the
        /// container releases them.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                Unsubscribe();
                this.SmallImageList = null;
                if (this.treeImageList != null) {
                    this.treeImageList.Images.Clear();
                    this.treeImageList = null;
                }
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DPListView));
            this.nameColumnHeader = new ColumnHeader();
            this.typeColumnHeader = new ColumnHeader();
            this.sizeColumnHeader = new ColumnHeader();
            this.lastModifiedColumnHeader = new ColumnHeader();
            this.treeImageList = new ImageList(this.components);
            this.dpContextMenu1 = new DPContextMenu(this.components);
            this.SuspendLayout();
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Name";
            this.nameColumnHeader.Width = 150;
            // 
            // typeColumnHeader
            // 
            this.typeColumnHeader.Text = "Type";
            this.typeColumnHeader.Width = 80;
            // 
            // sizeColumnHeader
            // 
            this.sizeColumnHeader.Text = "Size";
            this.sizeColumnHeader.TextAlign = HorizontalAlignment.Right;
            this.sizeColumnHeader.Width = 75;
            // 
            // lastModifiedColumnHeader
            // 
            this.lastModifiedColumnHeader.Text = "Last Modified";
            this.lastModifiedColumnHeader.TextAlign = HorizontalAlignment.Right;
            this.lastModifiedColumnHeader.Width = 150;
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = (ImageListStreamer)resources.GetObject("treeImageList.ImageStream");
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "yellow_folder_closed.png");
            this.treeImageList.Images.SetKeyName(1, "blue_folder_closed.png");
            this.treeImageList.Images.SetKeyName(2, "purple_folder_closed.png");
            this.treeImageList.Images.SetKeyName(3, "green_folder_closed.png");
            this.treeImageList.Images.SetKeyName(4, "grey_harddisk.png");
            this.treeImageList.Images.SetKeyName(5, "blue_harddisk.png");
            this.treeImageList.Images.SetKeyName(6, "purple_harddisk.png");
            this.treeImageList.Images.SetKeyName(7, "");
            this.treeImageList.Images.SetKeyName(8, "");
            this.treeImageList.Images.SetKeyName(9, "");
            this.treeImageList.Images.SetKeyName(10, "");
            this.treeImageList.Images.SetKeyName(11, "");
            this.treeImageList.Images.SetKeyName(12, "grey_harddisk_network.png");
            this.treeImageList.Images.SetKeyName(13, "");
            this.treeImageList.Images.SetKeyName(14, "blue_harddisk_network.png");
            this.treeImageList.Images.SetKeyName(15, "purple_harddisk_network.png");
            this.treeImageList.Images.SetKeyName(16, "");
            this.treeImageList.Images.SetKeyName(17, "");
            this.treeImageList.Images.SetKeyName(18, "");
            this.treeImageList.Images.SetKeyName(19, "");
            this.treeImageList.Images.SetKeyName(20, "");
            this.treeImageList.Images.SetKeyName(21, "");
            this.treeImageList.Images.SetKeyName(22, "");
            this.treeImageList.Images.SetKeyName(23, "");
            this.treeImageList.Images.SetKeyName(24, "");
            this.treeImageList.Images.SetKeyName(25, "");
            this.treeImageList.Images.SetKeyName(26, "");
            this.treeImageList.Images.SetKeyName(27, "");
            this.treeImageList.Images.SetKeyName(28, "grey_folder_closed.png");
            this.treeImageList.Images.SetKeyName(29, "grey_document.png");
            this.treeImageList.Images.SetKeyName(30, "");
            this.treeImageList.Images.SetKeyName(31, "");
            // 
            // dpContextMenu1
            // 
            this.dpContextMenu1.Popup += new EventHandler(this.dpContextMenu1_Popup);
            // 
            // DPListView
            // 
            this.CheckBoxes = true;
            this.Columns.AddRange(new ColumnHeader[] {
                this.nameColumnHeader,
                this.typeColumnHeader,
                this.sizeColumnHeader,
                this.lastModifiedColumnHeader});
            this.SmallImageList = this.treeImageList;
            this.View = View.Details;
            this.ItemChecked += new ItemCheckedEventHandler(this.DPListView_ItemChecked);
            this.DoubleClick += new EventHandler(this.DPListView_DoubleClick);
            this.ItemCheck += new ItemCheckEventHandler(this.DPListView_ItemCheck);
            this.ColumnClick += new ColumnClickEventHandler(this.DPListView_ColumnClick);
            this.ResumeLayout(false);
        }


        /// <summary>
        /// The node whose change events this view currently listens to; it is swapped in
        /// controller_SelectedNodeChanged and detached in Unsubscribe.
        /// </summary>
        private AncestorNode selectedNode = null;
        /// <summary>
        /// Cleared while PopulateWith adds items, so any ItemChecked raised during a rebuild is not
        /// treated as a user check.
        /// </summary>
        private bool isListening = true;
        /// <summary>
        /// Shared by the constructor and by column clicks, which change only its ColumnToSort.
        /// </summary>
        private CustomListViewItemComparer comparer = new CustomListViewItemComparer(0, false, new int[1]);


        private void PopulateWith(AncestorNode selectedNode) {
            bool hadHeadings = false;

            // Returns early with the list as it was, still forwarding checks made by the user.
            if (selectedNode == null
                || selectedNode.DirectoryNodes == null
                || selectedNode.fileNodes == null) {
                    return;
            }
            // From here to EndUpdate, ItemChecked ignores events; on the early return above the
            // flag stays true.
            isListening = false;

            // Rather than clearing the whole lot, a smarter implementation would remove the ones that don't exist anymore and add the new ones
            this.Items.Clear();

            // Pre-allocate the lsit viewitems to avoid re-allocating the array
            List<CustomListViewItem> items = new List<CustomListViewItem>(selectedNode.Nodes.Count + selectedNode.fileNodes.Length);

            // All items are gathered in the list and added with one AddRange between BeginUpdate
            // and EndUpdate, so the control redraws once instead of once per item.
            this.BeginUpdate();

            // Add the expandable nodes first
            foreach (DPTreeView.AncestorNode dirNode in selectedNode.DirectoryNodes) {
                items.Add(new CustomListViewItem(dirNode));
            }

            // Then add the files (need to add the files after the directories because they might need
            // the ImageList to contain information about the directories)
            foreach (FileNode fileNode in selectedNode.fileNodes) {
                if (!hadHeadings) {
                    Columns.Clear();
                    foreach (string heading in fileNode.Leaf.DetailHeadings) {
                        // Each heading gets an equal share of the control width; for example, a
                        // width of 600 with four headings gives columns 150 wide. With no headings
                        // the loop does not run, so there is no division.
                        Columns.Add(heading, Width / fileNode.Leaf.DetailHeadings.Length);
                    }
                }
                fileNode.CheckForStateChange();
                // A file with no image index is shown by key, so its image is added to the
                // controller's shared list under that key the first time it is met; the key check
                // stops a key from being added twice.
                if (fileNode.ImageIndex == -1 && !controller.ImageList.Images.ContainsKey(fileNode.ImageKey)) {
                    controller.ImageList.Images.Add(fileNode.ImageKey, fileNode.GetImage());
                }
                items.Add(new CustomListViewItem(fileNode));
            }

            this.Items.AddRange(items.ToArray());

            // autosize column 1
            if (Columns.Count > 0) {
                // Only the first column is sized to its content; the others keep their equal
                // share.
                Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            }

            this.EndUpdate();
            isListening = true;
        }


        /// <summary>
        /// Subscriptions move from the old node to the new one before rebuilding, so later file or
        /// directory changes refresh this view only for the node currently shown.
        /// </summary>
        private void controller_SelectedNodeChanged(object sender, SelectedNodeChangedEventArgs e) {
            if (selectedNode != null) {
                selectedNode.FileNodesChanged -= new EventHandler(SelectedNode_FileNodesChanged);
                selectedNode.DirectoryNodesChanged -= new EventHandler(SelectedNode_DirectoryNodesChanged);
            }
            selectedNode = e.SelectedNode;
            selectedNode.PopulateIfUnpopulated();   // If this isn't done, the nodes list is blank when working with the source file tree (not the backup set tree)
            selectedNode.FileNodesChanged += new EventHandler(SelectedNode_FileNodesChanged);
            selectedNode.DirectoryNodesChanged += new EventHandler(SelectedNode_DirectoryNodesChanged);

            PopulateWith(selectedNode);
        }


        /// <summary>
        /// Rebuilds from the controller's current selection rather than from the sender.
        /// </summary>
        private void SelectedNode_DirectoryNodesChanged(object sender, EventArgs e) {
            PopulateWith(controller.SelectedNode);
        }


        private void SelectedNode_FileNodesChanged(object sender, EventArgs e) {
            PopulateWith(controller.SelectedNode);
        }


        /// <summary>
        /// Refresh only empties the list; it stays empty until the selection or the selected node's
        /// contents change.
        /// </summary>
        private void controller_Refresh(object sender, EventArgs e) {
            RefreshList();
        }


        private void DPListView_ItemChecked(object sender, ItemCheckedEventArgs e) {
            if (this.isListening) {
                CustomListViewItem item = e.Item as CustomListViewItem;
                if (item == null) {
                    return;
                }
                if (item.Checked) {
                    item.Check();
                } else {
                    item.UnCheck();
                }
                // DontSendEvents still lets the item record its check state; only the controller
                // notification is skipped.
                if (controller != null && !item.DontSendEvents) {
                    controller.OnHasChangedChanged();
                }
            }
        }


        private void dpContextMenu1_Popup(object sender, EventArgs e) {
            Console.WriteLine("opening context menu");
            dpContextMenu1.MenuItems.Clear();
            dpContextMenu1.MenuItems.Add("Exclude");
        }


        private void DPListView_ItemCheck(object sender, ItemCheckEventArgs e) {
            // notify our custom item that the check state changed
            CustomListViewItem item = Items[e.Index] as CustomListViewItem;

            // Reverting here does not end the method: the forced-on rules below can still set the
            // state to Checked, so a forced node ends up checked whatever CheckAllowed says.
            if (!item.CheckAllowed) {
                e.NewValue = e.CurrentValue;
            }
            // If we need to be forced on, then return
            if (item.LinkedNode != null) {
                if (item.LinkedNode.ForcedOn) {
                    e.NewValue = CheckState.Checked;
                    return;
                }
                AncestorNode parent = item.LinkedNode.Parent;
                // Make sure that if the parent is forced on, the child must
                // be forced on, too.
                if (parent != null && (parent != null && parent.ForcedOn)) {
                    if (parent.Checked) {
                        e.NewValue = CheckState.Checked;
                        return;
                    }
                }
            }
        }


        private void DPListView_DoubleClick(object sender, EventArgs e) {
            if (SelectedItems.Count == 0) {
                return;
            }
            CustomListViewItem item = SelectedItems[0] as CustomListViewItem;
            item.ExpandLinkedNode();

        }


        private void DPListView_ColumnClick(object sender, ColumnClickEventArgs e) {
            // The column is stored before sorting, so both branches sort by the clicked column.
            // With no sorter set, assigning one triggers the sort.
            comparer.ColumnToSort = e.Column;
            if (this.ListViewItemSorter == null) {
                this.ListViewItemSorter = this.comparer;
            } else {
                this.Sort();
            }
        }
    }
}
