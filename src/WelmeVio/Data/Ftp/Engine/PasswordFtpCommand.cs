/*
 * Builds the PASS command, using "guest" when no password is given and rejecting null. A success
 * reply needs no handling, so the override does nothing.
 */
namespace WelmeVio.Data.Ftp.Engine
{
	using System;

	internal class PasswordFtpCommand : FtpCommand
	{
		private string m_password = String.Empty;

		public PasswordFtpCommand(string password)
		{
			if (password == null)
				throw new ArgumentNullException("password");
			m_password = password;
		}

		public PasswordFtpCommand() : this("guest")
		{
		}

		protected PasswordFtpCommand(PasswordFtpCommand template) : base(template)
		{
			m_password = template.m_password;
		}

		public string Password
		{
			get { return m_password; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new PasswordFtpCommand(this);
		}

		public override string ToString()
		{
			return "PASS " + m_password;
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
		}
	}
}
