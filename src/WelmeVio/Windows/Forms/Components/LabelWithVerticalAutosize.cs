using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// A label of fixed width that, with Autoresize on, grows or shrinks in height to show its
	/// whole wrapped text, plus Marginh, never lower than MinimumHeight.
	/// </summary>
	public class LabelWithVerticalAutosize : Label
	{
		private bool autoresize;
		private int marginh;
		private int minimumHeight;

		public LabelWithVerticalAutosize()
		{
		}

		public LabelWithVerticalAutosize(IContainer container)
			: this()
		{
			if (container != null)
				container.Add(this);
		}

		[DefaultValue(false)]
		public bool Autoresize
		{
			get { return autoresize; }
			set
			{
				autoresize = value;
				FitHeight();
			}
		}

		/// <summary>
		/// Extra height below the text.
		/// </summary>
		[DefaultValue(0)]
		public int Marginh
		{
			get { return marginh; }
			set
			{
				marginh = value;
				FitHeight();
			}
		}

		[DefaultValue(0)]
		public int MinimumHeight
		{
			get { return minimumHeight; }
			set
			{
				minimumHeight = value;
				FitHeight();
			}
		}

		/// <summary>
		/// The height the text needs at the present width.
		/// </summary>
		public int TextHeight
		{
			get
			{
				int width = Math.Max(1, Width - Padding.Horizontal);
				Size size = TextRenderer.MeasureText(Text ?? string.Empty, Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
				return size.Height + Padding.Vertical;
			}
		}

		/// <summary>
		/// With AutoSize on and a maximum width, the text wraps at that width and the label
		/// grows in height to show all of it, up to the maximum height.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize)
		{
			if (!AutoSize || MaximumSize.Width <= 0)
				return base.GetPreferredSize(proposedSize);
			int width = Math.Max(1, MaximumSize.Width - Padding.Horizontal);
			Size textSize = TextRenderer.MeasureText(Text ?? string.Empty, Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
			Size size = new Size(Math.Min(textSize.Width + Padding.Horizontal, MaximumSize.Width), textSize.Height + Padding.Vertical);
			if (MaximumSize.Height > 0 && size.Height > MaximumSize.Height)
				size.Height = MaximumSize.Height;
			return size;
		}

		private void FitHeight()
		{
			if (!autoresize || AutoSize)
				return;
			int height = Math.Max(minimumHeight, TextHeight + marginh);
			if (height != Height)
				Height = height;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			FitHeight();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			FitHeight();
		}

		protected override void OnPaddingChanged(EventArgs e)
		{
			base.OnPaddingChanged(e);
			FitHeight();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			FitHeight();
		}
	}
}
