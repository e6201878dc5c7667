using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Sends RNTO with the new name, completing a rename begun with RNFR.
	/// </summary>
	internal class RenameToFtpCommand : FtpCommand
	{
		private string m_newFilename = String.Empty;

		public RenameToFtpCommand(string newFilename)
		{
			if (newFilename == null)
				throw new ArgumentNullException("newFilename");
			if (newFilename.Length == 0)
				throw new ArgumentException("The new filename cannot be empty.", "newFilename");
			m_newFilename = newFilename;
		}

		protected RenameToFtpCommand(RenameToFtpCommand template) : base(template)
		{
			m_newFilename = template.m_newFilename;
		}

		public string NewFilename
		{
			get { return m_newFilename; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new RenameToFtpCommand(this);
		}

		public override string ToString()
		{
			return "RNTO " + m_newFilename;
		}
	}
}
