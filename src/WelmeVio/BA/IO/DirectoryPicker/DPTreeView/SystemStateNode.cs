/*
 * Tree node for the Windows system state selection. Its ticked state is derived: it shows as
 * selected when either the SystemState flag or the BareMetal flag is set on the controller's
 * system selections. AddSelection writes only SystemState, and it may leave that flag unset when
 * other system selections are already active.
 */
using System;
using WelmeVio.Traverser;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	public class SystemStateNode : AncestorNode 
	{
		[LocalizedSetting] private static string lsSystemState;
		static SystemStateNode()
		{
			lsSystemState = "Windows SystemState"; 
			LocalizedSettings.Load(typeof(SystemStateNode));
		}

		public SystemStateNode(DirectoryPickerController controller, WelmeVio.Traverser.Traverser traverser):base(controller, traverser, lsSystemState)
		{
			FilePopulated = true;
			DirPopulated = true;
			fileNodes = new FileNode[0];
            Details = new string[] { Text, String.Empty, String.Empty, String.Empty };
			Images.AddImageIndex(NodeImageType.Default, 26);
		}

		public override void AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
		{
			bool origSSSelection = Controller.Selections.SystemSelections.SystemState;//get original SS sel
			// True only when some system selections are active while SystemState itself is off.
			bool origBMSelection = Controller.Selections.SystemSelections.HasActiveSelections 
                                    ? !Controller.Selections.SystemSelections.SystemState : false;

			// Worked cases: with nothing active and selected true, the result is true. With other
			// selections active and SystemState off, selecting keeps the flag false, because
			// origSSSelection is false then. Selected false always gives false.
			bool calcSSSelection = selected ? 
				origBMSelection ? origSSSelection : true
				: false;
				
			Controller.Selections.SystemSelections.SystemState = calcSSSelection;
			
			//only update if there is a change
			if (! origBMSelection && origSSSelection != calcSSSelection)
			    Controller.OnSystemSelectionsChanged();//fire off system property changed event
		}

		public override void DirPopulate() {}

		public override void FilePopulate() {}

		protected override int GetStateFromSelections(PathInfo pathInfo)
		{
            if (!IsSystemStateInSelections)
                return 0;
            else
                return 2;
		}
		
		protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
		{
			return IsSystemStateInSelections;
		}

        protected bool IsSystemStateInSelections
        {
            get
            {
                return Controller.Selections.SystemSelections.SystemState || Controller.Selections.SystemSelections.BareMetal;
            }
        }
		
		public override NodeType GetNodeType()
		{
			return NodeType.SystemState;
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
