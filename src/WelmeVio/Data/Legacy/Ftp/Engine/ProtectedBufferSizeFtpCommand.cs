using System;
using System.Globalization;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Sets data channel protection buffer size.
	/// </summary>
	internal class ProtectedBufferSizeFtpCommand : FtpCommand
	{
		/// <summary>
		/// Stays 0 when built with the default constructor, which sends "PBSZ 0".
		/// </summary>
		private int m_size;
		

		/// <summary>
		/// Creates a new <see cref="ProtectedBufferSizeFtpCommand"/> object.
		/// </summary>
		public ProtectedBufferSizeFtpCommand() : base()
		{
		}


		/// <summary>
		/// Creates a new <see cref="ProtectedBufferSizeFtpCommand"/> object.
		/// </summary>
		/// <param name="size">The protected buffer size to be used.</param>
		public ProtectedBufferSizeFtpCommand(int size) : base()
		{
			m_size = size;
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected ProtectedBufferSizeFtpCommand(ProtectedBufferSizeFtpCommand template) : base(template)
		{
			m_size = template.m_size;
		}
		
		
		/// <summary>
		/// Gets the buffer size used.
		/// </summary>
		public int BufferSize
		{
			get
			{
				return m_size;
			}
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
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
			
			string message = reply.Message;
			// A server may answer with a different size as "PBSZ=n"; when that appears, it
			// replaces the requested value.
			int index = message.IndexOf("PBSZ=");
			if (index != -1)
			{
				index += 5;
				int endIndex = index;
				for(;(endIndex < message.Length) && Char.IsDigit(message[endIndex]); endIndex++);
				if (endIndex > index)
				{
					try
					{
						// Digits that overflow Int32 throw; the error is swallowed and the
						// requested size is kept.
						int size = Int32.Parse(message.Substring(index, (endIndex - index)), NumberStyles.None, CultureInfo.InvariantCulture);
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
