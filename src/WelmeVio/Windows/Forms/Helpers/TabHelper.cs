using System;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Helpers
{
	/// <summary>
	/// The purpose of this class is to give extra functionality related to TABbing and focus on controls that are managing a focus on behalf of other controls.
	/// </summary>
	[Serializable]
	public class TabHelper
	{
		/// <summary>
		/// Gets the parent control that a keyboard focus would live in the UI.
		/// </summary>
		public static ContainerControl GetParentControlForTabbingFromControl(Control control)
		{
			// If the parent is a container control (most notably a form), then return it!
			ContainerControl ctl = control.Parent as ContainerControl;
			if (ctl != null)
				return ctl;

			// If the parent isn't null, keep checking!
			if (control.Parent != null)
				return GetParentControlForTabbingFromControl(control.Parent);

			return control.FindForm();
		}

		/// <summary>
		/// This function moves the focus to the next (Right/Down) or previous (Left/Up) control on behalf of the specified control.  This is useful when you have a picture or some other control that
		/// you want to be able to focus, but don't really want to put in a form.  For example, the ContentButton is able to be given focus.
		/// </summary>
		public static void TabToNextControl(Control control, Keys keyCode)
		{
			TabToNextControl(control, keyCode, true);
		}

		/// <summary>
		/// This function moves the focus to the next (Right/Down) or previous (Left/Up) control on behalf of the specified control.  This is useful when you have a picture or some other control that
		/// you want to be able to focus, but don't really want to put in a form.  For example, the ContentButton is able to be given focus.
		/// </summary>
		public static void TabToNextControl(Control control, Keys keyCode, bool tabStopOnly)
		{
			switch (keyCode)
			{
				case Keys.Left:
				case Keys.Up:
					ContainerControl backDot = GetParentControlForTabbingFromControl(control);
					// No container is found for a control outside any form, so nothing moves.
					backDot?.SelectNextControl(
					 backDot.ActiveControl,
					 false,
					 tabStopOnly,
					 true,
					 true);
					break;

				case Keys.Right:
				case Keys.Down:
					ContainerControl forwardDot = GetParentControlForTabbingFromControl(control);
					forwardDot?.SelectNextControl(
					 forwardDot.ActiveControl,
					 true,
					 tabStopOnly,
					 true,
					 true);
					break;
			}
		}
	}
}
