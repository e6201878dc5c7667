using System;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using System.Drawing;

namespace WelmeVio.BA.IO.DirectoryPicker.DPListView
{
    /// <summary>
    /// A list item that holds a file or directory name.
    /// This item has a linked node that handles checking and expanding.
    /// </summary>
    public class CustomListViewItem : ListViewItem
    {
        AncestorNode linkedNode;
        bool enabled;

        /// <summary>
        /// Set while this item pushes its own state to the node, so the node's CheckedChanged echo
        /// does not overwrite Checked mid-update.
        /// </summary>
        bool ignoreCheckedEvents;

        const int GREY_FOLDER_INDEX = 28;
        const int GREY_FILE_INDEX = 29;

        /// <summary>
        /// Initializes a new instance of the CustomListViewItem class.
        /// </summary>
        public CustomListViewItem(AncestorNode linkedNode)
            : base(linkedNode.Details)
        {
            InitializeComponents(linkedNode);
            SetImage();
        }



        /// <summary>
        /// Gets the node that the item is linked to.
        /// </summary>
        public AncestorNode LinkedNode
        {
            get { return this.linkedNode; }
        }

        public bool DontSendEvents
        {
            get { return linkedNode.ignoreCheckRequests; }
        }

        public bool CheckAllowed
        {
            get
            {
                // A mismatch between item and node means a change is already pending, which is
                // allowed without asking the node.
                if(this.Checked != linkedNode.Checked)
                {
                    return true;
                }
                return linkedNode.CheckAllowed;
            }
        }

        #region "Helper Functions"

        /// <summary>
        /// Calls the EnsureVisible function on the linked node.
        /// This has the effect of expanding all the ancestor items.
        /// </summary>
        public void ExpandLinkedNode()
        {
            if (linkedNode != null && linkedNode.TreeView != null)
            {
                linkedNode.EnsureVisible();
                linkedNode.TreeView.SelectedNode = linkedNode;
            }
        }

        #endregion

        #region custom properties: Enabled, Check, UnCheck

        /// <summary>
        /// Gets and sets whether this item is currently enabled.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set {
                enabled = value;
                this.ForeColor = enabled ? Color.Black : Color.Gray;
                SetImage();
            }
        }

        /// <summary>
        /// Checks the item. This will check the node and all its ancestors.
        /// </summary>
        public void Check()
        {
            // A disabled item cannot change; its check box is reset to the node's state.
            if (!enabled)
            {
                this.Checked = linkedNode.Checked;
                return;
            }
            ignoreCheckedEvents = true;
            // Only an unchecked node is changed, so checking an already checked node does not run
            // ActiveCheck again.
            if (!linkedNode.Checked)
            {
                linkedNode.Checked = this.Checked;
                linkedNode.ActiveCheck();
            }
            ignoreCheckedEvents = false;
        }

        /// <summary>
        /// Unchecks the item. This will uncheck the node and all its ancestors.
        /// </summary>
        public void UnCheck()
        {
            if (!enabled)
            {
                this.Checked = linkedNode.Checked;
                return;
            }
            // While the node is ignoring check requests, an uncheck is dropped and the item can
            // stay out of step with the node.
            if (linkedNode.ignoreCheckRequests)
                return;

            ignoreCheckedEvents = true;
            if (linkedNode.Checked)
            {
                linkedNode.Checked = this.Checked;
                linkedNode.ActiveCheck();
            }
            ignoreCheckedEvents = false;
        }

        #endregion

        /// <summary>
        /// Gets the type of the node which was passed in as part of the constructor.
        /// </summary>
        /// <returns>The type of the node which was passed in as part of the constructor.</returns>
        public NodeType GetNodeType()
        {
            return linkedNode.GetNodeType();
        }

        /// <summary>
        /// Disconnects this item from the events of its linked node.
        /// </summary>
        ~CustomListViewItem()
        {
            // Disconnect from the node events.
            linkedNode.EnabledChanged -= new EventHandler<DPTreeView.EnabledChangedEventArgs>(linkedNode_EnabledChanged);
            // The handlers are removed in the finalizer, but since the node's event still holds a
            // reference to this item, it is kept alive as long as the node is.
            linkedNode.ImageIndexChanged -= new EventHandler<ImageIndexChangedEventArgs>(linkedNode_ImageIndexChanged);
            linkedNode.ImageKeyChanged -= new EventHandler<ImageKeyChangedEventArgs>(linkedNode_ImageKeyChanged);
            linkedNode.CheckedChanged -= new EventHandler(linkedNode_CheckedChanged);
        }

        private void InitializeComponents(AncestorNode linkedNode)
        {
            this.linkedNode = linkedNode;

            // Connect linked node to listItem
            this.linkedNode.EnabledChanged += new EventHandler<DPTreeView.EnabledChangedEventArgs>(linkedNode_EnabledChanged);
            this.linkedNode.ImageIndexChanged += new EventHandler<ImageIndexChangedEventArgs>(linkedNode_ImageIndexChanged);
            this.linkedNode.ImageKeyChanged += new EventHandler<ImageKeyChangedEventArgs>(linkedNode_ImageKeyChanged);
            this.linkedNode.CheckedChanged += new EventHandler(linkedNode_CheckedChanged);
            ignoreCheckedEvents = true;
            // The initial Checked is copied from the node with echoes suppressed, before any user
            // action.
            this.Checked = linkedNode.Checked;
            ignoreCheckedEvents = false;
            // Enabled is set through the property so the colour and image are applied as well.
            Enabled = linkedNode.Enabled;
        }

        private void SetImage()
        {
            // An image key, when set, takes priority over the node's image index.
            if (String.IsNullOrEmpty(linkedNode.ImageKey))
            {
                this.ImageIndex = this.linkedNode.ImageIndex; 
                return;
            }
            this.ImageKey = this.linkedNode.ImageKey;
            return;
        }

        private void linkedNode_CheckedChanged(object sender, EventArgs e)
        {
            if (!ignoreCheckedEvents)
                this.Checked = linkedNode.Checked;
        }

        private void linkedNode_ImageKeyChanged(object sender, ImageKeyChangedEventArgs e)
        {
            SetImage();
        }

        private void linkedNode_ImageIndexChanged(object sender, ImageIndexChangedEventArgs e)
        {
            SetImage();
        }

        private void linkedNode_EnabledChanged(object sender, WelmeVio.BA.IO.DirectoryPicker.DPTreeView.EnabledChangedEventArgs e)
        {
            Enabled = e.Enabled;
        }
    }
}
