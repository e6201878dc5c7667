using System;

namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>Event arguments generated when a command has been sent to the FTP server.</summary>
	public class CommandSentEventArgs : EventArgs
	{
		private string m_command = String.Empty;

		internal CommandSentEventArgs(string command) : base()
		{
			// Stored as given, with no null check.
			m_command = command;
		}
		/// <summary>Gets the command that has been sent to the server.</summary>
		public string Command { get { return m_command; } }
	}
}
