using WelmeVio.BA.BackupSelections;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	/// <summary>
	/// This node represents an included file for a VSS component in a VSS writer.
	/// </summary>
    internal class VssWriterFileNode : FileNode
	{
        public VssWriterFileNode(VssComponentLeaf leaf, AncestorNode parent)
			: base( parent.Controller, leaf, parent )
		{
			Images.AddImageIndex(NodeImageType.Default, 29);
			ImageIndex = 29;
		}
		
		/// <summary>
		/// Files follow their component's selection and never store one of their own.
		/// </summary>
		public override void AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
		{
			// We don't do anything here since file nodes are always implicitly included or excluded with the parent anyway.
		}

		#region Implementation of Node

		/// <summary>
		/// Always disabled, because a file of a component cannot be selected by itself.
		/// </summary>
		internal override bool Enabled
		{
			get { return false; }
			set { }
		}

        /// <summary>
        /// Both the checked state and the tri-state value are copied from the parent component.
        /// </summary>
        protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
        {
            return Parent.Checked;
        }

		protected override int GetStateFromSelections( PathInfo pathInfo )
		{
			// This must always return the same value as the parent there is no way to explicity select a file for a component.
			return Parent.State;
		}
		#endregion
        internal IVssSelections VssSelections
        {
            get { return Controller.Selections.VssSelections; }
        }
	}
}
