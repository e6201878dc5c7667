using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Command which sends a raw command to the FTP server.
	/// </summary>
	internal class CustomFtpCommand : FtpCommand
	{
		private string m_command = string.Empty;
		private string m_replyMessage = string.Empty;
		
		/// <summary>
		/// Creates a new <see cref="CustomFtpCommand"/> object.
		/// </summary>
		/// <param name="command">The command to be executed.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="command" /> is a null reference. </exception>
		/// <exception cref="System.ArgumentException"><paramref name="command" /> is a zero-length string. </exception>
		public CustomFtpCommand(string command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			if (command.Length == 0)
			{
				throw new ArgumentException("The command cannot be empty.", "command");
			}
			m_command = command;
		}

		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected CustomFtpCommand(CustomFtpCommand template) : base(template)
		{
			m_command = template.m_command;
		}
		

		/// <summary>
		/// Gets the command being executed.
		/// </summary>
		public string Command
		{
			get
			{
				return m_command;
			}
		}


		/// <summary>
		/// Gets the complete command reply.
		/// </summary>
		public string ReplyMessage
		{
			get
			{
				return m_replyMessage;
			}
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new CustomFtpCommand(this);
		}
		

		public override string ToString()
		{
			return m_command;
		}


		/// <summary>
		/// Processes the FTP command reply.
		/// </summary>
		/// <param name="commandChannel">The Ftp channel in use.</param>
		/// <param name="reply">The received reply.</param>
		protected override bool ProcessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			if (reply == null)
			{
				throw new ArgumentNullException("reply");
			}
			// Every reply is appended, intermediate ones included, so ReplyMessage builds up the
			// whole exchange. Replies are concatenated without any added separator.
			m_replyMessage += reply.ToString();
			return base.ProcessReply(commandChannel, reply);
		}


		/// <summary>
		/// Unlike the base handling, an intermediate 3xx reply also counts as success, because a
		/// raw command may legitimately wait for a follow-up. Any other reply type throws.
		/// </summary>
		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			switch (reply.Type)
			{
				case FtpReplyType.PositiveCompletion:
				case FtpReplyType.PositiveIntermediate:
					break;

				default:
					throw new FtpReplyException(reply);
			}
		}
	}
}
