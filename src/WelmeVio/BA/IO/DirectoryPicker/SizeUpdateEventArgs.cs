/*
 * An immutable progress report for a tree node's size calculation. It carries the node, the
 * directory being walked, the running size, and whether the work has finished. The constructor and
 * every field except ANode are internal, so only this assembly can create or read these reports.
 */
using System;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;

namespace WelmeVio.BA.IO.DirectoryPicker {
    [Serializable]
    public class SizeUpdateEventArgs : EventArgs {
        public readonly AncestorNode ANode;
        internal readonly long CurrentSize;
        internal readonly string CurrentDirectory;
        internal readonly bool Finished;

        internal SizeUpdateEventArgs(AncestorNode aNode, string currentDirectory, long currentSize, bool finished) {
            ANode = aNode;
            CurrentSize = currentSize;
            Finished = finished;
            CurrentDirectory = currentDirectory;
        }
    }
}
