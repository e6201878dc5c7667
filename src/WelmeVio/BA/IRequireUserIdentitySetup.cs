/*
 * Exposes an event for user identity setup whose arguments describe a modal dialog.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Windows;

namespace WelmeVio.BA
{
	public interface IRequireUserIdentitySetup
	{
		event EventHandler<ModalDialogShownEventArgs> eventSetupUserIdentity;
	}
}
