/*
 * Node for a volume on a remote computer whose directory children are handed in already built
 * rather than loaded by the node itself. Those children are kept in a private array behind
 * DirectoryNodes instead of the tree's Nodes, and each child, directory or file, is disabled and
 * pointed back to this node through ParentWhenNotShownInTree.
 */
using WelmeVio.Globalization;
using WelmeVio.Traverser;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.GlobalSelections;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    /// <summary>
    /// A node which corresponds to a drive or volume, and is shown in the directory picker form's NetworkTreeView tree,
    /// which displays the volume list for remote computers.
    /// </summary>
    internal class VolumeNode : DriveNode
    {

        /// <summary>
        /// Starts empty so DirectoryNodes is never null, even before the first DirPopulate.
        /// </summary>
        private AncestorNode[] directoryNodes = new AncestorNode[] { };

        public VolumeNode(DirectoryPickerController controller, ITreePart treePart, PathInfo pathInfo, bool showDriveLabel)
            : base(controller, treePart, pathInfo, showDriveLabel)
        {
            ExpandOnPopulate = true;
        }

        public VolumeNode(DirectoryPickerController controller, ITreePart treePart, string driveLetter, bool showDriveLabel)
            : base(controller, treePart, driveLetter, showDriveLabel)
        {
            ExpandOnPopulate = true;
        }

        static VolumeNode()
        {
            LocalizedSettings.Load(typeof(VolumeNode));
        }

        public override AncestorNode[] DirectoryNodes
        {
            get { return directoryNodes; }
        }

        public override void DirPopulate(AncestorNode[] childDirNodes)
        {
            StopTimer();

            DirPopulated = true;
            // A null list marks the node populated but keeps the previous children, leaves check
            // handling as it was and raises no change event.
            if (childDirNodes == null)
            {
                return;
            }

            foreach (AncestorNode childNode in childDirNodes)
            {
                // Children arrive fully built, so they are flagged as populated for both
                // directories and files and are disabled.
                childNode.DirPopulated = true;
                childNode.FilePopulated = true;
                childNode.Enabled = false;
                childNode.ParentWhenNotShownInTree = this;
            }
            directoryNodes = childDirNodes;

            ignoreCheckRequests = false;
            if (expandOnPopulate)
            {
                Expand();
            }

            // Raised only after the array is replaced, so listeners read the new children.
            OnDirectoryNodesChanged();
        }

        internal override void FilePopulate(FileNode[] childFileNodes)
        {
            if (childFileNodes != null)
            {
                foreach (FileNode childNode in childFileNodes)
                {
                    childNode.Enabled = false;
                    childNode.ParentWhenNotShownInTree = this;
                }
            }
            base.FilePopulate(childFileNodes);
        }
    }
}
