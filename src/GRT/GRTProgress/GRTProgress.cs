/*
 * Declares the shared types for GRT restore progress: two event delegate shapes, a localized
 * status enum, and an event-args class that carries a password together with a response value
 * between whoever raises the event and its handlers.
 */
using System;
using System.Windows.Forms;

using WelmeVio.PrineRex;
using WelmeVio.Globalization;

namespace GRT.GRTProgress
{
	#region Custom EventHandlers
	internal delegate void PasswordRequestEventHandler( object sender, PasswordRequestEventArgs args );

	internal delegate void BackupLocationCheckEventHandler( object sender, BackupLocationCheckEventArgs args );
	#endregion

	#region GRTProgressStatus
	/// <summary>
	/// Provides the values for the GRT progress's status.
	/// </summary>
	[LocalizedSetting]
	public enum GRTProgressStatus
	{
		/// <summary>
		/// Starting is described by a single space, so it displays as blank rather than as a label.
		/// </summary>
		[Description( " " )]
		Starting,
		[Description( "Restoring" )]
		Restoring,
		[Description( "Completed" )]
		Completed,
		[Description( "Failed" )]
		Failed,
		[Description( "Cancelled" )]
		Cancelled,
	}
	#endregion

	internal class PasswordRequestEventArgs : EventArgs
	{
		string password;
		WelmeVio.BA.Restore.Sources.ResponseType response;

		public PasswordRequestEventArgs( string password, WelmeVio.BA.Restore.Sources.ResponseType response )
		{
			Password = password;
			Response = response;
		}

		/// <summary>
		/// Both properties have public setters, so a handler can replace the password and response
		/// after the event is raised.
		/// </summary>
		public WelmeVio.BA.Restore.Sources.ResponseType Response { get { return response; } set { response = value; } }
		public string Password { get { return password; } set { password = value; } }
    }
}
