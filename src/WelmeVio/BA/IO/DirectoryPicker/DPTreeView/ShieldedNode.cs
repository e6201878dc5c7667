/*
 * An AncestorNode whose images come from one static NodeImages shared by every instance. The
 * static constructor fills it once with the four selection states plus Disabled. No Default is
 * registered, so TryApplyImage returns false for any other type. The node's text is the short path
 * from pathInfo.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView {
    [Serializable]
    public class ShieldedNode : AncestorNode {
        // Set the images for the Shielded Node
        protected static NodeImages imageSet = new NodeImages();
        static ShieldedNode() {
            imageSet.AddImageIndex(NodeImageType.Unselected, 40);
            imageSet.AddImageIndex(NodeImageType.PartiallySelectedUnchecked, 41);
            imageSet.AddImageIndex(NodeImageType.PartiallySelectedChecked, 42);
            imageSet.AddImageIndex(NodeImageType.FullySelected, 43);
            imageSet.AddImageIndex(NodeImageType.Disabled, 28);
        }

        public static NodeImages ImageSet {
            get {
                return imageSet;
            }
        }

        public ShieldedNode(DirectoryPickerController controller, WelmeVio.Traverser.ITreePart traverser, PathInfo pathInfo)
            : base(controller, traverser, pathInfo.Shortpath) {
        }
    }
}
