/*
 * Represents the network neighbourhood and its folders as nodes in the directory picker tree. The
 * root constructor opens the shell's network neighbourhood folder and adds one level-1 child for
 * its last item. Each folder node starts with a DummyNode so it can be expanded before its
 * children are known. DirPopulate removes that placeholder, starts a timer and posts a
 * NetworkPopulate request to the tree view. NetworkPopulate attaches a given array of children,
 * stops the timer and expands the node if an expand was waiting.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;
using Shell32;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.IO.VolumePicker;
using WelmeVio.BA.Properties;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.Windows.Forms;
using WeOnlyDo.Client;
using InflateType = WelmeVio.Traverser.InflateType;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	#region NetworkNeighbourhoodNode

    [Serializable]
	public class NetworkNeighbourhoodNode : AncestorNode
	{
        /// <summary>
        /// Prefix for the log entry written when posting the populate request throws.
        /// </summary>
        private const string STR_ExceptionInPopulate = "Exception in Populate ";
        private Shell32.Folder2 folder;
        /// <summary>
        /// Depth below the root, which is 0; it picks the node's icon.
        /// </summary>
        private int level;
        private int unselectedImageIndex;

        /// <summary>Creates the root node used to represent the network neighbourhood.</summary>
        /// <param name="traverser">Item is of type Traverser.  traverser is used to initiate and monitor threads.</param>
        /// <param name="name">A System.String that contains the name of this node.</param>
		public NetworkNeighbourhoodNode(Traverser traverser,string name) : base(traverser,name) 
		{
            level = 0;
            this.pathInfo = new PathInfo(name);

            // Icons come in pairs per level starting at index 15: level 0 gives 15, level 1 gives
            // 17, level 2 gives 19.
            unselectedImageIndex = 15 + (this.level * 2);
			this.ImageIndex = unselectedImageIndex;
			this.SelectedImageIndex = this.ImageIndex;

            // The root's only child is added here, so the root is marked populated and never posts
            // a request.
            this.DirPopulated = true;

            Shell shell = new Shell();
            this.folder = (Folder2)(shell.NameSpace(WelmeVio.IO.SpecialFolderType.NetworkNeighborhood));
            FolderItem item = this.folder.Items().Item(this.folder.Items().Count-1);
            Folder2 subfolder = (Folder2)(item.GetFolder);
 
            // The child is level 1 and takes the root's network key, which is empty: the
            // neighbourhood is no linked share.
            this.Nodes.Add(new NetworkNeighbourhoodNode(traverser, subfolder, pathInfo.NetworkPathKey, this.level + 1));

            this.Details = new string[] { this.Text, string.Empty, string.Empty, string.Empty };
		}

		/// <summary>Creates a node used to represent a network folder.</summary>
		/// <param name="traverser">Item is of type Traverser.  traverser is used to initiate and monitor threads.</param>
		public NetworkNeighbourhoodNode(Traverser traverser, Folder2 folder, string networkPrefix, int level) : base(traverser, folder.Self.Name)
		{
			this.folder = folder;
			// Placeholder child so the tree shows an expander; DirPopulate removes it before
			// asking for the real children.
			this.Nodes.Add(this.DummyNode);
            pathInfo = new PathInfo(folder.Self.Path, networkPrefix);
            this.level = level;
			unselectedImageIndex = 15 + (this.level * 2);
			this.ImageIndex = unselectedImageIndex;
			this.SelectedImageIndex = this.ImageIndex; 
            this.Details = new string[] { this.Text, string.Empty, string.Empty, string.Empty };
		}

		public override bool CheckAllowed 
		{
			get{return false;}
		}

		internal Folder2 Folder
		{
			get{return this.folder;}
		}

		public int Level
		{
			get{return this.level;}
		}

        public override void ActiveCheck()
        {
        }

		protected override void SetState (int newState)
		{
			base.SetState (newState);
		}

        public void NetworkPopulate(AncestorNode[] childNetworkNodes)
        {
            this.DirPopulated = true;
            // A null array means there is nothing to add: the node stays populated and only the
            // timer is stopped.
            if (childNetworkNodes == null)
            {
                StopTimer();
                return;
            }
            Nodes.AddRange(childNetworkNodes);

            this.RecursiveCheck();

            StopTimer();

            if (this.expandOnPopulate)
            {
                this.Expand();
                this.expandOnPopulate = false;
            }
        }
        public override void DirPopulate()
        {
            if (DirPopulated)
            {
                return;
            }

            // Set before the request is posted so later expansions do not queue duplicate
            // requests, and it stays set even if posting fails.
            DirPopulated = true;

            // Real children are already present, so only RecursiveCheck runs and no request is
            // posted.
            if (this.Nodes.Count>0 && this.Nodes[0] != DummyNode)
            {
                this.DirPopulated = true;
                this.RecursiveCheck();
                return;
            }

            // Remove DummyNode if it exists
            RemoveDummyNodeIfExists();

            try
            {
                StartTimer();
                PopulateRequest pr = new PopulateRequest(this, PopulateRequest.RequestType.NetworkPopulate);
                this.ParentTreeView.WorkRequest(pr);
            }
            catch (Exception ex)
            {
                // Posting failed, so the timer started above is stopped here rather than by
                // NetworkPopulate.
                StopTimer();
                EventLog.UnsavedLog(STR_ExceptionInPopulate + ex.ToString());
            }
        }

	}

	#endregion NetworkNeighbourhoodNode

}
