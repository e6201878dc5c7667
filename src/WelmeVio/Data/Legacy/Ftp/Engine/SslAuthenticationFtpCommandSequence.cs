using System;
namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	internal class SslAuthenticationFtpCommandSequence : FtpCommandSequence
	{
		#region Constructors

		/// <summary>
		/// Only authentication is required. Size and protection are optional, but protection cannot
		/// be given without size.
		/// </summary>
		public SslAuthenticationFtpCommandSequence(AuthenticationFtpCommand authenticationCommand, ProtectedBufferSizeFtpCommand sizeCommand, DataChannelProtectionFtpCommand protectionCommand) : base(new BaseFtpCommand[] { authenticationCommand, sizeCommand, protectionCommand })
		{
			if (authenticationCommand == null)
				throw new ArgumentNullException("authenticationCommand");

			if (sizeCommand == null && protectionCommand != null)
				throw new ArgumentNullException("sizeCommand");
		}

		protected SslAuthenticationFtpCommandSequence(SslAuthenticationFtpCommandSequence template) : base(template)
		{
		}

		#endregion

		#region Methods

		///<summary>Creates a new copy of this instance.</summary>
		public override BaseFtpCommand GetCopy()
		{
			return new SslAuthenticationFtpCommandSequence(this);
		}

		#endregion
	}
}
