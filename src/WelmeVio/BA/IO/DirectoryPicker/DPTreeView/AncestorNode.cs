/*
 * Provides the abstract tree node used by the directory picker, which loads child directories and
 * files on demand and mirrors the backup selection state of its path. Until DirPopulate or
 * FilePopulate queues a PopulateRequest with the owning CustomTreeView, a placeholder child stands
 * in for the real ones. The overloads that take the resulting node arrays store them, stop the
 * shared hourglass animation and run RecursiveCheck. Check state is read from and written to the
 * FileSelections reached through the controller. ActiveCheck records a change made on the node,
 * RecursiveCheck pushes recomputed state down the loaded subtree, and CheckForStateChange pushes
 * it up through Parent while the state keeps changing. The ignoreCheckRequests flag blocks
 * re-entry while Checked is being set from code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using WelmeVio.BA.BackupSelections;
using Ninject;
using WelmeVio.Functional;
using System.ComponentModel;
using WelmeVio.Traverser;
using WelmeVio.Logging;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    /// <summary>
    /// Carries the new value of a node's Enabled flag when the EnabledChanged event is raised.
    /// </summary>
    public class EnabledChangedEventArgs : System.EventArgs
    {
        private bool enabled;
        public EnabledChangedEventArgs(bool enabled)
        {
            this.enabled = enabled;
        }

        public bool Enabled
        {
            set { enabled = value; }
            get { return enabled; }
        }
    }

    /// <summary>
    /// Turns a normal node into an 'Ancestor' node by adding support for:
    /// - loading sub-nodes (directories) on demand
    /// - checked Directory State, with auto-check support
    /// </summary>
    [Serializable()]
    public abstract class AncestorNode : TreeNode, ISynchronizeInvoke
    {
        #region Debug statics

        // warnings
        const string STR_ExceptionInPopulate = "Exception in Populate ";
        const string STR_Sigh = "sigh ";
        const string STR_ExceptionInFilePopulate = "Exception in File Populate ";
        const string STR_ErrorWhileCheckingMajorProblem = "error while checking.  Major problem";

        // infos
        protected const string STR_ExceptionOccuredInRecursiveCheckFor = "exception occured in RecursiveCheck for";
        #endregion // Debug statics

        /// <summary>
        /// Hourglass frames use image indices starting at this offset, and RotateHourGlass keeps
        /// timerState between 8 and 11.
        /// </summary>
        private static readonly int TIMER_IMAGE_OFFSET = 8;
        NodeImages images;
        DirectoryPickerController controller;

        ITreePart treePart;

        // sate
        bool dirPopulated;
        /// <summary>
        /// True from the moment a directory PopulateRequest is queued until the node-array overload
        /// of DirPopulate runs; while it is set, DirPopulate and DummyPopulate return without doing
        /// anything.
        /// </summary>
        bool dirPopulating;
        bool filePopulated;

        /// <summary>
        /// Selection state as an int: SetImage maps 0 to unselected, 1 to partially selected and 2
        /// to fully selected.
        /// </summary>
        int state = (int)NodeImageType.Unselected;

        int timerState = 0;

        /// <summary>
        /// Lazily created placeholder child; comparing Nodes[0] against it tells an unloaded node
        /// from one with real children.
        /// </summary>
        AncestorNode dummyNode;

        /// <summary>
        /// Per-column text, filled by derived classes; DirectoryNode stores the node text followed
        /// by three empty entries.
        /// </summary>
        protected string[] details = null;

        /// <summary>
        /// forcedOn_OldChecked keeps the Checked value from before ForcedOn was switched on, so it
        /// can be restored when it is switched off.
        /// </summary>
        bool forcedOn = false;
        bool forcedOn_OldChecked = false;

        /// <summary>
        /// Guards the check-and-set of dirPopulating in DirPopulate, so two callers cannot both
        /// queue a directory request.
        /// </summary>
        object populatingLock = new object();

        // used when the parent node is not inside the tree(when handling selections in a zip file for example) but we still need to access it (for colour change) when computations complete
        internal AncestorNode parentWhenNotShownInTree = null;

        // Path suppot
        internal PathInfo pathInfo = null;

        internal String[] subDirectories = null;
        internal String[] subFiles = null;
        /// <summary>
        /// Loaded file children are held here rather than added to Nodes, and RecursiveCheck walks
        /// them once FilePopulated is set.
        /// </summary>
        internal FileNode[] fileNodes = null;

        /// <summary>
        /// When set, the node expands itself once its directories arrive, and the flag is then
        /// cleared.
        /// </summary>
        protected bool expandOnPopulate;
        protected long size;

        // caching colors:
        protected Color backColor_IncludedInSelection = SystemColors.Window;
        /// <summary>
        /// Colour cache read by SetBackColor and SetForeColor; forced-on nodes use the ControlLight
        /// and GrayText pair.
        /// </summary>
        protected Color backColor_Normal = SystemColors.Window;
        protected Color foreColor_Normal = SystemColors.ControlText;
        protected Color backColor_ForcedOn = SystemColors.ControlLight;
        protected Color foreColor_ForcedOn = SystemColors.GrayText;

        //hover stuff
        internal bool ignoreCheckRequests;

        #region Constructors

        /// <summary>
        /// The display text is used as the node Name as well, so the node can be looked up by key
        /// in its TreeNodeCollection.
        /// </summary>
        public AncestorNode(DirectoryPickerController controller, ITreePart treePart, string text) : base(text)
        {
            this.Name = text;
            this.controller = controller;
            this.treePart = treePart;
        }

        #endregion


        #region Properties


        protected NodeImages Images
        {
            // Created on first use when a derived class has not assigned an image set.
            get { if (images == null) { images = new NodeImages(); } return images; }
            set { images = value; }
        }

        internal DirectoryPickerController Controller { get { return this.controller; } }


        /// <summary>
        /// Yields Nothing when no controller is attached, so the selection lookups below fall back
        /// to state 0 and unchecked, and AddSelection does nothing.
        /// </summary>
        internal Maybe<FileSelections> FSelections
        {
            get
            {
                if (controller != null)
                {
                    return controller.Selections.FileSelections;
                }
                else
                {
                    return Maybe<FileSelections>.Nothing;
                }
            }
        }

        internal bool DirPopulated
        {
            get { return dirPopulated; }
            // I don't think we ever want to unpopulate it once it's populated.  It can only become more populated, so this can get more complex.  
            set { if (value == true) { this.dirPopulated = true; } }
        }

        internal bool DirPopulating
        {
            get { return dirPopulating; }
            private set { dirPopulating = value; }
        }

        internal bool FilePopulated
        {
            get { return filePopulated; }
            set { if (value == true) { this.filePopulated = true; } } // copy of above;
        }

        protected AncestorNode DummyNode
        {
            get
            {
                if (dummyNode == null)
                {
                    dummyNode = new DummyNode();
                }
                return dummyNode;
            }
        }
        /// <summary>
        /// Null while the node is not attached to a CustomTreeView; the timer methods return early
        /// then, while the invoke members and populate requests need it to be set.
        /// </summary>
        protected virtual CustomTreeView ParentTreeView { get { return this.TreeView as CustomTreeView; } }

        /// <summary>
        /// Switching it on saves the current Checked value, checks the node and appends
        /// ForcedOnReason to the text. Switching it off restores the saved value and cuts the text
        /// from the reason's first occurrence to the end. For example, text Docs with reason "
        /// (required)" becomes "Docs (required)" and then "Docs" again. Setting the same value
        /// twice returns early, so the saved value is not overwritten.
        /// </summary>
        public bool ForcedOn
        {
            get
            {
                return forcedOn;
            }

            set
            {
                if (value == forcedOn)
                {  // no change
                    return;
                }

                forcedOn = value;
                if (forcedOn == true)
                {
                    forcedOn_OldChecked = this.Checked;
                    this.Checked = true;

                    // The Contains test keeps the reason from being appended a second time.
                    if (!String.IsNullOrEmpty(ForcedOnReason) && !this.Text.Contains(ForcedOnReason))
                    {
                        this.Text += ForcedOnReason;
                    }
                }
                else
                {
                    this.Checked = forcedOn_OldChecked;

                    if (!String.IsNullOrEmpty(ForcedOnReason))
                    {
                        Int32 startIndex = this.Text.IndexOf(ForcedOnReason);

                        if (startIndex != -1)
                        {
                            this.Text = this.Text.Remove(startIndex);
                        }
                    }
                }
                this.SetForeColor();
                this.SetBackColor();
            }
        }

        string forcedOnReason = "";

        public string ForcedOnReason
        {
            get { return forcedOnReason; }
            set { forcedOnReason = value; }
        }

        /// <summary>
        /// True only for a node that is forced on and was unchecked before, so its check exists
        /// only because of forcing.
        /// </summary>
        public bool IsAutomaticallySelectedNode
        {
            get { return forcedOn && !forcedOn_OldChecked; }
        }

        public virtual string[] Details
        {
            protected set { this.details = value; }
            get { return this.details; }
        }

        /// <summary>
        /// Delegates to the owning tree view, so the node must be attached to one.
        /// </summary>
        public bool InvokeRequired { get { return ParentTreeView.InvokeRequired; } }

        public ITreePart TreePart
        {
            protected set { treePart = value; }
            get { return treePart; }
        }

        public virtual bool SupportsFileSelection { get { return true; } }

        /// <summary>
        /// Reads the same flag as Enabled, so a disabled node reports that checking is not allowed
        /// unless a derived class overrides this.
        /// </summary>
        public virtual bool CheckAllowed { get { return enabled; } }

        public bool ExpandOnPopulate
        {
            set { expandOnPopulate = value; }
            get { return expandOnPopulate; }
        }

        public int State
        {
            get { return state; }
        }

        public long Size
        {
            get { return this.size; }
        }

        /// <summary>
        /// Empty string when the node has no PathInfo.
        /// </summary>
        public string FullNodePath
        {
            get
            {
                if (this.pathInfo != null)
                {
                    return pathInfo.Fullpath;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        /// <summary>
        /// Recomputes this node's state and walks up through Parent only while the state changes,
        /// so propagation from deep in the tree stops at the first ancestor whose state stays the
        /// same.
        /// </summary>
        public void CheckForStateChange()
        {
            int oldState = this.State;
            int newState = UpdateCurrentState(true);

            if (oldState != newState && this.Parent != null)
            {
                this.Parent.CheckForStateChange();
            }
        }

        /// <summary>
        /// Stores the state and refreshes the image and background; it does not change Checked.
        /// </summary>
        protected void SetState(int newState)
        {
            state = newState;
            SetImage(newState);
            SetBackColor();
        }
        protected void SetBackColor()
        {
            // The forced-on colour takes priority over the checked colour, which takes priority
            // over the normal colour.
            this.BackColor = forcedOn ? backColor_ForcedOn : Checked ? backColor_IncludedInSelection : backColor_Normal;
        }

        protected void SetForeColor()
        {
            this.ForeColor = forcedOn ? foreColor_ForcedOn : foreColor_Normal;
        }

        // Uses an Enum to set the correct Image
        protected bool SetImage(int newState)
        {
            // A disabled node shows the disabled image whatever its state. State 1 picks a
            // different partial image depending on Checked, and any state outside 0 to 2 applies
            // nothing and returns false.
            try
            {
                if (!Enabled)
                {
                    return Images.TryApplyImage(NodeImageType.Disabled, this);
                }
                else
                {
                    switch (newState)
                    {
                        case 0: return Images.TryApplyImage(NodeImageType.Unselected, this);
                        case 1:
                            {
                                if (this.Checked)
                                {
                                    return Images.TryApplyImage(NodeImageType.PartiallySelectedChecked, this);
                                }
                                else
                                {
                                    return Images.TryApplyImage(NodeImageType.PartiallySelectedUnchecked, this);
                                }
                            }
                        case 2: return Images.TryApplyImage(NodeImageType.FullySelected, this);
                        default: return false;
                    }
                }
            }
            finally
            {
                // Runs in finally so listeners are notified on every path, including the default
                // case.
                OnImageIndexChanged();
                OnImageKeyChanged();
            }
        }

        /// <summary>
        /// Does not just update the current state of the node, but also sets the Checked status to the correct value according to what's in 
        /// the BackupSelections.
        /// </summary>
        /// <returns></returns>
        public int UpdateCurrentState(Boolean checkImmediately)
        {
            // Set first so that ActiveCheck and RecursiveCheck return at once if setting Checked
            // below triggers them; it is cleared again before returning.
            ignoreCheckRequests = true;

            // CheckedChanged is raised only when the value taken from the selections differs from
            // the previous one.
            bool oldChecked = Checked;
            Checked = GetCheckedStateFromSelections(pathInfo);

            if (checkImmediately && TreeView != null)
            {
                // make sure the issued repaints are applied even if recursive states are updated after this operation. 
                // note: this could lead to unwanted colour refreshes in e.g. setting the SelectedAll, which is why this parameter exists.
                TreeView.Update();
            }

            if (oldChecked != Checked)
            {
                OnCheckedChanged();
            }

            // The state is set after Checked because SetImage reads Checked for the partial image
            // and SetBackColor reads it for the colour.
            SetState(GetStateFromSelections(pathInfo));
            ignoreCheckRequests = false;

            return state;
        }

        // Derived classes can override this to get state info from different places
        protected virtual int GetStateFromSelections(PathInfo pathInfo)
        {
            // The first value FSelections yields decides the answer; with none, state 0 is
            // returned.
            foreach (FileSelections selections in FSelections)
            {
                return selections.GetState(pathInfo);
            }
            return 0;
        }

        // Derived classes can override this to get state info from different places
        protected virtual bool GetCheckedStateFromSelections(PathInfo pathinfo)
        {
            foreach (FileSelections selections in FSelections)
            {
                return selections.IsChecked(pathInfo);
            }
            return false;
        }

        // Provides the method for the Hourglass timer
        void RotateHourGlass(object source, System.EventArgs e)
        {
            try
            {
                // Starting from 0, the sequence is (1%4)+8=9, then (10%4)+8=10, then 11, then
                // (12%4)+8=8, then 9 again, so the frames cycle through indices 8 to 11.
                timerState = ((timerState + 1) % 4) + TIMER_IMAGE_OFFSET;
                ImageIndex = timerState;
                SelectedImageIndex = ImageIndex;
            }
            catch (Exception ex)
            {
                EventLog.UnsavedLog(ex.ToString());
            }
        }

        // Starts the Hourglass timer
        protected void StartTimer()
        {
            // HourGlassTimer is shared by every node of the tree view; TimerCount counts the nodes
            // currently animating, so the timer starts with the first one and stops after the
            // last.
            if (ParentTreeView == null)
            {
                return;
            }

            ImageIndex = TIMER_IMAGE_OFFSET;
            // Each call adds another Tick handler and StopTimer removes one, so the calls must be
            // paired.
            ParentTreeView.HourGlassTimer.Tick += new System.EventHandler(RotateHourGlass);
            if (ParentTreeView.HourGlassTimer.Enabled == false)
            {
                ParentTreeView.HourGlassTimer.Start();
            }
            ParentTreeView.TimerCount++;
        }

        // Stops the hourglass timer
        protected void StopTimer()
        {
            if (ParentTreeView == null)
            {
                return;
            }

            // Removing a new delegate for the same method on this instance detaches one of the
            // handlers added by StartTimer.
            ParentTreeView.TimerCount--;
            ParentTreeView.HourGlassTimer.Tick -= new System.EventHandler(RotateHourGlass);

            if (ParentTreeView.TimerCount <= 0)
            {
                ParentTreeView.HourGlassTimer.Stop();
            }
            // Restores the state image that the hourglass frames replaced.
            SetState(state);
        }

        /// <summary>
        /// Requests both the directory and the file load; each returns early if its part is already
        /// loaded, and the directory load also returns early while one is in progress.
        /// </summary>
        public void PopulateIfUnpopulated()
        {
            DirPopulate();
            FilePopulate();
        }

        /// <summary>
        /// Adds the placeholder only to a node that has no children and no finished or pending
        /// directory load, which gives it an expand button before anything is read.
        /// </summary>
        public virtual void DummyPopulate()
        {
            if (dirPopulated == true || dirPopulating == true || Nodes.Count > 0)
            {
                return;
            }
            Nodes.Add(this.DummyNode);
        }

        /// <summary>
        /// Only the first child is examined, which is where DummyPopulate puts the placeholder.
        /// </summary>
        public void RemoveDummyNodeIfExists()
        {
            if (Nodes.Count > 0 && Nodes[0] == this.DummyNode)
            {
                Nodes.RemoveAt(0);
            }
        }

        public AncestorNode ParentWhenNotShownInTree { set { parentWhenNotShownInTree = value; } private get { return parentWhenNotShownInTree; } }
        public virtual AncestorNode Parent
        {
            // Falls back to the stored parent when the tree parent is missing or is not an
            // AncestorNode, so state changes still reach a parent that lies outside the tree.
            get { return base.Parent as AncestorNode ?? parentWhenNotShownInTree; }
        }

        /// <summary>
        /// Runs under populatingLock. If real children already exist, the node is just marked
        /// populated and rechecked. Otherwise the placeholder is removed, the hourglass starts and
        /// a PopulateRequest goes to the tree view's WorkRequest. The node-array overload is where
        /// dirPopulating is cleared and the children are added.
        /// </summary>
        public virtual void DirPopulate()
        {
            lock (populatingLock)
            {
                if (dirPopulated == true || dirPopulating == true)
                {
                    return;
                }

                if (Nodes.Count > 0 && Nodes[0] != this.DummyNode)
                {
                    // we're OK...
                    dirPopulated = true;
                    this.RecursiveCheck();
                    dirPopulating = false;
                    return;
                }
                RemoveDummyNodeIfExists();
                try
                {
                    StartTimer();
                    dirPopulating = true;
                    PopulateRequest request = new PopulateRequest(this, PopulateRequest.RequestType.DirPopulate);
                    ParentTreeView.WorkRequest(request);
                }
                catch (Exception ex)
                {
                    // A failed request stops the hourglass started above and only logs the
                    // exception.
                    StopTimer();
                    EventLog.UnsavedLog(STR_ExceptionInPopulate + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Marks the directory load as done even when childDirNodes is null, so no new request is
        /// made later. ignoreCheckRequests is cleared before RecursiveCheck so that the call is not
        /// skipped and the new children take their state from the selections.
        /// </summary>
        public virtual void DirPopulate(AncestorNode[] childDirNodes)
        {
            StopTimer();
            dirPopulated = true;
            dirPopulating = false;

            if (childDirNodes == null)
            {
                StopTimer();
                return;
            }

            this.Nodes.AddRange(childDirNodes);
            this.ignoreCheckRequests = false;
            this.RecursiveCheck();

            // Expansion happens once: the flag is cleared after use.
            if (this.expandOnPopulate == true)
            {
                this.Expand();
                expandOnPopulate = false;
            }

            OnDirectoryNodesChanged();
        }

        /// <summary>
        /// If fileNodes already holds an array, the node only rechecks it. Otherwise a FilePopulate
        /// request is queued and the hourglass started after it, to be stopped by the file-node
        /// overload.
        /// </summary>
        public virtual void FilePopulate()
        {
            StopTimer();

            if (this.FilePopulated)
            {
                return;
            }

            if (fileNodes != null)
            {
                filePopulated = true;
                this.RecursiveCheck();
                return;
            }

            try
            {
                PopulateRequest request = new PopulateRequest(this, PopulateRequest.RequestType.FilePopulate);
                ParentTreeView.WorkRequest(request);
                StartTimer();
            }
            catch (Exception ex)
            {
                EventLog.UnsavedLog(STR_ExceptionInFilePopulate + ex.ToString());
            }
        }
        /// <summary>
        /// Marks files as loaded even for null input, keeps the array in fileNodes and rechecks it.
        /// The hourglass is stopped in finally whether or not the recheck throws, and
        /// FileNodesChanged is raised afterwards except when the input is null.
        /// </summary>
        internal virtual void FilePopulate(FileNode[] childFileNodes)
        {
            this.filePopulated = true;

            if (childFileNodes == null)
            {
                StopTimer();
                return;
            }
            try
            {
                fileNodes = childFileNodes;
                this.RecursiveCheck();
            }
            catch (Exception ex)
            {
                EventLog.UnsavedLog(STR_Sigh + ex.ToString());
            }
            finally
            {
                StopTimer();
            }
            OnFileNodesChanged();
        }

        #region Selection and checking support


        /// <summary>
        /// Reads the selections directly rather than the node's Checked property.
        /// </summary>
        bool IsChecked
        {
            get { return GetCheckedStateFromSelections(pathInfo); }
        }
        bool IsParentChecked
        {
            get
            {
                AncestorNode parent = this.Parent;
                return parent != null && parent.IsChecked; ;
            }
        }
        /// <summary>
        /// Covers the parent itself and every node above it, following Parent, which can continue
        /// outside the tree through the stored parent.
        /// </summary>
        bool IsAncestorChecked
        {
            get
            {
                AncestorNode parent = this.Parent;
                return parent != null && (parent.IsChecked || parent.IsAncestorChecked);
            }
        }
        /// <summary>
        /// Writes a FileSelection for the path with the current Checked value, then refreshes the
        /// subtree with an immediate repaint, then lets the parent recompute. Disabled nodes and
        /// changes made while ignoreCheckRequests is set are dropped.
        /// </summary>
        public void ActiveCheck()
        {
            // is invoked directly in GUI thread from OnCheckChanged, and will call back to GUI thread lately

            if ((ignoreCheckRequests == true) || (Enabled == false))
            {
                // an update is already in progress, no need for another
                return;
            }

            this.AddSelection(pathInfo, this.Checked, IsDirectory());
            OnCheckedChanged();
            this.RecursiveCheck(true);

            // Notify the parent because this node may change their state
            if (Parent != null)
            {
                Parent.CheckForStateChange();
            }
        }

        public void RecursiveCheck()
        {
            RecursiveCheck(false);
        }

        /// <summary>
        /// Children are rechecked with checkImmediately false, so only the node where the walk
        /// started forces an immediate repaint, and BeginUpdate holds back redraws while the
        /// subtree changes. Directory children are visited only once DirPopulated is set, and file
        /// nodes only once FilePopulated is set and fileNodes is non-null.
        /// </summary>
        public void RecursiveCheck(bool checkImmediately)
        {
            if (ignoreCheckRequests == true)
            {
                // a recursive update is already in progress, no need for another
                return;
            }

            ignoreCheckRequests = true;

            // if we're unselecting a directory node, we want to unpopulate children so that we don't carry that information around
            if (IsDirectory() && !IsSelected)
            {
                FilePopulated = false;

                if (this.Parent != null && !this.Parent.IsExpanded)
                {
                    DirPopulated = false;
                }
            }

            //
            //Note: We (GUI thread) are calling this, because we tried a different version, causing various problems and need to double check lately since it may have problems in the file search phase (success: needs major rework)
            //
            UpdateCurrentState(checkImmediately);

            if (ParentTreeView != null)
            {
                try
                {
                    ParentTreeView.BeginUpdate();

                    if (DirPopulated)
                    {
                        foreach (var node in DirectoryNodes)
                        {
                            AncestorNode node_ = (AncestorNode)node;
                            node_.RecursiveCheck(checkImmediately: false);
                        }
                    }

                    if (FilePopulated && fileNodes != null)
                    {
                        foreach (var node in fileNodes)
                        {
                            FileNode node_ = node as FileNode;
                            node_.RecursiveCheck(checkImmediately: false);
                        }

                    }
                    // BeginUpdate and EndUpdate must stay paired. If a child throws, the catch logs
                    // and EndUpdate still runs in the finally block.
                }
                catch
                {
                    WelmeVio.Logging.EventLog.UnsavedLog(STR_ExceptionOccuredInRecursiveCheckFor + Text);
                }
                finally
                {
                    ParentTreeView.EndUpdate();
                }
            }
            ignoreCheckRequests = false;
        }


        /// <summary>
        /// Records one selection entry per FileSelections value; when called from ActiveCheck,
        /// hasChildren is the result of IsDirectory.
        /// </summary>
        public virtual void AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
        {
            foreach (FileSelections selections in this.FSelections)
            {
                selections.AddSelection(new FileSelection(pathInfo, selected, hasChildren));
            }
        }

        bool enabled = true;
        /// <summary>
        /// Assigning the current value returns early. Otherwise the colours and image are redrawn
        /// and EnabledChanged is raised, and SetState re-runs SetImage, which picks the disabled
        /// image when the flag is false.
        /// </summary>
        internal virtual bool Enabled
        {
            set
            {
                if (enabled == value)
                {
                    return;
                }

                enabled = value;
                SetForeColor();
                SetState(state);
                OnEnabledChanged(enabled);
            }
            get { return enabled; }
        }


        /// <summary>
        /// A node is enabled when its parent is absent or enabled and, in addition, nested
        /// selections are allowed, its parent is checked, or no ancestor is checked. Example: with
        /// nested selections off and C:\ checked, C:\Data is enabled because its parent is checked,
        /// while C:\Data\Photos is disabled because an ancestor is checked and its parent is not.
        /// </summary>
        protected virtual bool CheckIsEnabled()
        {
            if (Parent == null || Parent.Enabled)
            {
                if ((ParentTreeView != null && ParentTreeView.AllowNestedSelections == true) || IsParentChecked == true || IsAncestorChecked == false)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        /// <summary>
        /// Raises both change events without reloading anything, so listeners re-read the current
        /// nodes.
        /// </summary>
        public void Refresh()
        {
            OnDirectoryNodesChanged();
            OnFileNodesChanged();
        }

        public virtual NodeType GetNodeType()
        {
            return NodeType.Ancestor;
        }

        public virtual bool IsDirectory()
        {
            return true;
        }

        // Generic functions that are relevent to everything below here

        //consolidated from everywhere aka. The one place that casts from ancestor --> directory/drive etc...

        public FileNode[] FileNodes { get { return fileNodes; } }

        /// <summary>
        /// Builds a new array on each access, holding only the children that are AncestorNode
        /// instances; the placeholder is itself an AncestorNode and is included.
        /// </summary>
        public virtual AncestorNode[] DirectoryNodes
        {
            get
            {
                // we do this a lot, but that's better than downcasting... so you see it not...

                var result = new System.Collections.Generic.List<AncestorNode>(this.Nodes.Count);
                foreach (var node in this.Nodes)
                {
                    foreach (AncestorNode ancestorNode in new Maybe<AncestorNode>(node as AncestorNode))
                    {
                        result.Add(ancestorNode);
                    }
                }
                return result.ToArray();
            }
        }

        // steals the end out of what's between two '\'...
        protected static string ShortName(string longName)
        {
            // "C:\Data\Photos\" is trimmed to "C:\Data\Photos", and the text after the last
            // backslash gives "Photos"; a name with no backslash gives LastIndexOf -1, so the
            // whole string is returned.
            string trimmedLongName = longName.TrimEnd('\\');
            return trimmedLongName.Substring(trimmedLongName.LastIndexOf('\\') + 1);
        }

        #region Event stuff

        #region ImageIndex_Changed

        public event EventHandler<ImageIndexChangedEventArgs> ImageIndexChanged;
        /// <summary>
        /// Each of these On methods raises its event only when a handler is attached.
        /// </summary>
        protected void OnImageIndexChanged()
        {
            if (ImageIndexChanged != null)
            {
                ImageIndexChanged(this, new ImageIndexChangedEventArgs(this.ImageIndex));
            }
        }
        #endregion //ImageIndex_Changed

        #region ImageKey_Changed

        public event EventHandler<ImageKeyChangedEventArgs> ImageKeyChanged;
        protected void OnImageKeyChanged()
        {
            if (ImageKeyChanged != null)
            {
                ImageKeyChanged(this, new ImageKeyChangedEventArgs(this.ImageKey));
            }
        }
        #endregion // ImageKey_Changed

        #region Enabled_Changed

        public event EventHandler<EnabledChangedEventArgs> EnabledChanged;
        void OnEnabledChanged(bool enabled)
        {
            if (EnabledChanged != null)
            {
                EnabledChanged(this, new EnabledChangedEventArgs(enabled));
            }
        }
        #endregion

        #region DirectoryNodes_Changed

        public event EventHandler DirectoryNodesChanged;
        protected void OnDirectoryNodesChanged()
        {
            if (DirectoryNodesChanged != null)
            {
                DirectoryNodesChanged(this, new EventArgs());
            }
        }
        #endregion

        #region FileNodes_Changed

        public event EventHandler FileNodesChanged;
        protected void OnFileNodesChanged()
        {
            if (FileNodesChanged != null)
            {
                FileNodesChanged(this, new EventArgs());
            }
        }
        #endregion

        #region CheckedChanged

        public event EventHandler CheckedChanged;
        protected void OnCheckedChanged()
        {
            if (CheckedChanged != null)
            {
                CheckedChanged(this, new EventArgs());
            }
        }
        #endregion
        #endregion //Event stuff

        #region ISynchronizeInvoke Members

        /// <summary>
        /// The ISynchronizeInvoke members forward to the owning tree view control, so callers can
        /// marshal work onto its thread; they need the node to be attached.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return ParentTreeView.BeginInvoke(method, args);
        }

        public object EndInvoke(IAsyncResult result)
        {
            return ParentTreeView.EndInvoke(result);
        }

        public object Invoke(Delegate method, object[] args)
        {
            return ParentTreeView.Invoke(method, args);
        }

        #endregion
    }
}
