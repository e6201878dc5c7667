using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.Windows.Forms.Design
{
	/// <summary>
	/// The designer's dialog for a content button's background style: a property grid that
	/// edits the style object in place.
	/// </summary>
	internal class ContentButtonEditorForm : Form
	{
		private readonly PropertyGrid propertyGrid;
		private readonly Button okButton;

		public ContentButtonEditorForm()
		{
			this.propertyGrid = new PropertyGrid();
			this.okButton = new Button();
			this.SuspendLayout();
			this.propertyGrid.Dock = DockStyle.Fill;
			this.propertyGrid.ToolbarVisible = false;
			this.okButton.Text = "OK";
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Dock = DockStyle.Bottom;
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.okButton);
			this.AcceptButton = this.okButton;
			this.ClientSize = new Size(320, 360);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Background style";
			this.ResumeLayout(false);
		}

		public ContentButtonBackgroundStyle Style
		{
			get { return propertyGrid.SelectedObject as ContentButtonBackgroundStyle; }
			set { propertyGrid.SelectedObject = value; }
		}
	}
}
