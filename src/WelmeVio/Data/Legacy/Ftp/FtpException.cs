using System;
using System.Globalization;

#pragma warning disable 1591

namespace WelmeVio.Data.Legacy.Ftp
{
	public class FtpException : System.ApplicationException
	{
		public FtpException( string message ) : base( message )
		{
			return;
		}

		public FtpException( string message, Exception inner ) : base( message, inner )
		{
			return;
		}
	}

	public class FtpReplyException : FtpException
	{
		public FtpReplyException( FtpReply reply, string message ) : base( message )
		{
			if( reply == null )
				throw new ArgumentNullException( "reply" );

			m_reply = reply;

			return;
		}

		/// <summary>
		/// The reply is dereferenced to build the message before the chained constructor runs its
		/// null check, so a null reply throws NullReferenceException here, not
		/// ArgumentNullException.
		/// </summary>
		public FtpReplyException( FtpReply reply ) : this( reply, reply.Message
					+ " (reply code "
					+ reply.ReplyCode.ToString( CultureInfo.InvariantCulture )
					+ ")" )
		{
			return;
		}

		public FtpReply Reply
		{
			get
			{
				return m_reply;
			}
		}

		public override string ToString()
		{
			// Reply is never null once constructed, so the reply text can always be appended after
			// the base trace.
			return base.ToString() + "\r\nThe FTP reply was:\r\n" + Reply.ToString();
		}

		private FtpReply m_reply;
	}


	public class FtpTimeoutException : FtpException
	{
		private const string DefaultMessage = "The current operation timed-out.";

		public FtpTimeoutException() : base( DefaultMessage )
		{
			return;
		}

		public FtpTimeoutException( string message ) : base( message )
		{
			return;
		}
	}


	public class FtpInvalidStateException : FtpException
	{
		private const string DefaultMessage = "Cannot perform the operation " +
					"because the component is either busy, the connection is " +
					"already active, or the connection was not yet made.";

		public FtpInvalidStateException() : base( DefaultMessage )
		{
			return;
		}

		public FtpInvalidStateException( string message ) : base( message )
		{
			return;
		}
	}


	public class FtpIOException : FtpException
	{
		private const string DefaultMessage = "An I/O exception occurred " +
					  "while transferring commands or data.";

		public FtpIOException( string message ) : base( message )
		{
			return;
		}

		public FtpIOException( Exception inner ) : base( DefaultMessage, inner )
		{
			return;
		}

		public FtpIOException( string message, Exception inner ) : base( message, inner )
		{
			return;
		}
	}


	public class FtpAbortException : FtpException
	{
		private const string DefaultMessage = "The current operation was aborted.";

		public FtpAbortException() : base( DefaultMessage )
		{
			return;
		}

		/// <summary>
		/// An inner FtpAbortException is unwrapped to its own inner exception, so re-wrapping an
		/// abort never nests one abort inside another and the root cause stays one level down.
		/// </summary>
		public FtpAbortException( Exception inner ) : base( DefaultMessage, ( inner is FtpAbortException ) ? inner.InnerException : inner )
		{
			return;
		}
	}


	public class FtpInternalException : FtpException
	{
		private const string DefaultMessage = "An unexpected internal failure " + "occurred in the FTP library.";

		public FtpInternalException() : base( DefaultMessage )
		{
			return;
		}

		public FtpInternalException( string message ) : base( message )
		{
			return;
		}

		public FtpInternalException( Exception inner ) : base( DefaultMessage, inner )
		{
			return;
		}

		public FtpInternalException( string message, Exception inner ) : base( message, inner )
		{
			return;
		}
	}


	public class FtpSslException : FtpException
	{
		/// <summary>
		/// Internal constructors mean only this library can raise encryption failures; callers can
		/// only catch them.
		/// </summary>
		internal FtpSslException( string message, Exception inner ) : base( message, inner )
		{
			return;
		}

		internal FtpSslException( string message ) : base( message )
		{
			return;
		}
	}

	/// <summary>
	/// HTTP reply errors derive from FtpException so one catch of FtpException also covers them.
	/// </summary>
	public class HttpReplyException : FtpException
	{
		public HttpReplyException(HttpReply reply, string message)
			: base(message)
		{
			if (reply == null)
				throw new ArgumentNullException("reply");

			m_reply = reply;

			return;
		}

		/// <summary>
		/// As with the FTP reply, ReasonPhrase is read before the null check, so a null reply fails
		/// with NullReferenceException.
		/// </summary>
		public HttpReplyException(HttpReply reply)
			: this(reply, reply.ReasonPhrase
						+ " (reply code "
						+ reply.ReplyCode.ToString(CultureInfo.InvariantCulture)
						+ ")")
		{
			return;
		}

		public HttpReply Reply
		{
			get
			{
				return m_reply;
			}
		}

		public override string ToString()
		{
			return base.ToString() + "\r\nThe HTTP reply was:\r\n" + Reply.ToString();
		}

		private HttpReply m_reply;
	}
}
