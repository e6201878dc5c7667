/*
 * Directory picker tree contracts: building an ancestor node for a controller or a file node under
 * a parent, the node image states, and an internal populate-complete delegate.
 */
namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    public interface IProvideTreeNode
    {
        AncestorNode GetTreeNode(DirectoryPickerController controller);
    }

    public interface IProvideFileNode : WelmeVio.Traverser.ITreeLeaf
    {
        FileNode GetFileNode(AncestorNode parent);
    }

    public enum NodeImageType
    {
        Unselected,
        PartiallySelectedChecked,
        PartiallySelectedUnchecked,
        FullySelected,
        Disabled,
        Default
    }

    internal delegate void PopulateCompleteEventHandler(object sender, PopulateCompleteEventArgs args);
}
