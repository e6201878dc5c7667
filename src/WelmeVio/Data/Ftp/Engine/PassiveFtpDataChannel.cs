using System.Net.Sockets;
using System.Security.Permissions;
using System.Security;
using System.Threading;
using System;
using System.IO;
using System.Net;
using WelmeVio.Data.Utils.Security.Ssl;

namespace WelmeVio.Data.Ftp.Engine
{
    /// <summary>
    /// Passive FTP data channel.
    /// </summary>
    internal class PassiveFtpDataChannel : FtpDataChannel
    {
        /// <summary>
        /// The server's data endpoint. With a proxy, the socket connects to the proxy instead, and
        /// this address is only passed in the handshake.
        /// </summary>
        private IPEndPoint m_remoteAddress;

        /// <summary>
        /// Initializes the FtpDataChannel object.
        /// </summary>
        /// <param name="commandChannel">The FtpCommandChannel object this channel was created from.</param>
        /// <param name="localAddress">The local IP address of the command channel.</param>
        /// <param name="remoteAddress">The remote IP address of the server to connect to.</param>
        public PassiveFtpDataChannel(FtpCommandChannel commandChannel, IPEndPoint localAddress, IPEndPoint remoteAddress):
            base(commandChannel, localAddress)
        {
            if (remoteAddress == null)
                throw new ArgumentNullException("remoteAddress");
            m_remoteAddress = remoteAddress;
        }

        /// <summary>
        /// Connects to the FTP server's data connection.
        /// </summary>
        /// <param name="callback">The callback to invoke when the connection is established.</param>
        /// <param name="state">The user-defined state object.</param>
        /// <returns>IAsyncResult object.</returns>
        /// <exception cref="FtpIOException">If an error occurred while connecting to the FTP server.</exception>
        public override IAsyncResult BeginConnect(AsyncCallback callback, object state)
        {
            // Declared outside the try so the catch can close a partly set-up socket.
            SecureSocket socket = null;
            FtpAsyncResult result = null;
            try
            {
                // Create a socket
                socket = new SecureSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // The socket travels as UserState, so EndConnect, CancelConnection and the
                // callbacks can recover it.
                result = new FtpAsyncResult(socket, callback, state);

                // Bind to the local address we are using
                bool assertedPermission = false;
                // Without a local address, binding is skipped and the system chooses the local
                // endpoint on connect.
                if (LocalAddress != null)
                {
                    // The permission is asserted only on thread-pool threads; elsewhere the
                    // caller's own permissions apply.
                    if (Thread.CurrentThread.IsThreadPoolThread)
                    {
                        // Ugly, but allow opening of the local port in non-anonymous threads
                        SocketPermission perm = new SocketPermission(NetworkAccess.Accept,
                            TransportType.Tcp, LocalAddress.Address.ToString(), 
                                LocalAddress.Port == 0 ? -1 : LocalAddress.Port);
                        // Port zero asks for any port, which SocketPermission expresses as -1.
                        perm.Assert();
                        assertedPermission = true;
                    }
                    try
                    {
                        socket.Bind(LocalAddress);
                    }
                    finally
                    {
                        // Reverted in finally, so the assertion never outlives the bind, even if
                        // Bind throws.
                        if (assertedPermission)
                            CodeAccessPermission.RevertAssert();
                    }
                }

                // Connect to the other end
                IPEndPoint endPoint = GetRemoteAddress();
                // Reset so that a revert below happens only for an assertion made in this block.
                assertedPermission = false;
                if (Thread.CurrentThread.IsThreadPoolThread)
                {
                    // Ugly, but allow opening of the ports in non-anonymous threads
                    SocketPermission perm = new SocketPermission(NetworkAccess.Connect, TransportType.Tcp,
                        endPoint.Address.ToString(), endPoint.Port);
                    perm.Assert();
                    assertedPermission = true;
                }
                try
                {
                    // The assertion is reverted as soon as BeginConnect returns. The callback
                    // later runs without it.
                    socket.BeginConnect(endPoint, new AsyncCallback(ConnectCompleted), result);
                }
                finally
                {
                    if (assertedPermission)
                        CodeAccessPermission.RevertAssert();
                }
                return result;
            }
            catch (Exception ex)
            {
                if (socket != null)
                    socket.Close();
                if (result != null)
                    result.Dispose();
                // The socket and result are released first. Every startup failure then reaches the
                // caller as an FtpIOException.
                throw new FtpIOException("An error occurred while connecting to the FTP server's data connection.", ex);
            }
        }

        /// <summary>
        /// Ends an asynchronous connect call and retrieves an FTP stream.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult object returned by a call to BeginConnect.</param>
        /// <returns>The stream of the data connection.</returns>
        /// <exception cref="FtpIOException">If an I/O error occurred while accepting the data connection.</exception>
        public override Stream EndConnect(IAsyncResult asyncResult)
        {
            // Check the parameters
            FtpAsyncResult ftpAsyncResult = asyncResult as FtpAsyncResult;
            if (ftpAsyncResult == null)
                throw new ArgumentException("An invalid IAsyncResult object was provided.");
            // The result is disposed on every path out of this method.
            using (ftpAsyncResult)
            {
                // Wait to complete the connection
                SecureSocket socket = ftpAsyncResult.UserState as SecureSocket;
                if (socket == null)
                    throw new FtpInternalException("The user state should have been a Socket.");
                try
                {
                    // WaitOne() without arguments blocks until a callback or CancelConnection
                    // completes the result.
                    if (!ftpAsyncResult.AsyncWaitHandle.WaitOne())
                        throw new FtpTimeoutException("The connection to the FTP server's data channel timed-out.");
                    if (ftpAsyncResult.Error != null)
                        throw ftpAsyncResult.Error;
                }
                catch
                {
                    // Got a problem, shut down the socket
                    socket.Close();
                    throw;
                }
                // Null if the result was completed with something other than a Stream.
                return ftpAsyncResult.ReturnValue as Stream;
            }
        }

        /// <summary>
        /// Cancels an asynchronous accept on the data channel.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult object returned by a call to BeginAccept.</param>
        public override void CancelConnection(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");
            FtpAsyncResult ftpAsyncResult = asyncResult as FtpAsyncResult;
            if (ftpAsyncResult == null)
                throw new ArgumentException("An invalid IAsyncResult object was provided.");
            SecureSocket socket = ftpAsyncResult.UserState as SecureSocket;
            if (socket == null)
                throw new ArgumentException("An invalid IAsyncResult object was provided.");
            // Completes with an error, so a waiting EndConnect throws and closes the socket in its
            // catch.
            ftpAsyncResult.Complete(new FtpIOException("The data connection was cancelled."), null);
        }
        
        /// <summary>
        /// Gets the remote address to connect to.
        /// </summary>
        private IPEndPoint GetRemoteAddress()
        {
            // With a proxy, the TCP connection goes to the proxy itself.
            if (CommandChannel.Proxy == null)
                return m_remoteAddress;
            else
                return CommandChannel.Proxy.Address;
        }

        /// <summary>
        /// Connects callback method.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation.</param>
        private void ConnectCompleted(IAsyncResult asyncResult)
        {
            FtpAsyncResult result = asyncResult.AsyncState as FtpAsyncResult;
            // Thrown on the I/O callback thread, because there is no result to report the error
            // to.
            if (result == null)
                throw new FtpInternalException("Invalid state object type.");
            try
            {
                SecureSocket socket = result.UserState as SecureSocket;
                if (socket == null)
                    throw new FtpInternalException("The user state should have been a Socket.");
                try
                {
                    socket.EndConnect(asyncResult);
                    EndPoint endPoint = socket.RemoteEndPoint;
                    // Falls back to the dialled address when the socket reports no remote
                    // endpoint.
                    if (endPoint == null)
                        endPoint = GetRemoteAddress();
                    string connectionInfo = String.Format("Data connection established with {0} on {1} @ {2}", endPoint.ToString(),
                        DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
                    CommandChannel.Engine.Tracing.WriteLine(connectionInfo);

                    // Check if we are going through a proxy server
                    ProxyClient proxyClient = CommandChannel.Proxy;
                    // Without a proxy, security and the stream are set up now. With a proxy, this
                    // happens only after the handshake, in HandshakeCompleted.
                    if (proxyClient == null)
                    {
                        // Change security level
                        CommandChannel.ChangeDataChannelSecurity(socket);

                        // Done, release the connected socket
                        result.Complete(null, CommandChannel.DataFormat.GetStream(socket));
                    }
                    else
                    {
                        // Need to do a handshake with the proxy
                        proxyClient.BeginHandshake(CommandChannel, socket, m_remoteAddress.Address.ToString(),
                            m_remoteAddress.Port, new AsyncCallback(HandshakeCompleted), result);
                    }
                }
                catch (SocketException ex)
                {
                    // The socket is closed before rethrowing. The outer catch then completes the
                    // result with the wrapped exception.
                    socket.Close();
                    throw new FtpIOException("An I/O error occurred while accepting the FTP server's data connection.", ex);
                }
                catch (Exception ex)
                {
                    socket.Close();
                    throw new FtpInternalException("An unexpected error occurred while accepting the FTP server's data connection.", ex);
                }
            }
            catch (Exception ex)
            {
                // Every failure ends up in the result, so a waiting EndConnect is released on
                // error paths too.
                result.Complete(ex, null);
            }
        }

        /// <summary>
        /// Called when a proxy handshake for a passive data transfer has completed.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation.</param>
        private void HandshakeCompleted(IAsyncResult asyncResult)
        {
            FtpAsyncResult result = asyncResult.AsyncState as FtpAsyncResult;
            if (result == null)
                throw new FtpInternalException("Invalid state object type.");
            try
            {
                SecureSocket socket = result.UserState as SecureSocket;
                if (socket == null)
                    throw new FtpInternalException("The user state should have been a Socket.");
                try
                {
                    // Now we are done
                    byte[] startingBuffer = CommandChannel.Proxy.EndHandshake(asyncResult);

                    // Change security level
                    CommandChannel.ChangeDataChannelSecurity(socket);
                    // Bytes the proxy returned beyond its handshake are prepended to the data
                    // stream.
                    result.Complete(null, CommandChannel.DataFormat.GetStream(socket, startingBuffer));
                }
                catch (FtpException)
                {
                    if (socket != null)
                        socket.Close();
                    // FTP exceptions from the handshake are rethrown unchanged; all others are
                    // wrapped below.
                    throw;
                }
                catch (Exception ex)
                {
                    if (socket != null)
                        socket.Close();
                    throw new FtpInternalException("An unexpected error occurred while performing the handshake with the proxy.", ex);
                }
            }
            catch (Exception ex)
            {
                result.Complete(ex, null);
            }
        }
    }
}
