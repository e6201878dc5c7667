using System;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.CompilerServices;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.ExchangePicker.Helpers;

namespace WelmeVio.BA.IO.ExchangePicker.Tree
{
	/// <summary>
	/// Domain node: lazily lists mail servers on first expand after a sign-in check, and can never
	/// be checked itself.
	/// </summary>
	[Serializable, IgnoreLocalizedSettings]
	public class ExchangeDomainNode: ExchangeAncestorNode
	{
		#region Constructor
		static ExchangeDomainNode()
		{
			LocalizedSettings.Load(typeof(ExchangeDomainNode));
		}

		public ExchangeDomainNode(ExchangeDomain domain)
		{
			isPopulated  = false;
			this.domain  = domain;

			//Properties
			Text         = domain.Name;
			Name         = domain.Name;
            ImageIndex   = 0;
            
            //Fake a child node to show that this Node can expand
            Nodes.Add(TEMP_NODE_KEY, TEMP_NODE_KEY);
		}
		#endregion

		#region Override
		public override void ExpandHandler(object sender, TreeViewCancelEventArgs e)
		{
			// Population runs once; later expands keep the existing children without asking for
			// sign-in again.
			if (isPopulated) return;

			//Confirm domain authentication
			if (!domain.ConfirmAuth()) 
            { 
                //Cancel expanding
                e.Cancel = true;
                // Leaving before removing the placeholder keeps the expand arrow, so the user can
                // retry sign-in.
                return; 
            }

            //Get exchange servers
            ArrayList servers = domain.GetExchangeServers();
            // A "None found" leaf replaces an empty list so the node does not look unexpandable or
            // broken.
            if (servers.Count == 0)
            {
                //None found
                Nodes.Add(noneText, noneText, 3);             
            }
            else
            {
                //Add nodes for found servers
                foreach (ExchangeServer server in servers)
                {
                    Nodes.Add(new ExchangeServerNode(server));         
                }             
            }

			//Now remove the dummy node that allows expansion and mark as populated
			Nodes.RemoveByKey(TEMP_NODE_KEY);
			this.isPopulated = true;       
		}

        public override void CheckHandler(object sender, TreeViewCancelEventArgs e)
		{
			//Prevent domain from being checked
			e.Cancel = true;
		}
		#endregion
		
		#region Utilities
		
		// Return all checked servers in this domain
		public ExchangeServerSelections GetServerSelections( )
		{
			// Null, not an empty set, tells the caller this domain was never expanded and so holds
			// no server nodes.
			if (!isPopulated) return null;

			ExchangeServerSelections selections = new ExchangeServerSelections();
			
			// Only server nodes are considered; a "None found" leaf is skipped.
			foreach(TreeNode node in Nodes)
			{
				ExchangeServerNode child = node as ExchangeServerNode;
				if (child != null && child.Checked)
				{
					//Add any chosen servers to result
					selections.AddSelection(child.GetServerSelection());
				}
			}

			return selections;
		}
		#endregion
		
		#region Private Properties
        const string TEMP_NODE_KEY = "tempnode915";
        [LocalizedSetting]     private static string noneText = "None found";

        private ExchangeDomain domain;
		#endregion
	}
}
