using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// FTP PWD command.
	/// </summary>
	internal class CurrentFolderFtpCommand : FtpCommand
	{
		private string m_currentFolder = string.Empty;
		
		
		/// <summary>
		/// Creates a new <see cref="CurrentFolderFtpCommand"/> object.
		/// </summary>
		public CurrentFolderFtpCommand()
		{
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected CurrentFolderFtpCommand(CurrentFolderFtpCommand template) : base(template)
		{
		}


		/// <summary>
		/// Gets the remote FTP server's current folder.
		/// </summary>
		public string CurrentFolder
		{
			get
			{
				return m_currentFolder;
			}
		}
		

		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new CurrentFolderFtpCommand(this);
		}


		public override string ToString()
		{
			return "PWD";
		}


		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply (commandChannel, reply);

			string message = reply.Message;
			// The folder is taken from between the first and the last double quote in the reply.
			// For the reply text 257 "/a ""b""" is current, it yields /a "b".
			int i = message.IndexOf('"');
			int j = message.LastIndexOf('"');
			
			// A reply with no quote, or only one, is treated as malformed rather than leaving the
			// folder empty.
			if ((i != -1) && (j > i))
			{
				m_currentFolder = message.Substring(i + 1, j - i - 1);
			
				// Restore escaped quotes
				m_currentFolder = m_currentFolder.Replace("\"\"", "\"");
			}
			else
			{
				throw new FtpReplyException(reply, "Invalid reply format to PWD command.");
			}
		}
	}
}
