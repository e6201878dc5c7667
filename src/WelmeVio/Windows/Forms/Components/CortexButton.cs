using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
	/// <summary>
	/// The push button of the program's screens: the image, if any, goes before the text, and
	/// the button is never narrower than its text and image need.
	/// </summary>
	public class CortexButton : Button
	{
		public CortexButton()
		{
			this.UseVisualStyleBackColor = true;
			this.TextImageRelation = TextImageRelation.ImageBeforeText;
		}

		protected override void OnTextChanged(System.EventArgs e)
		{
			base.OnTextChanged(e);
			FitWidth();
		}

		protected override void OnFontChanged(System.EventArgs e)
		{
			base.OnFontChanged(e);
			FitWidth();
		}

		private void FitWidth()
		{
			if (AutoSize || Dock == DockStyle.Fill || Dock == DockStyle.Top || Dock == DockStyle.Bottom)
				return;
			int needed = GetPreferredSize(new System.Drawing.Size(0, Height)).Width;
			if (needed > Width)
				Width = needed;
		}
	}
}
