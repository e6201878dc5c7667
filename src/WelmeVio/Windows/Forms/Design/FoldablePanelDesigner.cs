using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.Windows.Forms.Design
{
	/// <summary>Designer for the FoldablePanel control.</summary>
	public class FoldablePanelDesigner : ParentControlDesigner
	{
		/// <summary>Initializes the designer with the specified component.</summary>
		/// <param name="component">The IComponent to associate the designer with. This component must be either a control or a Component added to a site that supports ISelectionService.</param>
		public override void Initialize(IComponent component)
		{
			// Must run first: it sets Control, which the check below reads.
			base.Initialize(component);
			if(Control is FoldablePanel) {
				// Exposes the child to the forms designer under this name so its contents can be
				// edited there.
				EnableDesignMode(((FoldablePanel)Control).ContentPanel, "Content");
				EnableDesignMode(((FoldablePanel)Control).TitleLabel, "TitleLabel");
				EnableDesignMode(((FoldablePanel)Control).TitlePanel, "TitlePanel");
			}
		}
	}
}
