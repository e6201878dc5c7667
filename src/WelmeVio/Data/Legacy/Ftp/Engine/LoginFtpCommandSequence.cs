namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Logs in: USER, then PASS when the server asks for a password (3xx), then ACCT when it
	/// asks for an account. A 2xx reply ends the login early.
	/// </summary>
	internal class LoginFtpCommandSequence : FtpCommandSequence
	{
		public LoginFtpCommandSequence(UserFtpCommand userCommand, PasswordFtpCommand passwordCommand, AccountFtpCommand accountCommand)
			: base(new BaseFtpCommand[] { userCommand, passwordCommand, accountCommand })
		{
		}

		protected LoginFtpCommandSequence(LoginFtpCommandSequence template) : base(template)
		{
		}

		public override BaseFtpCommand GetCopy()
		{
			return new LoginFtpCommandSequence(this);
		}

		protected override bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
		{
			// Once the server has accepted the login, the remaining commands are not needed.
			if (reply != null && reply.Type == FtpReplyType.PositiveCompletion)
				return false;

			return base.OnCommandCompleted(command, reply);
		}
	}

	/// <summary>
	/// Changes the logged-in user: REIN, then the login commands.
	/// </summary>
	internal class ChangeUserFtpCommandSequence : LoginFtpCommandSequence
	{
		private bool m_reinitDone;

		public ChangeUserFtpCommandSequence(ReinitFtpCommand reinitCommand, UserFtpCommand userCommand, PasswordFtpCommand passwordCommand, AccountFtpCommand accountCommand)
			: base(userCommand, passwordCommand, accountCommand)
		{
			InsertCommand(reinitCommand);
		}

		protected ChangeUserFtpCommandSequence(ChangeUserFtpCommandSequence template) : base(template)
		{
		}

		public override BaseFtpCommand GetCopy()
		{
			return new ChangeUserFtpCommandSequence(this);
		}

		protected override bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
		{
			// The REIN reply is a 2xx too, but the login still has to follow it.
			if (!m_reinitDone && command is ReinitFtpCommand)
			{
				m_reinitDone = true;
				return true;
			}

			return base.OnCommandCompleted(command, reply);
		}
	}
}
