using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.ExchangePicker.Helpers;

namespace WelmeVio.BA.IO.ExchangePicker.Tree
{
	/// <summary>
	/// Server node: starts checked, loads storage groups lazily, and passes its check state down to
	/// them.
	/// </summary>
	[Serializable, IgnoreLocalizedSettings]
	public class ExchangeServerNode: ExchangeAncestorNode
	{
        #region Constructors
        static ExchangeServerNode()
		{
			LocalizedSettings.Load(typeof(ExchangeServerNode));
		}

        public ExchangeServerNode(ExchangeServer server)
		{
			//Properties
			Checked      = true;
			isPopulated  = false;
			this.server  = server;
			this.Text    = server.Name;
			this.Name    = server.Name;
			ImageIndex   = 2;
			SelectedImageIndex = 2;
			
			//Fake a child node to show that this Node can expand
			Nodes.Add(TEMP_NODE_KEY, TEMP_NODE_KEY);
		}
		#endregion

		#region Override
		public override void ExpandHandler(object sender, TreeViewCancelEventArgs e)
		{
			// Expansion loads storage groups at most once; sign-in is asked only until it first
			// succeeds.
			if (isPopulated) return;

			//Confirm server authentication
			if (!server.ConfirmAuth()) 
            {
                //Cancel expanding
                e.Cancel = true;
                return;
            }

			ExchangeStorageGroup [] storage = server.GetStorageGroups() ?? new ExchangeStorageGroup[0];
            if (storage.Length == 0)
			{
                Nodes.Add(noneText, noneText, 3);
			}
			else
			{
				foreach (ExchangeStorageGroup group in  storage) 
				{
					Nodes.Add(new ExchangeStorageGroupNode(group));
				}
			}

			//Now remove the dummy node that allows expansion and mark as populated
			Nodes.RemoveByKey(TEMP_NODE_KEY);
			this.isPopulated = true;
		}

        public override void CheckHandler(object sender, TreeViewCancelEventArgs e)
		{
			// Children take the negation of this.Checked, which assumes the handler runs before
			// the new state is applied, so they receive the state being set.
			foreach(TreeNode child in Nodes)
			{
				//Flag check on all children (Storage Groups)
                child.Checked = !this.Checked;
			}
		}
        #endregion

        #region Utilities
        public ExchangeServerSelection GetServerSelection()
		{
			//Get instance of the serverSelection object with the basic information filled in
			ExchangeServerSelection serverSelection = server.GetExchangeServerSelection();

			//Persist node check state and set whether all of the server is chosen
			serverSelection.IsAllSelected = this.Checked;
            
            // Expanded nodes report each group's own check state; unexpanded ones have no group
            // nodes, so every group is fetched from the server and marked active.
            if (isPopulated)
			{
                //If populated, create selections for any storageGroups that are nodes
				foreach(TreeNode node in Nodes)
				{
					ExchangeStorageGroupNode child = node as ExchangeStorageGroupNode;
					if (child == null) continue;
					ExchangeStorageSelection storage = child.GetStorageSelection();
					storage.IsActive = child.Checked;
					serverSelection.Add(storage);
				}                
			}
			else
			{
				//If not populated, create selections for any storageGroups that are NOT nodes
				foreach(ExchangeStorageGroup child in server.GetStorageGroups() ?? new ExchangeStorageGroup[0])
				{
					ExchangeStorageSelection storage = child.GetStorageSelection();
					// An unexpanded server has no per-group choice, so all groups count as chosen.
					storage.IsActive = true;
					serverSelection.Add(storage);
				}                
			}
			return serverSelection;
		}
        #endregion

        #region Private Properties
		public ExchangeServer server;
        const  string TEMP_NODE_KEY = "tempnode915";
        [LocalizedSetting]     private static string noneText = "None found";
        
        #endregion
    }
}
