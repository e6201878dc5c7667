/*
 * Declares the event signature DaemonProxy raises between polls while a synchronous command is
 * outstanding. The arguments carry no data, so handlers only get a chance to do other work.
 */
using System;
using System.Resources;
using System.Runtime.Remoting.Contexts;
using System.Windows.Forms;

//WelmeVio
using WelmeVio.Commands;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Daemons
{
	#region WaitingForReturn event delegate & argument
	/// <summary>
	/// Delegate definition for WaitingForReturn events
	/// </summary>
	public delegate void
		WaitingForReturnEventHandler(object sender, WaitingForReturnEventArgs e);

	/// <summary>
	/// Event arguments for Daemonised command WaitingForReturn event
	/// </summary>
	[Serializable]
	public class
		WaitingForReturnEventArgs : EventArgs
	{
		/// <summary>
		/// Has no state; DaemonProxy creates a fresh instance each time it raises the event.
		/// </summary>
		public WaitingForReturnEventArgs()
		{
		}
	}
	#endregion
}
