using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Sets data channel protection level.
	/// </summary>
	internal class DataChannelProtectionFtpCommand : FtpCommand
	{
		private DataChannelProtection m_protection;
		

		/// <summary>
		/// Creates a new <see cref="DataChannelProtectionFtpCommand"/> object.
		/// </summary>
		/// <param name="protection">The new data channel protection level.</param>
		/// <exception cref="System.ArgumentException"><paramref name="protection" /> is not a valid member of the <see cref="DataChannelProtection" /> enum. </exception>
		public DataChannelProtectionFtpCommand(DataChannelProtection protection) : base()
		{
			// Casting an integer to an enum can produce an undefined value; rejecting it here
			// ensures ToString always appends a protection letter.
			if (!Enum.IsDefined(typeof(DataChannelProtection), protection))
			{
				throw new ArgumentException("Invalid enumeration value.", "protection");
			}
			m_protection = protection;
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected DataChannelProtectionFtpCommand(DataChannelProtectionFtpCommand template) : base(template)
		{
			m_protection = template.m_protection;
		}

		
		/// <summary>
		/// Gets the level of data channel protection.
		/// </summary>
		public DataChannelProtection Protection
		{
			get
			{
				return m_protection;
			}
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new DataChannelProtectionFtpCommand(this);
		}

		
		public override string ToString()
		{
			string command = "PROT ";
			// Mapping used: Clear→C, Integrity→S, Confidential→E, Private→P.
			switch (m_protection)
			{
				case DataChannelProtection.Clear:
					command = command + "C";
					break;
				
				case DataChannelProtection.Integrity:
					command = command + "S";
					break;
				
				case DataChannelProtection.Confidential:
					command = command + "E";
					break;
				
				case DataChannelProtection.Private:
					command = command + "P";
					break;
			}
			return command;
		}


		protected override void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			base.ProcessSuccessReply (commandChannel, reply);
			// Security on the data channel is switched only after the server accepts the command;
			// every level other than Clear turns it on.
			commandChannel.EnableDataChannelSecurity((m_protection != DataChannelProtection.Clear));
		}
	}
}
