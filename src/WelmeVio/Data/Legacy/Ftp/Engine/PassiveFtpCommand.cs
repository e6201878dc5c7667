using System;
using System.Net;
using System.Globalization;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Command to be used when client passive mode data channel is used.
	/// </summary>
	internal class PassiveFtpCommand : DataFtpCommand
	{
		private IPEndPoint m_remoteAddress;
		private PassiveFtpDataChannel m_dataChannel;
		
		/// <summary>
		/// Creates a new <see cref="PassiveFtpCommand"/> object.
		/// </summary>
		/// <param name="localAddress">May be null. The local address to use for the data channel. Its port must be set to 0 to let the system choose a local port.</param>
		public PassiveFtpCommand(IPEndPoint localAddress) : base(localAddress)
		{
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected PassiveFtpCommand(PassiveFtpCommand template) : base(template)
		{
		}
		

		/// <summary>
		/// Gets the remote address of the client data channel.
		/// This property is updated once the command reply is received.
		/// </summary>
		public IPEndPoint RemoteAddress
		{
			get
			{
				return m_remoteAddress;
			}
		}


		/// <summary>
		/// Gets the client data channel to be used along this command.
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
			return new PassiveFtpCommand(this);
		}


		public override string ToString()
		{
			return "PASV";
		}


		/// <summary>
		/// Sends the command's text to the remote Ftp server, resetting the data channel first.
		/// </summary>
		/// <param name="commandChannel">The Ftp channel in use.</param>
		protected override void SendCommand(FtpCommandChannel commandChannel)
		{
			// Cleared before sending so that a failed PASV never leaves the data channel from a
			// previous attempt.
			m_dataChannel = null;
			base.SendCommand (commandChannel);
		}


		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply (commandChannel, reply);
			
			/*
			 * "227 Entering Passive Mode (h1,h2,h3,h4,p1,p2)."
			 * RFC 959 -- Reference: no default port
			 * http://www.rfc-editor.org/rfc/rfc959.txt
			 */
			
			string message = reply.Message;
			
			// Counts commas found while scanning backwards; five commas separate the six numbers
			// h1..p2.
			int remsend = 0;

			// Start at the end of the string because we'll use
			// LastIndexOf
			int posend = message.Length;

		// Skip any character different from digits ('0' to '9')
			for (; posend > 0 && !Char.IsDigit(message[posend - 1]); posend--) ;

			// Index just past the last digit in the message, such as the one before ")." This is
			// the end of the six numbers.
			int outer_post = posend;
			while (remsend < 5)
			{
				// Go backwards to the previous comma
				try
				{
					int pos = message.LastIndexOf(',', posend - 1);
					if (pos == -1)
					{
						throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
					}
					posend = pos;
					remsend++;
				}
				catch
				{
					throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
				}
			}
			// Steps back over the digits of h1 to reach the start of the list.
			for (; posend > 0 && Char.IsDigit(message[posend - 1]); posend--) ;

			string[] quad = message.Substring(posend, outer_post - posend).Split(new char[] {','});		
			long ipAddress = 0;
			int attribute;



		// Parse in the IPv4 information for the specified remote host
			for (int x = 0; x < 4; x++)
			{
				try
				{
					long gathered = long.Parse(quad[x], NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);
					if ((gathered < 0) || (gathered > 255))
						throw new FtpReplyException(reply, "Invalid reply format to PASV command.");

					// The first octet goes into the low byte, matching the long form of
					// IPEndPoint's address, whose bytes are in network order. For example,
					// 192,168,1,2 gives 0x0201A8C0.
					ipAddress += (gathered << (x * 8));
				}
				catch
				{
					throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
				}
			}

			attribute = 0;
			for (int x = 4; x < 6; x++)
			{
				try
				{
					int gathered = int.Parse(quad[x], NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);
					if ((gathered < 0) || (gathered > 255))
						throw new FtpReplyException(reply, "Invalid reply format to PASV command.");

					// The port is p1*256+p2. For example, 19,137 gives 4864+137 = 5001.
					attribute = (attribute << 8) + gathered;
				}
				catch
				{
					throw new FtpReplyException(reply, "Invalid reply format to PASV command.");
				}
			}

			m_remoteAddress = new IPEndPoint(ipAddress, attribute);
			// The data channel is built only from a valid reply, using the address the server
			// advertised.
			m_dataChannel = new PassiveFtpDataChannel(commandChannel, LocalAddress, m_remoteAddress);
		}
	}
}
