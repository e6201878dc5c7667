namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    public class ImageIndexChangedEventArgs : System.EventArgs
    {
        private int imageIndex;
        public ImageIndexChangedEventArgs(int imageIndex)
        {
            this.imageIndex = imageIndex;
        }

        public int ImageIndex
        {
            get { return imageIndex; }
        }
    }

    public class ImageKeyChangedEventArgs : System.EventArgs
    {
        private string imageKey;
        public ImageKeyChangedEventArgs(string imageKey)
        {
            this.imageKey = imageKey;
        }

        public string ImageKey
        {
            get { return imageKey; }
        }
    }

    public class SelectedNodeChangedEventArgs : System.EventArgs
    {
        private AncestorNode selectedNode;
        public SelectedNodeChangedEventArgs(AncestorNode selectedNode)
        {
            this.selectedNode = selectedNode;
        }

        public AncestorNode SelectedNode
        {
            get { return selectedNode; }
        }
    }
}
