using System;
using System.Net;
using System.Globalization;
using System.Net.Sockets;

using WelmeVio.Data.Ftp.Engine;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Security.Ssl;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Provides a base class for proxy classes.
	/// </summary>
	public abstract class ProxyClient
	{
		string m_hostName = null;
		int m_port;

		IPEndPoint m_address = null;

		/// <summary>
		/// Creates a new ProxyClient instance.
		/// </summary>
		protected ProxyClient()
		{
		}

		/// <summary>
		/// Creates a new ProxyClient instance.
		/// </summary>
		/// <param name="hostName">The hostname or embedded hostname and port of the proxy.</param>
		/// <param name="port">The port number of the proxy.</param>
		protected ProxyClient(string hostName, int port)
		{
			if(hostName == null)
			{
				throw new ArgumentNullException("hostName");
			}
			if(hostName.Length == 0)
			{
				throw new ArgumentException("The hostName cannot be empty.", "hostName");
			}

			// A "host:port" value overrides the port argument, split at the last colon. For
			// example, "proxy:8080" gives host "proxy" and port 8080. NumberStyles.None rejects
			// signs and spaces.
			int pos = hostName.LastIndexOf(':');

			if(pos > -1)
			{
				try
				{
					port = int.Parse(hostName.Substring(pos + 1), NumberStyles.None, CultureInfo.InvariantCulture);
					hostName = hostName.Substring(0, pos);
				}
				catch(Exception ex)
				{
					ThrowException.ThrowArgumentException("Invalid port value embedded in the host name.", "hostName", ex);
				}
			}

			// This range check also covers a port taken from the host name.
			if(port < 0 || port > 65535)
			{
				ThrowException.ThrowArgumentOutOfRangeException("port", port, 
					"The port number must be between " + 0.ToString(CultureInfo.InvariantCulture)
					+ " and " + 65535.ToString(CultureInfo.InvariantCulture) + " inclusively.");
			}

			m_hostName = hostName;
			m_port = port;
		}

		/// <summary>
		/// Creates a new ProxyClient instance.
		/// </summary>
		/// <param name="address">The hostname-port pair of the proxy.</param>
		[CLSCompliant(false)]
		protected ProxyClient(IPEndPoint address)
		{
			if(address == null)
			{
				throw new ArgumentNullException("address");
			}

			// Here m_hostName stays null, and HostName and Port then read from the endpoint.
			m_address = address;
		}

		/// <summary>
		/// Gets the hostname of the proxy.
		/// </summary>
		public string HostName
		{
			get
			{
				if(m_hostName == null)
				{
					return m_address.Address.ToString();
				}
				return m_hostName;
			}
		}

		/// <summary>
		/// Gets the port number of the proxy.
		/// </summary>
		public int Port
		{
			get
			{
				if(m_hostName == null)
				{
					return m_address.Port;
				}
				return m_port;
			}
		}

		/// <summary>
		/// Gets the host-port pair address of this proxy.
		/// </summary>
		[CLSCompliant(false)]
		public IPEndPoint Address
		{
			get
			{
				return m_address;
			}
		}

		/// <summary>
		/// Begins an asynchronous handshake operation.
		/// </summary>
		/// <param name="commandChannel">The command channel responsible for processing the handshake.</param>
		/// <param name="socket">The socket used to process the handshake.</param>
		/// <param name="hostName">The name of the target FTP server.</param>
		/// <param name="port">The port used to communicate with the target FTP server.</param>
		/// <param name="callback">AsyncCallback to be called when handshake is finished.</param>
		/// <param name="state">Custom information to be combined with the return value.</param>
		/// <remarks>
		/// This method works only in non-blocking mode.
		/// You should not call this method directly since it is used by the FTP engine to automatically negociate the passive
		/// transfer connection in the context of a data transfer.
		/// If you really need to perform a manual handshake, consider using the higher level methods available in this or
		/// derived classes.
		/// </remarks>
		[CLSCompliant(false)]
		internal virtual IAsyncResult BeginHandshake(FtpCommandChannel commandChannel, SecureSocket socket, string hostName, int port, AsyncCallback callback, object state)
		{
			if(commandChannel == null)
			{
				throw new ArgumentNullException("commandChannel");
			}
			if(hostName == null)
			{
				throw new ArgumentNullException("hostName");
			}
			if(hostName.Length == 0)
			{
				throw new ArgumentException("The hostName cannot be empty.", "hostName");
			}

			// No handshake with simple proxies.
			FtpAsyncResult ar = new FtpAsyncResult(commandChannel, callback, state);
			ar.Complete(null, null, true);
			return ar;
		}

		/// <summary>
		/// Ends an asynchronous handshake operation.
		/// </summary>
		/// <param name="asyncResult">The IAsyncResult object to wait and dispose.</param>
		/// <returns>
		/// A byte array containing the first bytes read after the proxy handshake (e.g. the end of a HTTP reply).
		/// It is null when nothing was received.
		/// </returns>
		/// <remarks>
		/// This method blocks until the handshake is done. 
		/// You should not call this method directly since it is used by the FTP engine to automatically negociate the passive
		/// transfer connection in the context of a data transfer.
		/// </remarks>
		[CLSCompliant(false)]
		internal virtual byte[] EndHandshake(IAsyncResult asyncResult)
		{
			if((asyncResult as FtpAsyncResult) == null)
			{
				throw new ArgumentException("Invalid IAsyncResult object provided.");
			}

			// This expects the command channel as user state, as set by the base BeginHandshake. A
			// subclass using other state must override both methods.
			FtpCommandChannel commandChannel = (asyncResult as FtpAsyncResult).UserState as FtpCommandChannel;
			if(commandChannel == null)
			{
				throw new ArgumentException("Invalid IAsyncResult object provided.");
			}

			FtpAsyncResult ar = asyncResult as FtpAsyncResult;
			using(ar)
			{
				if(!ar.AsyncWaitHandle.WaitOne(commandChannel.Engine.DefaultTimeout, false))
				{
					throw new FtpTimeoutException("The handshake with the HTTP proxy timed out.");
				}
				if(ar.Error != null)
				{
					throw ar.Error;
				}
				return (ar.ReturnValue as byte[]);
			}
		}

		/// <summary>
		/// Call this method whenever a new address must be resolved.
		/// </summary>
		/// <remarks>
		/// This method updates the property Address from the properties HostName and Port.
		/// </remarks>
		internal void UpdateProxyAddress()
		{
			// Resolution happens only once. An address from the endpoint constructor or an earlier
			// call is kept.
			if(m_address == null)
			{
				try
				{
					// Try convert the string to an IP address
					IPAddress ipAddress = IPAddress.Parse(m_hostName);
					m_address = new IPEndPoint(ipAddress, m_port);
				}
				catch
				{
					IPHostEntry he = null;

					// Try resolving the DNS name
					try
					{
						he = Dns.GetHostEntry(m_hostName);
					}
					catch(SocketException se)
					{
						throw new FtpIOException("An error occurred while resolving the server hostname to a valid IP address.", se);
					}
					catch(Exception ex)
					{
						throw new FtpInternalException("An unexpected error occurred while resolving the server hostname.", ex);
					}

					if(he.AddressList.Length == 0)
					{
						throw new ArgumentException("Cannot find IP address for the provided host name.");
					}

					// Try matching an IPv4 address
					foreach(IPAddress ia in he.AddressList)
					{
						if(ia.AddressFamily == AddressFamily.InterNetwork)
						{
							m_address = new IPEndPoint(ia, m_port);
							break;
						}
					}

					if(m_address == null)
					{
						throw new ArgumentException("Cannot find an IPv4 address for the specified host name.");
					}
				}
			}
		}
	}
}
