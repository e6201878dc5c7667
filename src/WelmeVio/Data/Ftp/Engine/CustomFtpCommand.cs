/*
 * Sends a caller-supplied command line unchanged and appends the text of every reply to
 * ReplyMessage. Each reply passes through ProcessReply, which records it before the base class
 * decides whether more replies are expected. Success handling accepts both positive-completion and
 * positive-intermediate replies and throws FtpReplyException for any other type that reaches it.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command that will be sent literally to the remote FTP server.
	/// </summary>
	internal class CustomFtpCommand : FtpCommand
	{
		#region Fields
		/// <summary>
		/// The command to send to the FTP server.
		/// </summary>
		private string m_command = string.Empty;
		/// <summary>
		/// A string containing all replies received from the server; intermediate replies might be obtained by subclasses.
		/// </summary>
		private string m_replyMessage = string.Empty;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new CustomFtpCommand object.
		/// </summary>
		/// <param name="command">The command to send to the FTP server.</param>
		public CustomFtpCommand(string command)
		{
			// Null and empty commands are refused, because ToString returns the command as the
			// whole line sent.
			if (command == null) throw new ArgumentNullException("command");
			if (command.Length == 0) throw new ArgumentException("The command cannot be empty.", "command");

			m_command = command;
		}

		/// <summary>
		/// Initializes a copy of an existing CustomFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected CustomFtpCommand(CustomFtpCommand template) : base(template)
		{
			// ReplyMessage is not copied, so a copy starts with no recorded replies.
			m_command = template.m_command;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the command to send to the FTP server.
		/// </summary>
		public string Command
		{
			get { return m_command; }
		}

		/// <summary>
		/// Gets a string containing all replies received from the server; intermediate replies might be obtained by subclasses.
		/// </summary>
		public string ReplyMessage
		{
			get { return m_replyMessage; }
		}
		#endregion
		
		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new CustomFtpCommand(this);
		}

		/// <summary>
		/// Generates a string representation of the current command.
		/// </summary>
		/// <returns>A string containing the command.</returns>
		public override string ToString()
		{
			return m_command;
		}

		/// <summary>
		/// Called when a reply has been received from the FTP command channel.
		/// </summary>
		/// <param name="commandChannel">The connection whose replies are being dialogued.</param>
		/// <param name="reply">The reply that has just been received.</param>
		/// <return>true to keep interrogating connection on this command, false if the command is waiting a preliminary reply.</return>
		protected override bool ProcessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// A null reply is refused before anything is appended, so the reply text never
			// receives a partial entry.
			if (reply == null) throw new ArgumentNullException("reply");

			// add a string representation of the reply to our buffer
			m_replyMessage += reply.ToString();

			// The reply was appended first, so it stays in ReplyMessage even if the base handling
			// throws or ends the command.
			return base.ProcessReply(commandChannel, reply);
		}

		/// <summary>
		/// Called when the command reply has a success status code.
		/// </summary>
		/// <param name="commandChannel">The command channel that received the reply.</param>
		/// <param name="reply">The received reply.</param>
		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// base.ProcessSuccessReply is not called. Accepting positive-intermediate (3xx)
			// replies lets commands that expect a follow-up step succeed instead of failing.
			if (reply.Type != FtpReplyType.PositiveCompletion && reply.Type != FtpReplyType.PositiveIntermediate) throw new FtpReplyException(reply);
		}
	}
}
