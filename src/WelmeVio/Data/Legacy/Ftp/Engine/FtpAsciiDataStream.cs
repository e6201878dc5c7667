using System.IO;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// For ASCII transfers, turns a bare LF or a bare CR into CRLF. m_lastByte carries across
	/// writes, so a CRLF split over two calls is not doubled.
	/// </summary>
	internal class FtpAsciiDataStream : FtpDataStream
	{
		private byte m_lastByte = 0;

		#region Constructors

		public FtpAsciiDataStream(Stream innerStream)
			: base(innerStream)
		{
		}

		#endregion

		#region Stream Methods

		public override void Write(byte[] buffer, int offset, int count)
		{
			byte[] newBuffer = ConvertToAscii(buffer, offset, count);
			if (newBuffer == null)
			{
				base.Write(buffer, offset, count);
				return;
			}

			base.Write(newBuffer, 0, newBuffer.Length);
		}

		public override void WriteByte(byte value)
		{
			byte[] newBuffer = ConvertToAscii(new byte[] {value}, 0, 1);
			if (newBuffer == null)
			{
				base.WriteByte(value);
				return;
			}

			base.Write(newBuffer, 0, newBuffer.Length);
		}

		#endregion

		#region Protected Helper Methods

		/// <summary>
		/// Returns null when nothing needs inserting, so the caller can write the original buffer.
		/// Example: "a\nb" (3 bytes) becomes "a\r\nb" (4 bytes).
		/// </summary>
		private byte[] ConvertToAscii(byte[] buffer, int offset, int count)
		{
			lock (this)
			{
				int length = 0;
				byte lastByte = m_lastByte;

				for (int i = offset; i < offset + count; i++)
				{
					if (buffer[i] == 0x0A)
					{
						if (lastByte != 0x0D)
							length++;
					}
					else
					{
						// A byte that follows a CR but is not LF gets an LF inserted before it.
						if (lastByte == 0x0D)
							length++;
					}
					
					lastByte = buffer[i];
					length++;
				}

				if (length == count)
				{
					m_lastByte = lastByte;
					return null;
				}

				byte[] newBuffer = new byte[length];

				int j = 0;
				// The second pass restarts from the saved state, so both passes count the same
				// insertions.
				lastByte = m_lastByte;

				for (int i = offset; i < offset + count; i++)
				{
					if (buffer[i] == 0x0A)
					{
						if (lastByte != 0x0D)
							newBuffer[j++] = 0x0D;
					}
					else
					{
						if (lastByte == 0x0D)
							newBuffer[j++] = 0x0A;
					}
					
					lastByte = buffer[i];
					newBuffer[j++] = lastByte;
				}

				m_lastByte = lastByte;

				return newBuffer;
			}
		}

		#endregion
	}
}
