namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Ftp NOOP command.
	/// </summary>
	internal class NoopFtpCommand : FtpCommand
	{
		/// <summary>
		/// When silent, the reply is not passed to the base handling, whether it is a success or an
		/// error; used for keep-alive-style NOOPs whose outcome should not matter.
		/// </summary>
		private bool m_silent;


		/// <summary>
		/// Creates a new <see cref="NoopFtpCommand"/> object.
		/// </summary>
		public NoopFtpCommand(bool silent)
		{
			m_silent = silent;
		}

		/// <summary>
		/// Creates a new <see cref="NoopFtpCommand"/> object.
		/// </summary>
		public NoopFtpCommand() : this(false)
		{
		}

		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected NoopFtpCommand(NoopFtpCommand template) : base(template)
		{
			m_silent = template.m_silent;
		}

		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new NoopFtpCommand(this);
		}


		public override string ToString()
		{
			return "NOOP";
		}


		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			if (!m_silent)
			{
				base.ProcessSuccessReply (commandChannel, reply);
			}
		}
		protected override void ProcessErrorReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			if (!m_silent)
			{
				base.ProcessErrorReply (commandChannel, reply);
			}
		}
	}
}
