using System;

using System.Globalization;

using System.Net;
using System.Net.Sockets;

using WelmeVio.Data.Legacy.Ftp.Engine;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Utils.Security.Ssl;
using FtpAsyncResult = WelmeVio.Data.Ftp.Engine.FtpAsyncResult;

namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>
	/// Represents a base proxy client class.
	/// </summary>
	public abstract class ProxyClient
	{
        #region [Properties]
		 
		/// <summary>
		/// Gets the host name of the proxy server.
		/// </summary>
		public string HostName
		{
			get
			{
				// A client built from an IPEndPoint has no host name, so the endpoint's address
				// text stands in; Port follows the same rule.
				if (m_hostName == null)
				{
					return m_address.Address.ToString();
				}
				else
				{
					return (m_hostName);
				}
			}
		}
		
		/// <summary>
		/// Gets the TCP port of the proxy server.
		/// </summary>
		public int Port {
			get {
				if (m_hostName == null) {
					return (m_address.Port);
				}
				else {
					return (m_port);
				}
			}
		}
		
		/// <summary>
		/// Gets the IP endpoint of the proxy server.
		/// </summary>
		public IPEndPoint Address
        {
            get
            {
                return (m_address);
            }
        }
	
        #endregion

        #region [Constructors and Destructor]
  
		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyClient"/> class
		/// without any settings.
		/// </summary>
		protected ProxyClient()
        {
			// Nothing more to dot here.
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyClient"/> class
		/// using the specified host name and port for the proxy server.
		/// </summary>
		/// <param name="hostName">The host name of the proxy server.</param>
		/// <param name="port">The port for the proxy server.</param>
		protected ProxyClient(string hostName, int port)
        {
			if (hostName == null)
			{
				throw new ArgumentNullException("hostName");
			}

			if (hostName.Length == 0)
			{
				throw new ArgumentException("The hostName cannot be empty.", "hostName");
			}

			// A "host:port" suffix overrides the port argument: "proxy:8080" with port 80 gives
			// host "proxy" and port 8080.
			int colonPosition = hostName.LastIndexOf(':');

			if (colonPosition > -1)
			{
				try
				{
                    // NumberStyles.None rejects signs and spaces, so "proxy:-1" or "proxy: 80"
                    // fails here as an invalid port.
                    port = int.Parse(hostName.Substring(colonPosition + 1), NumberStyles.None,
						CultureInfo.InvariantCulture);
					hostName = hostName.Substring(0, colonPosition);
				}
				catch (Exception except)
				{
					ThrowException.ThrowArgumentException("Invalid port value embedded in the host name.",
						"hostName", except);
				}
			}

			// The allowed range is 0 to 65535 inclusive, checked after any embedded port has been
			// taken.
			if ((port < IPEndPoint.MinPort) || (port > IPEndPoint.MaxPort))
			{
				ThrowException.ThrowArgumentOutOfRangeException("port", port,
					"The port number must be between " + IPEndPoint.MinPort.ToString(
						CultureInfo.InvariantCulture) + " and " + IPEndPoint.MaxPort.ToString(
						CultureInfo.InvariantCulture) + " inclusively.");
			}

			m_hostName = hostName;
			m_port = port;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyClient"/> class
		/// using the specified IP endpoint for the proxy server.
		/// </summary>
		/// <param name="address">The IP endpoint of the proxy server.</param>
		protected ProxyClient(IPEndPoint address)
        {
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}

			m_address = address;
        }

        #endregion

		#region [Methods]
		 
		/// <summary>
		/// The base behaviour performs no exchange: the result completes immediately with no error
		/// and no data, so EndHandshake returns null.
		/// </summary>
		internal virtual IAsyncResult BeginHandshake(FtpCommandChannel commandChannel, SecureSocket socket,
			string hostName, int port, AsyncCallback callback, object state)
		{
			if (commandChannel == null)
			{
				throw new ArgumentNullException("commandChannel");
			}

			if (hostName == null)
			{
				throw new ArgumentNullException("hostName");
			}

			if (hostName.Length == 0)
			{
				throw new ArgumentException("The hostName cannot be empty.", "hostName");
			}

			FtpAsyncResult asyncResult = new FtpAsyncResult(commandChannel, callback, state);
			asyncResult.Complete(null, null, true);

			return (asyncResult);
		}

		/// <summary>
		/// The user state must be the FtpCommandChannel stored by BeginHandshake; a result from
		/// elsewhere is rejected.
		/// </summary>
		internal virtual byte[] EndHandshake(IAsyncResult asyncResult)
		{
			FtpAsyncResult ftpAsyncResult = asyncResult as FtpAsyncResult;
	
			if (ftpAsyncResult == null)
			{
				throw new ArgumentException("Invalid IAsyncResult object provided.");
			}

			FtpCommandChannel commandChannel = ftpAsyncResult.UserState as FtpCommandChannel;

			if (commandChannel == null)
			{
				throw new ArgumentException("Invalid IAsyncResult object provided.");
			}
			
			using (ftpAsyncResult)
			{
				if (!ftpAsyncResult.AsyncWaitHandle.WaitOne(commandChannel.Engine.DefaultTimeout, false))
				{
					throw new FtpTimeoutException("The handshake with the HTTP proxy timed out.");
				}
			
				// Don't check if the object was disposed here
				// because we need to wait until the End... method
				// is called. Otherwise, we might end up with a
				// deadlock. As an existing asynchronous operation
				// is terminated asynchronously, we can't chek for
				// a disposed object.
				//
				// If an unhandled exception occured, it will be rethrown
				// on the calling thread.
				if (ftpAsyncResult.Error != null)
				{
					throw ftpAsyncResult.Error;
				}

				return (ftpAsyncResult.ReturnValue as byte[]);
			}
		}

		internal void UpdateProxyAddress() {
			// Resolves only once, and only for a client built from a host name; until then Address
			// is null for such a client.
			if (m_address == null) {
				IPHostEntry hostEntry = null;
	
				try {
					hostEntry = Dns.GetHostEntry(m_hostName);
				}
				catch (SocketException except) {
					// A DNS failure surfaces as FtpIOException, and an empty address list as
					// ArgumentException.
					throw new FtpIOException("An error occurred while resolving the proxy hostname to a valid IP address.", except);
				}
				catch (Exception except) {
					throw new FtpInternalException("An unexpected error occurred while resolving the proxy hostname.", except);
				}

				if (hostEntry.AddressList.Length == 0) {
					throw new ArgumentException("Cannot find IP address for the provided proxy host name.");
				}

				// The first DNS address is used with the port given at construction, and the
				// endpoint stays cached for the life of the client.
				m_address = new IPEndPoint(hostEntry.AddressList[0], m_port);
			}
		}
	
		#endregion

		#region [Instance Variables]
		
		private string m_hostName;
		private int m_port;
		private IPEndPoint m_address;
		
		#endregion
	}
}
