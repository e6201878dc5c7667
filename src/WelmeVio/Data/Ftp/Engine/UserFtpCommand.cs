/*
 * Builds the USER command, which sends "anonymous" when no name is given and rejects null. A
 * success reply changes no state.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class UserFtpCommand : FtpCommand
	{
		private string m_userName = String.Empty;

		public UserFtpCommand(string userName)
		{
			if (userName == null)
				throw new ArgumentNullException("userName");
			m_userName = userName;
		}

		/// <summary>
		/// The default name makes the parameterless form an anonymous login.
		/// </summary>
		public UserFtpCommand() : this("anonymous")
		{
		}

		protected UserFtpCommand(UserFtpCommand template) : base(template)
		{
			m_userName = template.m_userName;
		}

		public override BaseFtpCommand GetCopy()
		{
			return new UserFtpCommand(this);
		}

		public string UserName
		{
			get { return m_userName; }
		}

		public override string ToString()
		{
			return "USER " + m_userName;
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// Do nothing. Basically, we just note that the name has been accepted
		}
	}
}
