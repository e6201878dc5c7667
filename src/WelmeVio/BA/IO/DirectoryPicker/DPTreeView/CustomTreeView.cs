/*
 * Shows drives, volumes, virtual disks and VSS writers as a checkbox tree in WinForms, so that
 * backup selections can be picked. A DirectoryPickerController supplies the drive list, traverser
 * subtrees, writer metadata and selection state. Assigning the controller subscribes to its events
 * and starts a PopulateWorkerThread, whose completion callbacks are marshalled back onto the UI
 * thread to fill in child nodes. PopulateDrives builds the root level with drive nodes first and
 * writer nodes after them. RefreshStatus re-evaluates check state, replays pending system
 * selections and recomputes which volumes the selected writers force on. BeforeCheck filters check
 * changes on forced, disabled or disallowed nodes, and disposal sets a flag first so that late
 * callbacks and handle re-creation are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPListView;
using WelmeVio.BA.Licensing;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using static WelmeVio.Replicator.VssFactory.VssApplicationSupport;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using MountToolLib.Traverser;
using WelmeVio.Settings;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    /// <summary>
    /// Tree control for the directory picker. Check behaviour depends on each node's Enabled,
    /// ForcedOn and CheckAllowed flags together with the handlers in the Events region.
    /// </summary>
    [SettingContext( "Dynamic text, include the text appended to the system disk in the local files/folders view when ASR is included as a selection", "JS_files_local.jpg" )]
    public class CustomTreeView : TreeView
    {
        /// <summary>
        /// Frees a native image list. It is used only at disposal, on the checkbox state image list
        /// captured by the CheckBoxes setter.
        /// </summary>
        [DllImport( "comctl32.dll", CharSet = CharSet.Auto )]
        public static extern bool ImageList_Destroy( IntPtr hImageList );
        private const uint TV_FIRST = 0x1100;
        /// <summary>
        /// Tree-view message that returns an image list handle. The wParam chooses which list, and
        /// TVSIL_STATE selects the state images that draw the checkboxes.
        /// </summary>
        private const uint TVM_GETIMAGELIST = TV_FIRST + 8;
        private const int TVSIL_NORMAL = 0;
        private const int TVSIL_STATE = 2;

        [DllImport( "user32.dll", CharSet = CharSet.Auto )]
        public static extern IntPtr SendMessage( IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam );

        /// <summary>
        /// Intercepts the Win32 left-button double-click message so that the native control never
        /// receives it. A double-click on a checkbox therefore cannot toggle it twice.
        /// </summary>
        protected override void WndProc( ref Message m )
        {
            if( m.Msg == 0x0203 ) // cancel double-click of checkbox
            {
                // Returning without calling base.WndProc consumes the message. A double-click on
                // the label area still expands or collapses the selected node through Toggle, but
                // only when the last click was not on the checkbox.
                m.Result = IntPtr.Zero;
                if( SelectedNode != null && !nodeLastClickedOnCheckBox )
                {
                    SelectedNode.Toggle();
                }
            }
            else
            {
                base.WndProc( ref m );
            }
        }

        /// <summary>
        /// Blocks native window creation once disposal has started. This covers the case where
        /// Handle is read while the control is being torn down, for example by the CheckBoxes
        /// setter.
        /// </summary>
        protected override void CreateHandle()
        {
            if( !IsDisposed && !iAmDisposing )
            {
                base.CreateHandle();
            }
        }

        /// <summary>
        /// Becomes true once writer nodes have been built from fetched metadata. RefreshList resets
        /// it, and it stops controller_WriterMetadataChanged from adding the writer nodes a second
        /// time.
        /// </summary>
        private bool vssNodesAdded;

        private DirectoryPickerController controller;
        private DPListView.DPListView fileListView;

        private PopulateWorkerThread populateWorkerThread;

        private ImageList treeImageList;
        private bool nodeLastClickedOnCheckBox;
        private DirectoryPickerDisplayProperties displayProperties;
        /// <summary>
        /// Set when a system selection is requested before any root node exists. RefreshStatus
        /// later replays the request using Controller.BackupBareMetal and then clears the flag.
        /// </summary>
        private bool pendingDoSystemSelections;
        /// <summary>
        /// Native handle of the checkbox state image list. It stays IntPtr.Zero until the
        /// CheckBoxes setter retrieves it, and it is destroyed in DisposeWithInvoke.
        /// </summary>
        private IntPtr checkboxImageList = IntPtr.Zero;
        /// <summary>
        /// Reset to zero each time GetDriveNodes rebuilds the drive list.
        /// </summary>
        internal int TimerCount;
        /// <summary>
        /// Its interval is set to 500 ms in SetUpForController, and it is stopped and disposed in
        /// DisposeWithInvoke.
        /// </summary>
        internal Timer HourGlassTimer = new Timer();

        // used to check if builtInSnapshot was available when writerMetadata were not yet fetched
        private bool? hasVssWriterNodes;

        private IContainer components;
        /// <summary>
        /// Set at the start of Dispose(true). From then on CreateHandle and the populate callbacks
        /// do nothing.
        /// </summary>
        private bool iAmDisposing;

        /// <summary>
        /// Raised on the worker's thread, without marshalling, after the exception has been logged.
        /// </summary>
        public event Action<Exception> ErrorPopulatingTree;

        /// <summary>
        /// Reentrancy guard for RefreshList. It is cleared in a finally block, so an exception does
        /// not leave refreshes blocked.
        /// </summary>
        private bool RefreshIsInProgress { get; set; }

        internal event SizeUpdateEventHandler SizeUpdateEvent;

        public CustomTreeView()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
                        // localize
            LocalizedSettings.LocalizeControl(this, typeof(CustomTreeView));
        }

        /// <summary>
        /// Stays null until PopulateDrives has run. AllowNestedSelections and GranularVssAllowed
        /// read through it, so they also need PopulateDrives to have run first.
        /// </summary>
        public DirectoryPickerDisplayProperties DisplayProperties
        {
            get
            {
                return displayProperties;
            }
        }

        public bool AllowNestedSelections
        {
            get
            {
                return displayProperties.AllowNestedSelections;
            }
        }

        public bool GranularVssAllowed
        {
            get
            {
                return displayProperties.GranularVssAllowed;
            }
        }

        public DirectoryPickerSelections Selections
        {
            get
            {
                return controller.Selections;
            }
        }

        /// <summary>
        /// The setter unsubscribes from the previous controller, wires up the new one and passes it
        /// to the list view if one is attached. If the value is null, SetUpForController returns
        /// after unsubscribing and leaves the field as it was.
        /// </summary>
        public DirectoryPickerController Controller
        {
            get
            {
                return controller;
            }
            set
            {
                SetUpForController( value );
                if( fileListView != null )
                {
                    fileListView.Controller = value;
                }
            }
        }

        public DPListView.DPListView FileDetailListView
        {
            get
            {
                return fileListView;
            }
            // The list view receives the current controller here, and again in the Controller
            // setter. As a result the two can be assigned in either order.
            set
            {
                fileListView = value;
                if( fileListView != null )
                {
                    fileListView.Controller = controller;
                }
            }
        }

        /// <summary>
        /// Reports true while the writer lookup has not yet run, so callers assume writers may be
        /// present. After AddVssNodes runs it reflects whether any writer node was added.
        /// </summary>
        public bool HasVssWriterNodes
        {
            get
            {
                if( !hasVssWriterNodes.HasValue )
                {
                    return true;
                }
                return hasVssWriterNodes.Value;
            }
        }

        public void DoBareMetalSelections()
        {
            DoSystemSelections( true );
        }

        public void DoEntireSystemSelections()
        {
            DoSystemSelections( false );
        }

        /// <summary>
        /// Walks the root nodes as a chain of siblings starting at TopNode. In bare-metal mode only
        /// drive nodes marked DriveBelongsToAllCritical are checked, and otherwise the nodes the
        /// controller counts as part of the entire system are checked. Nodes are only ever checked
        /// here, never unchecked.
        /// </summary>
        private void DoSystemSelections( bool bareMetalOnly )
        {
            if( Controller == null )
            {
                return;
            }
            AncestorNode node;
            node = (AncestorNode)TopNode;
            // With no root nodes the request is remembered instead of being lost. For example,
            // calling it before PopulateDrives sets the pending flag, and the next RefreshStatus
            // replays it.
            pendingDoSystemSelections = node == null;
            while( node != null )
            {
                if( bareMetalOnly )
                {
                    if( node is DriveNode && ((DriveNode)node).DriveBelongsToAllCritical )
                        node.Checked = true;
                }
                else if( Controller.IsPartOfEntireSystemSelection( node ) )
                    node.Checked = true;
                // If a sibling is not an AncestorNode the cast throws, and the walk stops at that
                // point instead of failing.
                try
                {
                    node = (AncestorNode)node.NextNode;
                }
                catch
                {
                    node = null;
                }
            }
        }

        /// <summary>
        /// Makes sure the drive holding path appears at the root and populates it. The drive-type
        /// filter matches the one in GetDriveNodes, so network, fixed and other drives are hidden
        /// per the display properties, and RAM disks are always hidden. It returns false when the
        /// path is empty, its type is filtered out or no node could be created.
        /// </summary>
        public bool AddLocation( Path path, DirectoryPickerDisplayProperties properties, bool selectNode )
        {
            if( path.IsEmpty )
            {
                return false;
            }

            string volumePath = path.FullPath;
            DriveType driveType = Drive.GetDriveType( volumePath );

            if( ( driveType == DriveType.Network && !properties.ShowNetworkDrives )
                || ( driveType == DriveType.Fixed && !properties.ShowLocalDrives )
                || ( driveType != DriveType.Network && driveType != DriveType.Fixed && !properties.ShowOtherDrives ) )
            {
                return false;
            }

            if( driveType == DriveType.RAMDisk )
            {
                return false;
            }

            // See if the last added node is the drive in question
            DriveNode driveNode = null;
            // Reuses an existing root drive node whose full path equals the logical path or which
            // PathHandler reports as containing it. A second location on the same drive therefore
            // adds no new root node.
            for( AncestorNode treeNode = (AncestorNode)TopNode; treeNode != null; treeNode = (AncestorNode)treeNode.NextNode )
            {
                if( treeNode is DriveNode )
                {
                    DriveNode tempDriveNode = treeNode as DriveNode;
                    if( tempDriveNode.pathInfo.Fullpath == path.LogicalPath || PathHandler.IsSubdirectoryOf( path.LogicalPath, tempDriveNode.pathInfo.Fullpath ) )
                    {
                        driveNode = tempDriveNode;
                        break;
                    }
                }
            }

            // If not add the drive
            if( driveNode == null )
            {
                List<IDriveInfo> driveInfos = controller.DriveInfoProvider.GetAllDriveInfos();
                FilesystemTraverser subtree = new FilesystemTraverser( path );
                // An empty list is passed as the already-added drives, so CreateDriveNode's check
                // for a containing drive never suppresses this node.
                driveNode = CreateDriveNode( subtree, driveInfos, controller.GlobalNetworkSelections,
                    properties.VolumesSelection, DisplayProperties.ShowDriveLabel, new List<DriveNode>() );
                if( driveNode == null )
                {
                    return false;
                }
                // Gives the node a placeholder child before it is added. This appears to make the
                // node show an expand marker before its real children are loaded.
                driveNode.DummyPopulate();
                Nodes.Add( driveNode );
            }

            // Expand the tree to see the added folders
            driveNode.PopulateIfUnpopulated();
            if( selectNode )
            {
                SelectedNode = driveNode;
            }

            return true;
        }

        /// <summary>
        /// Only the root level is changed; child nodes keep their own Enabled state.
        /// </summary>
        public void SetNodeTypeEnabled( NodeType nodeType, bool enabled )
        {
            foreach( AncestorNode node in Nodes )
            {
                if( node.GetNodeType() == nodeType )
                {
                    node.Enabled = enabled;
                }
            }
        }

        public void SetAllNodeTypesEnabled( bool enabled )
        {
            foreach( AncestorNode node in Nodes )
            {
                node.Enabled = enabled;
            }
        }

        /// <summary>
        /// Selects or deselects all nodes.
        /// </summary>
        /// <param name="tickAllNodes">true to tick all nodes, false to deselect all nodes.</param>
        private void SelectAll( bool tickAllNodes )
        {
            // Only root nodes are set here. The existing remark on DeselectVSSNodes describes what
            // this does not reach.
            BeginUpdate();
            foreach( AncestorNode node in Nodes )
            {
                node.Checked = tickAllNodes;
            }
            EndUpdate();
        }

        public void SelectAll()
        {
            SelectAll( true );
        }

        /// <summary>
        /// Writer nodes are cleared before the general pass, inside an outer BeginUpdate/EndUpdate
        /// pair that wraps the nested pair in SelectAll.
        /// </summary>
        public void DeselectAll()
        {
            BeginUpdate();
            DeselectVSSNodes();
            SelectAll( false );
            EndUpdate();
        }

        /// <summary>
        /// If VSS nodes are included in the tree, they will NOT be deselected by SelectAll method (not even with parameter false).
        /// Which is problematic in the GridView VSS info box. This method will deselect them.
        /// </summary>
        private void DeselectVSSNodes()
        {
            foreach( AncestorNode node in Nodes )
            {
                if( node is VssWriterNode )
                {
                    node.Checked = false;
                }
            }
        }

        /// <summary>
        /// Each node is checked before it is disabled. Disabling first would make BeforeCheck
        /// cancel the check on a root node, because a disabled node without a parent is refused.
        /// </summary>
        public void SelectAndDisableAll()
        {
            BeginUpdate();
            foreach( AncestorNode node in Nodes )
            {
                node.Checked = true;
                node.Enabled = false;
            }
            EndUpdate();
        }

        public new bool CheckBoxes
        {
            get { return base.CheckBoxes; }
            set
            {
                base.CheckBoxes = value;
                // Reading Handle creates the native window if it does not exist yet. Because
                // InitializeComponent sets CheckBoxes to true, the state image list is normally
                // captured during construction, and only the first non-zero handle is kept.
                if( CheckBoxes && checkboxImageList == IntPtr.Zero )
                {
                    IntPtr imageList = SendMessage( Handle, TVM_GETIMAGELIST, new IntPtr( TVSIL_STATE ), new IntPtr( 0 ) );

                    if( imageList != IntPtr.Zero )
                        checkboxImageList = imageList;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole root level inside one BeginUpdate/EndUpdate pair: it clears the
        /// nodes, adds the drive nodes, then appends the writer nodes. GetDriveNodes runs before
        /// Clear, so the old nodes stay visible while the new list is gathered.
        /// </summary>
        public void PopulateDrives( DirectoryPickerDisplayProperties properties )
        {
            displayProperties = properties;

            // When Hyper-V is not highlighted, volume nodes are expanded instead. When it is
            // highlighted, AddVssNodes selects and expands the Hyper-V node.
            bool focusOnHyperV = !displayProperties.HighlightHyperV; // do not focus on Hyper V if it is highlighted
            TreeNode[] nodes = GetDriveNodes( properties.ShowLocalDrives, properties.ShowNetworkDrives, properties.ShowOtherDrives, properties.VolumesSelection, properties.ShowDriveLabel );

            BeginUpdate();
            Nodes.Clear();
            // In critical-volume mode only DriveNode instances are kept. Nodes from
            // VhdAllPartitionsTraverser, or provided nodes that are not DriveNodes, are dropped
            // from the root level.
            if( properties.ShowCriticalVolumes )
            {
                for( int i = 0; i < nodes.Length; i++ )
                {
                    if( nodes[i] is DriveNode )
                    {
                        DriveNode node = nodes[i] as DriveNode;
                        Nodes.Add( node );
                        if( focusOnHyperV && node is VolumeNode )
                        {
                            // expand volume nodes, they should instead give focus to the Hyper V (if ancestor)
                            node.Expand();
                        }
                    }
                }
            }
            else
            {
                Nodes.AddRange( nodes );
            }

            AddVssNodes();
            EndUpdate();
        }

        /// <summary>
        /// Needs to be called if the vss nodes needs to be (re)added
        /// </summary>
        private bool AddVssNodes()
        {
            // The flag is reset to false before any early return, so HasVssWriterNodes reports
            // false when VSS is disabled or writers are hidden.
            hasVssWriterNodes = false;
            if( !EditionManager.VssEnabled || displayProperties == null || !displayProperties.ShowVssWriters )
            {
                // do nothing if VSS is not enabled or need not show VSS writers
                return false;
            }

            // Returns an empty array while writer metadata is still being fetched.
            // controller_WriterMetadataChanged calls this method again once the metadata arrives.
            TreeNode[] vssNodes = GetVSSNodes();

            if( vssNodes == null || vssNodes.Length == 0 )
            {
                // nothing found, could be that VSS is not supported on the machine
                // --> do not add empty Hyper V node
                return false;
            }
            hasVssWriterNodes = true;

            // highlight it in the tree view by moving it to the top
            if( displayProperties.HighlightHyperV )
            {
                try
                {
                    List<TreeNode> nodes = new List<TreeNode>( vssNodes );
                    // The Hyper-V writer is found by comparing its writer id with
                    // WriterGuids.HyperV.
                    TreeNode hyperv = nodes.Find( n => { return n is VssWriterNode && ((VssWriterNode)n).WriterMetadata.WriterId == WriterGuids.HyperV; } );

                    if( hyperv != null )
                    {
                        // Index 0 puts the Hyper-V node above the drive nodes already added. It is
                        // then removed from the list so that the AddRange below does not add it
                        // twice.
                        Nodes.Insert( 0, hyperv );
                        hyperv.Expand();
                        SelectedNode = hyperv;
                        nodes.Remove( hyperv );
                        vssNodes = nodes.ToArray();
                    }
                }
                catch
                {
                }
            }

            if( vssNodes.Length > 0 )
            {
                Nodes.AddRange( vssNodes );
            }
            return true;
        }

        /// <summary>
        /// RefreshStatus runs these steps in order: it replays a pending system selection,
        /// re-evaluates check state down every root subtree, refreshes the selected node, then
        /// recomputes the volumes forced on by selected writers.
        /// </summary>
        public void RefreshStatus()
        {
            if( pendingDoSystemSelections )
            {
                DoSystemSelections( Controller.BackupBareMetal );
                pendingDoSystemSelections = false;
            }

            foreach( AncestorNode node in Nodes )
            {
                RefreshStatus( node );
            }

            AncestorNode ancestorNode = SelectedNode as AncestorNode;
            if( ancestorNode != null )
            {
                ancestorNode.Refresh();
            }

            UpdateForcedSelectedVolumes();
        }

        /// <summary>
        /// The worker thread is created only in SetUpForController, outside design time. A
        /// controller must therefore be assigned before any request is made.
        /// </summary>
        public void WorkRequest( PopulateRequest populateRequest )
        {
            populateWorkerThread.Request( populateRequest );
        }

        /// <summary>
        /// Only root nodes are inspected, and each one flagged as automatically selected
        /// contributes its FullNodePath.
        /// </summary>
        internal List<string> GetAutomaticallySelectedVolumes()
        {
            List<string> folderList = new List<string>();
            foreach( AncestorNode node in Nodes )
            {
                if( node.IsAutomaticallySelectedNode )
                {
                    folderList.Add( node.FullNodePath );
                }
            }
            return folderList;
        }

        /// <summary>
        /// Detaches from the previous controller and worker before attaching to the new ones, so
        /// that handlers are not registered twice. At design time the events are wired but no
        /// worker thread is started and no nodes are cleared.
        /// </summary>
        private void SetUpForController( DirectoryPickerController controller )
        {
            Unsubscribe();
            if( controller == null )
            {
                return;
            }
            this.controller = controller;
            controller.ImageList = ImageList;
            controller.Refresh += controller_Refresh;
            controller.RefreshStatus += controller_RefreshStatus;
            controller.SelectAllRequested += controller_SelectAllRequested;
            controller.DeselectAllRequested += controller_DeselectAllRequested;
            controller.WriterMetadataChanged += controller_WriterMetadataChanged;
            controller.RequiredVolumesForSelectedVSSApplicationsChanged += controller_RequiredVolumesForSelectedVSSApplicationsChanged;
            controller.BackupBareMetalChanged += controller_BackupBareMetalChanged;

            if( LicenseManager.UsageMode == LicenseUsageMode.Designtime )
            {
                return;
            }
            Nodes.Clear();

            // Each call creates a fresh worker with a unique GUID name. Its completion callbacks
            // arrive on that worker's thread and are marshalled by PopulateComplete and
            // FilePopulateComplete.
            populateWorkerThread = new PopulateWorkerThread( Guid.NewGuid().ToString() );
            populateWorkerThread.DirPopulateComplete += PopulateComplete;
            populateWorkerThread.FilePopulateComplete += FilePopulateComplete;
            populateWorkerThread.PopulatingDirectoryNodeException += populateWorkerThread_PopulatingDirectoryNodeException;
            populateWorkerThread.Start();
            HourGlassTimer.Interval = 500;
        }

        //wrapping the call to ErrorPopulatingTree for logging
        private void populateWorkerThread_PopulatingDirectoryNodeException(Exception obj)
        {
            EventLog.AlternateLog("CustomTreeView", "Error populating directory node: "+obj.StackTrace);
            // Copying the delegate to a local first keeps a handler removed concurrently from
            // causing a null call between the check and the invoke.
            var handler = ErrorPopulatingTree;
            if(handler != null) handler(obj);
        }

        private void Unsubscribe()
        {
            if( controller != null )
            {
                controller.Refresh -= controller_Refresh;
                controller.RefreshStatus -= controller_RefreshStatus;
                controller.SelectAllRequested -= controller_SelectAllRequested;
                controller.DeselectAllRequested -= controller_DeselectAllRequested;
                controller.WriterMetadataChanged -= controller_WriterMetadataChanged;
                controller.RequiredVolumesForSelectedVSSApplicationsChanged -= controller_RequiredVolumesForSelectedVSSApplicationsChanged;
                controller.BackupBareMetalChanged -= controller_BackupBareMetalChanged;
            }
            if( populateWorkerThread != null )
            {
                populateWorkerThread.DirPopulateComplete -= PopulateComplete;
                populateWorkerThread.FilePopulateComplete -= FilePopulateComplete;
                populateWorkerThread.PopulatingDirectoryNodeException -= populateWorkerThread_PopulatingDirectoryNodeException;
            }
        }

        private void OnUpdateForcedSelectedVolumes( object sender, EventArgs e )
        {
            UpdateForcedSelectedVolumes();
        }

        /// <summary>
        /// Update manually forced selected volumes
        /// forced because the volume is required by VSS components
        /// base on selection in Writer Metadata Box
        /// </summary>
        private void UpdateForcedSelectedVolumes()
        {
            // must use invoke to set Node.ForcedOn
            if( InvokeRequired )
            {
                Invoke( new EventHandler( OnUpdateForcedSelectedVolumes ), null );
                return;
            }

            AncestorNode treeNode;
            treeNode = (AncestorNode)TopNode;
            while( treeNode != null )
            {
                ForceSelectNode( treeNode );
                try
                {
                    treeNode = (AncestorNode)treeNode.NextNode;
                }
                catch
                {
                    treeNode = null;
                }
            }
        }

        /// <summary>
        /// This method is used to force select volumes that are required by writers that are selected for backup.
        /// 
        /// Volumes that are forced will be greyed out (disabled) and not possible to remove selection from.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>True if node is forced selected, false if not.</returns>
        private bool ForceSelectNode( AncestorNode node )
        {
            if( node == null )
            {
                return false;
            }

            bool forcedOn = false;
            string forcedOnReason = "";
            if( node is DriveNode )
            {
                DriveNode driveNode = node as DriveNode;
                // The drive's full path is passed as both path arguments, and the reason text
                // comes back through the out parameter.
                forcedOn = controller.IsDriveForcedSelected( driveNode.pathInfo.Fullpath, driveNode.pathInfo.Fullpath, out forcedOnReason );
            }

            // When ForcedOn is switched on, the reason is stored first so that the node has it
            // when the flag changes. When it is switched off, the old reason is left in place.
            if( forcedOn != node.ForcedOn )
            {
                if( forcedOn )
                {
                    node.ForcedOnReason = forcedOnReason;
                }
                node.ForcedOn = forcedOn;
            }
            else if( forcedOn && node.ForcedOnReason != forcedOnReason ) //if reason are different, update it
            {
                // If the node stays forced but the reason changes, ForcedOn is turned off and on
                // again around the new reason. For example, if reason A becomes reason B, the node
                // goes through false, then gets B, then true, so the node's own handling of the
                // flag runs again with B.
                node.ForcedOn = false;
                node.ForcedOnReason = forcedOnReason;
                node.ForcedOn = true;
            }


            return forcedOn;
        }

        /// <summary>
        /// Does a full rebuild, and is skipped while a rebuild is already running or in support
        /// mode. The writer flag is reset before PopulateDrives so that the writer nodes can be
        /// rebuilt. The bare-metal notification then prompts the forced-selection update described
        /// at that call, and RefreshStatus finishes the pass.
        /// </summary>
        private void RefreshList()
        {
            if( RefreshIsInProgress || BasicPreferences.SupportMode )
            {
                return;
            }

            try
            {
                RefreshIsInProgress = true;
                vssNodesAdded = false;
                PopulateDrives( displayProperties );
                Controller.OnBackupBareMetalChanged(); // forces updating of maual forced selections
                RefreshStatus();
            }
            finally
            {
                RefreshIsInProgress = false;
            }
        }

        /// <summary>
        /// Asks each node to re-check its state and then recurses depth-first through all loaded
        /// children.
        /// </summary>
        private void RefreshStatus( AncestorNode node )
        {
            if( node == null )
            {
                return;
            }
            node.CheckForStateChange();
            BeginUpdate();
            foreach( AncestorNode childNode in node.Nodes )
            {
                RefreshStatus( childNode );
            }
            EndUpdate();
        }

        /// <summary>
        /// Builds a root node for one subtree, choosing VolumeNode or DriveNode according to
        /// showAsVolume. A local path becomes a node when its first character matches the first
        /// character of some drive letter. If none matches, the node is still created unless an
        /// already-added drive is reported as containing the path, in which case null is returned.
        /// For example, if "D:\mnt" matches no drive letter and "D:\" is already in addedDrives,
        /// the result is null.
        /// </summary>
        private DriveNode CreateDriveNode( ITreePart treePart, List<IDriveInfo> infos, GlobalSelections.GlobalSelections globalNetworkSelections, bool showAsVolume, bool showDriveLabel, IEnumerable<TreeNode> addedDrives )
        {
            string path = treePart.GetPath().LogicalPath;
            DriveNode result = null;
            if( !path.StartsWith( @"\\" ) )
            {
                foreach( IDriveInfo info in infos )
                {
                    if( !string.IsNullOrEmpty( info.DriveLetter ) && path[0] == info.DriveLetter[0] )
                    {
                        result = showAsVolume ? new VolumeNode( controller, treePart, path, showDriveLabel ) : new DriveNode( controller, treePart, path, showDriveLabel );
                        break;
                    }
                }

                if( result == null )
                {
                    bool missingNode = true;
                    foreach( TreeNode node in addedDrives )
                    {
                        DriveNode drive = node as DriveNode;
                        if( drive != null && PathHandler.IsSubdirectoryOf( path, drive.pathInfo.Fullpath ) )
                        {
                            missingNode = false;
                            break;
                        }
                    }

                    if( missingNode )
                    {
                        result = showAsVolume ? new VolumeNode( controller, treePart, path, showDriveLabel ) : new DriveNode( controller, treePart, path, showDriveLabel );
                    }
                }
            }
            else
            {
                // A UNC path looks up its global network key. A DriveNode stores the key in its
                // PathInfo when one is found, while a VolumeNode receives only the plain path
                // either way.
                var key = globalNetworkSelections.GetNetworkKeyByPath( path );
                if( string.IsNullOrEmpty( key ) )
                {
                    result = showAsVolume ? new VolumeNode( controller, treePart, path, showDriveLabel ) : new DriveNode( controller, treePart, new PathInfo( path ), showDriveLabel );
                }
                else
                {
                    result = showAsVolume ? new VolumeNode( controller, treePart, path, showDriveLabel ) : new DriveNode( controller, treePart, new PathInfo( path, key ), showDriveLabel );
                }
            }
            return result;
        }

        private delegate void disposeWithInvokeDelegate();

        /// <summary>
        /// Off the UI thread, the cleanup is queued with BeginInvoke and runs later, so Dispose
        /// does not wait for it. The cleanup stops the hourglass timer, kills the worker, clears
        /// the tree images and destroys the captured native checkbox list.
        /// </summary>
        private void DisposeWithInvoke()
        {
            if( InvokeRequired )
            {
                BeginInvoke( new disposeWithInvokeDelegate(DisposeWithInvoke) );
                return;
            }
            // Stop timer
            if( HourGlassTimer != null )
            {
                HourGlassTimer.Stop();
                HourGlassTimer.Dispose();
            }
            // Kill threads
            if( populateWorkerThread != null )
            {
                populateWorkerThread.Kill();
            }
            if( treeImageList != null )
            {
                treeImageList.Images.Clear();
                treeImageList = null;
            }
            if( checkboxImageList != IntPtr.Zero )
            {
                ImageList_Destroy( checkboxImageList );
            }
        }

        /// <summary>
        /// Setting vssNodesAdded only after metadata is available leaves the flag false during the
        /// fetch, so the later WriterMetadataChanged event can still add the writer nodes.
        /// </summary>
        private TreeNode[] GetVSSNodes()
        {
            if( !controller.WriterMetadataIsFetched )
            {
                return new TreeNode[0];
            }

            vssNodesAdded = true;
            ArrayList vssNodes = new ArrayList();
            foreach( WriterMetadata wm in controller.WriterMetadataCollection.Writers )
            {
                // Writers are skipped if they have the WS2012CSV writer id, are system-state
                // writers, or have no components, so each remaining writer gets one VssWriterNode.
                if( wm.WriterId != WriterGuids.WS2012CSV && !wm.IsSystemStateWriter
                    && wm.Components.Count > 0 // do not add vss writers without components
                    )
                {
                    vssNodes.Add( new VssWriterNode( controller, wm ) );
                }
            }

            return (TreeNode[])vssNodes.ToArray( typeof( TreeNode ) );
        }

        /// <summary>
        /// Adds the writer nodes at most once per rebuild. If some were added, RefreshStatus runs
        /// so that their check state and the forced volumes are brought up to date.
        /// </summary>
        private void controller_WriterMetadataChanged( object sender, EventArgs e )
        {
            if( !vssNodesAdded )
            {
                vssNodesAdded = true;
                if( AddVssNodes() )
                {
                    RefreshStatus();
                }
            }
        }

        /// <summary>
        /// Turns each traverser subtree into a root node after a series of filters. Paths that are
        /// empty, have no drive label, are network or fixed drives not wanted, are other types not
        /// wanted, or are RAM disks are skipped. Fixed drives must also have the colon at index 1
        /// and, when a backup job exists, a path of at most three characters.
        /// </summary>
        private TreeNode[] GetDriveNodes( bool includeLocalDrives, bool includeNetworkDrives, bool includeOtherDrives, bool showAsVolumes, bool showDriveLabel )
        {
            TimerCount = 0;
            List<TreeNode> result = new List<TreeNode>();
            List<IDriveInfo> infos = controller.DriveInfoProvider.GetAllDriveInfos();
            bool includeNonServerFileSystem = true;
            // Without a job every file system is allowed. With a job, the engine's capabilities
            // decide whether non-server file systems can be selected.
            bool hasJob = controller != null && controller.BackupJob != null;
            if( hasJob )
            {
                includeNonServerFileSystem = controller.BackupJob.BackupEngine.EngineCapabilities.SupportsSelection( SelectionTypeEnum.Volumes_NonServerFileSystem );
            }

            bool isSpecificEdition = EditionManager.ActAsSpecificEdition;

            foreach( ITreePart subtree in controller.Traverser.GetSubTrees() )
            {
                string volumePath = subtree.GetPath().LogicalPath;
                if( string.IsNullOrEmpty( volumePath ) )
                {
                    continue;
                }

                var driveLetter = volumePath[0];
                var driveLabel = Drive.GetDriveLabel( driveLetter );
                if( driveLabel == null )
                {
                    continue;
                }

                if( volumePath.Length == 0 )
                {
                    continue;
                }

                var driveType = Drive.GetDriveType( volumePath );

                if( driveType == DriveType.Network && !includeNetworkDrives )
                {
                    continue;
                }

                // Worked cases: "C:\" has its colon at index 1 and length 3, so it is kept.
                // "C:\mount\" has length 9 and is skipped when a job exists. A fixed path with no
                // colon gives IndexOf -1 and is skipped.
                if( driveType == DriveType.Fixed &&
                    ( !includeLocalDrives
                    || 1 != volumePath.IndexOf( ':' ) // exclude Network Drives
                    || ( hasJob && volumePath.Length > 3 ) // exclude OSSS volume (on legacy 14.2 installations)
                    ) )
                {
                    continue;
                }

                if( driveType != DriveType.Network && driveType != DriveType.Fixed && !includeOtherDrives )
                {
                    continue;
                }

                if (driveType == DriveType.RAMDisk)
                {
                    continue;
                }

                string fileSystem = string.Empty;
                // A failed lookup leaves the file system empty, and an empty file system never
                // disables the node.
                try
                {
                    fileSystem = Drive.GetDriveFileSystem(volumePath[0]);
                }
                catch (System.Exception)
                {
                }

                // Disable node for non-server filesystems if it is not supported by the engine
                var disableNode = !string.IsNullOrEmpty( fileSystem ) && !includeNonServerFileSystem && !Volume.IsServerFileSystem( fileSystem );


                // Three kinds of subtree are handled in turn: subtrees that build their own node,
                // whole-VHD traversers that get a VhdNode, and everything else, which goes through
                // CreateDriveNode.
                if( subtree is IProvideTreeNode )
                {
                    dynamic node = ( (IProvideTreeNode)subtree ).GetTreeNode( Controller );
                    if( disableNode )
                    {
                        string append = string.Format( " -{0}", fileSystem );
                        // The label gets " -" plus the file system name, for example " -FAT32"
                        // when the file system reads FAT32. The node is also disabled, so
                        // BeforeCheck refuses changes to it while it sits at the root.
                        node.Text += append;
                        node.Enabled = false;
                    }
                    result.Add( node );
                }
                else if( subtree is VhdAllPartitionsTraverser )
                {
                    VhdNode vhdNode = new VhdNode( controller, subtree as VhdAllPartitionsTraverser );
                    vhdNode.DummyPopulate();
                    result.Add( vhdNode );
                }
                else
                {
                    // The nodes gathered so far are passed as the already-added drives, so a
                    // subtree lying under an earlier drive in this same pass is dropped. The order
                    // in which the traverser returns subtrees therefore matters.
                    DriveNode node = CreateDriveNode( subtree, infos, controller.GlobalNetworkSelections, showAsVolumes, DisplayProperties.ShowDriveLabel, result );
                    if( node == null )
                    {
                        continue;
                    }

                    node.FileSystem = fileSystem;
                    node.DummyPopulate();
                    result.Add( node );
                    if( disableNode )
                    {
                        string append = string.Format( " -{0}", fileSystem );
                        node.Text += append;
                        node.Enabled = false;
                    }
                }
            }

            return result.ToArray();
        }

        #region Dispose

        /// <summary>
        /// iAmDisposing is set before anything else so that CreateHandle and the populate callbacks
        /// stop at once. disposing the components container also disposes treeImageList, which was
        /// created inside it.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                iAmDisposing = true;
                Unsubscribe();
                if( components != null )
                {
                    components.Dispose();
                }
                DisposeWithInvoke();
            }
            base.Dispose( disposing );
        }

        #endregion

        #region Designer code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomTreeView));
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "yellow_folder_closed.png");
            this.treeImageList.Images.SetKeyName(1, "blue_folder_closed.png");
            this.treeImageList.Images.SetKeyName(2, "purple_folder_closed.png");
            this.treeImageList.Images.SetKeyName(3, "green_folder_closed.png");
            this.treeImageList.Images.SetKeyName(4, "grey_harddisk.png");
            this.treeImageList.Images.SetKeyName(5, "blue_harddisk.png");
            this.treeImageList.Images.SetKeyName(6, "purple_harddisk.png");
            this.treeImageList.Images.SetKeyName(7, "green_harddisk.png");
            this.treeImageList.Images.SetKeyName(8, "hourGlass1.png");
            this.treeImageList.Images.SetKeyName(9, "hourGlass2.png");
            this.treeImageList.Images.SetKeyName(10, "hourGlass3.png");
            this.treeImageList.Images.SetKeyName(11, "hourGlass4.png");
            this.treeImageList.Images.SetKeyName(12, "grey_harddisk_network.png");
            this.treeImageList.Images.SetKeyName(13, "blue_harddisk_network.png");
            this.treeImageList.Images.SetKeyName(14, "purple_harddisk_network.png");
            this.treeImageList.Images.SetKeyName(15, "green_harddisk_network.png");
            this.treeImageList.Images.SetKeyName(16, "cd.png");
            this.treeImageList.Images.SetKeyName(17, "disk_blue16.png");
            this.treeImageList.Images.SetKeyName(18, "environment.png");
            this.treeImageList.Images.SetKeyName(19, "orange_environment.png");
            this.treeImageList.Images.SetKeyName(20, "environment_network.png");
            this.treeImageList.Images.SetKeyName(21, "orange_environment_network.png");
            this.treeImageList.Images.SetKeyName(22, "environment_view.png");
            this.treeImageList.Images.SetKeyName(23, "orange_environment_view.png");
            this.treeImageList.Images.SetKeyName(24, "clients.png");
            this.treeImageList.Images.SetKeyName(25, "orange_clients.png");
            this.treeImageList.Images.SetKeyName(26, "monitor.png");
            this.treeImageList.Images.SetKeyName(27, "orange_monitor.png");
            this.treeImageList.Images.SetKeyName(28, "grey_folder_closed.png");
            this.treeImageList.Images.SetKeyName(29, "grey_document.png");
            this.treeImageList.Images.SetKeyName(30, "exchangeServer2.png");
            this.treeImageList.Images.SetKeyName(31, "exchangeServer-Blue.png");
            this.treeImageList.Images.SetKeyName(32, "exchangeServer-Purple.png");
            this.treeImageList.Images.SetKeyName(33, "exchangeServer-Green.png");
            this.treeImageList.Images.SetKeyName(34, "exchange.png");
            this.treeImageList.Images.SetKeyName(35, "exchange-green.png");
            this.treeImageList.Images.SetKeyName(36, "ASR");
            this.treeImageList.Images.SetKeyName(37, "BareMetal");
            this.treeImageList.Images.SetKeyName(38, "Volumes16");
            this.treeImageList.Images.SetKeyName(39, "Storage16.png");
            this.treeImageList.Images.SetKeyName(40, "yellow_shield_folder_closed.png");
            this.treeImageList.Images.SetKeyName(41, "blue_shield_folder_closed.png");
            this.treeImageList.Images.SetKeyName(42, "purple_shield_folder_closed.png");
            this.treeImageList.Images.SetKeyName(43, "green_shield_folder_closed.png");
            // 
            // CustomTreeView
            // 
            this.CheckBoxes = true;
            this.HideSelection = false;
            this.ImageIndex = 0;
            this.ImageList = this.treeImageList;
            this.LineColor = System.Drawing.Color.Black;
            this.SelectedImageIndex = 0;
            this.ShowNodeToolTips = true;
            this.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.CustomTreeView_BeforeCheck);
            this.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.CustomTreeView_AfterCheck);
            this.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.CustomTreeView_BeforeExpand);
            this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.CustomTreeView_AfterSelect);
            this.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.CustomTreeView_NodeMouseClick);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CustomTreeView_KeyDown);
            this.ResumeLayout(false);

        }

        #endregion

        #region Events

        private void controller_RequiredVolumesForSelectedVSSApplicationsChanged( object sender, EventArgs e )
        {
            UpdateForcedSelectedVolumes();
        }

        private void controller_BackupBareMetalChanged( object sender, EventArgs e )
        {
            UpdateForcedSelectedVolumes();
        }

        private void controller_SelectAllRequested( object sender, EventArgs e )
        {
            SelectAll();
        }

        private void controller_DeselectAllRequested( object sender, EventArgs e )
        {
            DeselectAll();
        }

        private void controller_Refresh( object sender, EventArgs e )
        {
            RefreshList();
        }

        private void controller_RefreshStatus( object sender, EventArgs e )
        {
            RefreshStatus();
        }

        /// <summary>
        /// Reports every selection change to the controller. A node that is not an AncestorNode is
        /// passed on as null.
        /// </summary>
        private void CustomTreeView_AfterSelect( object sender, TreeViewEventArgs e )
        {
            AncestorNode ancestorNode = e.Node as AncestorNode;
            controller.SelectedNode = ancestorNode;
        }

        /// <summary>
        /// Worker callback for directory children. It is marshalled with a synchronous Invoke, and
        /// the disposal flag is checked after marshalling so that a control torn down in the
        /// meantime is not touched.
        /// </summary>
        private void PopulateComplete( object sender, PopulateCompleteEventArgs args )
        {
            if( InvokeRequired )
            {
                // as this is a callback the invoke is necessary.
                Invoke( new PopulateCompleteEventHandler( PopulateComplete ), new[] { sender, args } );
                return;
            }

            if( iAmDisposing )
            {
                return;
            }

            args.PopulateRequest.CallingNode.DirPopulate( args.PopulatedNodes );
        }

        private void FilePopulateComplete( object sender, PopulateCompleteEventArgs args )
        {
            if( InvokeRequired )
            {
                // as this is a callback the invoke is necessary.
                Invoke( new PopulateCompleteEventHandler( FilePopulateComplete ), new[] { sender, args } );
                return;
            }

            BeginUpdate();
            if( iAmDisposing )
            {
                return;
            }
            args.PopulateRequest.CallingNode.FilePopulate( (FileNode[])args.PopulatedNodes );
            EndUpdate();
        }

        private void SizeUpdate( object sender, SizeUpdateEventArgs args )
        {
            SizeUpdateEvent( sender, args );
        }

        /// <summary>
        /// Nodes that are set to ignore check requests skip the whole follow-up. Otherwise the node
        /// applies the change itself, and the controller is told about drive-level changes and that
        /// the selection has changed.
        /// </summary>
        private void CustomTreeView_AfterCheck( object sender, TreeViewEventArgs e )
        {
            AncestorNode node = e.Node as AncestorNode;

            // skip full state check if ignore requestes
            if( node.ignoreCheckRequests )
            {
                return;
            }
            // the node IS selected
            node.ActiveCheck();
            if( controller != null )
            {
                if( node is DriveNode )
                {
                    controller.OnDriveNodeCheckChanged( node );
                }
                controller.OnHasChangedChanged();
            }
        }

        /// <summary>
        /// An unloaded node cancels the expansion and requests its directory children instead,
        /// recording in ExpandOnPopulate that expansion was asked for. An already-loaded node is
        /// re-checked before it opens.
        /// </summary>
        private void CustomTreeView_BeforeExpand( object sender, TreeViewCancelEventArgs e )
        {
            AncestorNode node = e.Node as AncestorNode;
            if( !node.DirPopulated )
            {
                e.Cancel = true;
                node.ExpandOnPopulate = true;
                node.DirPopulate();
            }
            else
            {
                RefreshStatus( node );
            }
        }

        /// <summary>
        /// F5 re-checks every root subtree recursively. The BeginUpdate/EndUpdate pair runs for
        /// every key, including keys other than F5.
        /// </summary>
        private void CustomTreeView_KeyDown( object sender, KeyEventArgs e )
        {
            BeginUpdate();
            if( e.KeyCode == Keys.F5 )
            {
                foreach( TreeNode node in Nodes )
                {
                    AncestorNode ancestorNode = node as AncestorNode;
                    ancestorNode.RecursiveCheck();
                }
            }
            EndUpdate();
        }

        /// <summary>
        /// Decides whether a check change may proceed. Nodes with CheckAllowed false are always
        /// refused. A disabled node may change only when it has a parent whose checked state
        /// differs from its own. For example, a disabled unchecked child under a checked parent may
        /// become checked to follow the parent, while a disabled root never changes. Unchecking is
        /// refused for forced nodes and for nodes below a forced ancestor, but checking is never
        /// blocked by forced state.
        /// </summary>
        private void CustomTreeView_BeforeCheck( object sender, TreeViewCancelEventArgs e )
        {
            AncestorNode node = e.Node as AncestorNode;
            AncestorNode parent = e.Node.Parent as AncestorNode;
            if( node != null )
            {
                if( !node.CheckAllowed )
                {
                    e.Cancel = true;
                    return;
                }
                if( !node.Enabled )
                {
                    if( parent == null || parent.Checked == node.Checked )
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                if( node.Checked )
                {
                    if( node.ForcedOn ) // do not allow changes to forced selected nodes
                    {
                        e.Cancel = true;
                        return;
                    }
                    if( parent != null )
                    {
                        // This loop walks up every ancestor, and unchecking is cancelled when any
                        // of them is ForcedOn.
                        do
                        {
                            if( parent.ForcedOn )
                            {
                                e.Cancel = true;
                                return;
                            }
                            parent = parent.Parent;
                        }
                        while( parent != null );
                    }
                }
            }
        }

        private void CustomTreeView_NodeMouseClick( object sender, TreeNodeMouseClickEventArgs e )
        {
            // A click at or left of 20 pixels before the node's bounds counts as a checkbox click.
            // For example, with Bounds.Left at 60, X = 40 counts and X = 45 does not. WndProc uses
            // this flag to decide whether a double-click toggles expansion.
            nodeLastClickedOnCheckBox = e.X <= e.Node.Bounds.Left - 20;
        }

        #endregion
    }
}
