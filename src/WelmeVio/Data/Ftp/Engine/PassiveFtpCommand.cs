/*
 * Handles the PASV command, which asks the server for an endpoint that this side will connect to
 * for data. SendCommand clears any earlier data channel before the base sends the request.
 * ProcessSuccessReply parses the six comma-separated numbers in the reply into an IP address and
 * port. It then creates the PassiveFtpDataChannel that DataChannel exposes. Until a success reply
 * is parsed, RemoteAddress and DataChannel keep their earlier values or null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Globalization;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class PassiveFtpCommand : DataFtpCommand
	{
		private IPEndPoint m_remoteAddress;
		private PassiveFtpDataChannel m_dataChannel;

		public PassiveFtpCommand(IPEndPoint localAddress) : base(localAddress)
		{
		}

		protected PassiveFtpCommand(PassiveFtpCommand template) : base(template)
		{
		}

		public IPEndPoint RemoteAddress
		{
			get { return m_remoteAddress; }
		}

		public override FtpDataChannel DataChannel
		{
			get { return m_dataChannel; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new PassiveFtpCommand(this);
		}

		public override string ToString()
		{
			return "PASV";
		}

		protected override void SendCommand(FtpCommandChannel commandChannel)
		{
			// Dropping the old channel first means a failed or repeated PASV never leaves a stale
			// endpoint behind.
			m_dataChannel = null;
			base.SendCommand(commandChannel);
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply(commandChannel, reply);
			string replyMessage = reply.Message;
			int groupFound = 0;
			// Scans back from the end past non-digits such as ")" or ".". portOffset then marks
			// the end of the last number. For "227 Entering Passive Mode (192,168,1,2,19,137)." it
			// lands just after "137".
			int index = replyMessage.Length;
			while (index > 0 && (!Char.IsDigit(replyMessage[index - 1])))
				--index;
			int portOffset = index;

			// Retreive the ',' separated numbers
			while (groupFound < 5)
			{
				try
				{
					// Walks left over five commas. Any failure, such as too few commas or running
					// off the start, becomes an FtpReplyException.
					int commaOffset = replyMessage.LastIndexOf(',', index - 1);
					if (commaOffset == -1)
						throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
					index = commaOffset;
					++groupFound;
				}
				catch
				{
					throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
				}
			}

			// Backs up over the digits of the first number, so the substring starts at "192".
			while (index > 0 && Char.IsDigit(replyMessage[index - 1]))
				--index;

			string[] subGroups = replyMessage.Substring(index, portOffset - index).Split(',');
			// Retreive the 4 bytes of the IP address
			long remoteIPAddress = 0;
			for (int i = 0; i < 4; i++)
			{
				try
				{
					long currentGroup = Int64.Parse(subGroups[i], NumberStyles.None, CultureInfo.InvariantCulture);
					if (currentGroup < 0 || currentGroup > 255)
						throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
					// The first number goes in the lowest byte, which IPAddress(long) treats as
					// the first octet. So 192,168,1,2 gives 192.168.1.2.
					remoteIPAddress += (currentGroup << (i * 8));
				}
				catch
				{
					throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
				}
			}

			// Retreive the 2 bytes of the port number
			int remotePort = 0;
			for (int i = 4; i < 6; i++)
			{
				try
				{
					int currentGroup = Int32.Parse(subGroups[i], NumberStyles.None, CultureInfo.InvariantCulture);
					if (currentGroup < 0 || currentGroup > 255)
						throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
					// The high byte comes first: 19,137 gives 19*256+137 = 5001.
					remotePort = (remotePort << 8) + currentGroup;
				}
				catch
				{
					throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
				}
			}

			m_remoteAddress = new IPEndPoint(remoteIPAddress, remotePort);
			m_dataChannel = new PassiveFtpDataChannel(commandChannel, this.LocalAddress, m_remoteAddress);
		}
	}
}
