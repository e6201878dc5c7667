using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Sends RNFR, the first half of a rename; RNTO has to follow it.
	/// </summary>
	internal class RenameFromFtpCommand : FtpCommand
	{
		private string m_currentFilename = String.Empty;

		public RenameFromFtpCommand(string currentFilename)
		{
			if (currentFilename == null)
				throw new ArgumentNullException("currentFilename");
			if (currentFilename.Length == 0)
				throw new ArgumentException("The current filename cannot be empty.", "currentFilename");
			m_currentFilename = currentFilename;
		}

		protected RenameFromFtpCommand(RenameFromFtpCommand template) : base(template)
		{
			m_currentFilename = template.m_currentFilename;
		}

		public string CurrentFilename
		{
			get { return m_currentFilename; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new RenameFromFtpCommand(this);
		}

		public override string ToString()
		{
			return "RNFR " + m_currentFilename;
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// Only a 3xx reply means the server is waiting for RNTO; a final 2xx reply here is
			// treated as a failure.
			if (reply.Type != FtpReplyType.PositiveIntermediate)
				throw new FtpReplyException(reply);
		}
	}
}
