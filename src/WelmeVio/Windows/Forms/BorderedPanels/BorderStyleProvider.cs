/*
 * Lets any IBordered control carry a BorderStyleType in the designer, keeps each control's choice
 * in a hashtable, and applies the choices when initialization ends. Setters only record values;
 * EndInit walks the table and, for Standard, writes a fixed border look onto the control.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	[ProvideProperty("BorderStyleType", typeof(Control))]
	public class BorderStyleProvider : Component, IExtenderProvider, ISupportInitialize
	{
		private Hashtable _borderedStyles = new Hashtable();

		public bool CanExtend(object extendee) =>  (extendee is IBordered);

		/// <summary>
		/// A control that was never assigned a style reads back as None.
		/// </summary>
		public BorderStyleType GetBorderStyleType(Control ctl) => (BorderStyleType)(
            _borderedStyles[ctl] == null ? BorderStyleType.None : _borderedStyles[ctl]);

		public void SetBorderStyleType(System.Windows.Forms.Control ctl, BorderStyleType value)
		{
			if (ctl != null)
			{
				// A second call for the same control replaces its earlier value.
				if(_borderedStyles.ContainsKey(ctl) == false)
				{
					_borderedStyles.Add(ctl, value);
				}
				else
				{
					_borderedStyles[ctl] = value;
				}
			}
		}

		private static void StBorderStyle(Control control, BorderStyleType type)
		{
			var bordered = (IBordered)control;
			// None leaves the control's border properties untouched.
			if (type != BorderStyleType.None)
			{
                if (type == BorderStyleType.Standard)
				{
					bordered.AutoBorderColor = false;
					bordered.BorderColor = Color.SteelBlue;
					bordered.BorderWidth = 1;
					bordered.CornerRadius = 3;
					bordered.RectangleCorners = RectangleCorners.All;
					bordered.RectangleEdges = RectangleEdges.All;
				}
			}
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			// Runs after all setters, so each control gets its final recorded style.
			foreach(DictionaryEntry de in _borderedStyles)
			{
				if(de.Key is IBordered)
				{
					StBorderStyle((Control)de.Key, (BorderStyleType)de.Value);
				}
			}
		}
	}
}
