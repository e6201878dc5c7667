/*
 * Shows one VSS component as a tree node that builds child component nodes and file nodes on first
 * demand. Its checked state and state come from the controller's VssSelections, and checking or
 * unchecking writes back through AddSelection. Enabled and CheckAllowed depend on the tree's
 * granular VSS setting, the parent's check mark, and whether the job images Hyper-V storage over
 * SMB3 with the WinImageEngine.
 */
using WelmeVio.BA.BackupSelections;
using WelmeVio.Text;
using WelmeVio.VSSInterop;
using static WelmeVio.VSSInterop.WriterMetadata;
using System.Collections;
using System.Windows.Forms;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	/// <summary>
	/// This class represents and displays VSS Components.
	/// </summary>
    public class VssComponentNode : AncestorNode
	{
		private Component component;

		private bool showRequiredVolumes = false;
		private string oldText;

        public VssComponentNode(DirectoryPickerController controller, Component component)
				: base( controller, null, getComponentName( component ) )
		{
			this.component = component;
            string rawComponentName;
            // The base constructor received the plain component name; it is replaced here by the
            // formatted one, with the raw name as tooltip and a trailing "*" marking a component
            // that cannot be selected.
            string componentNameFormatted = ComponentUtil.GetComponentNameFormatted(component, out rawComponentName);

            ToolTipText = rawComponentName;
            Details = new string[] { componentNameFormatted };
            IsShielded = controller.IsShieldedFromBackupSummary(component.ComponentName);
            Text = componentNameFormatted;
            if (!component.Selectable)
            {
                Text += "*";
            }

			DummyPopulate();
			SetImages();
		}

        private void SetImages()
        {
            if (IsShielded)
            {
                Images = ShieldedNode.ImageSet;
            }
            else
            {
                Images = DirectoryNode.ImageSet;
            }
            // The image follows the current selection state, taken from the shield set when the
            // controller reports the component as shielded.
            Images.TryApplyImage((NodeImageType)GetStateFromSelections(null), this);
        }

        private static string getComponentName(Component component) {
            string rawComponentName;
            string componentName = ComponentUtil.GetComponentName(component, out rawComponentName);
            return componentName;
        }

		public Component Component
		{
			get { return component; }
			set { component = value; }
		}

		internal VssSelections VssSelections
		{
			get { return Controller.Selections.VssSelections; }
		}

		public bool ShowRequiredVolumes
		{
			get { return showRequiredVolumes; }
			set
			{
				if (showRequiredVolumes == value)
				{
					return;
				}

				showRequiredVolumes = value;
				if (showRequiredVolumes)
				{
					// The old text is saved so that turning the option off restores it; the
					// equality check above keeps the volume list from being appended twice.
					oldText = Text;
					Text = Text + " - " + StringHelper.CombineList(component.VolumesRecursive, ", ");
				}
				else
				{
					Text = oldText;
				}
			}
		}

        public bool IsShielded { get; set; }

		public override void DirPopulate()
		{
			StopTimer();
			if (DirPopulated)
			{
				return;
			}
			DirPopulated = true;
			
			ArrayList childNodes = new ArrayList();
			// Only direct children are built here; each child builds its own children in its own
			// DirPopulate.
			foreach (Component childComponent in component.Children)
			{
				childNodes.Add( new VssComponentNode( Controller, childComponent ) );
			}
			
			Nodes.Clear();
			Nodes.AddRange( (VssComponentNode[])childNodes.ToArray( typeof( VssComponentNode ) ) );
			
			ignoreCheckRequests = false;
			RecursiveCheck();
			if (ExpandOnPopulate)
			{
				Expand();
			}
		}

		public override void FilePopulate()
		{
			StopTimer();
			if ( FilePopulated )
			{
				return;
			}
			FilePopulated = true;
			ArrayList files = new ArrayList();
			foreach ( FileDesc f in component.Files )
			{
                // A file created during backup is left out only when the global filter is switched
                // on.
                if (!FileDesc.FilterOutFilesCreatedDuringBackup || !f.IsCreatedDuringBackup)
                {
                    files.Add(new VssWriterFileNode(new VssComponentLeaf(f), this));
                }
			}

            fileNodes = (VssWriterFileNode[])files.ToArray(typeof(VssWriterFileNode));
		}

		public override NodeType GetNodeType()
		{
			return NodeType.VssComponent;
		}

		#region implemented abstract members of AncestorNode

		public override void AddSelection(PathInfo pathInfo, bool selected, bool hasChildren)
		{
			if (selected)
			{
				VssSelections.AddComponent(component);
			}
			else
			{
                // A top-level component under a writer node is removed together with its writer's
                // metadata; any other component is removed by itself.
                if (component.IsTopLevel &&
                    Parent is VssWriterNode)
                {
                    VssSelections.RemoveTopLevelComponent(component, ((VssWriterNode)Parent).WriterMetadata);
                }
                else
                {
					VssSelections.RemoveComponent(component);
				}
			}
		}
		#endregion

		internal override bool Enabled
		{
			get
			{
			    // Disabled when the tree forbids granular VSS or the job images Hyper-V over SMB.
			    // Under a checked parent only top-level components stay enabled; otherwise only
			    // those that can be explicitly included are enabled. The setter ignores writes.
			    if (!ParentTreeView.GranularVssAllowed) return false;

                if (IsImagingHyperVOverSMB) return false;

                return (Parent.Checked ? component.IsTopLevel : component.CanBeExplicitlyIncluded);
			}
			set { }
		}

        public override bool CheckAllowed
        {
            get
            {
                return !this.IsImagingHyperVOverSMB;
            }
        }

        private bool IsImagingHyperVOverSMB
        {
            get
            {
                // All three must hold: the component is on SMB3, a backup job exists, and its
                // engine is the WinImageEngine.
                return this.component.IsHyperVOnSMB3 &&
                    Controller.BackupJob != null &&
                    Controller.BackupJob.BackupEngine.BackupEngineType == BackupEngines.BackupEngineType.WinImageEngine;
            }
        }

		protected override int GetStateFromSelections( PathInfo pathInfo )
		{
			return VssSelections.GetComponentState(component);
		}

		protected override bool GetCheckedStateFromSelections(PathInfo pathinfo)
		{
            return VssSelections.IsComponentChecked(component);
        }

    }
}
