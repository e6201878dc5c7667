/*
 * Sends PWD and takes the working directory from the quoted text in the success reply.
 * CurrentFolder stays empty until a success reply has been parsed, and a reply without a usable
 * quoted part raises FtpReplyException.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command "print working directory".
	/// </summary>
	internal class CurrentFolderFtpCommand : FtpCommand
	{
		#region Fields
		/// <summary>
		/// The current working directory.
		/// </summary>
		private string m_currentFolder = string.Empty;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new CurrentFolderFtpCommand command.
		/// </summary>
		public CurrentFolderFtpCommand()
		{
		}

		/// <summary>
		/// Initializes a copy of an existing CurrentFolderFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected CurrentFolderFtpCommand(CurrentFolderFtpCommand template) : base(template)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the server current working directory on the remote file system.
		/// </summary>
		public string CurrentFolder
		{
			get { return m_currentFolder; }
		}
		#endregion

		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			// The copy constructor does not carry m_currentFolder over, so a copy starts with an
			// empty CurrentFolder.
			return new CurrentFolderFtpCommand(this);
		}

		/// <summary>
		/// Generates a string representation of the current command.
		/// </summary>
		/// <returns>A string containing the command.</returns>
		public override string ToString()
		{
			return "PWD";
		}

		/// <summary>
		/// Called when the command reply has a success status code.
		/// </summary>
		/// <param name="commandChannel">The command channel that received the reply.</param>
		/// <param name="reply">The received reply.</param>
		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// The base handling runs before the message is parsed.
			base.ProcessSuccessReply(commandChannel, reply);

			// the current folder should be the first quoted string in the reply message
			string message = reply.Message;
			// The text is taken between the first and the last quote, so doubled quotes inside the
			// path survive the cut.
			int start = message.IndexOf('"');
			int end = message.LastIndexOf('"');
			// end > start requires at least two quotes; with a single quote, end equals start and
			// the reply is rejected. Example: for the message "/a ""b""" created, the cut gives /a
			// ""b"", and collapsing the doubled quotes gives /a "b".
			if (start != -1 && end > start)
			{
				m_currentFolder = message.Substring(start + 1, end - start - 1);
				m_currentFolder = m_currentFolder.Replace("\"\"", "\"");
			}
			else
			{
				// A reply with fewer than two quotes leaves CurrentFolder unchanged and fails the
				// command.
				throw new FtpReplyException(reply, "Invalid reply format to PWD command.");
			}
		}
	}
}
