using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPListView;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Windows.Forms.Components;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.IO.DirectoryPicker {
    /// <summary>
    /// A user control that places a one-node select-all tree and a directory tree above each other,
    /// with a file list beside them. Most calls are forwarded to the CustomTreeView. A
    /// DirectoryPickerController, handed to both the tree and the list, holds the shared selection
    /// state, and its change events mark this container as changed. The selection size is worked
    /// out asynchronously, stored, and then announced through SizeCalcFinished.
    /// </summary>
    public sealed class DirectoryPicker : SettingContainer, ISaveLoadableEndPoint {
        // Constructor
        public DirectoryPicker() {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof (DirectoryPicker));

            // Replaces the designer's text for the select-all node with the localized
            // lsSelectAllNodeText.
            treeView1.Nodes[0].Text = lsSelectAllNodeText;

            // We need to do the following to allow the tree and list to interact
            directoryTreeView.FileDetailListView = fileListView;
        }

        /// <summary>
        /// InitializeComponent assigns a new instance to this field, so the tree actually placed in
        /// Controls is the one created there.
        /// </summary>
        internal CustomTreeView directoryTreeView = new CustomTreeView();

        /// <summary>
        /// Handlers are attached straight to the tree's ErrorPopulatingTree, so the tree holds
        /// them, not this control.
        /// </summary>
        public event Action<Exception> ErrorPopulatingDirectoryTree {
            add {
                directoryTreeView.ErrorPopulatingTree += value;
            }
            remove {
                directoryTreeView.ErrorPopulatingTree -= value;
            }
        }

        public DirectoryPickerSelections Selections => controller.Selections;

        /// <summary>
        /// The handler is always detached from the old controller before being attached to the new
        /// one. Setting the same controller twice therefore leaves exactly one subscription.
        /// </summary>
        public DirectoryPickerController Controller {
            get => controller;
            set {
                // Tell the Tree and list views about the change
                directoryTreeView.Controller = value;
                fileListView.Controller = value;

                // Remove our event from the old controller
                if (controller != null) {
                    controller.HasChangedChanged -= controller_HasChangedChanged;
                }

                if (value == null) {
                    return;
                }

                // Store the controller
                controller = value;

                // Track changes
                controller.HasChangedChanged += controller_HasChangedChanged;
            }
        }

        public int LeftPanelWidth {
            get => directoryTreeView.Width;
            set => directoryTreeView.Width = value;
        }

        /// <summary>
        /// Stays 0 until the first size calculation finishes.
        /// </summary>
        public long SelectionSize => selectionSize;


        public bool HasVSSOptions {
            get {
                return directoryTreeView.HasVssWriterNodes;
            }
        }

        // Refresh the file list on the top node.
        public void RefreshTopNodeFileList() {
            // TopNode is the first visible node, not necessarily the first root. Only an
            // AncestorNode is passed to the controller as SelectedNode.
            var topNodeAsAncestor = directoryTreeView.TopNode as AncestorNode;
            if (topNodeAsAncestor != null) {
                controller.SelectedNode = topNodeAsAncestor;
            }
        }

        /// <summary>
        /// Walks the root nodes of the tree and populates each AncestorNode among them. Other
        /// root nodes are passed over. Names of dynamic VHD volumes are appended to
        /// dynamicDrives, which is not cleared first.
        /// </summary>
        public void EnsureAllDrivesArePopulated(List<string> dynamicDrives = null) {
            var treeNode = directoryTreeView.Nodes.Count > 0 ? directoryTreeView.Nodes[0] : null;
            if (treeNode == null) {
                return;
            }

            // Walks siblings through NextNode, so only root-level nodes are visited and children
            // are never reached.
            while (treeNode != null) {
                if (treeNode is AncestorNode node) {
                    // populate the volume
                    node.PopulateIfUnpopulated();

                    // store dynamic volumes
                    if (dynamicDrives != null) {
                        if (node is VhdNode nodeAsVhdNode && nodeAsVhdNode.VhdIsDynamicDrive) {
                            dynamicDrives.Add(node.Name);
                        }
                    }
                }

                // move to the next volume
                treeNode = treeNode.NextNode;

            }
        }

        // Calls the tree recursion add that passes the path to related nodes
        // to add for the supported selection.
        // To be used by restore history and selection read clients.
        public bool AddLocation(Path path, DirectoryPickerDisplayProperties properties, bool selectNode) {
            return directoryTreeView.AddLocation(path, properties, selectNode);
        }

        public void Populate(DirectoryPickerDisplayProperties properties) {
            directoryTreeView.PopulateDrives(properties);
        }

        public void ShowKey(bool showAtMouseCursor) {
            // The modal key form is owned by this control and disposed once it closes.
            using var key = new DirectoryPickerKeyForm(showAtMouseCursor);
            key.ShowDialog(this);
        }

        public void GetSelectionSizeAsync() {
            // Every call builds a new calculator from the current file and VSS selections. If
            // calls overlap, each calculator reports its own result, and the last one to finish
            // decides SelectionSize.
            var calculator = new FileSelectionSizeCalculator(controller.Selections.FileSelections, 
                controller.Selections.VssSelections, controller.WriterMetadataCollection);
            calculator.Finished += calculator_Finished;
            calculator.GetSizeAsync();
        }

        private void calculator_Finished(long size) {
            // Stored before the event is raised, so SelectionSize and the event argument agree
            // inside handlers.
            selectionSize = size;
            OnSizeCalcFinished();
        }

        public event FileSelectionSizeCalculator.IntReturningEventHandler SizeCalcFinished;

        public void OnSizeCalcFinished() {
            SizeCalcFinished?.Invoke(selectionSize);
        }

        // called when data needs to be loaded from an external source
        // do not call from constructor
        // do not assume this method will not be called multiple times
        // by external callers
        public override void LoadMe() {
            // The controller's content is refreshed before the base class loads.
            controller.RefreshContent();
            base.LoadMe();
        }

        // Tell the tree view to select all its nodes
        public void SelectAll() {
            directoryTreeView.SelectAll();
        }

        // Tell the tree view to select all its nodes and disable itself
        public void SelectAndDisableAll() {
            directoryTreeView.SelectAndDisableAll();
        }

        public void DoEntireSystemSelections() {
            directoryTreeView.DoEntireSystemSelections();
        }

        public void DoBareMetalSelections() {
            directoryTreeView.DoBareMetalSelections();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                ActiveControl = null;
                // Remove our event from the old controller
                if (controller != null) {
                    // Detaching here stops the controller's event from keeping a reference to this
                    // disposed control.
                    controller.HasChangedChanged -= controller_HasChangedChanged;
                }
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            TreeNode treeNode1 = new System.Windows.Forms.TreeNode();
            splitter1 = new System.Windows.Forms.Splitter();
            flowLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            treeView1 = new WelmeVio.BA.IO.DirectoryPicker.DPTreeView.ExTreeView();
            directoryTreeView = new WelmeVio.BA.IO.DirectoryPicker.DPTreeView.CustomTreeView();
            fileListView = new WelmeVio.BA.IO.DirectoryPicker.DPListView.DPListView(components);
            flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitter1
            // 
            splitter1.BackColor = System.Drawing.SystemColors.ControlLight;
            splitter1.Location = new System.Drawing.Point(327, 0);
            splitter1.Name = "splitter1";
            splitter1.Size = new System.Drawing.Size(3, 405);
            splitter1.TabIndex = 4;
            splitter1.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoScroll = true;
            flowLayoutPanel1.ColumnCount = 1;
            flowLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            flowLayoutPanel1.Controls.Add(treeView1, 0, 0);
            flowLayoutPanel1.Controls.Add(directoryTreeView, 0, 1);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.RowCount = 2;
            flowLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            flowLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            flowLayoutPanel1.Size = new System.Drawing.Size(327, 405);
            flowLayoutPanel1.TabIndex = 5;
            // 
            // treeView1
            // 
            treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            treeView1.CheckBoxes = true;
            treeView1.Location = new System.Drawing.Point(0, 3);
            treeView1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            treeView1.Name = "treeView1";
            treeNode1.Name = "SelectAll";
            treeNode1.Text = "  Select/Deselect all";
            treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            treeView1.ShowRootLines = false;
            treeView1.Size = new System.Drawing.Size(327, 17);
            treeView1.TabIndex = 1;
            treeView1.AfterCheck += treeView1_AfterCheck;
            // 
            // directoryTreeView
            // 
            directoryTreeView.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            directoryTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            directoryTreeView.CheckBoxes = true;
            directoryTreeView.Controller = null;
            directoryTreeView.FileDetailListView = null;
            directoryTreeView.HideSelection = false;
            directoryTreeView.ImageIndex = 0;
            directoryTreeView.Location = new System.Drawing.Point(0, 20);
            directoryTreeView.Margin = new System.Windows.Forms.Padding(0);
            directoryTreeView.Name = "directoryTreeView";
            directoryTreeView.SelectedImageIndex = 0;
            directoryTreeView.Size = new System.Drawing.Size(327, 385);
            directoryTreeView.TabIndex = 0;
            directoryTreeView.ShowNodeToolTips = true;
            directoryTreeView.Text = "Text";
            // 
            // fileListView
            // 
            fileListView.BackColor = System.Drawing.SystemColors.Window;
            fileListView.BorderStyle = BorderStyle.None;
            fileListView.CheckBoxes = true;
            fileListView.Controller = null;
            fileListView.Dock = DockStyle.Fill;
            fileListView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fileListView.HideSelection = false;
            fileListView.Location = new System.Drawing.Point(330, 0);
            fileListView.Name = "fileListView";
            fileListView.ShowGroups = false;
            fileListView.Size = new System.Drawing.Size(422, 405);
            fileListView.TabIndex = 1;
            fileListView.UseCompatibleStateImageBehavior = false;
            fileListView.View = System.Windows.Forms.View.Details;
            // 
            // DirectoryPicker
            // 
            Controls.Add(fileListView);
            Controls.Add(splitter1);
            Controls.Add(flowLayoutPanel1);
            Cursor = System.Windows.Forms.Cursors.Arrow;
            Name = "DirectoryPicker";
            Size = new System.Drawing.Size(752, 405);
            flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        [IgnoreTargetedLocalizedSetting("directoryTreeView", "Text")]
        private static string lsDirectoryTreeViewText = "Text";

        [IgnoreTargetedLocalizedSetting("treeNode1", "Text")]
        private static string lsTreeNode1Text = "  Select/Deselect all";

        #endregion


        /// <summary>
        /// Any change reported by the controller sets the HasChanged flag inherited from
        /// SettingContainer.
        /// </summary>
        private void controller_HasChangedChanged(object sender, EventArgs e) {
            HasChanged = true;
        }

        private DirectoryPickerController controller;
        private System.Windows.Forms.Splitter splitter1;
        private DPListView.DPListView fileListView;
        private long selectionSize;
        private System.Windows.Forms.TableLayoutPanel flowLayoutPanel1;
        private ExTreeView treeView1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// With CheckBoxEdit off, ExTreeView.OnBeforeCheck cancels any check change on the
        /// select-all tree while the controller selects or deselects everything. The finally block
        /// turns it back on even if the controller throws, so later clicks still work.
        /// </summary>
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e) {
            try {
                // Stop checkbox checked state being dependant on node (which is unchecked)
                treeView1.CheckBoxEdit = false;

                // Select everything in the controller
                if (e.Node.Checked) {
                    Controller.SelectAll();
                } else {
                    Controller.DeselectAll();
                }
            }
            finally {
                // Put it back so OnBeforeCheck works for other nodes
                treeView1.CheckBoxEdit = true;
            }
        }

        public List<string> GetAutomaticallySelectedVolumes() {
            return directoryTreeView.GetAutomaticallySelectedVolumes();
        }
        
        /// <summary>
        /// The localized text the constructor assigns to the select-all node.
        /// </summary>
        [LocalizedSetting]
        private static string lsSelectAllNodeText = "  Select/Deselect all";
    }

}
