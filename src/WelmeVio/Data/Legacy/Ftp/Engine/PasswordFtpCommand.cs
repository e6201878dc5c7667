using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Implements the Ftp command which sends the user password.
	/// </summary>
	internal class PasswordFtpCommand : FtpCommand
	{
		/// <summary>
		/// A null password is rejected, but an empty one is allowed; the default constructor uses
		/// "guest".
		/// </summary>
		private string m_password = string.Empty;
		
		
		/// <summary>
		/// Creates a new <see cref="PasswordFtpCommand" /> object by specifying the
		/// password to be sent to the user.
		/// </summary>
		/// <param name="password">The user password.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="password" /> is a null reference. </exception>
		public PasswordFtpCommand(string password)
		{
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}
			m_password = password;
		}


		/// <summary>
		/// Creates a new <see cref="PasswordFtpCommand" /> object.
		/// </summary>
		public PasswordFtpCommand() : this("guest")
		{
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected PasswordFtpCommand(PasswordFtpCommand template) : base(template)
		{
			m_password = template.m_password;
		}

		
		/// <summary>
		/// Gets the password being sent to the Ftp server.
		/// </summary>
		public string Password
		{
			get
			{
				return m_password;
			}
		}

		
		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new PasswordFtpCommand(this);
		}

		
		public override string ToString()
		{
			// ToString returns the password in clear text, so anything that logs command text logs
			// it too.
			return "PASS " + m_password;
		}
		

        /// <summary>
        /// Overridden to do nothing, so the base success processing never runs for this command.
        /// </summary>
        protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
        {
        }
	}
}
