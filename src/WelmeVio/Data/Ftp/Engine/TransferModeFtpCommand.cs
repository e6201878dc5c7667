/*
 * Handles the MODE command for stream or zlib-compressed transfers. Undefined values are rejected
 * at construction. After a success reply, the mode is written into the command channel's shared
 * DataFormat.
 */
using System;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class TransferModeFtpCommand : FtpCommand
	{
		private TransferMode m_mode;

		public TransferModeFtpCommand(TransferMode mode)
		{
			if (!Enum.IsDefined(typeof(TransferMode), mode))
				throw new ArgumentException("Invalid transfer mode.", "mode");
			m_mode = mode;
		}

		protected TransferModeFtpCommand(TransferModeFtpCommand template) : base(template)
		{
			m_mode = template.m_mode;
		}

		public TransferMode Mode
		{
			get { return m_mode; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new TransferModeFtpCommand(this);
		}

		public override string ToString()
		{
			string command = "MODE ";
			// Stream maps to "S" and ZLibCompressed to "Z". Any other value throws
			// FtpInternalException.
			switch (m_mode)
			{
				case TransferMode.Stream:
					command += "S"; // Default
					break;
				case TransferMode.ZLibCompressed:
					command += "Z";
					break;
				default:
					throw new FtpInternalException("Invalid transfer mode.");
			}
			return command;
		}

		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply (commandChannel, reply);
			// The shared format changes only once the server has accepted the mode.
			commandChannel.DataFormat.TransferMode = m_mode;
		}
	}
}
