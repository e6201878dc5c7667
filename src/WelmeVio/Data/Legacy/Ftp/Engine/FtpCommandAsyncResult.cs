using WelmeVio.Data.Ftp.Engine;
namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// UserState holds the command, which lets EndExecute check that a result belongs to the
	/// command that created it.
	/// </summary>
	internal class FtpCommandAsyncResult : FtpAsyncResult
	{
		#region Constructors

		public FtpCommandAsyncResult(BaseFtpCommand command, System.AsyncCallback callback, System.Object state)
			: base(command, callback, state)
		{
		}

		#endregion

		#region FtpCommandAsyncResult Members

		public BaseFtpCommand Command
		{
			get
			{
				return this.UserState as BaseFtpCommand;
			}
		}

		public FtpReply FinalReply
		{
			get
			{
				return this.ReturnValue as FtpReply;
			}
		}

		#endregion
	}
}
