/*
 * Sends FEAT and collects the inner lines of a multi-line success reply into Lines. The overrides
 * of OnCompleting and ProcessErrorReply only forward to the base class. Lines is filled only when
 * a success reply with more than one line arrives, and it is never cleared.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents a FTP command "list server features".
	/// </summary>
	internal class FeaturesFtpCommand : FtpCommand
	{
		/// <summary>
		/// A string list containing extended server features.
		/// </summary>
		private StringList m_lines = new StringList();
		
		#region Constructors
		/// <summary>
		/// Creates a new FeaturesFtpCommand object.
		/// </summary>
		public FeaturesFtpCommand()
		{
		}

		/// <summary>
		/// Initializes a copy of an existing FeaturesFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected FeaturesFtpCommand(FeaturesFtpCommand template) : base(template)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets a string list containing extended server features.
		/// </summary>
		public StringList Lines
		{
			get { return m_lines; }
		}
		#endregion
		
		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			// The copy constructor does not copy m_lines, so the copy gets a new, empty list from
			// the field initializer.
			return new FeaturesFtpCommand(this);
		}

		/// <summary>
		/// Generates a string representation of the current command.
		/// </summary>
		/// <returns>A string containing the command.</returns>
		public override string ToString()
		{
			return "FEAT";
		}

		/// <summary>
		/// Called when the command is about to perform its last action.
		/// </summary>
		/// <param name="success">Indicates whether the command has completed properly.</param>
		/// <remarks>Subclasses must call the base class' implementation first.</remarks>
		protected override void OnCompleting(bool success)
		{
			// Only forwards to the base implementation, which the remarks require to run first.
			base.OnCompleting(success);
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
			// Only forwards to the base implementation; Lines is left unchanged on error.
			base.ProcessErrorReply(commandChannel, reply);
		}

		/// <summary>
		/// Called when the command reply has a success status code.
		/// </summary>
		/// <param name="commandChannel">The command channel that received the reply.</param>
		/// <param name="reply">The received reply.</param>
		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// A single-line reply adds no features. base.ProcessSuccessReply is never called from
			// this override. Example: for the four lines "Features:", " MDTM", " SIZE", "End", the
			// loop adds indexes 1 and 2, which are " MDTM" and " SIZE".
			if (reply.Lines.Count <= 1) return;

			// ignore line #0, which is a standard "header", and last line, which is assumed to be the success indicator message.
			for (int i = 1; i < reply.Lines.Count - 1; ++i) m_lines.Add(reply.Lines[i]);
		}
	}
}
