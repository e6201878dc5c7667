using System;
using System.Security;

namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Represents the "ABORT" command.</summary>
	internal class AbortFtpCommand : FtpCommand {

		#region Class Variables

		/// <summary>Indicates whether to Telnet IP system Interrupt signal.</summary>
		private bool			m_sendTelnetInterruptSignal	= false;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>AbortFtpCommand</b> class.</summary>
		/// <param name="sendTelnetInterruptSignal">Indicates whether to send Telnet IP system Interrupt signal,
		/// before sending the ABOR command string.</param>
		public AbortFtpCommand(bool sendTelnetInterruptSignal) {
			// When this flag is set, the Telnet interrupt bytes are sent ahead of the ABOR line.
			m_sendTelnetInterruptSignal = sendTelnetInterruptSignal;
		}

		/// <summary>Initializes a new instance of the <b>AbortFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected AbortFtpCommand(AbortFtpCommand template) : base(template) {
			m_sendTelnetInterruptSignal = template.SendTelnetInterruptSignal;
		}

		#endregion

		#region Properties

		/// <summary>Gets or sets a value indicating whether to send
		/// Telnet IP system Interrupt signal.</summary>
		public bool SendTelnetInterruptSignal {
			get {
				return m_sendTelnetInterruptSignal;
			}
			set {
				m_sendTelnetInterruptSignal = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>Aborts executing this command.</summary>
		public override void Abort() {
			// Nothing to do, as ABOR
			// is the abort command...
		}

		/// <summary>Gets a new copy of this command instance.</summary>
		public override BaseFtpCommand GetCopy() {
			return new AbortFtpCommand(this);
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns><b>ABOR</b></returns>
		public override string ToString() {
			return "ABOR";
		}

		/// <summary>Sends the FTP command, without waiting for the reply.</summary>
		/// <param name="commandChannel">The FTP command channel to use for sending the command.</param>
		protected override void SendCommand(FtpCommandChannel commandChannel) {

			// Validates
			if (commandChannel == null)
				throw new ArgumentNullException("commandChannel");

			// Sending Telnet IP system Interrupt signal
			if (m_sendTelnetInterruptSignal) {
				// Interrupt process
				commandChannel.SendBytes(new byte[]{(byte)255, (byte)244}, false);

				// Synch signal
				commandChannel.SendBytes(new byte[]{(byte)255, (byte)242}, true);
			}

			// ABOR Command
			base.SendCommand(commandChannel);

			// Abort pending commands
			commandChannel.AbortFtpCommands();
		}

		#endregion

	}
}
