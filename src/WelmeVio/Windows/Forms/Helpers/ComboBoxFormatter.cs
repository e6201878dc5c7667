using System;
using System.Windows.Forms;
using System.Drawing;

//The ComboBox appears to Stop Auto Sizing its drop down
//list when it reaches the edge of the form, thus cutting
//off its text.  To fix this, implement this class
//to properly resize the ComboBox and its drop-down list
//to accommodate its entries.

namespace WelmeVio.Windows.Forms.Helpers
{
	public class ComboBoxFormatter
	{
		//drop down list has padding on its right, add this padding to the width of widest text.
		public static int ResizeComboBox(ComboBox comboBox, bool growOnly)
		{
			return ResizeComboBox(comboBox, (growOnly) ? AutoSizeMode.GrowOnly : AutoSizeMode.GrowAndShrink);
		}

		/// <summary>
		/// Sets the width to the widest item text plus 25 pixels and returns old width minus new
		/// width, which is negative when the box grew. Returns 0 when nothing changed.
		/// </summary>
		public static int ResizeComboBox(ComboBox comboBox, AutoSizeMode autoSizeMode)
		{
			Graphics g = comboBox.CreateGraphics(); //measure string with combobox's own graphic object
			int width = comboBox.Width;
			int widthExtra = 0;
			int widest = 0;

			//get width of widest string in collection
			foreach (Object obj in comboBox.Items)
			{
				// Items are measured by their ToString text in the box's own font; a null item
				// throws.
				SizeF Sizer = g.MeasureString(obj.ToString(), comboBox.Font);
				int wid_len = (int)Sizer.Width;

				//compare with longest string so far
				widest = Math.Max(widest, wid_len);
			}

			//Resize in GrowAndShrink mode, or whenever the widest entry doesn't fit
			if (autoSizeMode == AutoSizeMode.GrowAndShrink || widest > width)
			{
				// add 25 pixels of padding on the right hand side
				widest = widest + 25;
				widthExtra = width - widest;
				comboBox.Width = widest;
			}

			return widthExtra;
		}

		//default is GrowAndShrink - the way it's always functioned before this function was added
		public static int ResizeComboBox(ComboBox comboBox)
		{
			return ResizeComboBox(comboBox, false);
		}
	}
}
