using System;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command "data channel protection level".
	/// </summary>
	internal class DataChannelProtectionFtpCommand : FtpCommand
	{
		#region Fields
		/// <summary>
		/// The level of data channel protection to require from now on.
		/// </summary>
		private DataChannelProtection m_protection;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new DataChannelProtectionFtpCommand object.
		/// </summary>
		/// <param name="protection">The level of data channel protection to require from now on.</param>
		public DataChannelProtectionFtpCommand(DataChannelProtection protection)
		{
			if (!Enum.IsDefined(typeof(DataChannelProtection), protection)) throw new ArgumentException("Invalid enumeration value.", "protection");

			m_protection = protection;
		}

		/// <summary>
		/// Initializes a copy of an existing DataChannelProtectionFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected DataChannelProtectionFtpCommand(DataChannelProtectionFtpCommand template) : base(template)
		{
			m_protection = template.m_protection;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the level of data channel protection to require from now on.
		/// </summary>
		public DataChannelProtection Protection
		{
			get { return m_protection; }
		}
		#endregion

		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new DataChannelProtectionFtpCommand(this);
		}

		/// <summary>
		/// Generates a string representation of the current command.
		/// </summary>
		/// <returns>A string containing the command.</returns>
		public override string ToString()
		{
			string command = "PROT ";
			switch (m_protection)
			{
				case DataChannelProtection.Clear:
					command += "C";
					break;
				case DataChannelProtection.Integrity:
					command += "S";
					break;
				case DataChannelProtection.Confidential:
					command += "E";
					break;
				case DataChannelProtection.Private:
					command += "P";
					break;
			}

			return command;
		}

		/// <summary>
		/// Called when the command reply has a success status code.
		/// </summary>
		/// <param name="commandChannel">The command channel that received the reply.</param>
		/// <param name="reply">The received reply.</param>
		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply(commandChannel, reply);

			// the security context might have changed now
			commandChannel.EnableDataChannelSecurity(m_protection != DataChannelProtection.Clear);
		}
	}
}
