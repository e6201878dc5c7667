/*
 * Shows one VSS writer as a node whose children are its top-level component nodes, built once on
 * first demand. Checking the writer records it by writer ID in the controller's VssSelections, and
 * a change of check mark makes each child re-evaluate its state inside one batched tree update. On
 * construction the node also flags the controller when any of its components is shielded, and
 * registers one shared image per writer name.
 */
using WelmeVio.BA.BackupSelections;
using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.VSSInterop;
using static WelmeVio.VSSInterop.WriterMetadata;
using System;
using System.Collections;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    /// <summary>
	/// This class represents and displays VSS Writers and their components.
	/// </summary>
    public class VssWriterNode : AncestorNode
    {
	    private WriterMetadata writerMetadata;

        static VssWriterNode()
        {
            LocalizedSettings.Load(typeof(VssWriterNode));
        }

        public VssWriterNode(DirectoryPickerController controller, WriterMetadata writerMetadata)
            : base( controller, null, writerMetadata.DisplayWriterName )
        {
            this.writerMetadata = writerMetadata;
            // The details column shows the display name that the base constructor set as Text.
            Details = new string[] { Text };
            // This is raised by any writer node built with shielded components, so the flag
            // keeps the result of every writer built.
            if (detectShieldedComponents(writerMetadata))
            {
                controller.HasShieldedVMs = true;
            }

            WriterMetadata metadata = writerMetadata;
            // The controller's image list serves every writer node, so an image is added only for
            // a writer name not yet present, and later nodes reuse that key.
            if (!controller.ImageList.Images.ContainsKey(metadata.WriterName))
            {
                controller.ImageList.Images.Add(metadata.WriterName, VssWriterImageProvider.GetImage(metadata.WriterName));
            }
            Images.AddImageKey(NodeImageType.Default, metadata.WriterName);
            Images.TryApplyImage(NodeImageType.Default, this);

            DummyPopulate();

            CheckedChanged += new EventHandler(VssWriterNode_CheckedChanged);
        }

        internal VssSelections VssSelections
        {
            get { return Controller.Selections.VssSelections; }
        }

        public WriterMetadata WriterMetadata
        {
            get { return writerMetadata; }
        }

		public override void DirPopulate()
		{
			StopTimer();
			if ( DirPopulated )
			{
				return;
			}
			DirPopulated = true;

			ArrayList childNodes = new ArrayList();
			foreach ( Component childComponent in writerMetadata.TopLevelComponents )
			{
				VssComponentNode componentNode = new VssComponentNode( Controller, childComponent );
                childNodes.Add(componentNode);

                // Each child starts with the tree's current setting for showing required volumes.
                componentNode.ShowRequiredVolumes = ParentTreeView.DisplayProperties.ShowRequiredVolumes;
			}
			Nodes.Clear();
			Nodes.AddRange( (VssComponentNode[]) childNodes.ToArray( typeof( VssComponentNode ) ) );
			
			ignoreCheckRequests = false;
			RecursiveCheck();
			if (ExpandOnPopulate)
			{
				Expand();
			}
		}

		private bool oldCheckedValue;
		private string oldText;
		void VssWriterNode_CheckedChanged(object sender, EventArgs e)
		{
			// oldCheckedValue starts false, so an event that leaves a new node unchecked is
			// ignored; a node not yet in a tree is also skipped.
			if ( Checked == oldCheckedValue || ParentTreeView == null )
			{
				return;
			}
			oldCheckedValue = Checked;

			// BeginUpdate and EndUpdate bracket the loop so the tree redraws once, after all
			// children have updated.
			ParentTreeView.BeginUpdate();
			
			foreach ( AncestorNode c in Nodes)
				c.CheckForStateChange();
			
			ParentTreeView.EndUpdate();
			
            // The required volumes are appended only while oldText is still empty, so the suffix
            // is added at most once, on the first qualifying change.
            if (ParentTreeView.DisplayProperties != null && ParentTreeView.DisplayProperties.ShowRequiredVolumes && string.IsNullOrEmpty(oldText))
			{
		       // Volume name(s) may have changed.
			   oldText = Text;
               Text = Text + " - " + StringHelper.CombineList(WriterMetadata.RequiredVolumes, ", ");
			}
		}
        
        public override void FilePopulate()
		{
			StopTimer();
            // A writer holds no files itself; files appear under its component nodes.
            fileNodes = new FileNode[] { };
		}

		public override NodeType GetNodeType()
		{
			return NodeType.Directory;
		}

		#region implemented abstract members of AncestorNode

		public override void AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
		{
			if (selected)
			{
				VssSelections.AddWriter(writerMetadata.WriterId);
			}
			else
			{
				VssSelections.RemoveWriter(writerMetadata.WriterId);
			}
		}
		#endregion

		protected override int GetStateFromSelections( PathInfo pathInfo )
		{
			return VssSelections.GetWriterState(writerMetadata.WriterId);
		}

		protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
		{
            return VssSelections.isWriterExplicitlySelected(writerMetadata.WriterId);
		}
        
        private bool detectShieldedComponents(WriterMetadata writerMetaData) 
        {
            // Stops at the first component the controller reports as shielded; a writer with no
            // components returns false.
            foreach (Component component in writerMetaData.Components)
            {
                if (Controller.IsShieldedFromBackupSummary(component.ComponentName))
                {
                    return true;
                }
            }

            return false;
        }      
	}
}
