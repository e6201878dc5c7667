using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.BorderedPanels
{
	/// <summary>
	/// An ExtenderProvider Component capable of setting the BorderStyleString property of Controls that implement IBordered.
	/// <seealso cref="WelmeVio.Windows.Forms.BorderedPanels.IBordered"/>
	/// <seealso cref="WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel"/>
	/// </summary>
	[ProvideProperty("BorderStyleString", typeof(BorderedPanel))]
	public class BorderStyleStringProvider : Component, IExtenderProvider
	{

		/// <summary>
		/// Determines whether or not this instance can extend a control.
		/// </summary>
		/// <param name="extendee">The extendee.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can extend the specified control; otherwise, <c>false</c> .
		/// </returns>
		public bool CanExtend(object extendee)
		{
			// Only IBordered controls get the BorderStyleString property in the designer.
			return extendee is IBordered;
		}

		/// <summary>
		/// Returns the BorderStyleString for the specified Control.
		/// </summary>
		/// <param name="ctl">The control.</param>
		/// <returns></returns>
		public string GetBorderStyleString(BorderedPanel ctl)
		{
			// Hashtable's indexer returns null for a key that was never set, so a control with no
			// stored text reads as an empty string.
			if (_borderedStyles[ctl] == null)
			{
				return string.Empty;
			}
			else
			{
				return (string)_borderedStyles[ctl];
			}
		}

		/// <summary>
		/// Sets the BorderStyleString for the specified Control.
		/// </summary>
		/// <param name="ctl">The CTL.</param>
		/// <param name="value">The value.</param>
		public void SetBorderStyleString(BorderedPanel ctl, string value)
		{
			if (ctl != null)
			{
				// An explicit check keeps Add from throwing on a second assignment for the same
				// control.
				if (!(_borderedStyles.ContainsKey(ctl)))
				{
					_borderedStyles.Add(ctl, value);
				}
				else
				{
					_borderedStyles[ctl] = value;
				}
				StBorderStyle(ctl, value);
			}
		}

		private static void StBorderStyle(Control borderedControl, string type)
		{
		}

		/// <summary>
		/// Keyed by control instance, so each panel keeps its own border style text.
		/// </summary>
		private Hashtable _borderedStyles = new Hashtable();

	}

}
