/*
 * Builds the argument-free REIN command and leaves sending and reply handling to the base class.
 */
namespace WelmeVio.Data.Ftp.Engine
{
	internal class ReinitFtpCommand : FtpCommand
	{
		public ReinitFtpCommand()
		{
		}

		protected ReinitFtpCommand(ReinitFtpCommand template) : base(template)
		{
		}

		public override BaseFtpCommand GetCopy()
		{
			return new ReinitFtpCommand(this);
		}

		public override string ToString()
		{
			return "REIN";
		}
	}
}
