/*
 * Sends NOOP. In silent mode both success and error replies are ignored, so the command neither
 * runs the base reply handling nor fails on an error code.
 */
namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command NOOP.
	/// </summary>
	internal class NoopFtpCommand : FtpCommand
	{
		/// <summary>
		/// True to ignore the server reply.
		/// </summary>
		private bool m_silent;
		
		#region Constructors
		/// <summary>
		/// Creates a new NoopFtpCommand object.
		/// </summary>
		/// <param name="silent">True to ignore the server reply.</param>
		public NoopFtpCommand(bool silent)
		{
			// Silent mode is fixed at construction, and the parameterless constructor turns it
			// off.
			m_silent = silent;
		}

		/// <summary>
		/// Creates a new NoopFtpCommand object.
		/// </summary>
		public NoopFtpCommand() : this(false)
		{
		}

		/// <summary>
		/// Initializes a copy of an existing NoopFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected NoopFtpCommand(NoopFtpCommand template) : base(template)
		{
			// The copy keeps the same silent setting.
			m_silent = template.m_silent;
		}
		#endregion
		
		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new NoopFtpCommand(this);
		}
		
		/// <summary>
		/// Generates a string representation of the current command.
		/// </summary>
		/// <returns>A string containing the command.</returns>
		public override string ToString()
		{
			return "NOOP";
		}
		
		/// <summary>
		/// Called when the command reply has a success status code.
		/// </summary>
		/// <param name="commandChannel">The command channel that received the reply.</param>
		/// <param name="reply">The received reply.</param>
		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// In silent mode the base success handling is skipped entirely.
			if (m_silent) return;
			base.ProcessSuccessReply(commandChannel, reply);
		}

		/// <summary>
		/// Called when the command reply has an error status code.
		/// </summary>
		/// <param name="commandChannel">The command channel that received the reply.</param>
		/// <param name="reply">The received reply.</param>
		/// <remarks>At this point the command will be considered completed and the conversation between
		/// the channel and the command ended.</remarks>
		protected override void ProcessErrorReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// In silent mode an error reply is swallowed here, so it never reaches the base error
			// handling.
			if (m_silent) return;
			base.ProcessErrorReply(commandChannel, reply);
		}
	}
}
