using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView {
    /// <summary>
    /// Placeholder child, shown as the localized "searching..." text. It never reports as checked
    /// and always has state 0.
    /// </summary>
    public class DummyNode : DirectoryNode {
        [LocalizedSetting] private static string dummyNodeText = "searching...";

        /// <summary>
        /// No controller or traverser is given, so nothing on this node may reach for them.
        /// </summary>
        public DummyNode()
            : base(null, null, new PathInfo(dummyNodeText)) {
        }

        protected override bool GetCheckedStateFromSelections(PathInfo pathinfo) {
            return false;
        }

        // Here for legacy compatibility no image was set 
        // but it's needed for the CheckedNodeNode code
        protected override int GetStateFromSelections(PathInfo pathInfo) {
            return 0;
        }

        public override NodeType GetNodeType() {
            return NodeType.Dummy;
        }
    }
}
