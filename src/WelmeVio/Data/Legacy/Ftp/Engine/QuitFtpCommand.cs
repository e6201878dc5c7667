using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Sends QUIT, optionally preceded by a Telnet interrupt, then aborts pending commands and
	/// disconnects.
	/// </summary>
	internal class QuitFtpCommand : FtpCommand
	{
		private bool m_sendTelnetInterruptSignal;

		public QuitFtpCommand() : this(false)

		{

		}


		public QuitFtpCommand(bool sendTelnetInterruptSignal)
		{
			m_sendTelnetInterruptSignal = sendTelnetInterruptSignal;
		}

		protected QuitFtpCommand(QuitFtpCommand template) : base(template)
		{
			m_sendTelnetInterruptSignal = template.SendTelnetInterruptSignal;
		}

		/// <summary>
		/// Left empty so the quit itself cannot be aborted.
		/// </summary>
		public override void Abort()
		{
		}

		public override BaseFtpCommand GetCopy()
		{
			return new QuitFtpCommand(this);
		}

		public override string ToString()
		{
			return "QUIT"; 
		}

		// Returns true if the telnet interrupt signal should be sent before the QUIT command.
		// This property must be set before calling the Execute method.
		public bool SendTelnetInterruptSignal
		{
			get { return m_sendTelnetInterruptSignal; }
			set { m_sendTelnetInterruptSignal = value; }
		}

		protected override void SendCommand(FtpCommandChannel commandChannel)
		{
			if (commandChannel == null)
				throw new ArgumentNullException("commandChannel");
			try
			{
				if (m_sendTelnetInterruptSignal)
				{
					// Should send IAC Interrupt Process
					commandChannel.SendBytes(new byte[] {255, 244}, false);

					// Should send DM (0xF2) as urgent data
					commandChannel.SendBytes(new byte[] {255, 242}, true);
				}
				base.SendCommand(commandChannel);
			}
			finally
			{
				// Pending commands are aborted whether or not the send succeeded, since the
				// session is ending either way.
				commandChannel.AbortFtpCommands(); // Unhandled callback error should have been thrown before executing the abort.
			}
		}

		protected override bool ProcessReply (FtpCommandChannel commandChannel, FtpReply reply)
		{
			try
			{
				return base.ProcessReply (commandChannel, reply);
			}
			finally
			{
				// The connection is closed whatever the reply, even when reply processing throws.
				commandChannel.Disconnect();
			}
		}
	}
}
