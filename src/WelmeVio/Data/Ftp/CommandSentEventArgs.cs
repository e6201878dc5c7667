using System;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Provides data for the <see cref="FtpClient.CommandSent"/> event.
	/// </summary>
	public class CommandSentEventArgs : EventArgs
	{
		/// <summary>
		/// A null command is stored as given, which overrides the empty-string field initializer.
		/// </summary>
		internal CommandSentEventArgs(string command)
		{
			m_command = command;
		}

		private string m_command = string.Empty;

		/// <summary>
		/// Gets the most recent FTP command that was issued by the client or the server.
		/// </summary>
		public string Command
		{
			get { return m_command; }
		}
	}
}
