using System;
using System.Net;
using System.Net.Sockets;
using System.Globalization;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// FTP command instructing to setup an active mode data channel.
	/// </summary>
	internal class PortFtpCommand : DataFtpCommand
	{
		private PortFtpDataChannel m_dataChannel;
		
		/// <summary>
		/// Creates a new <see cref="PortFtpCommand"/> object.
		/// </summary>
		/// <param name="localAddress">May be null. The local address to use for the data channel. Its port must be set to 0 to let the system choose a local port.</param>
		public PortFtpCommand(IPEndPoint localAddress) : base(localAddress)
		{
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected PortFtpCommand(PortFtpCommand template) : base(template)
		{
		}

		
		/// <summary>
		/// Gets the address being used by the client data channel.
		/// This property is updated to the address being used once the data funnel is
		/// created while the command is being sent.
		/// </summary>
		public long Address
		{
			get
			{
				if (LocalAddress == null)
				{
					return 0;
				}
				// The IPv4 address packed in a long, with the first octet in the low byte;
				// ToString takes it apart in that order.
				return LocalAddress.Address.Address;
			}
		}


		/// <summary>
		/// Gets the port being used by the client data channel.
		/// This property is updated to the port being used once the data funnel is
		/// created while the command is being sent.
		/// </summary>
		public int Port
		{
			get
			{
				if (LocalAddress == null)
				{
					return 0;
				}
				return LocalAddress.Port;
			}
		}


		/// <summary>
		/// Gets the client data funnel being used to implement the data channel.
		/// This value will be set when the command is about to be sent, as we
		/// need the command channel to be connected.
		/// </summary>
		public override FtpDataChannel DataChannel
		{
			get
			{
				return m_dataChannel;
			}
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new PortFtpCommand(this);
		}
		

		public override string ToString()
		{
			long addr = Address;
			int port = Port;
			
			return String.Format(CultureInfo.InvariantCulture,
				"PORT {0},{1},{2},{3},{4},{5}",
				addr & 0xFF,
				addr >> 8 & 0xFF,
				addr >> 0x10 & 0xFF,
				addr >> 0x18 & 0xFF,
				port >> 8 & 0xFF,
				port & 0xFF);
		}

		protected override void SendCommand(FtpCommandChannel commandChannel)
		{
			m_dataChannel = null;

			System.Net.IPEndPoint localAddr = LocalAddress;
			// A null or wildcard address is replaced by the command channel's own local address,
			// because the server needs a reachable address to connect back to. The port is kept,
			// with 0 meaning the system picks one.
			if ((localAddr == null) || localAddr.Address.Equals(System.Net.IPAddress.Any))
			{
				localAddr = new IPEndPoint(commandChannel.LocalAddress.Address, (localAddr == null ? 0 : localAddr.Port));
			}

			m_dataChannel = new PortFtpDataChannel(commandChannel, localAddr);
			try
			{
				// Updated to the endpoint actually bound, so that ToString, called while the
				// command is sent, advertises the real port.
				LocalAddress = m_dataChannel.LocalAddress;			
				base.SendCommand(commandChannel);
			}
			catch
			{
				// The channel is dropped if sending fails, so ProcessSuccessReply cannot see a
				// half-set-up channel.
				m_dataChannel = null;
				throw;
			}
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			if (m_dataChannel == null)
			{
				throw new FtpInternalException("The data channel should have been created by now.");
			}

			base.ProcessSuccessReply (commandChannel, reply);
		}
		protected override void ProcessErrorReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// The channel is closed and discarded on refusal so DataChannel does not hand out an
			// unusable one.
			if (m_dataChannel != null)
				m_dataChannel.Close();
			m_dataChannel = null;
			base.ProcessErrorReply (commandChannel, reply);
		}
	}
}
