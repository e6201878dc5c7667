using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Threading;

using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Utils.Security.Ssl;

using System.Security.Cryptography.X509Certificates;
using WelmeVio.Data.Ftp.Engine;
using SysSsl = System.Net.Security;


namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Provides an FTP client Port data channel.
	/// </summary>
	internal class PortFtpDataChannel : FtpDataChannel
	{
		#region Constructor
		//---------------------------------------------------------------------
		/// <summary>
		/// Initializes an instance of a client PORT data channel.
		/// </summary>
		//---------------------------------------------------------------------
		public PortFtpDataChannel(FtpCommandChannel commandChannel, IPEndPoint localAddress) : base(commandChannel, localAddress)
		{
			m_listener = CreateListener(localAddress);
		}
		#endregion
		#region Overrides
		//---------------------------------------------------------------------
		/// <summary>
		/// Gets the local address associated with the data channel.
		/// </summary>
		//---------------------------------------------------------------------
		public override IPEndPoint LocalAddress
		{
			get { return m_listener.LocalEndPoint as IPEndPoint; }
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Begins an asynchonous connection.
		/// </summary>
		//---------------------------------------------------------------------
		public override IAsyncResult BeginConnect(AsyncCallback callback, object state)
		{
			if(m_listener == null)
				throw new FtpInternalException("There is no active listener.");
			
			FtpAsyncResult result = new FtpAsyncResult(m_listener, callback, state);
			bool permission = false;

#if SILVERLIGHT

#else
			if(System.Threading.Thread.CurrentThread.IsThreadPoolThread)
			{
				SocketPermission sockPerm = new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, LocalAddress.Address.ToString(), LocalAddress.Port);
				sockPerm.Assert();

				permission = true;
			}
#endif

			try
			{
				m_listener.BeginAccept(new AsyncCallback(Accepted), result);
				return result;
			}
			catch(Exception ex)
			{
				result.Dispose();
				m_listener.Close();

				throw new FtpIOException("An error occurred while accepting the FTP server's data connection.", ex);
			}
			finally
			{

#if SILVERLIGHT

#else
				if(permission)
				{
					System.Security.CodeAccessPermission.RevertAssert();
				}
#endif
			}		
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Waits for a pending asynchnous connection to complete.
		/// </summary>
		//---------------------------------------------------------------------
		public override System.IO.Stream EndConnect(IAsyncResult asyncResult)
		{
			FtpAsyncResult result = asyncResult as FtpAsyncResult;
			if(result == null)
				throw new ArgumentException("An invalid IAsyncResult object was provided.");

			try
			{
				if(result.UserState != m_listener)
					throw new ArgumentException("An invalid IAsyncResult object was provided.");
			
				// wait for the command to complete.

				if(!result.AsyncWaitHandle.WaitOne())
				{
					throw new FtpTimeoutException("Connection to the FTP server's data channel timed-out.");
				}

				// on error throw the exception, this should be already a
				// proper exception, but we want to make sure somehow...

				if(result.Error != null)
					throw result.Error;

				// return as a result the socket stream.

				return result.ReturnValue as System.IO.Stream;
			}
			finally
			{
				result.Dispose();
				m_listener.Close();
			}
		}


		//---------------------------------------------------------------------
		/// <summary>
		/// Cancels the pending connection.
		/// </summary>
		//---------------------------------------------------------------------
		public override void CancelConnection(IAsyncResult asyncResult)
		{
			if(asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			FtpAsyncResult result = asyncResult as FtpAsyncResult;
			if(result == null)
				throw new ArgumentException("An invalid IAsyncResult object was provided.");

			if(result.UserState != m_listener)
				throw new ArgumentException("An invalid IAsyncResult object was provided.");
			
			result.Complete(new FtpIOException("The data connection was cancelled."), null);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Closes the listener when no connection will be accepted.
		/// </summary>
		//---------------------------------------------------------------------
		public void Close()
		{
			m_listener.Close();
		}
		#endregion

		#region Members
		//---------------------------------------------------------------------
		/// <summary>
		/// Creates a bound and listening socket used to accept the
		/// remote's connection.
		/// </summary>
		//---------------------------------------------------------------------
		private Socket CreateListener(IPEndPoint localAddress)
		{
			Socket listener = new Socket(System.Net.Sockets.AddressFamily.Unspecified, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
			try
			{
				// we need to get the socket to accept connections.

				bool permission = false;
#if SILVERLIGHT

#else
				if(System.Threading.Thread.CurrentThread.IsThreadPoolThread)
				{
					SocketPermission sockPerm = new SocketPermission(
						NetworkAccess.Accept, 
						TransportType.Tcp, 
						localAddress.Address.ToString(), 
						(localAddress.Port == 0) ? -1 : localAddress.Port);

					sockPerm.Assert();

					permission = true;
				}
#endif

				try
				{
					listener.Bind(localAddress);
					listener.Listen(1);
				}
				finally
				{
#if SILVERLIGHT

#else
					if(permission)
					{
						System.Security.CodeAccessPermission.RevertAssert();
					}
#endif
				}

				return listener;
			}
			catch
			{
				listener.Close();
				throw;
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Called when the remote connector is completed
		/// </summary>
		//---------------------------------------------------------------------
		private void Accepted(IAsyncResult asyncResult)
		{
			// get the callback user's state.
			
			FtpAsyncResult result = asyncResult.AsyncState as FtpAsyncResult;
			if(result == null)
				throw new FtpInternalException("Invalid state object type.");

			try
			{
				if(result.UserState != m_listener)
					throw new ArgumentException("An invalid IAsyncResult object was provided.");
			
				try
				{
					// complete the accept and get the remote connector.

					Socket socket = m_listener.EndAccept(asyncResult);
					EndPoint remote = socket.RemoteEndPoint;
			
					// tell on the trace about the connection.

					CommandChannel.Engine.Tracing.WriteLine("Data connection established with {0} on {1} @ {2}", remote == null ? string.Empty : remote.ToString(), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());

					// make any adjustments to the data security required
					// (for example starting a secure connection).

					result.Complete(null, CommandChannel.ChangeDataChannelSecurity(socket));
				}
				catch(System.Net.Sockets.SocketException ex)
				{
					throw new FtpIOException("An I/O error occurred while accepting the FTP server's data connection.", ex);
				}
				catch(System.ObjectDisposedException ex)
				{
					throw new FtpIOException("An I/O error occurred while accepting the FTP server's data connection.", ex);
				}
				catch(Exception ex)
				{
					throw new FtpInternalException("An unexpected error occurred while accepting the FTP server's data connection.", ex);
				}
			}
			catch(Exception ex)
			{
				// complete the async operation with the error.

				result.Complete(ex, null);
			}
		}
		#endregion
		#region Variables
		private Socket					m_listener;
		#endregion
	}
}
