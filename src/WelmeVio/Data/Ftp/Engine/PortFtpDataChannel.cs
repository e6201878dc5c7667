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
    /// Port FTP data channel.
    /// </summary>
    internal class PortFtpDataChannel : FtpDataChannel
    {
        // Object declarations
        private Socket m_listener;

        /// <summary>
        /// Initializes the FtpDataChannel object with a socket.
        /// </summary>
        /// <param name="commandChannel">The FtpCommandChannel object this channel was created from.</param>
        /// <param name="localAddress">The local IP address of the command channel.</param>
        public PortFtpDataChannel(FtpCommandChannel commandChannel, IPEndPoint localAddress):
            base(commandChannel, localAddress)
        {
            // The listener is bound and listening from construction, so LocalAddress reports the
            // real port before any accept starts.
            m_listener = CreateListener(localAddress);
        }

        /// <summary>
        /// Gets the local address where the server needs to connect.
        /// </summary>
        public override IPEndPoint LocalAddress
        {
            // Reports the listener's bound endpoint. When port zero was requested, this is the
            // port the system chose.
            get { return m_listener.LocalEndPoint as IPEndPoint; }
        }

        /// <summary>
        /// Connects to the FTP server's data connection.
        /// </summary>
        /// <param name="callback">The callback to invoke when the connection is established.</param>
        /// <param name="state">The user-defined state object.</param>
        /// <returns>IAsyncResult object.</returns>
        /// <exception cref="FtpIOException">If an error occurred while accepting a connection.</exception>
        public override IAsyncResult BeginConnect(AsyncCallback callback, object state)
        {
            if (m_listener == null)
                throw new FtpInternalException("There is no active listener.");

            // Create an asynchronous result
            FtpAsyncResult result = new FtpAsyncResult(m_listener, callback, state);

            // Accept the connection from server on the data port
            bool assertedPermission = false;
            // The permission is asserted only on thread-pool threads, and only around BeginAccept.
            if (Thread.CurrentThread.IsThreadPoolThread)
            {
                // Ugly, but allow opening of the ports in non-anonymous threads
                SocketPermission perm = new SocketPermission(NetworkAccess.Accept, TransportType.Tcp,
                    LocalAddress.Address.ToString(), LocalAddress.Port);
                perm.Assert();
                assertedPermission = true;
            }
            try
            {
                // Only one connection is accepted per channel.
                m_listener.BeginAccept(new AsyncCallback(Accepted), result);
                return result;
            }
            catch (Exception ex)
            {
                result.Dispose();
                // On failure the listener is closed, so this channel cannot be used again.
                m_listener.Close();
                throw new FtpIOException("An error occurred while accepting the FTP server's data connection.", ex);
            }
            finally
            {
                if (assertedPermission)
                    CodeAccessPermission.RevertAssert();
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
            FtpAsyncResult result = asyncResult as FtpAsyncResult;
            if (result == null)
                throw new ArgumentException("An invalid IAsyncResult object was provided.");
            try
            {
                // Results from another channel are rejected by comparing UserState with this
                // listener.
                if (result.UserState != m_listener)
                    throw new ArgumentException("An invalid IAsyncResult object was provided.");
                // WaitOne() without arguments blocks until Accepted or CancelConnection completes
                // the result.
                if (!result.AsyncWaitHandle.WaitOne())
                    throw new FtpTimeoutException("Connection to the FTP server's data channel timed-out.");
                if (result.Error != null)
                    throw result.Error;
                return result.ReturnValue as Stream;
            }
            finally
            {
                // The result is disposed and the listener closed on every path, so each channel
                // serves a single transfer.
                result.Dispose();
                m_listener.Close();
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
            FtpAsyncResult result = asyncResult as FtpAsyncResult;
            if (result == null)
                throw new ArgumentException("An invalid IAsyncResult object was provided.");
            if (result.UserState != m_listener)
                throw new ArgumentException("An invalid IAsyncResult object was provided.");
            // Completing with an error releases a waiting EndConnect, which then closes the
            // listener.
            result.Complete(new FtpIOException("The data connection was cancelled."), null);
        }

        /// <summary>
        /// Closes the listener when no connection will be accepted.
        /// </summary>
        public void Close()
        {
            m_listener.Close();
        }

        /// <summary>
        /// Creates a listener and binds it to the local address.
        /// </summary>
        /// <param name="localAddress">The local address to bind the listener to.</param>
        /// <returns>The Socket object that can listen to incoming connections.</returns>
        private Socket CreateListener(IPEndPoint localAddress)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                bool assertedPermission = false;
                if (Thread.CurrentThread.IsThreadPoolThread)
                {
                    // Ugly, but allow opening of the local port in non-anonymous threads
                    SocketPermission perm = new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, localAddress.Address.ToString(), localAddress.Port == 0 ? -1 : localAddress.Port);
                    // Port zero lets the system pick a port, so the permission covers all ports
                    // (-1).
                    perm.Assert();
                    assertedPermission = true;
                }
                try
                {
                    socket.Bind(localAddress);
                    // A backlog of one: the channel expects a single incoming connection.
                    socket.Listen(1);
                }
                finally
                {
                    if (assertedPermission)
                        CodeAccessPermission.RevertAssert();
                }
                return socket;
            }
            catch
            {
                // Closed on a bind or listen failure, so no open socket is left behind.
                socket.Close();
                throw;
            }
        }

        /// <summary>
        /// Called when an FTP connection has been accepted.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation.</param>
        private void Accepted(IAsyncResult asyncResult)
        {
            FtpAsyncResult result = asyncResult.AsyncState as FtpAsyncResult;
            if (result == null)
                throw new FtpInternalException("Invalid state object type.");
            try
            {
                if (result.UserState != m_listener)
                    throw new ArgumentException("An invalid IAsyncResult object was provided.");
                try
                {
                    // Accept the connection
                    Socket socket = m_listener.EndAccept(asyncResult);
                    EndPoint endPoint = socket.RemoteEndPoint;
                    // RemoteEndPoint may be null, in which case the trace shows an empty address.
                    string connectionInfo = String.Format("Data connection established with {0} on {1} @ {2}",
                        endPoint == null ? String.Empty : endPoint.ToString(),
                        DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
                    CommandChannel.Engine.Tracing.WriteLine(connectionInfo);

                    // Change security level
                    SecureSocket secureSocket = CommandChannel.ChangeDataChannelSecurity(socket);

                    // Done, release the connected socket
                    result.Complete(null, CommandChannel.DataFormat.GetStream(secureSocket));
                }
                catch (SocketException ex)
                {
                    throw new FtpIOException("An I/O error occurred while accepting the FTP server's data connection.", ex);
                }
                catch (ObjectDisposedException ex)
                {
                    // EndAccept throws this when the listener was closed before the accept
                    // finished. It is reported as an I/O error.
                    throw new FtpIOException("An I/O error occurred while accepting the FTP server's data connection.", ex);
                }
                catch (Exception ex)
                {
                    throw new FtpInternalException("An unexpected error occurred while accepting the FTP server's data connection.", ex);
                }
            }
            catch (Exception ex)
            {
                // All failures reach EndConnect through the result.
                result.Complete(ex, null);
            }
        }
    }
}
