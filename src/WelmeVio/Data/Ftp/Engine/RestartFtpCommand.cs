/*
 * Builds the REST command carrying a byte offset for the next transfer. A success reply changes no
 * state.
 */
using System;
using System.Globalization;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class RestartFtpCommand : FtpCommand
	{
		private long m_offset;

		public RestartFtpCommand(long offset)
		{
			// Zero is allowed. For example, an offset of 1024 produces "REST 1024", which asks to
			// skip the first 1024 bytes.
			if (offset < 0)
				throw new ArgumentException("The offset cannot be negative.", "offset");
			m_offset = offset;
		}

		protected RestartFtpCommand(RestartFtpCommand template) : base(template)
		{
			m_offset = template.m_offset;
		}

		public long Offset
		{
			get { return m_offset; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new RestartFtpCommand(this);
		}

		public override string ToString()
		{
			return "REST " + m_offset.ToString(CultureInfo.InvariantCulture);
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
		}
	}
}
