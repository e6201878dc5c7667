/*
 * Tree node that only groups the data and backup volumes beneath it and carries no selection of
 * its own. It is built already populated with no files and expands on populate. AddSelection does
 * nothing, and its checked state is always false, so its state value is always 0.
 */
using System;
using WelmeVio.Traverser;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	public class OtherVolumesNode : AncestorNode 
	{
		/* Localized strings */
		[LocalizedSetting]
		private static readonly string lsNodeName;
		
		static OtherVolumesNode()
		{
			lsNodeName = "Data and Backup Volumes";
			LocalizedSettings.Load(typeof(OtherVolumesNode));
		}

		public OtherVolumesNode(DirectoryPickerController controller, WelmeVio.Traverser.Traverser traverser):base(controller, traverser, lsNodeName)
		{
			FilePopulated = true;
			DirPopulated = true;
			fileNodes = new FileNode[0];
            Details = new string[] { Text, String.Empty, String.Empty, String.Empty };
			Images.AddImageIndex(NodeImageType.Default, 38);
            ExpandOnPopulate = true;
        }
		
		public override NodeType GetNodeType()
		{
			return NodeType.NodeGroup;
		}
		
		public override bool IsDirectory()
		{
			// Reports true, unlike the critical-volumes node, even though it lists no directories
			// itself.
			return true;
		}
		
		public override void  AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
		{
			// do nothing as it only lets ppl check the tris below
		}

		public override void DirPopulate() {}

		public override void FilePopulate() {}

		protected override int GetStateFromSelections(PathInfo pathInfo)
		{
			// Routes through GetCheckedStateFromSelections, which returns false for every path, so
			// this always yields 0.
			if (GetCheckedStateFromSelections(pathInfo))
				return 2;
			else 
				return 0;
		}
		
		protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
		{
			return false;
		}
		
		#region calling check event
		public event EventHandler CheckChanged = null;
		
		private void OnCheckChanged()
		{
			if (CheckChanged != null)
			{
				CheckChanged(this, new EventArgs());
			}
		}
		#endregion
	}
}
