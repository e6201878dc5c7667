using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Menus;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// An entry of a window's menu bar: an image over a label, coloured as it is normal, under
	/// the mouse or selected. Clicking it (or Enter and Space, when it may take the focus)
	/// selects it and raises MenuItemClicked with its Key and Target.
	/// </summary>
	public class BorderedMenuItem : BorderedPanel, IMenuItemContainer
	{
		private readonly PictureBox pictureBox;
		private readonly Label label;
		private bool autosize;
		private int imageSize = 24;
		private bool selected;
		private bool mouseOver;
		private bool keyboardFocusEnabled;
		private Color normalColor = Color.Transparent;
		private Color normalBorderColor = Color.Transparent;
		private Color normalTextColor = Color.White;
		private Color rollOverColor = Color.SteelBlue;
		private Color selectedColor = Color.SteelBlue;
		private Color selectedBorderColor = Color.LightGray;
		private Color selectedTextColor = Color.White;

		public event MenuItemClickedEvent.MenuItemClickedEventHandler MenuItemClicked;

		public BorderedMenuItem()
		{
			this.pictureBox = new PictureBox();
			this.label = new Label();
			this.SuspendLayout();
			this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox.Dock = DockStyle.Left;
			this.pictureBox.BackColor = Color.Transparent;
			this.label.Dock = DockStyle.Fill;
			this.label.BackColor = Color.Transparent;
			this.label.TextAlign = ContentAlignment.MiddleCenter;
			this.Controls.Add(this.label);
			this.Controls.Add(this.pictureBox);
			foreach (Control part in new Control[] { this.pictureBox, this.label })
			{
				part.Click += new EventHandler(this.Part_Click);
				part.MouseEnter += new EventHandler(this.Part_MouseEnter);
				part.MouseLeave += new EventHandler(this.Part_MouseLeave);
			}
			this.FillClientArea = true;
			this.ResumeLayout(false);
			this.UpdateLook();
		}

		/// <summary>
		/// The item's name in its menu; it goes with the click.
		/// </summary>
		[DefaultValue(null)]
		public string Key { get; set; }

		/// <summary>
		/// What the item opens; it goes with the click.
		/// </summary>
		[DefaultValue(null)]
		public object Target { get; set; }

		public string TextLabel
		{
			get { return label.Text; }
			set
			{
				label.Text = value;
				FitWidth();
			}
		}

		[DefaultValue(ContentAlignment.MiddleCenter)]
		public ContentAlignment TextAlign
		{
			get { return label.TextAlign; }
			set { label.TextAlign = value; }
		}

		public Font FontLabel
		{
			get { return label.Font; }
			set
			{
				label.Font = value;
				FitWidth();
			}
		}

		public Image Image
		{
			get { return pictureBox.Image; }
			set { pictureBox.Image = value; }
		}

		[DefaultValue(24)]
		public int ImageSize
		{
			get { return imageSize; }
			set
			{
				imageSize = value;
				pictureBox.Width = value;
				FitWidth();
			}
		}

		/// <summary>
		/// Makes the item as wide as its image and label need.
		/// </summary>
		[DefaultValue(false)]
		public bool Autosize
		{
			get { return autosize; }
			set
			{
				autosize = value;
				FitWidth();
			}
		}

		/// <summary>
		/// Whether the item takes the keyboard focus, so that Enter or Space click it.
		/// </summary>
		[DefaultValue(false)]
		public bool KeyboardFocusEnabled
		{
			get { return keyboardFocusEnabled; }
			set
			{
				keyboardFocusEnabled = value;
				SetStyle(ControlStyles.Selectable, value);
			}
		}

		[Browsable(false)]
		public bool Selected
		{
			get { return selected; }
			set
			{
				selected = value;
				UpdateLook();
			}
		}

		public Color NormalColor { get { return normalColor; } set { normalColor = value; UpdateLook(); } }
		public Color NormalBorderColor { get { return normalBorderColor; } set { normalBorderColor = value; UpdateLook(); } }
		public Color NormalTextColor { get { return normalTextColor; } set { normalTextColor = value; UpdateLook(); } }
		public Color RollOverColor { get { return rollOverColor; } set { rollOverColor = value; UpdateLook(); } }
		public Color SelectedColor { get { return selectedColor; } set { selectedColor = value; UpdateLook(); } }
		public Color SelectedBorderColor { get { return selectedBorderColor; } set { selectedBorderColor = value; UpdateLook(); } }
		public Color SelectedTextColor { get { return selectedTextColor; } set { selectedTextColor = value; UpdateLook(); } }

		private void FitWidth()
		{
			pictureBox.Width = imageSize;
			if (!autosize)
				return;
			int textWidth = TextRenderer.MeasureText(label.Text ?? string.Empty, label.Font).Width;
			Width = Padding.Horizontal + imageSize + textWidth + 8;
		}

		private void UpdateLook()
		{
			if (selected)
			{
				GradientColor1 = selectedColor;
				BorderColor = selectedBorderColor;
				label.ForeColor = selectedTextColor;
			}
			else
			{
				GradientColor1 = mouseOver ? rollOverColor : normalColor;
				BorderColor = normalBorderColor;
				label.ForeColor = normalTextColor;
			}
		}

		private void Part_MouseEnter(object sender, EventArgs e)
		{
			OnMouseEnter(e);
		}

		private void Part_MouseLeave(object sender, EventArgs e)
		{
			if (!ClientRectangle.Contains(PointToClient(Cursor.Position)))
				OnMouseLeave(e);
		}

		private void Part_Click(object sender, EventArgs e)
		{
			OnClick(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			mouseOver = true;
			UpdateLook();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			mouseOver = false;
			UpdateLook();
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			Selected = true;
			if (MenuItemClicked != null)
				MenuItemClicked(this, new MenuItemClickedEventArgs(Key, this, Target));
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return (keyboardFocusEnabled && (keyData == Keys.Enter || keyData == Keys.Space)) || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (keyboardFocusEnabled && (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space))
				OnClick(EventArgs.Empty);
		}
	}
}
