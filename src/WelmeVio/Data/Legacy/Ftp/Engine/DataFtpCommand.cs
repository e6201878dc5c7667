using System.Net;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Base class for commands dealing with the data channel of an Ftp connection.
	/// Such a ccommand can be prepared for a client active or passive data channel
	/// setting.
	/// </summary>
	internal abstract class DataFtpCommand : FtpCommand
	{
		/// <summary>
		/// Null, or a port of 0, leaves the choice of address or port to the subclass or to the
		/// system. The setter lets a subclass record the endpoint it actually used.
		/// </summary>
		private IPEndPoint m_localAddress;

		
		/// <summary>
		/// Creates a new <see cref="DataFtpCommand"/> object by specifying
		/// the address being used by the client data channel.
		/// </summary>
		/// <param name="localAddress">May be null. The local address to use for the data channel. Its port must be set to 0 to let the system choose a local port.</param>
		protected DataFtpCommand(System.Net.IPEndPoint localAddress) : base()
		{
			m_localAddress = localAddress;
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected DataFtpCommand(DataFtpCommand template) : base(template)
		{
			m_localAddress = template.m_localAddress;
		}


		/// <summary>
		/// Gets the local address being used by the client data channel.
		/// This property is updated to the address being used once the data funnel is
		/// created while the command is being sent.
		/// </summary>
		public System.Net.IPEndPoint LocalAddress
		{
			get
			{
				return m_localAddress;
			}
			set
			{
				m_localAddress = value;
			}
		}


		/// <summary>
		/// Gets the client data funnel being used to implement the data channel.
		/// This value will be set when the command is about to be sent, as we
		/// need the command channel to be connected.
		/// </summary>
		public abstract FtpDataChannel DataChannel
		{
			get;
		}
	}
}
