/*
 * Tree node in the directory picker for the ASR system selection. It holds no files or folders of
 * its own: the constructor marks it populated with an empty file list. Its checked state and
 * selection changes read and write the single ASR flag on the controller's system selections, and
 * a change notice goes out only when that flag actually flips.
 */
using System;
using WelmeVio.Traverser;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	public class ASRNode : AncestorNode 
	{
		/* Localized strings */
		[LocalizedSetting]
		private static readonly string lsASRNode;

		static ASRNode()
		{
			lsASRNode = "Automated System Recovery";
			LocalizedSettings.Load(typeof(ASRNode));
		}

		public ASRNode(DirectoryPickerController controller, WelmeVio.Traverser.Traverser traverser):base(controller, traverser, lsASRNode)
		{
			// Marking both kinds of children as populated up front means this leaf never loads
			// children, which is why DirPopulate and FilePopulate are empty.
			FilePopulated = true;
			DirPopulated = true;
			fileNodes = new FileNode[0];
			Images.AddImageIndex(NodeImageType.Default, 36);
            Details = new string[] { Text, String.Empty, String.Empty, String.Empty };
		}
		
		public override void AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
		{
			bool origAsrSelection = Controller.Selections.SystemSelections.ASR;//get original ASR sel
			Controller.Selections.SystemSelections.ASR = selected;
			// Comparing with the value read before the write means repeated clicks with the same
			// value do not raise OnSystemSelectionsChanged.
			if (origAsrSelection != selected)//only update is there is a change
			    Controller.OnSystemSelectionsChanged();//fire off system property changed event
		}

		public override void DirPopulate() {}

		public override void FilePopulate() {}

		protected override int GetStateFromSelections(PathInfo pathInfo)
		{
			if (!Controller.Selections.SystemSelections.ASR)
				return 0;
			else 
				return 2;
		}
		
		protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
		{
			return Controller.Selections.SystemSelections.ASR;
		}
		
		public override NodeType GetNodeType()
		{
			return NodeType.ASR;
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
