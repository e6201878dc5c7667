/*
 * Specialises the ancestor node for file-system directories. A shared image table maps selection
 * states to image indices. The constructor ties the node to its PathInfo, adds the expand
 * placeholder and makes LocalPath end with a backslash. The Enabled override sets the disabled
 * image indices directly.
 */
using System;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Traverser;
using System.IO;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    /// <summary>
    /// A specilization of an AncestorNode that handles directories
    /// </summary>
    [Serializable()]
    public class DirectoryNode : AncestorNode
    {
        /// <summary>
        /// One table shared by all directory nodes, filled once by the static constructor and
        /// assigned to each instance's Images.
        /// </summary>
        protected static NodeImages imageSet;

        static DirectoryNode()
        {
            imageSet = new NodeImages();
            imageSet.AddImageIndex(NodeImageType.Unselected, 0);
            imageSet.AddImageIndex(NodeImageType.PartiallySelectedUnchecked, 1);
            imageSet.AddImageIndex(NodeImageType.PartiallySelectedChecked, 2);
            imageSet.AddImageIndex(NodeImageType.FullySelected, 3);
            imageSet.AddImageIndex(NodeImageType.Disabled, 28); // Not uses image from TreeView.cs :(
        }

        public static NodeImages ImageSet { get { return imageSet; } }

        /// <summary>
        /// The node text and Name both come from pathInfo.Shortpath.
        /// </summary>
        public DirectoryNode(DirectoryPickerController controller, ITreePart traverser, PathInfo pathInfo) : base(controller, traverser, pathInfo.Shortpath)
        {
            this.pathInfo = pathInfo;
            // always dummy populate, so we can get the expand button
            if (this.GetNodeType() != NodeType.Dummy)
            {
                DummyPopulate();
            }

            // Ensures a trailing separator, so C:\Data becomes C:\Data\, while a path already
            // ending in one is left alone.
            if (!this.pathInfo.LocalPath.EndsWith("\\"))
            {
                this.pathInfo.LocalPath += "\\";
            }

            // Populate the Details Tuple
            details = new string[4] { this.Text, string.Empty, string.Empty, string.Empty };
            Images = imageSet;
        }

        public override NodeType GetNodeType()
        {
            return NodeType.Directory;
        }

        internal override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                if (Enabled == value)
                {
                    return;
                }
                // The base setter already redraws through SetState; the branches below then set
                // both image indices directly when disabling, or reapply the state image when
                // enabling.
                base.Enabled = value;

                if (value == false)
                {
                    ImageIndex = 28;
                    SelectedImageIndex = 28;
                    this.OnImageIndexChanged();

                }
                else
                {
                    SetState(State);
                }
            }
        }
    }
}
