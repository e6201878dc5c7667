/*
 * Handles the PBSZ command with a buffer size. If the server's success reply contains "PBSZ=n",
 * BufferSize takes the size the server chose.
 */
using System;
using System.Globalization;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class ProtectedBufferSizeFtpCommand : FtpCommand
	{
		private int m_size;

		public ProtectedBufferSizeFtpCommand()
		{
		}

		public ProtectedBufferSizeFtpCommand(int size)
		{
			m_size = size;
		}

		protected ProtectedBufferSizeFtpCommand(ProtectedBufferSizeFtpCommand template) : base(template)
		{
			m_size = template.m_size;
		}

		public int BufferSize
		{
			get { return m_size; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new ProtectedBufferSizeFtpCommand(this);
		}

		public override string ToString()
		{
			return "PBSZ " + m_size.ToString(CultureInfo.InvariantCulture);
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply (commandChannel, reply);

			string replyMessage = reply.Message;
			// For "200 PBSZ=16384", the scan collects "16384" after the equals sign and stores it.
			// If no digits follow or the parse fails, the requested size is left unchanged.
			int index = replyMessage.IndexOf("PBSZ=");
			if (index != -1)
			{
				index += 5;
				int endIndex = index;
				while (endIndex < replyMessage.Length && Char.IsDigit(replyMessage[endIndex]))
					++endIndex;
				if (endIndex > index)
				{
					try
					{
						int size = Int32.Parse(replyMessage.Substring(index, endIndex - index));
						m_size = size;
					}
					catch
					{
					}
				}
			}
		}
	}
}
