using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A setting panel under a title bar. Clicking the title folds the panel up to its title
	/// or opens it again; the bar also holds a Help link when the panel has a help page.
	/// Destinations, schemes and engines hand their option panels to the job screens this way,
	/// either by deriving from it or by wrapping a SettingContainer with Create; a container
	/// places them by PositionPriority.
	/// </summary>
	public class ExpandableSettingControl : AutosizingSettingContainer
	{
		private const int TitleHeight = 22;

		protected Panel titlePanel;
		/// <summary>
		/// Holds the title and whatever a subclass shows after it in the title bar.
		/// </summary>
		protected FlowLayoutPanel flowLayoutTitlePanel;
		private Label expandLabel;
		private Label titleLabel;
		private HelpLink helpLinkLabel;
		protected Separator separator1;

		private bool expanded = true;
		private bool expandable = true;
		private bool helpVisible = true;
		private string helpLink;
		private PositionPriority positionPriority = PositionPriority.Normal;
		private int expandedHeight;
		private SettingContainer content;
		private readonly List<Control> hiddenByCollapse = new List<Control>();

		public ExpandableSettingControl()
		{
			this.titlePanel = new Panel();
			this.flowLayoutTitlePanel = new FlowLayoutPanel();
			this.expandLabel = new Label();
			this.titleLabel = new Label();
			this.helpLinkLabel = new HelpLink();
			this.separator1 = new Separator();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();

			this.expandLabel.Dock = DockStyle.Left;
			this.expandLabel.Size = new Size(18, TitleHeight);
			this.expandLabel.TextAlign = ContentAlignment.MiddleCenter;
			this.expandLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.expandLabel.Cursor = Cursors.Hand;
			this.expandLabel.Click += new EventHandler(this.Title_Click);

			this.titleLabel.AutoSize = true;
			this.titleLabel.Margin = new Padding(0, 4, 3, 0);
			this.titleLabel.TextAlign = ContentAlignment.MiddleLeft;
			this.titleLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.titleLabel.Click += new EventHandler(this.Title_Click);

			this.helpLinkLabel.Dock = DockStyle.Right;
			this.helpLinkLabel.Padding = new Padding(0, 4, 4, 0);
			this.helpLinkLabel.Visible = false;

			this.flowLayoutTitlePanel.Dock = DockStyle.Fill;
			this.flowLayoutTitlePanel.WrapContents = false;
			this.flowLayoutTitlePanel.Margin = new Padding(0);
			this.flowLayoutTitlePanel.Controls.Add(this.titleLabel);
			this.flowLayoutTitlePanel.Click += new EventHandler(this.Title_Click);

			this.titlePanel.Controls.Add(this.flowLayoutTitlePanel);
			this.titlePanel.Controls.Add(this.helpLinkLabel);
			this.titlePanel.Controls.Add(this.expandLabel);
			this.titlePanel.Dock = DockStyle.Top;
			this.titlePanel.Height = TitleHeight;
			this.titlePanel.Name = "titlePanel";

			this.separator1.Dock = DockStyle.Bottom;
			this.separator1.Name = "separator1";
			this.separator1.Visible = false;

			this.Controls.Add(this.separator1);
			this.Controls.Add(this.titlePanel);
			this.MinSize = TitleHeight;
			this.UpdateExpandGlyph();
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Wraps a setting panel under a title bar. The result loads, saves and checks the
		/// panel with itself, and follows the panel's height.
		/// </summary>
		public static ExpandableSettingControl Create(SettingContainer container, string title, bool expanded = true, PositionPriority positionPriority = PositionPriority.Normal, string helpLink = null)
		{
			ExpandableSettingControl expandable = new ExpandableSettingControl();
			expandable.SuspendLayout();
			expandable.TitleText = title;
			expandable.PositionPriority = positionPriority;
			expandable.HelpLink = helpLink;
			expandable.SetContent(container);
			expandable.ResumeLayout(false);
			expandable.Expanded = expanded;
			return expandable;
		}

		private void SetContent(SettingContainer container)
		{
			this.content = container;
			this.Width = Math.Max(this.Width, container.Width);
			container.Location = new Point(0, titlePanel.Height);
			container.Width = this.ClientSize.Width;
			container.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			container.HasChangedChanged += new EventHandler(this.Content_HasChangedChanged);
			this.Controls.Add(container);
			this.AllowAutoResize = true;
		}

		/// <summary>
		/// The panel that Create wrapped, or null for a derived panel.
		/// </summary>
		[Browsable(false)]
		public SettingContainer Content
		{
			get { return content; }
		}

		[DefaultValue("")]
		public string TitleText
		{
			get { return titleLabel.Text; }
			set { titleLabel.Text = value; }
		}

		[DefaultValue(PositionPriority.Normal)]
		public PositionPriority PositionPriority
		{
			get { return positionPriority; }
			set
			{
				positionPriority = value;
				if (Parent != null)
					Parent.PerformLayout();
			}
		}

		/// <summary>
		/// The help page the title bar's Help link opens.
		/// </summary>
		[DefaultValue(null)]
		public string HelpLink
		{
			get { return helpLink; }
			set
			{
				helpLink = value;
				helpLinkLabel.Url = value;
				UpdateHelpLink();
			}
		}

		[DefaultValue(true)]
		public bool HelpVisible
		{
			get { return helpVisible; }
			set
			{
				helpVisible = value;
				UpdateHelpLink();
			}
		}

		/// <summary>
		/// Draws a line along the bottom of the panel.
		/// </summary>
		[DefaultValue(false)]
		public bool SeparatorVisible
		{
			get { return separator1.Visible; }
			set
			{
				separator1.Visible = value;
				DoAutoResize();
			}
		}

		/// <summary>
		/// Whether the user may fold the panel up and open it.
		/// </summary>
		[DefaultValue(true)]
		public bool Expandable
		{
			get { return expandable; }
			set
			{
				expandable = value;
				UpdateExpandGlyph();
			}
		}

		/// <summary>
		/// Open shows the whole panel; folded up, only its title bar.
		/// </summary>
		[DefaultValue(true)]
		public bool Expanded
		{
			get { return expanded; }
			set
			{
				if (expanded == value)
					return;
				SuspendLayout();
				if (value)
				{
					foreach (Control control in hiddenByCollapse)
						control.Visible = true;
					hiddenByCollapse.Clear();
					expanded = true;
					if (!AllowAutoResize && expandedHeight > 0)
						Height = expandedHeight;
				}
				else
				{
					expandedHeight = Height;
					expanded = false;
					foreach (Control control in Controls)
					{
						if (control == titlePanel || control == separator1 || !IsSetVisible(control))
							continue;
						hiddenByCollapse.Add(control);
						control.Visible = false;
					}
					if (!AllowAutoResize)
						Height = titlePanel.Height + (separator1.Visible ? separator1.Height : 0) + (Height - ClientSize.Height);
				}
				UpdateExpandGlyph();
				ResumeLayout(true);
				DoAutoResize();
			}
		}

		public void Expand(bool animate)
		{
			Expanded = true;
		}

		public void Collapse(bool animate)
		{
			Expanded = false;
		}

		public override bool HasChanged
		{
			get { return base.HasChanged || (content != null && content.HasChanged); }
			set
			{
				base.HasChanged = value;
				if (content != null && !value)
					content.HasChanged = false;
			}
		}

		public override void LoadMe()
		{
			if (content != null)
				content.LoadMe();
			base.LoadMe();
		}

		public override void SaveMe()
		{
			if (content != null)
				content.SaveMe();
			base.SaveMe();
		}

		protected override int GetContentHeight()
		{
			return base.GetContentHeight() + (separator1.Visible ? separator1.Height : 0);
		}

		private void Content_HasChangedChanged(object sender, EventArgs e)
		{
			OnHasChangedChanged(e);
		}

		private void Title_Click(object sender, EventArgs e)
		{
			if (expandable)
				Expanded = !expanded;
		}

		private void UpdateExpandGlyph()
		{
			expandLabel.Text = expandable ? (expanded ? "\u2212" : "+") : string.Empty;
			expandLabel.Cursor = expandable ? Cursors.Hand : Cursors.Default;
		}

		private void UpdateHelpLink()
		{
			helpLinkLabel.Visible = helpVisible && !string.IsNullOrEmpty(helpLink);
		}
	}
}
