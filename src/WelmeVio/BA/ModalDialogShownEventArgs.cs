using System;

namespace WelmeVio.Windows
{
	/// <summary>
	/// Tells the handler that a modal dialog (the user identity setup) has to be shown now.
	/// </summary>
	public class ModalDialogShownEventArgs : EventArgs
	{
	}
}
