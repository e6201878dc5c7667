/*
 * Tree node for the critical-volumes group, whose tick maps to the BareMetal flag on the
 * controller's system selections. Like the other system nodes, it is built already populated with
 * no files, and it expands when populated. AddSelection writes the flag and raises the
 * controller's change notice only on a real change. The two state methods read the same flag back.
 * SetBareMetalNotAvailable turns the node into a greyed, unticked, disabled entry with alternate
 * text.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using System.Drawing;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	public class AllCriticalNode : AncestorNode
	{
		/* Localized strings */
		[LocalizedSetting] 
		protected static readonly string lsNodeName;
		protected static readonly string lsNodeName_Disabled;
		
		static AllCriticalNode()
		{
			lsNodeName = "Critical Volumes (tick for Bare Metal Recovery)"; 
			lsNodeName_Disabled = "Critical Volumes (Bare Metal is not available)";
			LocalizedSettings.Load(typeof(AllCriticalNode));
		}
		
		public AllCriticalNode(DirectoryPickerController controller, WelmeVio.Traverser.Traverser traverser):base(controller, traverser, lsNodeName)
			{
				FilePopulated = true;
				DirPopulated = true;
				fileNodes = new FileNode[0];
				this.Details = new string[] { Text, String.Empty, String.Empty, String.Empty };
				Images.AddImageIndex(NodeImageType.Default, 37);
                ExpandOnPopulate = true;
			}
		
		//sets "Critical Volumes" disabled if no critical volumes found
		public void SetBareMetalNotAvailable()
		{
            this.Text = lsNodeName_Disabled;
            this.ForeColor = Color.DimGray;
            this.BackColor = Color.Lavender;
            // Only the node's own text, colours, check mark and enabled state change here; nothing
            // is written to Controller.Selections directly.
            this.Checked = false;
            this.Enabled = false;
		}
		
		public override NodeType GetNodeType()
		{
			return NodeType.AllCritical;
		}
		
		public override bool IsDirectory()
		{
			// Reports false even though the node heads a group of volumes.
			return false;
		}
		
		public override void  AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
		{
			//Sets Bare Metal property in controller
			bool origBareMetalSelection = Controller.Selections.SystemSelections.BareMetal;//get original BM selection
			// pathInfo and hasChildren are ignored, and only the selected value matters. For
			// example, ticking an unticked node changes BareMetal from false to true and fires the
			// change notice once.
			Controller.Selections.SystemSelections.BareMetal = selected;
			if (origBareMetalSelection != selected)//only update is there is a change
			    Controller.OnSystemSelectionsChanged();//fire off system property changed event
		}
		
		public override void DirPopulate()
		{
		}
		
		public override void FilePopulate()
		{
		}
		
		protected override int GetStateFromSelections(PathInfo pathInfo)
		{
			if (!Controller.Selections.SystemSelections.BareMetal)
				return 0;
			else 
				return 2;
		}	
		
		protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
		{
			return Controller.Selections.SystemSelections.BareMetal;	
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
