/*
 * Handles the PORT command, which tells the server where to connect for data. SendCommand opens a
 * local PortFtpDataChannel first. It then adopts that channel's endpoint and sends the command. An
 * error reply closes and drops the channel. Address and Port return 0 when no local endpoint is
 * set.
 */
using System;
using System.Net;
using System.Globalization;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class PortFtpCommand : DataFtpCommand
	{
		private PortFtpDataChannel m_dataChannel;

		public PortFtpCommand(IPEndPoint localAddress) : base(localAddress)
		{
		}

		protected PortFtpCommand(PortFtpCommand template) : base(template)
		{
		}

		public long Address 
		{
			get 
			{
				if (LocalAddress == null)
					return 0;
				return LocalAddress.Address.Address;
			}
		}

		public int Port 
		{
			get 
			{
				if (LocalAddress == null)
					return 0;
				return LocalAddress.Port;
			}
		}

		public override FtpDataChannel DataChannel
		{
			get { return m_dataChannel; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new PortFtpCommand(this);
		}

		public override string ToString()
		{
			long ipAddress = this.Address;
			int port = this.Port;
			return String.Format(CultureInfo.InvariantCulture, "PORT {0},{1},{2},{3},{4},{5}", ipAddress & 0xFF, (ipAddress >> 8) & 0xFF, (ipAddress >> 16) & 0xFF, (ipAddress >> 24) & 0xFF, (port >> 8) & 0xFF, port & 0xFF);
		}

		protected override void SendCommand(FtpCommandChannel commandChannel)
		{
			m_dataChannel = null;
			IPEndPoint localAddress = this.LocalAddress;
			// A missing or Any address is replaced by the command channel's local address, so the
			// PORT text names a concrete interface. The requested port is kept, or 0 when none was
			// given.
			if (localAddress == null || (localAddress.Address == IPAddress.Any))
				localAddress = new IPEndPoint(commandChannel.LocalAddress.Address, localAddress == null ? 0 : localAddress.Port);
			m_dataChannel = new PortFtpDataChannel(commandChannel, localAddress);
			try
			{
				// Copies the data channel's endpoint back so that ToString reports the endpoint
				// actually in use. If sending fails, the channel reference is cleared.
				this.LocalAddress = m_dataChannel.LocalAddress;
				base.SendCommand(commandChannel);
			}
			catch
			{
				m_dataChannel = null;
				throw;
			}
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// A success reply is valid only after SendCommand has created the channel.
			if (m_dataChannel == null)
				throw new FtpInternalException("The data channel should have been created by now.");
			base.ProcessSuccessReply(commandChannel, reply);
		}

		protected override void ProcessErrorReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// On an error reply the server will not connect, so the channel is closed and dropped.
			if (m_dataChannel != null)
				m_dataChannel.Close();
			m_dataChannel = null;
			base.ProcessErrorReply (commandChannel, reply);
		}
	}
}
