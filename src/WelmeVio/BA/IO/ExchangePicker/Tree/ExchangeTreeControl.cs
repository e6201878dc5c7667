/*
 * Fills a checkbox tree with the domains found by a background search, lets the user add one
 * domain or server by name through a second background search, and gathers what is checked into an
 * ExchangeServerSelections. Each search shows a progress popup held in pPopup and raises
 * TreeSearchStarted before the worker runs; its completion handler raises TreeSearchFinished and
 * closes the popup. The tree view passes each check and expand to the node's own handler, so the
 * nodes decide those rules.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Design;
using System.Resources;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Globalization;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Logging;

namespace WelmeVio.BA.IO.ExchangePicker.Tree
{
	/// <summary>
	/// Summary description for TreeControl.
	/// </summary>
	[IgnoreLocalizedSettings]
	public partial class ExchangeTreeControl : System.Windows.Forms.UserControl
    {
        [TargetedLocalizedSetting(new String[] { "addLabel", "Text"})]
        protected static string lsAddLabelText = "Enter domain or server name";

        [TargetedLocalizedSetting(new String[] { "addButton", "Text"})]
        protected static string lsAddButtonText = "Add";

        private bool populated;
        /// <summary>
        /// Popup of the current search; each search replaces it, and a completion handler closes
        /// whichever popup the field holds at that moment.
        /// </summary>
        private ProgressPopup pPopup;

        #region Events
        public bool Populated { get { return populated; } }

        /// <summary>
        /// Returns at once; the domain nodes are added later by bgWorker_RunWorkerCompleted, which
        /// BackgroundWorker raises on the thread that started it, so it may touch the tree.
        /// </summary>
        public void PopulateTree()
        {
            if (populated)
            {
                return;
            }

            pPopup = new ProgressPopup("Searching for domains...");
            pPopup.Display(FindForm());
                     
            BackgroundWorker bgWorker = new BackgroundWorker();

            // Set before the worker starts, so a second call during the search returns early; it
            // is cleared only when the search fails, so a failed search can be run again and the
            // tree is still filled at most once per control.
            populated = true;

            bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            // Raised before RunWorkerAsync, so listeners always see the start before the matching
            // finish.
            OnTreeSearchStarted();

            bgWorker.RunWorkerAsync();
                       
        }
        
        #region Event Wiring

        event EventHandler treeSearchStarted;
        public event EventHandler TreeSearchStarted
        {
            add { treeSearchStarted += value; }
            remove { treeSearchStarted -= value; }
        }
        /// <summary>
        /// With no subscribers the field is null and raising does nothing.
        /// </summary>
        public void OnTreeSearchStarted()
        {
            if (treeSearchStarted != null)
                treeSearchStarted(this, new EventArgs());
        }

        event EventHandler treeSearchFinished;
        public event EventHandler TreeSearchFinished
        {
            add { treeSearchFinished += value; }
            remove { treeSearchFinished -= value; }
        }
        public void OnTreeSearchFinished()
        {
            if (treeSearchFinished != null)
                treeSearchFinished(this, new EventArgs());
        }

        #endregion

        #region Tree Events

        /// <summary>
        /// Raises the finish event and closes the popup before it looks at the result, so both
        /// happen on success and on failure alike.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnTreeSearchFinished();

            pPopup.UnDisplay();
            pPopup.Close();

            // Reading e.Result when e.Error is set throws, so the error is tested first; a result
            // that is not an ArrayList also counts as a failure but is not logged.
            System.Collections.ArrayList domains = e.Error == null ? e.Result as ArrayList : null;
            if (domains == null)
            {
                if (e.Error != null)
                    EventLog.LogError(ErrorLevel.Error, new ExchangeLC().Category, new ExchangeLC().DETECTION_ERROR, "Could not search for Exchange domains", e.Error);
                populated = false;
                return;
            }
 
            // Items that are not ExchangeDomain are skipped; an empty list leaves the tree empty
            // with populated still true, so the search is not run again.
            foreach (Object o in domains)
            {
                ExchangeDomain ed = o as ExchangeDomain;

                if (ed != null)
                    exchangeTreeView.Nodes.Add(new ExchangeDomainNode(ed));                
            }
        }

        /// <summary>
        /// Runs on the worker thread, so it only hands back the list and touches no controls.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ArrayList nodes = ExchangeDomain.GetAllDomainsAndWorkGroups();
            e.Result = nodes;
        }

        #endregion


        #endregion


        /// <summary>
        /// Reads only the root nodes. A domain node adds its own selection set when it returns one,
        /// and a root server node adds its selection only when it is checked. With no roots the
        /// result is an empty set.
        /// </summary>
        public ExchangeServerSelections GetExchangeServerSelections()
        {
            ExchangeServerSelections selections = new ExchangeServerSelections();

            foreach (ExchangeAncestorNode node in exchangeTreeView.Nodes)
            {
                ExchangeDomainNode edn = node as ExchangeDomainNode;
                ExchangeServerNode esn;
                
                if (edn != null)
                {
                    if (edn.GetServerSelections() != null)
                        selections.AddSelections(edn.GetServerSelections());
                }
                else if ((esn = node as ExchangeServerNode) != null)
                {
                    if (esn.Checked)
                        selections.AddSelection(esn.GetServerSelection());
                }
            }

            return selections;
        }
              
		public  ExchangeTreeControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // Runs after InitializeComponent because it works on the controls created there.
            LocalizedSettings.LocalizeControl(this, typeof(ExchangeTreeControl));
		}

		#region Tree Events

		/// <summary>
		/// The node's handler can cancel the check through e; nodes of other types are checked
		/// freely.
		/// </summary>
		private void TreeControl_BeforeCheck(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			ExchangeAncestorNode node = e.Node as ExchangeAncestorNode;
			if (node != null)
			{
				node.CheckHandler(sender, e);
			}			
		}
		
		/// <summary>
		/// As with checking, the node's handler runs before the expansion and can cancel it through
		/// e.
		/// </summary>
		private void TreeControl_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			ExchangeAncestorNode node = e.Node as ExchangeAncestorNode;
			if (node != null)
			{
				node.ExpandHandler(sender, e);
			}						
		}	

		#endregion
			
		#region Manual entry and control events
		/// <summary>
		/// The entered text is passed as the worker argument, so the worker never reads the text
		/// box from its own thread.
		/// </summary>
		private void manualAddButton_Click(object sender, System.EventArgs e)
		{
		    this.pPopup = new ProgressPopup("Searching for '" + this.addTextBox.Text + "'...");
            this.pPopup.Display(FindForm());
      
            BackgroundWorker bgWorker = new BackgroundWorker();                        
            bgWorker.DoWork += new DoWorkEventHandler(manualAddWorker_DoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(manualAddWorker_RunWorkerCompleted);
                       
		    OnTreeSearchStarted();
		    
            bgWorker.RunWorkerAsync(this.addTextBox.Text);
		}

        private void manualAddWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
          
            pPopup.UnDisplay();
            pPopup.Close();

            OnTreeSearchFinished();

            if (e.Result == null)
            {
                // Error, could not find by that name
                ErrorPopup.Show("Search failed",
                                "PrineRex could not find any domains or exchange servers named '" +
                                this.addTextBox.Text + "'");
                return;
            }

		    // Added as a root, so GetExchangeServerSelections sees it; there is no test for a node
		    // of the same name, so adding a name twice gives two roots.
		    TreeNode node = e.Result as TreeNode;

            this.exchangeTreeView.Nodes.Add(node);
            
        }

        /// <summary>
        /// Tries the name first as a domain, then as a server that must also pass ConfirmAuth; the
        /// first match becomes the result. An exception inside either try is logged and treated as
        /// a miss.
        /// </summary>
        private void manualAddWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string enteredName = (string)e.Argument;

            ExchangeDomain dom = new ExchangeDomain(enteredName);
            
            try
            {
                if (dom.IsDomain())
                {
                    e.Result = new ExchangeDomainNode(dom);
                    return;
                }
            }
            catch (Exception exc)
            {
                EventLog.UnsavedLog(exc.ToString());
            }

            try
            {
                ExchangeServer server = new ExchangeServer(new WelmeVio.SupportedApplications.ServerInfo { Name = enteredName }, new LogonUPD(true));

                if (server.IsServer() && server.ConfirmAuth())
                {
                    e.Result = new ExchangeServerNode(server);
                    return;
                }
            }
            catch (Exception exc)
            {
                EventLog.UnsavedLog(exc.ToString());
            }

            // A null result tells the completion handler that nothing matched.
            e.Result = null;
        }

        private void manualEntryTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Add stays disabled while the box is empty, so an empty name is never searched.
            addButton.Enabled = this.addTextBox.Text.Length > 0;
        }
        #endregion


    }
}
