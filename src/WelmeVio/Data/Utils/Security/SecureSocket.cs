using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

using WelmeVio.Data.Utils.Security.Certificates;

namespace WelmeVio.Data.Utils.Security.Ssl
{
	public enum SecureProtocol
	{
		None = 0,
		Ssl3 = 1,
		Tls1 = 2,
		Ssl = Ssl3,
		Tls = Tls1
	}

	public enum ConnectionEnd
	{
		Client = 0,
		Server = 1
	}

	public enum CredentialVerification
	{
		Manual = 0,
		Auto = 1,
		AutoWithoutCName = 2,
		None = 3
	}

	[Flags]
	public enum SecurityFlags
	{
		Default = 0,
		MutualAuthentication = 1,
		DontSendEmptyRecord = 2
	}

	[Flags]
	public enum SslAlgorithms
	{
		NONE = 0,
		SECURE_CIPHERS = 1,
		ALL = 0xFF
	}

	/// <summary>
	/// Tells whether the certificate a server presented is accepted.
	/// </summary>
	public class VerifyEventArgs : EventArgs
	{
		private bool m_valid = true;

		public bool Valid
		{
			get { return m_valid; }
			set { m_valid = value; }
		}
	}

	/// <summary>
	/// Carries the certificate a client answers a server's certificate request with.
	/// </summary>
	public class RequestEventArgs : EventArgs
	{
		public Certificate Certificate { get; set; }
	}

	public delegate void CertVerifyEventHandler(SecureSocket socket, Certificate remote, CertificateChain chain, VerifyEventArgs e);

	public delegate void CertRequestEventHandler(SecureSocket socket, DistinguishedNameList acceptable, RequestEventArgs e);

	/// <summary>
	/// What a secure connection uses: the protocol, the client certificate, the server name
	/// and the handlers that verify the server's certificate and answer a certificate request.
	/// </summary>
	public class SecurityOptions
	{
		public SecurityOptions(SecureProtocol protocol)
			: this(protocol, null, ConnectionEnd.Client, CredentialVerification.Manual, null, string.Empty, SecurityFlags.Default, SslAlgorithms.SECURE_CIPHERS, null)
		{
		}

		public SecurityOptions(SecureProtocol protocol, Certificate cert, ConnectionEnd entity, CredentialVerification verifyType, CertVerifyEventHandler verifier, string commonName, SecurityFlags flags, SslAlgorithms allowed, CertRequestEventHandler requestHandler)
		{
			Protocol = protocol;
			Certificate = cert;
			Entity = entity;
			VerificationType = verifyType;
			Verifier = verifier;
			CommonName = commonName;
			Flags = flags;
			AllowedAlgorithms = allowed;
			RequestHandler = requestHandler;
		}

		public SecureProtocol Protocol { get; set; }

		public Certificate Certificate { get; set; }

		public ConnectionEnd Entity { get; set; }

		public CredentialVerification VerificationType { get; set; }

		public CertVerifyEventHandler Verifier { get; set; }

		public string CommonName { get; set; }

		public SecurityFlags Flags { get; set; }

		public SslAlgorithms AllowedAlgorithms { get; set; }

		public CertRequestEventHandler RequestHandler { get; set; }

		internal SecurityOptions Clone()
		{
			return (SecurityOptions)MemberwiseClone();
		}
	}

	/// <summary>
	/// A TCP socket that may run TLS: plain until its security protocol is set to SSL/TLS, then
	/// every send and receive goes through an SslStream over it (as FTP's AUTH TLS needs).
	/// </summary>
	public class SecureSocket
	{
		private AddressFamily m_family;
		private SocketType m_socketType;
		private ProtocolType m_protocolType;
		private Socket m_socket;
		private SecurityOptions m_options;
		private SslStream m_ssl;
		private int m_sendTimeout;
		private int m_receiveTimeout;

		public SecureSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
			: this(addressFamily, socketType, protocolType, new SecurityOptions(SecureProtocol.None))
		{
		}

		/// <summary>
		/// With AddressFamily.Unspecified the socket is made when it is bound or connected, for
		/// the family of that address.
		/// </summary>
		public SecureSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, SecurityOptions options)
		{
			m_family = addressFamily;
			m_socketType = socketType;
			m_protocolType = protocolType;
			m_options = (options ?? new SecurityOptions(SecureProtocol.None)).Clone();

			if (addressFamily != AddressFamily.Unspecified)
				m_socket = new Socket(addressFamily, socketType, protocolType);
		}

		/// <summary>
		/// A connected socket; with a security protocol the TLS handshake is made at once.
		/// </summary>
		public SecureSocket(Socket socket, SecurityOptions options)
		{
			if (socket == null)
				throw new ArgumentNullException("socket");

			m_socket = socket;
			m_family = socket.AddressFamily;
			m_options = (options ?? new SecurityOptions(SecureProtocol.None)).Clone();

			if (m_options.Protocol != SecureProtocol.None)
				StartTls();
		}

		public SecureProtocol SecureProtocol
		{
			get { return m_options.Protocol; }
		}

		/// <summary>
		/// The protocol the connection runs now: None until the TLS handshake is made.
		/// </summary>
		public SecureProtocol ActiveEncryption
		{
			get { return m_ssl == null ? SecureProtocol.None : m_options.Protocol; }
		}

		public EndPoint RemoteEndPoint
		{
			get { return Inner.RemoteEndPoint; }
		}

		public EndPoint LocalEndPoint
		{
			get { return Inner.LocalEndPoint; }
		}

		public int SendTimeout
		{
			get { return m_sendTimeout; }
			set
			{
				m_sendTimeout = value;
				Inner.SendTimeout = value;
				if (m_ssl != null)
					m_ssl.WriteTimeout = value;
			}
		}

		public int ReceiveTimeout
		{
			get { return m_receiveTimeout; }
			set
			{
				m_receiveTimeout = value;
				Inner.ReceiveTimeout = value;
				if (m_ssl != null)
					m_ssl.ReadTimeout = value;
			}
		}

		private Socket Inner
		{
			get
			{
				if (m_socket == null)
					throw new InvalidOperationException("The socket is neither bound nor connected.");

				return m_socket;
			}
		}

		private void EnsureSocket(EndPoint endPoint)
		{
			if (m_socket == null)
				m_socket = new Socket(endPoint.AddressFamily, m_socketType, m_protocolType);
		}

		public void Bind(EndPoint localEP)
		{
			EnsureSocket(localEP);
			m_socket.Bind(localEP);
		}

		public void Listen(int backlog)
		{
			Inner.Listen(backlog);
		}

		public IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
		{
			EnsureSocket(remoteEP);
			return m_socket.BeginConnect(remoteEP, callback, state);
		}

		/// <summary>
		/// Ends the connection; with a security protocol the TLS handshake follows.
		/// </summary>
		public void EndConnect(IAsyncResult asyncResult)
		{
			Inner.EndConnect(asyncResult);

			if (m_options.Protocol != SecureProtocol.None)
				StartTls();
		}

		/// <summary>
		/// Switches the connection to the protocol of the options (AUTH TLS on an open
		/// connection): the TLS handshake is made now.
		/// </summary>
		public void ChangeSecurityProtocol(SecurityOptions options)
		{
			if (options == null)
				throw new ArgumentNullException("options");

			m_options = options.Clone();

			if (m_options.Protocol != SecureProtocol.None && m_ssl == null && m_socket != null && m_socket.Connected)
				StartTls();
		}

		private void StartTls()
		{
			m_ssl = new SslStream(new NetworkStream(m_socket, false), false, VerifyServer, SelectClientCertificate);

			X509CertificateCollection clientCertificates = new X509CertificateCollection();
			if (m_options.Certificate != null)
				clientCertificates.Add(m_options.Certificate.X509);

			SslProtocols protocols = (m_options.Protocol == SecureProtocol.Ssl3) ? SslProtocols.Ssl3 | SslProtocols.Tls : SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
			m_ssl.AuthenticateAsClient(m_options.CommonName ?? string.Empty, clientCertificates, protocols, false);

			if (m_sendTimeout > 0)
				m_ssl.WriteTimeout = m_sendTimeout;

			if (m_receiveTimeout > 0)
				m_ssl.ReadTimeout = m_receiveTimeout;
		}

		private bool VerifyServer(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (certificate == null)
				return false;

			if (m_options.Verifier == null)
				return errors == SslPolicyErrors.None;

			VerifyEventArgs args = new VerifyEventArgs();
			X509Certificate2 x509 = new X509Certificate2(certificate);
			m_options.Verifier(this, new Certificate(x509), new CertificateChain(x509, chain, errors), args);
			return args.Valid;
		}

		private X509Certificate SelectClientCertificate(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
		{
			Certificate chosen = m_options.Certificate;

			if (m_options.RequestHandler != null)
			{
				DistinguishedNameList acceptable = new DistinguishedNameList();
				if (acceptableIssuers != null)
					acceptable.AddRange(acceptableIssuers);

				RequestEventArgs args = new RequestEventArgs();
				args.Certificate = chosen;
				m_options.RequestHandler(this, acceptable, args);
				chosen = args.Certificate;
			}

			return chosen == null ? null : chosen.X509;
		}

		public int Send(byte[] buffer)
		{
			return Send(buffer, 0, buffer.Length, SocketFlags.None);
		}

		public int Send(byte[] buffer, int offset, int size, SocketFlags flags)
		{
			if (m_ssl == null)
				return Inner.Send(buffer, offset, size, flags);

			m_ssl.Write(buffer, offset, size);
			m_ssl.Flush();
			return size;
		}

		public int Receive(byte[] buffer, int offset, int size, SocketFlags flags)
		{
			if (m_ssl == null)
				return Inner.Receive(buffer, offset, size, flags);

			return m_ssl.Read(buffer, offset, size);
		}

		public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state)
		{
			if (m_ssl == null)
				return Inner.BeginSend(buffer, offset, size, flags, callback, state);

			return new SizedAsyncResult(m_ssl.BeginWrite(buffer, offset, size, callback, state), size);
		}

		public int EndSend(IAsyncResult asyncResult)
		{
			SizedAsyncResult sized = asyncResult as SizedAsyncResult;
			if (sized == null)
				return Inner.EndSend(asyncResult);

			m_ssl.EndWrite(sized.Inner);
			return sized.Size;
		}

		public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state)
		{
			if (m_ssl == null)
				return Inner.BeginReceive(buffer, offset, size, flags, callback, state);

			return m_ssl.BeginRead(buffer, offset, size, callback, state);
		}

		public int EndReceive(IAsyncResult asyncResult)
		{
			if (m_ssl == null)
				return Inner.EndReceive(asyncResult);

			return m_ssl.EndRead(asyncResult);
		}

		public void Shutdown(SocketShutdown how)
		{
			if (m_ssl != null && how != SocketShutdown.Receive)
			{
				try
				{
					m_ssl.Close();
				}
				catch (IOException)
				{
				}

				m_ssl = null;
			}

			if (m_socket != null && m_socket.Connected)
				m_socket.Shutdown(how);
		}

		public void Close()
		{
			if (m_ssl != null)
			{
				try
				{
					m_ssl.Close();
				}
				catch (IOException)
				{
				}

				m_ssl = null;
			}

			if (m_socket != null)
				m_socket.Close();
		}

		/// <summary>
		/// A TLS write's result together with the number of bytes it sends, which a socket's
		/// EndSend returns.
		/// </summary>
		private class SizedAsyncResult : IAsyncResult
		{
			public SizedAsyncResult(IAsyncResult inner, int size)
			{
				Inner = inner;
				Size = size;
			}

			public IAsyncResult Inner { get; private set; }

			public int Size { get; private set; }

			public object AsyncState
			{
				get { return Inner.AsyncState; }
			}

			public System.Threading.WaitHandle AsyncWaitHandle
			{
				get { return Inner.AsyncWaitHandle; }
			}

			public bool CompletedSynchronously
			{
				get { return Inner.CompletedSynchronously; }
			}

			public bool IsCompleted
			{
				get { return Inner.IsCompleted; }
			}
		}
	}

	/// <summary>
	/// The stream of a SecureSocket (a data connection).
	/// </summary>
	public class SecureNetworkStream : Stream
	{
		private SecureSocket m_socket;
		private bool m_ownsSocket;
		private bool m_closed;

		public SecureNetworkStream(SecureSocket socket, bool ownsSocket)
		{
			if (socket == null)
				throw new ArgumentNullException("socket");

			m_socket = socket;
			m_ownsSocket = ownsSocket;
		}

		public override bool CanRead
		{
			get { return !m_closed; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return !m_closed; }
		}

		public override long Length
		{
			get { throw new NotSupportedException("A network stream has no length."); }
		}

		public override long Position
		{
			get { throw new NotSupportedException("A network stream cannot seek."); }
			set { throw new NotSupportedException("A network stream cannot seek."); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckOpen();
			return m_socket.Receive(buffer, offset, count, SocketFlags.None);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckOpen();
			int sent = 0;
			while (sent < count)
				sent += m_socket.Send(buffer, offset + sent, count - sent, SocketFlags.None);
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("A network stream cannot seek.");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("A network stream cannot seek.");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !m_closed)
			{
				m_closed = true;

				if (m_ownsSocket)
				{
					try
					{
						m_socket.Shutdown(SocketShutdown.Both);
					}
					catch (SocketException)
					{
					}

					m_socket.Close();
				}
			}

			base.Dispose(disposing);
		}

		private void CheckOpen()
		{
			if (m_closed)
				throw new ObjectDisposedException("SecureNetworkStream");
		}
	}
}

namespace WelmeVio.Data.Utils.Security.Ssl.Shared
{
	/// <summary>
	/// The TLS alert an SslException reports.
	/// </summary>
	public enum AlertDescription
	{
		CloseNotify = 0,
		UnexpectedMessage = 10,
		HandshakeFailure = 40,
		BadCertificate = 42,
		CertificateUnknown = 46
	}

	/// <summary>
	/// A secure connection failed.
	/// </summary>
	public class SslException : IOException
	{
		private AlertDescription m_alert;

		public SslException(AlertDescription alert, string message)
			: base(message)
		{
			m_alert = alert;
		}

		public AlertDescription Alert
		{
			get { return m_alert; }
		}
	}
}
