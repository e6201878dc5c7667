using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// A mark in a command sequence that never reaches the server: the sequence reads its id to
	/// know where a group of commands starts or ends. Run on its own, it completes at once.
	/// </summary>
	internal class MarkerFtpCommand : BaseFtpCommand
	{
		private int m_uniqueID;

		public MarkerFtpCommand(int uniqueID)
		{
			m_uniqueID = uniqueID;
		}

		protected MarkerFtpCommand(MarkerFtpCommand template)
		{
			m_uniqueID = template.m_uniqueID;
		}

		public int UniqueID
		{
			get { return m_uniqueID; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new MarkerFtpCommand(this);
		}

		public override IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, object state)
		{
			if (commandChannel == null)
				throw new ArgumentNullException("commandChannel");

			Attach(commandChannel, callback, state);
			FtpCommandAsyncResult result = AsyncResult;
			result.Complete(null, null);
			return result;
		}

		public override FtpReply EndExecute(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			FtpCommandAsyncResult result = asyncResult as FtpCommandAsyncResult;
			if (result == null || result.Command != this)
				throw new ArgumentException("An invalid IAsyncResult object was provided.", "asyncResult");

			Detach();
			return null;
		}

		public override string ToString()
		{
			return "Marker " + m_uniqueID;
		}
	}

	/// <summary>
	/// Ends the group of commands opened by the OpenMarkerFtpCommand of the same id.
	/// </summary>
	internal class CloseMarkerFtpCommand : MarkerFtpCommand
	{
		public CloseMarkerFtpCommand(int uniqueID) : base(uniqueID)
		{
		}

		protected CloseMarkerFtpCommand(CloseMarkerFtpCommand template) : base(template)
		{
		}

		public override BaseFtpCommand GetCopy()
		{
			return new CloseMarkerFtpCommand(this);
		}
	}
}
