/*
 * Represents one storage group as a leaf under a server node in the picker tree. The node starts
 * checked, has no placeholder child and cancels every expand, and GetStorageSelection turns the
 * group into a selection marked active by the check box; the server node sets IsActive to that
 * same check state again when it gathers its children.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.ExchangePicker.Helpers;

namespace WelmeVio.BA.IO.ExchangePicker.Tree
{
	[Serializable, IgnoreLocalizedSettings]
	public class ExchangeStorageGroupNode: ExchangeAncestorNode
	{
        #region Constructors
        static ExchangeStorageGroupNode()
		{
			LocalizedSettings.Load(typeof(ExchangeServerNode));
		}

        public ExchangeStorageGroupNode(ExchangeStorageGroup group)
		{
			//Properties
			Checked      = true;
			this.group   = group;
			this.Text    = group.Name;
			this.Name    = group.Name;
			ImageIndex   = 3;
			SelectedImageIndex = 3;           
		}
		#endregion

		#region Override
		public override void ExpandHandler(object sender, TreeViewCancelEventArgs e)
		{
			//Mask Event
			e.Cancel = true;
		}
		#endregion

		#region Utilities
		public ExchangeStorageSelection GetStorageSelection()
		{
			ExchangeStorageSelection selection = group.GetStorageSelection();
			// IsActive is read from the check state at call time, so unchecking a group before
			// selections are gathered marks it inactive.
			selection.IsActive                 = Checked;
			return selection;
		}
		#endregion

		#region Private Properties
		public ExchangeStorageGroup group;
        [LocalizedSetting]     private static string noneText = "None found";
        #endregion
	}
}
