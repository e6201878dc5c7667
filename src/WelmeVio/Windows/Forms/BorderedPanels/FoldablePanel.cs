using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Design;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// A setting panel with a title bar whose button folds the content away and opens it again.
	/// Subclasses put their controls in the content panel and call AutoadjustContentPanelHeight
	/// after changing them, so that the panel fits them.
	/// </summary>
	[Designer(typeof(FoldablePanelDesigner))]
	public class FoldablePanel : SettingContainer
	{
		private const int TitleHeight = 24;

		protected BorderedPanel pnlTitle;
		protected CheckBox chkFold;
		protected Label lblTitle;
		protected BorderedPanel pnlContent;

		public FoldablePanel()
		{
			this.pnlTitle = new BorderedPanel();
			this.chkFold = new CheckBox();
			this.lblTitle = new Label();
			this.pnlContent = new BorderedPanel();
			this.pnlTitle.SuspendLayout();
			this.SuspendLayout();

			this.chkFold.Appearance = Appearance.Button;
			this.chkFold.FlatStyle = FlatStyle.Flat;
			this.chkFold.Size = new Size(20, 20);
			this.chkFold.Location = new Point(2, 2);
			this.chkFold.TextAlign = ContentAlignment.MiddleCenter;
			this.chkFold.Name = "chkFold";
			this.chkFold.TabStop = false;
			this.chkFold.CheckedChanged += new EventHandler(this.chkFold_CheckedChanged);

			this.lblTitle.AutoSize = true;
			this.lblTitle.Location = new Point(26, 5);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);

			this.pnlTitle.Controls.Add(this.lblTitle);
			this.pnlTitle.Controls.Add(this.chkFold);
			this.pnlTitle.Dock = DockStyle.Top;
			this.pnlTitle.Height = TitleHeight;
			this.pnlTitle.Name = "pnlTitle";

			this.pnlContent.Dock = DockStyle.Top;
			this.pnlContent.Name = "pnlContent";

			this.Controls.Add(this.pnlContent);
			this.Controls.Add(this.pnlTitle);
			this.UpdateFoldGlyph();
			this.pnlTitle.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		[Browsable(false)]
		public BorderedPanel TitlePanel
		{
			get { return pnlTitle; }
		}

		[Browsable(false)]
		public Label TitleLabel
		{
			get { return lblTitle; }
		}

		[Browsable(false)]
		public BorderedPanel ContentPanel
		{
			get { return pnlContent; }
		}

		/// <summary>
		/// Folded, only the title bar shows.
		/// </summary>
		[DefaultValue(false)]
		public bool IsFolded
		{
			get { return chkFold.Checked; }
			set { chkFold.Checked = value; }
		}

		/// <summary>
		/// Fits the content panel to its visible controls, and the panel to its title and
		/// content.
		/// </summary>
		protected void AutoadjustContentPanelHeight()
		{
			int bottom = 0;
			foreach (Control control in pnlContent.Controls)
			{
				if (control.Visible || !pnlContent.Visible)
					bottom = Math.Max(bottom, control.Bottom + control.Margin.Bottom);
			}
			pnlContent.Height = bottom + pnlContent.Padding.Bottom;
			FitHeight();
		}

		private void FitHeight()
		{
			Height = pnlTitle.Height + (IsFolded ? 0 : pnlContent.Height) + (Height - ClientSize.Height);
		}

		private void chkFold_CheckedChanged(object sender, EventArgs e)
		{
			pnlContent.Visible = !chkFold.Checked;
			UpdateFoldGlyph();
			FitHeight();
		}

		private void UpdateFoldGlyph()
		{
			chkFold.Text = chkFold.Checked ? "+" : "\u2212";
		}
	}
}
