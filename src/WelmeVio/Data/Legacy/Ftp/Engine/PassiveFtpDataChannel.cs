using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Threading;
using SysSsl = System.Net.Security; 
using System.Security.Cryptography.X509Certificates;

using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Utils.Security.Ssl;
using WelmeVio.Data.Legacy.Utils.Streams;
using WelmeVio.Data.Ftp.Engine;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Provides a client based data channel.
	/// </summary>
	internal class PassiveFtpDataChannel : FtpDataChannel
	{
		#region Constructor
		//---------------------------------------------------------------------
		/// <summary>
		/// Initializes an instance of a passive data channel.
		/// </summary>
		//---------------------------------------------------------------------
		public PassiveFtpDataChannel(FtpCommandChannel commandChannel, IPEndPoint localAddress, IPEndPoint remoteAddress) 
			: base(commandChannel, localAddress)
		{
			if(remoteAddress == null)
				throw new ArgumentNullException("remoteAddress");

			m_remoteAddress = remoteAddress;
		}
		#endregion
		#region Overrides
		//---------------------------------------------------------------------
		/// <summary>
		/// Begins an asynchonous connection.
		/// </summary>
		//---------------------------------------------------------------------
		public override IAsyncResult BeginConnect(AsyncCallback callback, object state)
		{
			SecureSocket socket = null;
			FtpAsyncResult result = null;

			try
			{
				socket = new SecureSocket(System.Net.Sockets.AddressFamily.Unspecified, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);

				// we need to create our result object and bind the socket
				// to the local address if we were told about it.

				result = new FtpAsyncResult(socket, callback, state);
				bool permission = false;

				if(LocalAddress != null)
				{
#if SILVERLIGHT

#else
					if(System.Threading.Thread.CurrentThread.IsThreadPoolThread)
					{
						SocketPermission sockPerm = new SocketPermission(
							NetworkAccess.Accept, 
							TransportType.Tcp, 
							LocalAddress.Address.ToString(), 
							(LocalAddress.Port == 0) ? -1 : LocalAddress.Port);

						sockPerm.Assert();

						permission = true;
					}
#endif

					try
					{
						socket.Bind(LocalAddress);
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

				// need to give the engine the chance to mess with the remote
				// IP address by using the passive IP workaround.

				permission = false;
				System.Net.IPEndPoint remoteAddress = GetRemoteAddress();

#if SILVERLIGHT

#else
				if(System.Threading.Thread.CurrentThread.IsThreadPoolThread)
				{
					SocketPermission sockPerm = new SocketPermission(
						NetworkAccess.Connect, 
						TransportType.Tcp, 
						remoteAddress.Address.ToString(), 
						remoteAddress.Port);

					sockPerm.Assert();

					permission = true;
				}
#endif
				try
				{			
					socket.BeginConnect(remoteAddress, new AsyncCallback(ConnectCompleted), result);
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

				return result;
			}
			catch(Exception ex)
			{
				if(socket != null)
					socket.Close();

				if(result != null)
					result.Dispose();

				throw new FtpIOException("An error occurred while connecting to the FTP server's data connection.", ex);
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

			using(result)
			{
				// get the socket, which is actually stored in the user state.
			
				SecureSocket socket = result.UserState as SecureSocket;
				if(socket == null)
					throw new FtpInternalException("The user state should have been a Socket.");


				// wait for the command to complete.

				if(!result.AsyncWaitHandle.WaitOne())
				{
					throw new FtpTimeoutException("The connection to the FTP server's data channel timed-out.");
				}

				// on error throw the exception, this should be already a
				// proper exception, but we want to make sure somehow...

				if(result.Error != null)
					throw result.Error;

				// return as a result the socket stream.

				return result.ReturnValue as System.IO.Stream;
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

			SecureSocket socket = result.UserState as SecureSocket;
			if(socket == null)
				throw new ArgumentException("An invalid IAsyncResult object was provided.");
			
			result.Complete(new FtpIOException("The data connection was cancelled."), null);
		}
		#endregion

		#region Members
		//---------------------------------------------------------------------
		/// <summary>
		/// Get the remote address and checks if it's to be altered by the
		/// engine or other settings.
		/// </summary>
		//---------------------------------------------------------------------
		private IPEndPoint GetRemoteAddress()
		{
			if(CommandChannel.Proxy == null)
				return m_remoteAddress;
			
			return CommandChannel.Proxy.Address;
		}


		//---------------------------------------------------------------------
		/// <summary>
		/// Called when the remote connector is completed
		/// </summary>
		//---------------------------------------------------------------------
		private void ConnectCompleted(IAsyncResult asyncResult)
		{
			// get the callback user's state.
			
			FtpAsyncResult result = asyncResult.AsyncState as FtpAsyncResult;
			if(result == null)
				throw new FtpInternalException("Invalid state object type.");

			try
			{
				// get the socket, which is actually stored in the user state.
			
				SecureSocket socket = result.UserState as SecureSocket;
				if(socket == null)
					throw new FtpInternalException("The user state should have been a Socket.");

				try
				{
					// complete the connect and get the remote connector.
			
					socket.EndConnect(asyncResult);
					System.Net.EndPoint remote = socket.RemoteEndPoint;

					if(remote == null)
						remote = this.GetRemoteAddress();

					// tell on the trace about the connection.

					CommandChannel.Engine.Tracing.WriteLine("Data connection established with {0} on {1} @ {2}", remote.ToString(), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());


					ProxyClient proxy = CommandChannel.Proxy;
					if(proxy == null)
					{
						// make any adjustments to the data security required
						// (for example changing the security mode).

						CommandChannel.ChangeDataChannelSecurity(socket);

						// we are done, so complete the operation with a NetworkStream.

						result.Complete(null, CommandChannel.DataFormat.GetStream(socket));
					}
					else
					{
						proxy.BeginHandshake(CommandChannel, socket, m_remoteAddress.Address.ToString(), m_remoteAddress.Port, new AsyncCallback(HandshakeCompleted), result);
					}
				}
				catch(System.Net.Sockets.SocketException ex)
				{
					// close the socket upon error.

					socket.Close();
					throw new FtpIOException("An I/O error occurred while accepting the FTP server's data connection.", ex);
				}
				catch(Exception ex)
				{
					// close the socket upon error.

					if(socket != null)
						socket.Close();

					throw new FtpInternalException("An unexpected error occurred while accepting the FTP server's data connection.", ex);
				}
			}
			catch(Exception ex)
			{
				// complete the async operation with the error.

				result.Complete(ex, null);
			}
		}


		//---------------------------------------------------------------------
		/// <summary>
		/// Called when the remote connector is completed
		/// </summary>
		//---------------------------------------------------------------------
		private void HandshakeCompleted(IAsyncResult asyncResult)
		{
			// get the callback user's state.
			
			FtpAsyncResult result = asyncResult.AsyncState as FtpAsyncResult;
			if(result == null)
				throw new FtpInternalException("Invalid state object type.");

			try
			{
				// get the socket, which is actually stored in the user state.
			
				SecureSocket socket = result.UserState as SecureSocket;
				if(socket == null)
					throw new FtpInternalException("The user state should have been a Socket.");

				try
				{
					// complete the connect and get the remote connector.
			
					byte[] data = CommandChannel.Proxy.EndHandshake(asyncResult);

					// make any adjustments to the data security required
					// (for example changing the security mode).

					CommandChannel.ChangeDataChannelSecurity(socket);

					// we are done, so complete the operation with a NetworkStream.

					result.Complete(null, CommandChannel.DataFormat.GetStream(socket, data));
				}
				catch(FtpException)
				{
					// close the socket upon error.

					if(socket != null)
						socket.Close();

					throw;
				}
				catch(Exception ex)
				{
					// close the socket upon error.

					if(socket != null)
						socket.Close();

					throw new FtpInternalException("An unexpected error occurred while performing the handshake with the proxy.", ex);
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
		private IPEndPoint m_remoteAddress;
		#endregion
	}
}
