using System;
using System.Net;
using System.IO;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Provides an abstract class for an FTP data channel.
	/// </summary>
	internal abstract class FtpDataChannel
	{
		#region Constructor
		//---------------------------------------------------------------------
		/// <summary>
		/// Initializes an insatnce of a data channel.
		/// </summary>
		//---------------------------------------------------------------------
		public FtpDataChannel(FtpCommandChannel commandChannel, System.Net.IPEndPoint localAddress)
		{
			// localAddress may be null; only the command channel is required.
			if(commandChannel == null)
				throw new ArgumentNullException("commandChannel");

			m_commandChannel = commandChannel;
			m_localAddress = localAddress;
		}
		#endregion
		#region Overrides
		//---------------------------------------------------------------------
		/// <summary>
		/// Begins an asynchonous connection.
		/// </summary>
		//---------------------------------------------------------------------
		public abstract IAsyncResult BeginConnect(AsyncCallback callback, object state);

		//---------------------------------------------------------------------
		/// <summary>
		/// Waits for a pending asynchnous connection to complete.
		/// </summary>
		//---------------------------------------------------------------------
		public abstract Stream EndConnect(IAsyncResult asyncResult);

		//---------------------------------------------------------------------
		/// <summary>
		/// Cancels the pending connection.
		/// </summary>
		//---------------------------------------------------------------------
		public abstract void CancelConnection(IAsyncResult asyncResult);
		#endregion
		#region Properties
		//---------------------------------------------------------------------
		/// <summary>
		/// Gets the <see cref="FtpCommandChannel"/> needed to establish
		/// the data channel.
		/// </summary>
		//---------------------------------------------------------------------
		public FtpCommandChannel CommandChannel
		{
			get { return m_commandChannel; }
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Gets the local address associated with the channel.
		/// </summary>
		//---------------------------------------------------------------------
		public virtual IPEndPoint LocalAddress
		{
			// Virtual so a subclass can report the endpoint actually bound. PortFtpDataChannel
			// returns its listener's endpoint, which holds the real port when 0 was requested.
			get { return m_localAddress; }
		}
		#endregion

		#region Variables
		private FtpCommandChannel	m_commandChannel;
		private System.Net.IPEndPoint		m_localAddress;
		#endregion
	}
}
