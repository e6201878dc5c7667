using System;
using System.Globalization;
using System.Text;

namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>
	/// A reply of an FTP server: one line "NNN text", or several lines from "NNN-text" to the
	/// line starting with the same code and a space. Until that last line arrives the type is
	/// AwaitReply.
	/// </summary>
	public class FtpReply
	{
		private StringList m_lines = new StringList();
		private StringBuilder m_message = new StringBuilder();
		private int m_replyCode = -1;
		private FtpReplyType m_type = FtpReplyType.AwaitReply;

		public FtpReply()
		{
		}

		/// <summary>
		/// The three-digit code, or -1 when the reply is not valid.
		/// </summary>
		public int ReplyCode
		{
			get { return m_replyCode; }
		}

		public FtpReplyType Type
		{
			get { return m_type; }
		}

		/// <summary>
		/// The text of the reply, without the codes.
		/// </summary>
		public string Message
		{
			get { return m_message.ToString(); }
		}

		/// <summary>
		/// The lines as received.
		/// </summary>
		public StringList Lines
		{
			get { return m_lines; }
		}

		/// <summary>
		/// Adds a received line and works out whether the reply is complete.
		/// </summary>
		public void AddLine(string line)
		{
			if (line == null)
				throw new ArgumentNullException("line");

			if (m_type != FtpReplyType.AwaitReply)
				throw new InvalidOperationException("The reply is already complete.");

			m_lines.Add(line);
			bool first = m_lines.Count == 1;
			int code;
			bool hasCode = line.Length >= 3 && int.TryParse(line.Substring(0, 3), NumberStyles.None, CultureInfo.InvariantCulture, out code)
				&& (line.Length == 3 || line[3] == ' ' || line[3] == '-');

			if (first)
			{
				if (!hasCode)
				{
					m_type = FtpReplyType.Invalid;
					AppendMessage(line);
					return;
				}

				m_replyCode = int.Parse(line.Substring(0, 3), CultureInfo.InvariantCulture);
			}

			if (hasCode && int.Parse(line.Substring(0, 3), CultureInfo.InvariantCulture) == m_replyCode)
			{
				AppendMessage(line.Length > 4 ? line.Substring(4) : string.Empty);

				if (line.Length == 3 || line[3] == ' ')
					m_type = TypeOf(m_replyCode);
			}
			else
			{
				AppendMessage(line);
			}
		}

		private void AppendMessage(string text)
		{
			if (m_message.Length > 0)
				m_message.Append("\r\n");

			m_message.Append(text);
		}

		private static FtpReplyType TypeOf(int code)
		{
			switch (code / 100)
			{
				case 1: return FtpReplyType.PositivePreliminary;
				case 2: return FtpReplyType.PositiveCompletion;
				case 3: return FtpReplyType.PositiveIntermediate;
				case 4: return FtpReplyType.TransientNegativeCompletion;
				case 5: return FtpReplyType.PermanentNegativeCompletion;
				default: return FtpReplyType.Invalid;
			}
		}

		public override string ToString()
		{
			return m_lines.ToString();
		}
	}

	/// <summary>
	/// The reply of an HTTP proxy to a CONNECT request: the status line, the headers up to the
	/// empty line (the type stays Unknown until then) and the content.
	/// </summary>
	public class HttpReply
	{
		private StringList m_lines = new StringList();
		private int m_replyCode = -1;
		private string m_reasonPhrase = string.Empty;
		private int m_contentLength;
		private byte[] m_content = new byte[0];
		private HttpReplyType m_type = HttpReplyType.Unknown;

		public HttpReply()
		{
		}

		public int ReplyCode
		{
			get { return m_replyCode; }
		}

		public string ReasonPhrase
		{
			get { return m_reasonPhrase; }
		}

		public HttpReplyType Type
		{
			get { return m_type; }
		}

		public int ContentLength
		{
			get { return m_contentLength; }
		}

		public byte[] Content
		{
			get { return m_content; }
		}

		public void AddLine(string line)
		{
			if (line == null)
				throw new ArgumentNullException("line");

			if (m_type != HttpReplyType.Unknown)
				throw new InvalidOperationException("The reply headers are already complete.");

			if (m_lines.Count == 0)
			{
				m_lines.Add(line);

				// "HTTP/1.1 200 Connection established"
				string[] parts = line.Split(new char[] { ' ' }, 3);
				int code;
				if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase)
					|| !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out code))
				{
					m_type = HttpReplyType.Undefined;
					return;
				}

				m_replyCode = code;
				m_reasonPhrase = parts.Length > 2 ? parts[2] : string.Empty;
				return;
			}

			if (line.Length == 0)
			{
				m_type = TypeOf(m_replyCode);
				return;
			}

			m_lines.Add(line);

			int colon = line.IndexOf(':');
			if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), "Content-Length", StringComparison.OrdinalIgnoreCase))
				int.TryParse(line.Substring(colon + 1).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out m_contentLength);
		}

		public void AddContent(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");

			byte[] content = new byte[m_content.Length + count];
			Buffer.BlockCopy(m_content, 0, content, 0, m_content.Length);
			Buffer.BlockCopy(buffer, offset, content, m_content.Length, count);
			m_content = content;
		}

		private static HttpReplyType TypeOf(int code)
		{
			switch (code / 100)
			{
				case 1: return HttpReplyType.Informational;
				case 2: return HttpReplyType.Success;
				case 3: return HttpReplyType.Redirection;
				case 4: return HttpReplyType.ClientError;
				case 5: return HttpReplyType.ServerError;
				default: return HttpReplyType.Undefined;
			}
		}

		public override string ToString()
		{
			return m_lines.ToString();
		}
	}
}
