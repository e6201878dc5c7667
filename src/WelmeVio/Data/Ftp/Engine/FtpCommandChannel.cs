using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections;

using WelmeVio.Data.Utils;
using WelmeVio.Data.Utils.Security;
using WelmeVio.Data.Utils.Security.Ssl;
using WelmeVio.Data.Utils.Security.Certificates;

namespace WelmeVio.Data.Ftp.Engine
{
    internal class FtpCommandChannel
    {
        private class AsyncReceiveState
        {
            AsyncCallback m_callback;
            /// <summary>
            /// Receives read into this fixed 4096-byte buffer, and the decoded text collects in
            /// m_cache.
            /// </summary>
            byte[] m_buffer = new byte[4096];
            StringBuilder m_cache = new StringBuilder();

            public AsyncReceiveState(AsyncCallback callback)
            {
                if (callback == null)
                    throw new FtpInternalException("No callback provided for line processing.");

                m_callback = callback;
            }

            public AsyncCallback AsyncCallback
            {
                get { return m_callback; }
            }

            public byte[] Buffer
            {
                get { return m_buffer; }
            }

            /// <summary>
            /// Zero is refused because a zero-byte receive means the connection closed, which the
            /// caller handles first.
            /// </summary>
            public void AddBuffer(int count, Encoding encoding)
            {
                if (count == 0)
                    throw new FtpInternalException("Cannot add empty buffer.");

                if (count > m_buffer.Length)
                    throw new FtpInternalException("Byte count out of range.");

                // Text falls back to UTF-8 when the engine gives no encoding.
                if (encoding == null) encoding = Encoding.UTF8;

                m_cache.Append(encoding.GetString(m_buffer, 0, count));
            }

            public void AddStartingBuffer(byte[] buffer, int length, Encoding encoding)
            {
                if (buffer == null)
                    throw new ArgumentNullException("buffer");

                if (length > buffer.Length)
                    throw new FtpInternalException("Byte count out of range.");

                if (encoding == null) encoding = Encoding.UTF8;

                m_cache.Append(encoding.GetString(buffer, 0, length));
            }

            /// <summary>
            /// Returns the text before the first CR and drops that CR, plus an LF right after it if
            /// it is already cached. Returns null and keeps partial text while no CR has arrived.
            /// For example, the cache "220 Ready\r\n331 Pa" yields "220 Ready" and leaves "331 Pa".
            /// </summary>
            public string ReadLine()
            {
                string res = m_cache.ToString();

                int break_pos = res.IndexOf('\r');
                if (break_pos == -1)
                    return null;

                try
                {
                    return res.Substring(0, break_pos);
                }
                finally
                {
                    // The finally runs after the Substring result is taken, so the line is cut
                    // from the cache only once its text has been captured.
                    if (res.Length > break_pos + 1 && res[break_pos + 1] == '\n')
                        break_pos++;

                    m_cache.Remove(0, break_pos + 1);
                }
            }
        }

        FtpEngine m_engine;
        FtpDataFormat m_dataFormat;
        ProxyClient m_proxy;
        SecureSocket m_socket;
        /// <summary>
        /// Starts unencrypted with manual verification. The constructor attaches the certificate
        /// handlers.
        /// </summary>
        SecurityOptions m_securityOptions = new SecurityOptions(SecureProtocol.None, null, ConnectionEnd.Client, CredentialVerification.Manual,
            null, String.Empty, SecurityFlags.Default, SslAlgorithms.SECURE_CIPHERS, null);
        VerificationFlags m_verificationFlags;
        Certificate m_clientCertificate;
        string m_hostName = String.Empty;
        Certificate m_serverCertificate;
        SecurityOptions m_dataSecurityOptions = new SecurityOptions(SecureProtocol.None, null, ConnectionEnd.Client, CredentialVerification.Manual,
            null, String.Empty, SecurityFlags.Default, SslAlgorithms.SECURE_CIPHERS, null);
        /// <summary>
        /// Waiting reply receivers are kept on a stack, but each complete reply goes to the oldest
        /// waiting BeginReceiveReply caller. If no one is waiting, the reply is only raised
        /// through ReplyReceived and is not kept.
        /// </summary>
        Stack m_pendingReceiveReplies = new Stack();
        IPEndPoint m_cachedServerAddress;
        ArrayList m_pendingCommands = new ArrayList();
        FtpReply m_incompleteReply;
        bool m_disconnecting;
        object m_lock = new object();


        public FtpCommandChannel(FtpEngine engine)
        {
            if (engine == null)
                throw new ArgumentNullException("engine");

            m_dataFormat = new FtpDataFormat(engine);
            m_engine = engine;
            
            m_securityOptions.RequestHandler = new CertRequestEventHandler(OnClientCertificateRequired);
            m_securityOptions.Verifier = new CertVerifyEventHandler(OnServerCertificateReceived);

            m_dataSecurityOptions.RequestHandler = new CertRequestEventHandler(OnDataClientCertificateRequired);
            m_dataSecurityOptions.Verifier = new CertVerifyEventHandler(OnDataServerCertificateReceived);
        }

        public FtpEngine Engine
        {
            get { return m_engine; }
        }

        public FtpDataFormat DataFormat
        {
            get { return m_dataFormat; }
        }

        /// <summary>
        /// Null when not connected.
        /// </summary>
        public IPEndPoint LocalAddress
        {
            get
            {
                IPEndPoint res = null;

                lock (m_lock)
                {
                    if (m_socket != null)
                        res = m_socket.LocalEndPoint as IPEndPoint;
                }

                return res;
            }
        }

        public ProxyClient Proxy
        {
            get { return m_proxy; }

            set
            {
                lock (m_lock)
                {
                    m_proxy = value;
                }
            }
        }
        
        public IPEndPoint ServerAddress
        {
            get
            {
                IPEndPoint res = null;

                lock (m_lock)
                {
                    if (m_socket != null)
                        res = m_socket.RemoteEndPoint as IPEndPoint;
                }

                // Falls back to the cached address when the socket is gone or has no remote IP
                // endpoint.
                return res != null ? res : m_cachedServerAddress;
            }
        }

        public SecureSocket Socket
        {
            get { return m_socket; }
        }

        public SecurityOptions CommandChannelSecurityOptions
        {
            get { return m_securityOptions; }
        }

        public SecurityOptions DataChannelSecurityOptions
        {
            get { return m_dataSecurityOptions; }
        }

        public IAsyncResult BeginConnect(IPEndPoint localAddress, IPEndPoint remoteAddress, AsyncCallback callback, object state)
        {
            if (remoteAddress == null)
                throw new ArgumentNullException("remoteAddress");

            lock (m_lock)
            {
                // A socket that is still tearing down counts as connected.
                if (m_socket != null || m_disconnecting)
                    throw new FtpInvalidStateException("The FTP command channel is already connected.");

                m_socket = new SecureSocket(AddressFamily.Unspecified, SocketType.Stream, ProtocolType.Tcp,
                    m_securityOptions);
                // Cached so ServerAddress has a value before the connect completes and after the
                // socket is cleared.
                m_cachedServerAddress = remoteAddress;
            }

            FtpAsyncResult res = null;

            try
            {
				if (localAddress != null)
					m_socket.Bind(localAddress);

                res = new FtpAsyncResult(this, callback, state);
                m_socket.BeginConnect(remoteAddress, new AsyncCallback(ConnectCompleted), res);

                return res;
            }
            catch (SocketException ex)
            {
                if (res != null) res.Dispose();

                // The socket is dropped on a synchronous failure so a later BeginConnect passes
                // the connected check.
                lock (m_lock)
                {
                    if (m_socket != null)
                    {
                        m_socket.Close();
                        m_socket = null;
                    }
                }

                throw new FtpIOException("An error occurred while connecting to the FTP server.", ex);
            }
            catch (Exception ex)
            {
                if (res != null) res.Dispose();

                lock (m_lock)
                {
                    if (m_socket != null)
                    {
                        m_socket.Close();
                        m_socket = null;
                    }
                }

                throw new FtpInternalException("An unexpected error occurred while connecting to the FTP server.", ex);
            }
        }

        public byte[] EndConnect(IAsyncResult asyncResult)
        {
            FtpAsyncResult fr = asyncResult as FtpAsyncResult;

            if (fr == null)
                throw new ArgumentException("Invalid IAsyncResult object provided.");

            using (fr)
            {
                // The wait is bounded by the engine's default timeout.
                if (!BaseFtpCommand.GlobalWaitOne(fr.AsyncWaitHandle, this.Engine.DefaultTimeout))
                    throw new FtpTimeoutException("Connection to the FTP server timed-out.");

                if (fr.Error != null)
                    throw fr.Error;

				return fr.ReturnValue as byte[];
            }
        }

        /// <summary>
        /// Any thread may call this, including receive and connect callbacks. Every error is
        /// swallowed so that callers in catch blocks cannot fail again.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                bool disconnecting = false;
                SecureSocket s = null;

                // Taking the socket out under the lock lets only the first of several concurrent
                // callers do the teardown. m_disconnecting stays set until teardown ends, so
                // BeginConnect refuses to reconnect in the meantime.
                lock (m_lock)
                {
                    s = m_socket;
                    m_socket = null;
                    if (s != null)
                    {
                        m_disconnecting = true;
                        disconnecting = true;
                    }
                }

                if (disconnecting)
                {
                    try
                    {
                        // Waiters are failed first so that none is left blocked on a socket that
                        // will never deliver another reply.
                        FlushPendingReceiveReplies(new FtpInvalidStateException("The command socket was disconnected from the FTP server."));

                        // m_socket is already null here, so this falls back to the cached server
                        // address.
                        IPEndPoint serverAddress = ServerAddress;
                        string address = serverAddress == null ? String.Empty : serverAddress.ToString();
                        this.Engine.Tracing.WriteLine("Disconnected from {0} on {1} @ {2}", address, DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());

                        // Handlers run before the socket is shut down.
                        OnDisconnected();

                        s.Shutdown(SocketShutdown.Both);
                        s.Close();
                    }
                    finally
                    {
                        // Reset even when teardown throws, otherwise BeginConnect would refuse
                        // every later connect.
                        lock (m_lock)
                            m_disconnecting = false;
                    }
                }
            }
            catch
            {
            }
        }

        public void StartReadingReplies(byte[] startingBuffer)
        {
            SecureSocket s;

            lock (m_lock)
                s = m_socket;

            if (s == null)
                throw new FtpIOException("An error occurred while starting to receive replies from the command socket.");

            AsyncReceiveState state = new AsyncReceiveState(new AsyncCallback(ReceiveCompleted));

            // Bytes already read before this channel took over are parsed first. That overload
            // then starts the first socket receive itself.
            if (startingBuffer != null)
            {
                state.AddStartingBuffer(startingBuffer, startingBuffer.Length, this.Engine.Encoding);
                ReceiveCompleted(state);
            }
            else
                s.BeginReceive(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, state.AsyncCallback, state);
        }

        public IAsyncResult BeginSendString(string command, AsyncCallback callback, object state)
        {
            FtpAsyncResult res = null;

            try
            {
                lock (m_lock)
                {
                    // Passwords are masked in the trace. The command is traced even if it is then
                    // refused as not connected.
                    if (command.StartsWith("PASS "))
                        this.Engine.Tracing.WriteLine("> PASS *****");
                    else
                        this.Engine.Tracing.WriteLine("> " + command);

                    if (m_socket == null)
                        throw new FtpInvalidStateException("The FtpCommandChannel is not connected.");

                    // The command travels as the result's user state so SendStringCompleted can
                    // raise CommandSent with it.
                    res = new FtpAsyncResult(command, callback, state);

                    // Each command is terminated with CRLF. The send is started under the lock so
                    // commands from different threads cannot interleave.
                    byte[] data = this.Engine.Encoding.GetBytes(command + "\r\n");
                    m_socket.BeginSend(data, 0, data.Length, SocketFlags.None, new AsyncCallback(SendStringCompleted), res);

                    return res;
                }
            }
            catch (SocketException ex)
            {
                this.Engine.Tracing.WriteLine("Error sending command: " + ex.Message);

                if (res != null) res.Dispose();

                throw new FtpIOException("An I/O error occurred while sending a command.", ex);
            }
            catch (Exception ex)
            {
                this.Engine.Tracing.WriteLine("Error sending command: " + ex.Message);

                if (res != null) res.Dispose();

                throw new FtpInternalException("An unexpected error occurred while sending a command.", ex);
            }
        }

        public int EndSendString(IAsyncResult asyncResult)
        {
            FtpAsyncResult fr = asyncResult as FtpAsyncResult;

            if (fr == null)
                throw new ArgumentException("Invalid IAsyncResult object provided.");

            using (fr)
            {
                if (!BaseFtpCommand.GlobalWaitOne(fr.AsyncWaitHandle, this.Engine.DefaultTimeout))
                    throw new FtpTimeoutException("Sending a command to the FTP server timed-out.");

                if (fr.Error != null)
                    throw fr.Error;

                // The byte count sent, stored as the result's return value by SendStringCompleted.
                return (int)fr.ReturnValue;
            }
        }

        public int SendString(string command)
        {
            try
            {
                int res = 0;

                lock (m_lock)
                {
                    if (command.StartsWith("PASS "))
                        this.Engine.Tracing.WriteLine("> PASS *****");
                    else
                        this.Engine.Tracing.WriteLine("> " + command);

                    if (m_socket == null)
                        throw new FtpInvalidStateException("The FtpCommandChannel is not connected.");

                    byte[] data = this.Engine.Encoding.GetBytes(command + "\r\n");
                    res = m_socket.Send(data, 0, data.Length, SocketFlags.None);
                }

                // Raised after the lock is released, so handlers run without holding m_lock.
                OnCommandSent(command);

                return res;
            }
            catch (FtpException ex)
            {
                this.Engine.Tracing.WriteLine("Error sending command: " + ex.Message);
                throw;
            }
            catch (SocketException ex)
            {
                this.Engine.Tracing.WriteLine("Error sending command: " + ex.Message);
                throw new FtpIOException("An I/O error occurred while sending a command.", ex);
            }
            catch (WelmeVio.Data.Utils.Security.SecurityException ex)
            {
                this.Engine.Tracing.WriteLine("Error sending command: " + ex.Message);
                throw new FtpSslException("An SSL error occurred while sending a command.", ex);
            }
            catch (Exception ex)
            {
                // A disposed socket that has a protocol configured but no active encryption is
                // reported as a failed handshake with an unknown certificate.
                if (ex is ObjectDisposedException && m_socket.ActiveEncryption == SecureProtocol.None && m_socket.SecureProtocol != SecureProtocol.None)
                {
                    this.Engine.Tracing.WriteLine("Error sending command: The Ssl handshake failed.");
                    throw new FtpSslException("An SSL error occurred while sending a command.", new WelmeVio.Data.Utils.Security.SecurityException("An error occurred while communicating with the remote host.", new WelmeVio.Data.Utils.Security.Ssl.Shared.SslException(WelmeVio.Data.Utils.Security.Ssl.Shared.AlertDescription.CertificateUnknown, "The certificate could not be verified.")));
                }

                this.Engine.Tracing.WriteLine("Error sending command: " + ex.Message);
                throw new FtpInternalException("An unexpected error occurred while sending a command.", ex);
            }
        }

        /// <summary>
        /// With outOfBand set the bytes go as urgent data. The buffer must not be null.
        /// </summary>
        public int SendBytes(byte[] buffer, bool outOfBand)
        {
            try
            {
                lock (m_lock)
                {
                    if (m_socket == null)
                        throw new FtpInvalidStateException("The FtpCommandChannel is not connected.");

                    return m_socket.Send(buffer, 0, buffer.Length, outOfBand ? SocketFlags.OutOfBand : SocketFlags.None);
                }
            }
            catch (FtpException)
            {
                throw;
            }
            catch (SocketException ex)
            {
                throw new FtpIOException("An I/O error occurred while sending a command.", ex);
            }
            catch (Exception ex)
            {
                throw new FtpInternalException("An unexpected error occurred while sending a command.", ex);
            }
        }

        public IAsyncResult BeginReceiveReply(AsyncCallback callback, object state)
        {
            FtpAsyncResult res = null;

            try
            {
                res = new FtpAsyncResult(this, callback, state);

                lock (m_lock)
                {
                    m_pendingReceiveReplies.Push(res);
                }

                return res;
            }
            catch (Exception ex)
            {
                if (res != null) res.Dispose();
                throw new FtpInternalException("An unexpected error occurred while connecting to the FTP server.", ex);
            }
        }

        /// <summary>
        /// Removes one waiter from anywhere in the stack and keeps the others in their order.
        /// Returns false, leaving the stack as it was, when the waiter is absent or the stack is
        /// empty.
        /// </summary>
        public bool CancelReceiveReply(IAsyncResult asyncResult)
        {
            bool res = false;

            lock (m_lock)
            {
                if (m_pendingReceiveReplies.Count > 0)
                {
                    IAsyncResult head = m_pendingReceiveReplies.Pop() as IAsyncResult;
                    res = head == asyncResult;

                    if (!res)
                    {
                        Stack stack = new Stack();
                        stack.Push(head);

                        while (m_pendingReceiveReplies.Count > 0)
                        {
                            head = m_pendingReceiveReplies.Pop() as IAsyncResult;
                            if (head == asyncResult)
                            {
                                res = true;
                                break;
                            }

                            stack.Push(head);
                        }

                        // The temporary stack holds the popped waiters newest-last, so popping it
                        // back restores the original order. For example, with A on top of B on top
                        // of C, cancelling B pushes A back on top of C.
                        while (stack.Count > 0)
                            m_pendingReceiveReplies.Push(stack.Pop());
                    }
                }
            }

            return res;
        }

        public FtpReply EndReceiveReply(IAsyncResult asyncResult)
        {
            FtpAsyncResult fr = asyncResult as FtpAsyncResult;

            if (fr == null)
                throw new ArgumentException("Invalid IAsyncResult object provided.");

            try
            {
                // BeginReceiveReply stores this channel as user state, so results from the send or
                // connect calls are rejected here.
                if (fr.UserState != this)
                    throw new ArgumentException("Invalid IAsyncResult object provided.");

                if (!BaseFtpCommand.GlobalWaitOne(fr.AsyncWaitHandle, this.Engine.DefaultTimeout))
                {
                    if (!CancelReceiveReply(fr))
                        fr = null;

                    throw new FtpTimeoutException("The current operation timed-out because a reply wasn't received in a timely fashion.");
                }

                if (fr.Error != null)
                    throw fr.Error;

                return fr.ReturnValue as FtpReply;
            }
            finally
            {
                // The result is disposed here whether the reply arrived or an error was thrown.
                if (fr != null) fr.Dispose();
            }
        }

        /// <summary>
        /// The options object is changed in place. The verifier later reads CommonName from it, so
        /// the host name set here is the one checked against the server certificate.
        /// </summary>
        public void ChangeSecurityOptions(SecureProtocol protocol, string hostName, VerificationFlags verificationFlags,
            Certificate clientCertificate)
        {
            // Only switching to or between encrypted protocols is allowed.
            if (protocol == SecureProtocol.None)
                throw new FtpInternalException("SSL cannot be disabled once it is enabled.");

            m_securityOptions.Protocol = protocol;
            m_securityOptions.CommonName = hostName;
            m_securityOptions.Certificate = clientCertificate == null ? null : clientCertificate.InnerCertificate;
            m_verificationFlags = verificationFlags;
            m_clientCertificate = clientCertificate;

            SecureSocket s = null;
            lock (m_lock)
                s = m_socket;
            
            // With no socket yet, the options take effect when BeginConnect creates the socket
            // from them.
            if (s !=  null)
            {
                s.ChangeSecurityProtocol(m_securityOptions);
            }
        }
        
        /// <summary>
        /// The data channel copies the command channel's current protocol, so it stays unencrypted
        /// until ChangeSecurityOptions has run.
        /// </summary>
        public void EnableDataChannelSecurity(bool enabled)
        {
            if (enabled)
                m_dataSecurityOptions.Protocol = m_securityOptions.Protocol;
            else
                m_dataSecurityOptions.Protocol = SecureProtocol.None;
        }

        public void ChangeDataChannelSecurity(SecureSocket socket)
        {
            socket.ChangeSecurityProtocol(m_dataSecurityOptions);
        }
        
        public SecureSocket ChangeDataChannelSecurity(System.Net.Sockets.Socket socket)
        {
            return new SecureSocket(socket, m_dataSecurityOptions);
        }

        public void KeepAlive()
        {
            NoopFtpCommand cmd = new NoopFtpCommand();

            try
            {
                // NOOP is sent as fire-and-forget. The command is the async state so its
                // completion can end and dispose it.
                cmd.BeginExecute(this, new AsyncCallback(KeepAliveCompleted), cmd);
            }
            catch (Exception)
            {
                // If the command never started, no completion will dispose it, so it is disposed
                // here.
                cmd.Dispose();
            }
        }

        private void KeepAliveCompleted(IAsyncResult result)
        {
            NoopFtpCommand cmd = result.AsyncState as NoopFtpCommand;
            if (cmd != null)
            {
                try
                {
                    cmd.EndExecute(result);
                }
                catch (Exception) { }
                finally { cmd.Dispose(); }
            }
        }
        
        public void AttachFtpCommand(BaseFtpCommand command)
        {
            lock (m_lock)
            {
                m_pendingCommands.Add(command);
            }
        }

        public void DetachFtpCommand(BaseFtpCommand command)
        {
            lock (m_lock)
            {
                m_pendingCommands.Remove(command);
            }
        }

        public void AbortFtpCommands()
        {
            lock (m_lock)
            {
                // Abort is called for every attached command while m_lock is held.
                foreach (BaseFtpCommand cmd in m_pendingCommands)
                    cmd.Abort();
            }
        }

        public event EventHandler Disconnected;

        protected virtual void OnDisconnected()
        {
            EventHandler handler = this.Disconnected;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }



        public event CommandSentEventHandler CommandSent;

        protected virtual void OnCommandSent(string command)
        {
            CommandSentEventHandler handler = this.CommandSent;

            if (handler != null)
                handler(this, new CommandSentEventArgs(command));
        }



        public event ReplyReceivedEventHandler ReplyReceived;

        protected virtual void OnReplyReceived(FtpReply reply)
        {
            ReplyReceivedEventHandler handler = this.ReplyReceived;

            if (handler != null)
                handler(this, new ReplyReceivedEventArgs(reply));
        }
        
        

        public event CertificateReceivedEventHandler CertificateReceived;

        /// <summary>
        /// The server certificate is stored so later data connections can be matched against it.
        /// </summary>
        private void OnServerCertificateReceived(SecureSocket socket, WelmeVio.Data.Utils.Security.Certificates.Certificate remote, CertificateChain chain, VerifyEventArgs e)
        {
            m_serverCertificate = new Certificate(remote);
            CertificateReceivedEventHandler handler = this.CertificateReceived;

            bool again = false;
            // The chain is verified again with the flags the handler supplies for as long as it
            // asks for VerifyAgain.
            do
            {
                again = false;

                CertificateStatus status = chain.VerifyChain(m_securityOptions.CommonName, AuthType.Server,
                        (WelmeVio.Data.Utils.Security.Certificates.VerificationFlags)m_verificationFlags);
                CertificateReceivedEventArgs args = new CertificateReceivedEventArgs(new Certificate(remote), m_verificationFlags, (VerificationStatus)status);

                if (handler != null)
                    handler(this, args);

                // For any other action, e.Valid is left unchanged.
                switch (args.Action)
                {
                    case VerificationAction.VerifyAgain: m_verificationFlags = args.Flags; again = true; break;
                    case VerificationAction.Accept: e.Valid = true; break;
                    case VerificationAction.Reject: e.Valid = false; break;
                }
            } while (again);
        }
        
        /// <summary>
        /// A data connection is accepted only if it presents exactly the certificate seen on the
        /// command channel. It is always rejected if the command channel never received one.
        /// </summary>
        private void OnDataServerCertificateReceived(SecureSocket socket, WelmeVio.Data.Utils.Security.Certificates.Certificate remote, CertificateChain chain, VerifyEventArgs e)
        {
            if (m_serverCertificate == null)
            {
                e.Valid = false;
                return;
            }

            e.Valid = remote.Equals(m_serverCertificate.InnerCertificate);
        }



        public event CertificateRequiredEventHandler CertificateRequired;

        private void OnClientCertificateRequired(SecureSocket socket, DistinguishedNameList acceptable, RequestEventArgs e)
        {
            CertificateRequiredEventHandler handler = this.CertificateRequired;

            if (handler != null)
            {
                CertificateRequiredEventArgs args = new CertificateRequiredEventArgs(m_clientCertificate);
                handler(this, args);
                // The certificate sent is replaced only when the handler supplies a different
                // object. The choice is kept so data connections present the same one.
                if (!ReferenceEquals(args.Certificate, m_clientCertificate))
                {
                    m_clientCertificate = args.Certificate;
                    e.Certificate = m_clientCertificate == null ? null : m_clientCertificate.InnerCertificate;
                }
            }
        }

        /// <summary>
        /// Data connections reuse the client certificate chosen for the command channel, without
        /// asking handlers.
        /// </summary>
        private void OnDataClientCertificateRequired(SecureSocket socket, DistinguishedNameList acceptable, RequestEventArgs e)
        {
            e.Certificate = m_clientCertificate == null ? null : m_clientCertificate.InnerCertificate;
        }
        
        /// <summary>
        /// On any failure the socket is released through Disconnect so connecting can be retried.
        /// The result is always completed in the finally, so EndConnect never waits for a
        /// completion that does not come.
        /// </summary>
        private void ConnectCompleted(IAsyncResult asyncResult)
        {
            FtpAsyncResult fr = asyncResult.AsyncState as FtpAsyncResult;

            if (fr == null)
                throw new FtpInternalException("Invalid IAsyncState value in completed operation.");

            Exception error = null;

            try
            {
                SecureSocket socket = null;
                lock (m_lock)
                    socket = m_socket;

                if (socket == null)
                    throw new FtpIOException("The socket was abruptly disconnected.");

                socket.EndConnect(asyncResult);
                IPEndPoint remoteEndPoint = socket.RemoteEndPoint as IPEndPoint;
                // Replaces the requested address with the endpoint the socket actually reached.
                if (remoteEndPoint != null)
                    m_cachedServerAddress = remoteEndPoint;
                
                this.Engine.Tracing.WriteLine("Connected to {0} on {1} @ {2}",
                        ServerAddress.ToString(), DateTime.Now.ToShortDateString(),
                        DateTime.Now.ToLongTimeString());
            }
            catch (SocketException ex)
            {
                try { Disconnect(); } catch { }
                error = new FtpIOException("An error occurred while starting to receive replies from the command socket." , ex);
            }
            catch (ObjectDisposedException ex)
            {
                try { Disconnect(); } catch { }
                error = new FtpIOException("An error occurred while starting to receive replies from the command socket.", ex);
            }
            catch (Exception ex)
            {
                try { Disconnect(); } catch { }
                error = new FtpInternalException("An unexpected error occurred while starting to receive replies from the FTP server.", ex);
            }
            finally
            {
                fr.Complete(error, null);
            }
        }

        private void SendStringCompleted(IAsyncResult asyncResult)
        {
            FtpAsyncResult fr = asyncResult.AsyncState as FtpAsyncResult;

            if (fr == null)
                throw new FtpInternalException("Invalid IAsyncState value in completed operation.");

            try
            {
                int res = 0;

                lock (m_lock)
                    res = m_socket.EndSend(asyncResult);

                OnCommandSent(fr.UserState as string);
                fr.Complete(null, res);
            }
            catch (SocketException ex)
            {
                this.Engine.Tracing.WriteLine("Error sending command: " + ex.Message);
                fr.Complete(new FtpIOException("An I/O error occurred while sending a command to the FTP server.", ex), null);
            }
            catch (Exception ex)
            {
                this.Engine.Tracing.WriteLine("Error sending command: " + ex.Message);
                fr.Complete(new FtpInternalException("An unexpected error occurred while sending a command to the FTP server.", ex), null);
            }
        }

        private void ReceiveCompleted(IAsyncResult asyncResult)
        {
            AsyncReceiveState state = asyncResult.AsyncState as AsyncReceiveState;
            if (state == null)
                throw new FtpInternalException("The state object must be of type AsyncReadLineState.");

            try
            {
                SecureSocket socket = null;
                lock (m_lock)
                    socket = m_socket;

                if (socket == null)
                    Disconnect();
                else
                {
                    int count = socket.EndReceive(asyncResult);
                    // Zero bytes means the server closed the connection.
                    if (count == 0)
                        Disconnect();
                    else
                    {
                        state.AddBuffer(count, this.Engine.Encoding);

                        string line = null;

                        // Every complete line in the cache is handled before the next receive is
                        // started. An incomplete tail waits for more data.
                        while ((line = state.ReadLine()) != null)
                            ProcessReplyLine(line);

                        // Only one receive is outstanding at a time, because each completion
                        // starts the next.
                        socket.BeginReceive(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, state.AsyncCallback, state);
                    }
                }
            }
            catch
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Same as the other overload, but without EndReceive, for text already placed in the
        /// cache.
        /// </summary>
        private void ReceiveCompleted(AsyncReceiveState state)
        {
            try
            {
                SecureSocket socket = null;
                lock (m_lock)
                    socket = m_socket;

                if (socket == null)
                    Disconnect();
                else
                {
                    string line = null;

                    while ((line = state.ReadLine()) != null)
                        ProcessReplyLine(line);

                    socket.BeginReceive(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, state.AsyncCallback, state);
                }
            }
            catch
            {
                Disconnect();
            }
        }

        /// <summary>
        /// This runs only from receive completions, and each completion starts the next receive, so
        /// lines arrive one at a time and m_incompleteReply is used without the lock.
        /// </summary>
        private void ProcessReplyLine(string line)
        {
            this.Engine.Tracing.WriteLine("< " + line);

            FtpReply reply = null;

            // A reply whose type is AwaitReply is not finished yet. Later lines are appended to it
            // until its type changes.
            if (m_incompleteReply == null)
            {
                reply = new FtpReply();
            }
            else
            {
                reply = m_incompleteReply;
                m_incompleteReply = null;
            }

            reply.AddLine(line);

            if (reply.Type != FtpReplyType.AwaitReply)
            {
                // The event fires before the waiting caller is completed.
                OnReplyReceived(reply);
                ProcessPendingReceiveReplies(reply);
            }
            else
            {
                m_incompleteReply = reply;
            }
        }

        private void ProcessPendingReceiveReplies(object reply)
        {
            FtpAsyncResult fr = null;

            lock (m_lock)
            {
                if (m_pendingReceiveReplies.Count > 0)
                {
                    // ToArray lists the newest first, so the oldest waiter is last.
                    object[] waiters = m_pendingReceiveReplies.ToArray();
                    fr = waiters[waiters.Length - 1] as FtpAsyncResult;
                    CancelReceiveReply(fr);

                    if (fr == null)
                        throw new FtpInternalException("Invalid object type stored in queue.");
                }
            }

            if (fr != null) fr.Complete(null, reply);
        }

        private void FlushPendingReceiveReplies(Exception except)
        {
            if (except == null)
                throw new ArgumentNullException("except");

            Stack pendingReplies = null;
            lock (m_lock)
            {
                // The copy is taken and the shared stack is cleared under the lock, and callers
                // are completed outside it. Stack.Clone keeps the order, so waiters are failed
                // newest first.
                pendingReplies = m_pendingReceiveReplies.Clone() as Stack;
                m_pendingReceiveReplies.Clear();
            }

            while (pendingReplies.Count > 0)
            {
                FtpAsyncResult pendingReply = pendingReplies.Pop() as FtpAsyncResult;

                if (pendingReply == null)
                    throw new FtpInternalException("Invalid object type in pending ReceiveReply.");

                pendingReply.Complete(except, null);
            }
        }
    }
}
